/*
 * Describes a track as read from XML and protobuf: checkpoints, air-friction entries, id, game id,
 * name, spline start position, country and start speed. Protobuf tags are explicit and not in
 * field order. IsPremium and IsBonus have no tag and are XML-ignored, so neither format carries
 * them.
 */
using System.Xml.Serialization;
using PC = ProtoBuf.ProtoContractAttribute;
using PM = ProtoBuf.ProtoMemberAttribute;

#pragma warning disable 1591

#region Track
[PC]
[XmlType("Track")]
public class XmlAppTrack
{
	[PM(2)] [XmlArray, XmlArrayItem("Checkpoint")]	public int[] Checkpoints;
	[PM(1)] [XmlArray]								public XmlAppTrackAirfriction[] Airfrictions;
	[PM(4)] [XmlAttribute]							public int Id;
	[PM(3)] [XmlAttribute]							public string GameId;
	[PM(7)] [XmlAttribute]							public string Name;
	[PM(8)] [XmlAttribute]							public float SplineStartPos;
	[PM(9)] [XmlAttribute]							public string Country;
	[PM(10)] [XmlAttribute]							public float StartSpeed;
	[XmlIgnore]										public bool IsPremium;
	[XmlIgnore]										public bool IsBonus;
}
#endregion
#pragma warning restore 1591
