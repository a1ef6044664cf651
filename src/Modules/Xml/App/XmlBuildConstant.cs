/*
 * Describes one build constant as an id, a value and a condition, all stored as attributes by
 * protobuf-net and XmlSerializer.
 */
using System.Xml.Serialization;

using ProtoBuf;

[ProtoContract]
public class XmlBuildConstant
{
    [ProtoMember(1), XmlAttribute]
    public ECondition Condition;

    [ProtoMember(2), XmlAttribute]
    public string Id;

    [ProtoMember(3), XmlAttribute]
    public string Value;

    public enum ECondition
    {
        ALWAYS,
        DEVBUILD
    }
}
