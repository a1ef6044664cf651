using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
[XmlDynamicType]
[XmlType("GameQuality")]
public class XmlGameQuality : XmlAppQuality
{
	[ProtoMember(1)]
	[XmlAttribute]
	public int UseLowMaterial = -1;

	/// <summary>
	/// IsRequired makes a false value get written. Otherwise false, the wire default, would be left
	/// out and load back as true from the initialiser.
	/// </summary>
	[ProtoMember(2, IsRequired = true)]
	[XmlAttribute]
	public bool EnableCrowd = true;

	[ProtoMember(3, IsRequired = true)]
	[XmlAttribute]
	public bool EnableSkierParticles = true;
}
