/*
 * Serializable description of one ad group, read by XmlSerializer as attributes and arrays and by
 * protobuf-net through numbered members.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
[XmlType("XmlAdGroup")]
public class XmlAdGroup {
	/// <summary>
	/// Protobuf-net matches fields by these numbers, so they must stay unchanged. The initializers
	/// give AdrectU1 and AdrectV1 1 and Id -1 before any data is read.
	/// </summary>
	[ProtoMember(1)]
    [XmlAttribute]
    public float AdrectU0;

    [ProtoMember(2)]
    [XmlAttribute]
    public float AdrectU1 = 1f;


    [ProtoMember(3)]
    [XmlAttribute]
    public float AdrectV0;

    [ProtoMember(4)]
    [XmlAttribute]
    public float AdrectV1 = 1f;

    [ProtoMember(5)]
    [XmlArray]
    public List<string> Editions;
    [ProtoMember(6)]
    [XmlAttribute]
    public int Id = -1;

    [ProtoMember(7)]
    [XmlAttribute]
    public string Name;
    [ProtoMember(8)]
    [XmlAttribute]
    public bool Removeable;


    [ProtoMember(9)]
    [XmlArray]
    public List<XmlAdSlot> Slots = new List<XmlAdSlot>();


    [ProtoMember(10)]
    [XmlArray]
    public List<string> Textures;
}
