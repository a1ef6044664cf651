/*
 * Shirt record written as XML type Shirt and as protobuf fields 1 and 2.
 */
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("Shirt")]
[ProtoContract]
public class XmlGameShirt
{
	[XmlAttribute]
	[ProtoMember(1)]
	public int DressId;
	[XmlAttribute]
	[ProtoMember(2)]
	public string TextureId;
}
