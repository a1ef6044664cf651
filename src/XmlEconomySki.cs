/*
 * Two data classes serialized both as XML attributes and as protobuf fields. The ProtoMember
 * numbers, not field order, set each wire tag, so changing them breaks reading data written
 * earlier.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
public class XmlEconomyItem
{
	[ProtoMember(2)]
	[XmlAttribute]
	public int Credits;
	[XmlAttribute]
	[ProtoMember(1)]
	public string Id;
	[ProtoMember(3)]
	[XmlAttribute]
	public int Level;
}
[ProtoContract]
public class XmlEconomySki
{
	[XmlAttribute]
	[ProtoMember(1)]
	public int HealthPointsMax;
	[XmlAttribute]
	[ProtoMember(2)]
	public int HealthPointsPerCrash;
	[ProtoMember(3)]
	[XmlAttribute]
	public int HealthPointsPerCredit;
	[XmlAttribute]
	[ProtoMember(4)]
	public int HealthPointsPerHour;
	[ProtoMember(5)]
	[XmlAttribute]
	public int HealthPointsThreshold;
	[ProtoMember(6)]
	[XmlAttribute]
	public string Id;
}
