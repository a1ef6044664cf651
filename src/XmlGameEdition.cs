/*
 * Edition settings that can replace the base track list with a parallel track list. The user
 * config chooses which list is used. The parallel list is parsed from the ParallelTracks string on
 * first request and cached.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using App.Flow;
using LightmapTransfer;
using ProtoBuf;

[XmlType("GameEdition"), ProtoContract]
[XmlDynamicType]
public class XmlGameEdition : XmlAppEdition
{
	public override List<XmlAppTrack> GetTracks()
	{
		XmlGameUserConfig xmlGameUserConfig = ServiceLocator.Get<UserConfigSection>().GetConfig() as XmlGameUserConfig;
		// Falls back to the base list when the config is missing, is not an XmlGameUserConfig, or
		// has parallel tracks turned off.
		if (xmlGameUserConfig != null && xmlGameUserConfig.TrackTypeIsParallel)
		{
			// The cache is never cleared here. Once it is filled, later changes to ParallelTracks
			// are not seen.
			if (this.ParallelTrackCache != null)
			{
				return this.ParallelTrackCache;
			}
			this.TryParseTracks(this.ParallelTracks, ref this.ParallelTrackCache);
			return this.ParallelTrackCache;
		}
		else
		{
			return base.GetTracks();
		}
	}

	/// <summary>
	/// Searches the raw string with Contains, so any name that is a substring of the stored text
	/// matches, not just whole entries.
	/// </summary>
	public bool IsParallelTrack(string trackName)
	{
		return this.ParallelTracks != null && this.ParallelTracks.Contains(trackName);
	}

	[ProtoMember(1)]
	public XmlGameDressConfiguration DressConfiguration;

	[ProtoMember(2)]
	public bool DressCustomization;

	[ProtoMember(3)]
	[XmlAttribute]
	public string ParallelTracks;

	[ProtoMember(4)]
	public bool InAppBilling;

	[ProtoMember(5)]
	public bool NewsFeed;

	protected List<XmlAppTrack> ParallelTrackCache;
}
