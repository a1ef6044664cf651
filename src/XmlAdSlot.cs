using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// A place that shows an ad group's textures (XmlAdGroup.Slots): the slot's id and its scene, as AdSlotBase has them.
/// </summary>
[ProtoContract]
[XmlType("XmlAdSlot")]
public class XmlAdSlot
{
	[ProtoMember(1)]
	[XmlAttribute]
	public int Id = -1;

	[ProtoMember(2)]
	[XmlAttribute]
	public string SceneName;
}
