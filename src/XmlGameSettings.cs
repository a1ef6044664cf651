using ProtoBuf;

using System.Xml.Serialization;

/// <summary>
/// The game's settings in a package: service ids, restricted countries, premium and bonus tracks, languages.
/// </summary>
[ProtoContract, XmlType("GameSettings")]
[XmlDynamicType]
public class XmlGameSettings : XmlGameSettingsBase
{
    [ProtoMember(1), XmlAttribute]
    public string FbAppId;

    [ProtoMember(2), XmlAttribute]
    public string AdMobId;

    [ProtoMember(3), XmlAttribute]
    public string FlurryId;

    [ProtoMember(4), XmlAttribute]
    public string HasOffersKey;

    [ProtoMember(5), XmlAttribute]
    public string HasOffersAdvertiserId;

    [ProtoMember(6), XmlAttribute]
    public string PushMessageId;

    /// <summary>Comma separated country codes</summary>
    [ProtoMember(7), XmlAttribute]
    public string RestrictedCountries;

    /// <summary>Comma separated track names</summary>
    [ProtoMember(8), XmlAttribute]
    public string PremiumTracks = string.Empty;

    /// <summary>Comma separated track names</summary>
    [ProtoMember(9), XmlAttribute]
    public string BonusTracks = string.Empty;

    [ProtoMember(10), XmlArray, XmlArrayItem("Language")]
    public string[] Languages;

    /// <summary>Where ProfileUploader sends a profile (Game.ProfileExchangeServer); empty keeps the game's own address.</summary>
    [ProtoMember(11), XmlAttribute]
    public string ProfileExchangeServer;
}
