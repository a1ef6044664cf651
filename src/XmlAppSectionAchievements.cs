/*
 * Declares the achievements configuration section, readable from XML or protobuf, with one array
 * per achievement kind and lookup helpers. Ids are stored as strings but looked up by integer, so
 * the helpers compare against id.ToString(); collectibles also match on weather. Each helper
 * returns null when nothing matches.
 */
#pragma warning disable 1591

using System.Linq;
using System.Xml;
using ProtoBuf;

[System.Xml.Serialization.XmlTypeAttribute("AppSectionAchievements")]
[ProtoContract(Name="g")]
public class XmlAppSectionAchievements : XmlSection
{
    [System.Xml.Serialization.XmlArrayAttribute()]
	[ProtoMemberAttribute(1)]
	public XmlAppCollectibleAchievement [] Collectibles;
    
    [System.Xml.Serialization.XmlArrayAttribute()]
	[ProtoMemberAttribute(2)]
	public XmlAppAchievementLevel [] Levels;
    
    [System.Xml.Serialization.XmlArrayAttribute()]
	[ProtoMemberAttribute(3)]
	public XmlAppTournamentAchievement [] Tournaments;
    
    [System.Xml.Serialization.XmlArrayAttribute()]
	[ProtoMemberAttribute(4)]
	public XmlAppAchievementTrack [] Tracks;
    
    [System.Xml.Serialization.XmlArrayAttribute()]
	[ProtoMemberAttribute(5)]
	public XmlAppTriggeredAchievement [] Triggereds;

    public XmlAppTriggeredAchievement GetTriggered(int id)
    {
        // Throws ArgumentNullException if Triggereds was never filled; an id of 7 matches only an
        // Id of exactly "7", so "07" would not match.
        return Triggereds.FirstOrDefault(k => k.Id.Equals(id.ToString()));
    }
    
    public XmlAppCollectibleAchievement GetCollectible(int id, int weather)
    {
        // Both id and weather must match, and only the first entry with a given pair is ever
        // returned.
        return Collectibles.FirstOrDefault(k => k.Id.Equals(id.ToString()) && k.Weather == weather);
    }
    
    public XmlAppTournamentAchievement GetTournament(int id)
    {
        // Same string comparison as GetTriggered; an entry with a null Id that is reached during
        // the scan throws.
        return Tournaments.FirstOrDefault(k => k.Id.Equals(id.ToString()));
    }
}
#pragma warning restore 1591

#pragma warning disable 1591

/// <summary>
/// Icon is a base name; NotificationPopup may append a level letter and then adds the Gui/Textures/
/// folder and the .png extension.
/// </summary>
[System.Xml.Serialization.XmlTypeAttribute("Collectible")]
[ProtoContract()]
public class XmlAppCollectibleAchievement
{
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(1)]
    public string Icon;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(2)]
    public string Id;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(3)]
    public int Weather;
}
#pragma warning restore 1591

#pragma warning disable 1591

/// <summary>
/// Found by TriggeredAchievementRecord ids; its Icon becomes Gui/Textures/&lt;Icon&gt;.png in
/// NotificationPopup.
/// </summary>
[System.Xml.Serialization.XmlTypeAttribute("Triggered")]
[ProtoContract()]
public class XmlAppTriggeredAchievement
{
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(1)]
    public string Icon;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(2)]
    public string Id;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(3)]
    public int Rating;
}
#pragma warning restore 1591

#pragma warning disable 1591

/// <summary>
/// Returned by GetTournament for track entries in NotificationPopup, which reads only Icon from it.
/// </summary>
[System.Xml.Serialization.XmlTypeAttribute("Tournament")]
[ProtoContract()]
public class XmlAppTournamentAchievement
{
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(1)]
    public string Icon;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(2)]
    public string Id;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(3)]
    public int Ranking;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(4)]
    public int Rating;
}
#pragma warning restore 1591

#pragma warning disable 1591

/// <summary>
/// Levels and Tracks have no lookup helper in this section.
/// </summary>
[System.Xml.Serialization.XmlTypeAttribute("Level")]
[ProtoContract()]
public class XmlAppAchievementLevel
{
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(1)]
    public string Icon;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(2)]
    public string Id;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(3)]
    public int Index;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(4)]
    public int Rating;
}
#pragma warning restore 1591

#pragma warning disable 1591

[System.Xml.Serialization.XmlTypeAttribute("Track")]
[ProtoContract()]
public class XmlAppAchievementTrack
{
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(1)]
    public string Name;
}
#pragma warning restore 1591
