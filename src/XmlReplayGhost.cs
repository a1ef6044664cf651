/*
 * Names one replay ghost, with its RaceSession ghost type and a long timestamp, stored as XML
 * attributes under protobuf numbers 1 to 3.
 */
using System.Xml.Serialization;
using App.Registration;
using ProtoBuf;

[ProtoContract]
[XmlType("ReplayGhost")]
public class XmlReplayGhost
{
	[ProtoMember(2)]
	[XmlAttribute]
	public RaceSession.GhostType GhostType;

	[XmlAttribute]
	[ProtoMember(1)]
	public string Name;

	[XmlAttribute]
	[ProtoMember(3)]
	public long Timestamp;
}
