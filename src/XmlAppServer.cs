/*
 * A server type as an XML attribute, with its URL list as element text.
 */
using System.Xml.Serialization;

using ProtoBuf;

[ProtoContract, XmlType("Server")]
public class XmlAppServer
{
    [ProtoMember(1),XmlAttribute]
    public ServerType Type;

    [ProtoMember(2), XmlText]
    public string UrlList;
}
