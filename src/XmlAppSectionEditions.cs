/*
 * Declares the editions section and its entries. Each edition carries culture data, locations, a
 * track activation container and a comma-separated list of track names. GetTracks turns that list
 * into XmlAppTrack objects from the tracks section on first use and caches them, and GetTrack
 * searches that cache. For each name, the parser picks a version that has no GameId or matches the
 * streaming config's GameId, and marks it premium or bonus from the game settings lists.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using App.Globals;
using Configuration;
using Geometry;
using LightmapTransfer;
using ProtoBuf;
using UnityEngine;

[System.Xml.Serialization.XmlTypeAttribute("AppSectionEditions")]
[ProtoContract(Name="4")]
public class XmlAppSectionEditions : XmlSection
{
    [System.Xml.Serialization.XmlArrayAttribute()]
	[ProtoMemberAttribute(1, IsRequired = true)]
	public XmlAppEdition [] Editions = new XmlAppEdition[0];

	public XmlAppEdition GetEdition (string editionId)
	{
		return Editions.Where(k => k.Id.Equals(editionId)).FirstOrDefault<XmlAppEdition>();
	}
}

#pragma warning restore 1591
#pragma warning disable 1591

[System.Xml.Serialization.XmlTypeAttribute("Location")]
[ProtoContract()]
public class XmlAppLocation
{
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(1)]
    public string Flag;
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(2)]
    public int Id;
}

#pragma warning restore 1591

#pragma warning disable 1591

[System.Xml.Serialization.XmlTypeAttribute("Edition")]
[ProtoContract()]
public class XmlAppEdition
{
    [System.Xml.Serialization.XmlAttributeAttribute()]
	[ProtoMemberAttribute(1)]
	public int Country;
	
    [System.Xml.Serialization.XmlAttributeAttribute()]
	[ProtoMemberAttribute(2)]
	public string Culture;
	
    [System.Xml.Serialization.XmlAttributeAttribute()]
	[ProtoMemberAttribute(3)]
	public string Flag = string.Empty;
	
    [System.Xml.Serialization.XmlAttributeAttribute()]
	[ProtoMemberAttribute(4)]
	public string Id;
	
    [System.Xml.Serialization.XmlArrayItemAttribute("Language")]
    [System.Xml.Serialization.XmlArrayAttribute()]
	[ProtoMemberAttribute(5)]
	public string [] Languages;
	
	[ProtoMemberAttribute(6)]
	public XmlAppLocation [] Locations = new XmlAppLocation[0];

    /// <summary>
    /// Default container that XmlUserConfig.TrackActivation adopts when the user has none stored.
    /// </summary>
    [ProtoMemberAttribute(7)]
    public Magic.Game.Common.User.XmlTrackActivatorContainer TrackActivation;
	
    [System.Xml.Serialization.XmlAttributeAttribute()]
	[ProtoMemberAttribute(8)]
	public string Tracks;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    [ProtoMemberAttribute(9)]
    public bool Facebook;
    
    public bool IsFacebookEnabled()
    {
        // In the macOS editor the flag also requires debug mode; on any other platform it is the
        // Facebook field alone.
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            return this.Facebook && Global.IsDebugEnabled();
        }
        else
        {
            return this.Facebook;
        }
    }

    public string GetLocationFlag(int id)
    {
        // Returns the flag of the first location with the id, or an empty string when none match.
        foreach (XmlAppLocation location in Locations.Where(p => (p.Id == id)))
        {
            return location.Flag;
        }

        return string.Empty;
    }
    
    protected List<XmlAppTrack> CachedTracks = null;

    /// <summary>
    /// Fills the cache through GetTracks on first call; returns null for an unknown name.
    /// </summary>
    public XmlAppTrack GetTrack(string trackName)
    {
        if (CachedTracks == null) {
            CachedTracks = GetTracks();
        }

        return CachedTracks.FirstOrDefault(k => k.Name.Equals(trackName));
    }

    protected bool TryParseTracks(String tracks, ref List<XmlAppTrack> result)
    {
        // Creates the list when it is null, so the caller's ref variable is non-null even when
        // false is returned.
        if (result == null)
            result = new List<XmlAppTrack>();
        if (!string.IsNullOrEmpty (tracks)) {
            // find track xml & xecond GameId if available
            XmlAppSectionTracks xmlAppTracks = AppConfig.GetSection<XmlAppSectionTracks>();
            string secondGameId = ServiceLocator.Get<AssetStreaming.AppConfig>().GameId;

            XmlGameSettings gameSettings = (XmlGameSettings)(ServiceLocator.Get<TrackCatalog>().Settings);
            // Entries are compared as split, without trimming, against the trimmed names taken
            // from Tracks.
            string[] premiumTrackFilter = gameSettings.PremiumTracks.Split(new char[] { ',' });
            string[] bonusTrackFilter = gameSettings.BonusTracks.Split(new char[] { ',' });

            foreach (string trackname in tracks.Split(new char[] { ',' }))
            {
                //look up track in both game editions
                string currentTrackName = trackname.Trim();
                // Keeps entries with this name that belong to no game or to this GameId.
                List<XmlAppTrack> trackVersions = xmlAppTracks.Tracks
                    .Where(k => (k.Name == currentTrackName) && ((string.IsNullOrEmpty(k.GameId)) || (k.GameId == secondGameId)))
                    .ToList();
                
                int trackIdx = 0;
                // Stops at the first version that has a GameId, or at the last one; [no GameId,
                // this GameId] picks index 1, a single match picks 0, and no match leaves 0, which
                // the check below skips.
                for (; (trackIdx < trackVersions.Count - 1) && (string.IsNullOrEmpty (trackVersions[trackIdx].GameId)); ++trackIdx); // either non-duplicate or gameId != null
                
                if (trackIdx < trackVersions.Count) {
                    XmlAppTrack track = trackVersions[trackIdx];
                    track.IsPremium = premiumTrackFilter.Contains(currentTrackName);
                    track.IsBonus = bonusTrackFilter.Contains(currentTrackName);
                    result.Add(track);
                }
            }
            return true;
        }

        return false;
    }

    public virtual List<XmlAppTrack> GetTracks()
    {
        if (CachedTracks != null)
            return CachedTracks;

        // An empty Tracks string logs an error and caches an empty list, so the error appears only
        // once per edition object.
        if (!TryParseTracks(Tracks, ref CachedTracks)) {
            Global.LogErrorMessage("No tracks configured in Editions.xml", null);
        }

        return CachedTracks;
    }
}

#pragma warning restore 1591
