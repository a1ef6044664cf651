/*
 * Keystore file, alias and password, serialized to XML or to protobuf fields 1 to 3.
 */
using System.Xml.Serialization;

using ProtoBuf;

[XmlType("AndroidSettings")]
[ProtoContract]
public class XmlAppAndroidSettings
{
    [ProtoMember(1)]
    public string Keystore;

    [ProtoMember(2)]
    public string KeystoreAlias;

    [ProtoMember(3)]
    public string KeystorePassword;
}
