/*
 * Config section describing arcade and time-attack setups, one info entry per track, each holding
 * its own item list. Serialization is by the explicit protobuf numbers, not by declaration order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("GameMiniModes")]
[ProtoContract(Name = "j")]
public class XmlGameMiniModes : XmlSection
{
	[ProtoContract]
	public class ArcadeInfo
	{
		[ProtoMember(1)]
		public List<XmlGameMiniModes.ArcadeItem> ArcadeItems = new List<XmlGameMiniModes.ArcadeItem>();

		[XmlAttribute]
		[ProtoMember(2)]
		public string TrackName;
	}

	[ProtoContract]
	public class ArcadeItem
	{
		[XmlAttribute]
		[ProtoMember(1)]
		public float Dist;

		[XmlAttribute]
		[ProtoMember(2)]
		public int MysteryType;

		[XmlAttribute]
		[ProtoMember(3)]
		public float Offset;

		[XmlAttribute]
		[ProtoMember(4)]
		public float Oscillate;

		[XmlAttribute]
		[ProtoMember(5)]
		public int Type;
	}

	/// <summary>
	/// TrackName is member 2 and the list is member 1, although they are declared the other way
	/// round; the numbers decide the layout.
	/// </summary>
	[ProtoContract]
	public class TimeAttackInfo
	{
		[XmlAttribute]
		[ProtoMember(2)]
		public string TrackName;

		[ProtoMember(1)]
		public List<XmlGameMiniModes.TimeAttackItem> TimeAttackItems = new List<XmlGameMiniModes.TimeAttackItem>();
	}

	[ProtoContract]
	public class TimeAttackItem
	{
		[XmlAttribute]
		[ProtoMember(1)]
		public float BonusTime;
	}

	/// <summary>
	/// The two top-level lists have no initializer and stay null unless data fills them, unlike the
	/// item lists inside each info, which start empty.
	/// </summary>
	[ProtoMember(1)]
	public List<XmlGameMiniModes.ArcadeInfo> Arcade;

	[ProtoMember(2)]
	public List<XmlGameMiniModes.TimeAttackInfo> TimeAttack;
}
