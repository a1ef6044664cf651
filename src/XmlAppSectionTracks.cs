/*
 * Declares the tracks section, an array of XmlAppTrack entries that the editions section filters
 * by name and GameId. Also declares an air friction entry whose value is the element text and
 * whose position is an attribute.
 */
#pragma warning disable 1591

using System.Xml;
using System.Xml.Serialization;
using ProtoBuf;

[System.Xml.Serialization.XmlTypeAttribute("AppSectionTracks")]
[ProtoContract(Name="2")]
public class XmlAppSectionTracks : XmlSection
{
    [System.Xml.Serialization.XmlArrayAttribute()]
	[ProtoMemberAttribute(1)]
	public XmlAppTrack [] Tracks;
}

#pragma warning restore 1591

#pragma warning disable 1591

[System.Xml.Serialization.XmlTypeAttribute("Airfriction")]
[ProtoContract()]
public class XmlAppTrackAirfriction
{
    [System.Xml.Serialization.XmlTextAttribute()]
    [ProtoMemberAttribute(1)]
    public float Friction;
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(2)]
    public int Position;
}

#pragma warning restore 1591
