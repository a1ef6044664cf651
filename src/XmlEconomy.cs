using System.Collections.Generic;
using System.Xml.Serialization;
using Geometry;
using ProtoBuf;

/// <summary>
/// The economy section of the app configuration: credits of the items, the skis' health rules, the friction of a
/// damaged ski, the gifts for the distance skied, the sponsored ski and the player's starting inventory.
/// </summary>
[XmlType("Economy")]
[ProtoContract]
public class XmlEconomy : XmlSection
{
	[ProtoMember(1)]
	[XmlArray]
	public List<XmlEconomyItem> Items = new List<XmlEconomyItem>();

	/// <summary>
	/// Skis by level: the first is the default ski, a later one counts once its item is in the inventory.
	/// </summary>
	[ProtoMember(2)]
	[XmlArray]
	public List<XmlEconomySki> Skis = new List<XmlEconomySki>();

	/// <summary>
	/// Friction of a ski whose health is just below the threshold.
	/// </summary>
	[ProtoMember(3)]
	[XmlAttribute]
	public float StartFriction;

	/// <summary>
	/// Friction of a ski without health.
	/// </summary>
	[ProtoMember(4)]
	[XmlAttribute]
	public float StopFriction;

	/// <summary>
	/// Coins of the gift for the first kilometre.
	/// </summary>
	[ProtoMember(5)]
	[XmlAttribute]
	public float FinishGiftKm0;

	/// <summary>
	/// Factor by which the gift per kilometre falls for each tenfold of the distance.
	/// </summary>
	[ProtoMember(6)]
	[XmlAttribute]
	public float FinishGiftDecay;

	/// <summary>
	/// Best rank, in percent of the ranking, that wins (and keeps) the sponsored ski.
	/// </summary>
	[ProtoMember(7)]
	[XmlAttribute]
	public int SponsoredRankPercentage;

	[ProtoMember(8)]
	public InventoryCounts InitialInventory = new InventoryCounts();
}
