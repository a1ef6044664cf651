using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// Dresses of an edition: the default dress, the number of dresses and the shirt texture of each dress.
/// </summary>
[XmlType("DressConfiguration")]
[ProtoContract]
public class XmlGameDressConfiguration
{
	[XmlAttribute]
	[ProtoMember(1)]
	public int DefaultDressId = -1;

	[XmlAttribute]
	[ProtoMember(2)]
	public int DressCount = 1;

	[XmlAttribute]
	[ProtoMember(3)]
	public string DefaultShirtTextureId;

	[XmlArray]
	[ProtoMember(4)]
	public XmlGameShirt[] Shirts = new XmlGameShirt[0];
}
