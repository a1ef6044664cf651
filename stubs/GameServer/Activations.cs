// Stand-in of the game server's competition calendar: the track activations it hands out (the game's activetracks.xml).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GameServerStandIn
{
	/// <summary>A track activation: a qualification (IsQualifier) or the tournament it opens, on a track in a race class.</summary>
	public class Activation
	{
		public int Id;
		public int TrackId;
		public int RaceClass;
		public bool IsQualifier;
		public int QualificationThreshold;
		public int Weather;
		public long StartTime;
		public long EndTime;
		public bool IsActive;
	}

	public partial class GameServer
	{
		/// <summary>The activations of the competition calendar (empty until LoadActivations).</summary>
		public readonly List<Activation> Activations = new List<Activation>();

		/// <summary>
		/// Reads the calendar's activations from the game's data folder (Resources/activetracks.xml); an activation is
		/// active while it is enabled and its start and end times (ms since 1970) hold now.
		/// </summary>
		public void LoadActivations(string dataFolder)
		{
			string file = Path.Combine(dataFolder, "Resources", "activetracks.xml");
			if (!File.Exists(file))
			{
				return;
			}
			long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			lock (sync)
			{
				foreach (XElement entry in XDocument.Load(file).Descendants("XmlTrackActivatorEntry"))
				{
					var activation = new Activation
					{
						Id = (int)entry.Element("Id"),
						TrackId = (int)entry.Element("TrackId"),
						RaceClass = (int)entry.Element("RaceClass"),
						IsQualifier = (bool)entry.Element("IsQualifier"),
						QualificationThreshold = (int)entry.Element("QualificationThreshold"),
						Weather = (int)entry.Element("WeatherId"),
						StartTime = (long)entry.Element("StartTime"),
						EndTime = (long)entry.Element("EndTime"),
					};
					activation.IsActive = (bool)entry.Element("Enabled") && activation.StartTime <= now && now <= activation.EndTime;
					Activations.Add(activation);
				}
			}
		}
	}
}
