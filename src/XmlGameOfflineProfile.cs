/*
 * Offline profile holding training ghosts keyed by track, weather and game mode, plus duel replays
 * and duel-related lists. Ghost methods look up an entry by that key and use only the first match.
 * GetTrainingGhostForRacing first tries the chosen profile's own ghost and falls back to the
 * trainer ghosts in the user config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using App.Flow;
using ClientFeatures;
using LightmapTransfer;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using ProtoBuf;

[XmlDynamicType]
[XmlType("GameOfflineProfile")]
[ProtoContract(Name = "l")]
public class XmlGameOfflineProfile : XmlOfflineProfile
{
	/// <summary>
	/// Returns the first entry whose track, weather and mode all equal the arguments, or null when
	/// none do.
	/// </summary>
	public GhostDataPair GetTrainingGhost(string track, Weather weather, GameMode gameMode)
	{
		return this.TrainingGhosts.FirstOrDefault((GhostDataPair k) => k.Track == track && k.Weather == weather && k.GameMode == gameMode);
	}

	/// <summary>
	/// Chooses the profile by the config's TrainingGhostNick, or by the current player's nickname
	/// when that nick is null or empty. Uses that profile's matching ghost if it has one; otherwise
	/// returns the config's trainer ghost with isTrainer true.
	/// </summary>
	public static GhostDataPair GetTrainingGhostForRacing(string track, Weather weather, GameMode gameMode, out bool isTrainer)
	{
		isTrainer = false;
		XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)ServiceLocator.Get<UserConfigSection>().GetConfig();
		string trainingGhostNick = xmlGameUserConfig.TrainingGhostNick;
		if (string.IsNullOrEmpty(trainingGhostNick))
		{
			trainingGhostNick = ServiceLocator.Get<OfflineProfileService>().GetPlayerProfile().Nickname;
		}
		// Takes the first profile whose nickname equals the chosen nick exactly, using a
		// case-sensitive string.Equals.
		XmlOfflineProfile xmlOfflineProfile = ServiceLocator.Get<OfflineProfileService>().GetConfig().ProfilList.FirstOrDefault((XmlOfflineProfile k) => k.Nickname.Equals(trainingGhostNick));
		if (xmlOfflineProfile != null)
		{
			XmlGameOfflineProfile xmlGameOfflineProfile = xmlOfflineProfile as XmlGameOfflineProfile;
			if (xmlGameOfflineProfile != null)
			{
				GhostDataPair trainingGhost = xmlGameOfflineProfile.GetTrainingGhost(track, weather, gameMode);
				if (trainingGhost != null)
				{
					return trainingGhost;
				}
			}
		}
		// isTrainer becomes true even when no trainer ghost matches either, so a caller can get
		// null together with isTrainer true.
		GhostDataPair result = xmlGameUserConfig.TrainerGhosts.FirstOrDefault((GhostDataPair k) => k.Track == track && k.Weather == weather && k.GameMode == gameMode);
		isTrainer = true;
		return result;
	}

	/// <summary>
	/// Removes only the first matching entry; any duplicates with the same key remain.
	/// </summary>
	public void RemoveTrainingGhost(string track, Weather weather, GameMode gameMode)
	{
		GhostDataPair ghostDataPair = this.TrainingGhosts.FirstOrDefault((GhostDataPair k) => k.Track == track && k.Weather == weather && k.GameMode == gameMode);
		if (ghostDataPair != null)
		{
			this.TrainingGhosts.Remove(ghostDataPair);
		}
	}

	/// <summary>
	/// A matching entry keeps its identity and only takes pair's Data and Time, so references to it
	/// see the update. pair itself is stored only when nothing matches.
	/// </summary>
	public void SetTrainingGhost(GhostDataPair pair)
	{
		GhostDataPair ghostDataPair = this.TrainingGhosts.FirstOrDefault((GhostDataPair k) => k.Track == pair.Track && k.Weather == pair.Weather && k.GameMode == pair.GameMode);
		if (ghostDataPair != null)
		{
			ghostDataPair.Data = pair.Data;
			ghostDataPair.Time = pair.Time;
		}
		else
		{
			this.TrainingGhosts.Add(pair);
		}
	}

	[ProtoMember(1)]
	[XmlArray]
	public List<XmlGameOfflineProfile.GhostDataPair> TrainingGhosts = new List<GhostDataPair>();

	[ProtoMember(2)]
	[XmlArray]
	public List<DuelReplay> DuelReplays = new List<DuelReplay>();

	[ProtoMember(3)]
	[XmlArray]
	public List<string> DuelNicks = new List<string>();

	[ProtoMember(4)]
	[XmlArray]
	public List<int> IgnoredFriendDuels = new List<int>();

	/// <summary>
	/// Field numbers run 1 to 5 but are declared out of order; the protobuf layout follows the
	/// numbers.
	/// </summary>
	[ProtoContract]
	public class GhostDataPair
	{
		[ProtoMember(4)]
		[XmlAttribute]
		public Weather Weather;

		[ProtoMember(2)]
		[XmlAttribute]
		public GameMode GameMode;

		[ProtoMember(3)]
		[XmlAttribute]
		public string Track;

		[XmlAttribute]
		[ProtoMember(5)]
		public int Time;

		[XmlAttribute]
		[ProtoMember(1)]
		public string Data;
	}
}
