/*
 * Groups file mappings and preprocessor scripts, both serialized as XML arrays, with scripts
 * written as Script items.
 */
using System.Xml.Serialization;

using ProtoBuf;

[ProtoContract, XmlType("Preprocessing")]
public class XmlAppPreprocessing
{
    [ProtoMember(1), XmlArray]
    public XmlAppFileMapping[] FileMappings;

    [ProtoMember(2), XmlArray, XmlArrayItem("Script")]
    public XmlAppPreprocessorScript[] Scripts;
}
