/*
 * Defines XML track activation entries. Each entry holds a time window in milliseconds since the
 * Unix epoch, exposed as local DateTime values, and an enabled flag that a runtime flag can force
 * on.
 */
using System;
using System.Xml.Serialization;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Reader;
using ProtoBuf;
using UnityEngine;
using Configuration;
using App.Globals;
using LightmapTransfer;
using App.Flow;

public class XmlTrackActivatorEntry
{
	public bool Enabled;
	public long EndTime;
	public int Id;
	public bool IsQualifier;
	public int QualificationThreshold;
	public int RaceClass;
	public long StartTime;
	public int TrackId;
	public int WeatherId;
	/// <summary>
	/// Unspecified kind, which ToLocalTime treats as UTC; an EndTime of 86400000 adds exactly one
	/// day to the epoch.
	/// </summary>
	private DateTime UtcTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
	
	[XmlIgnore]
	public DateTime LocalEndDate
	{
		get
		{
			return UtcTime.AddMilliseconds((double) EndTime).ToLocalTime();
		}
	}
	
	[XmlIgnore]
	public DateTime LocalStartDate
	{
		get
		{
			return UtcTime.AddMilliseconds((double) StartTime).ToLocalTime();
		}
	}
	
	public bool IsEnabled
	{
		get
		{
			if (Global.IsRuntimeFlagEnabled(AdConfig.UnlockAllTracks)) {
				return true;
			}
			
			return Enabled;
		}
	}
}

public class XmlTrackActivator
{
	[XmlArray]
	public XmlTrackActivatorEntry[] Tracks;
}
