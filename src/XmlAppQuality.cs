using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// The quality settings that a device gets (by model or by specs, XmlAppSectionDeviceQuality).
/// </summary>
[ProtoContract]
[XmlType("Quality")]
public class XmlAppQuality
{
	/// <summary>
	/// Quality level: 0 lowest, 2 normal.
	/// </summary>
	[ProtoMember(1, IsRequired = true)]
	[XmlAttribute]
	public int Level = 2;

	/// <summary>
	/// Frame rate limit, -1 for none.
	/// </summary>
	[ProtoMember(2, IsRequired = true)]
	[XmlAttribute]
	public int FpsLimit = -1;
}
