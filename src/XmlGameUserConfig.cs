/*
 * Per-user game settings saved with explicit protobuf numbers 1 to 26, declared out of numeric
 * order. The config also builds tracking parameters from the current race selection. Some fields
 * start with non-zero defaults, for example PtCreateSelectedTrackId at -1 and Enabled in
 * RatingDialog at true.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using App.Requests;
using Magic.Game.Common.User;
using ProtoBuf;

[ProtoContract(Name = "d")]
[XmlType("GameUserConfig")]
public class XmlGameUserConfig : XmlUserConfig
{
	[ProtoContract]
	public class RatingDialog
	{
		[ProtoMember(1)]
		public int AppStarts;

		[ProtoMember(2)]
		public int BestTimes;

		[ProtoMember(3)]
		public bool Enabled = true;

		[ProtoMember(4)]
		public int Later;

		[ProtoMember(5)]
		public long TimestampTicks;
	}

	/// <summary>
	/// Produces five fixed keys. Weather and RaceType are cast to their enums, so a value with a
	/// named member gives that name, and any other value gives its number as text. TournamentId
	/// becomes decimal text through concatenation with the empty string. A null TrackName is stored
	/// as a null value.
	/// </summary>
	public Dictionary<string, string> GetTrackingParameters()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("track", this.TrackName);
		dictionary.Add("weather", ((Weather)this.Weather).ToString());
		dictionary.Add("mode", this.GameMode.ToString());
		dictionary.Add("racetype", ((RaceType)this.RaceType).ToString());
		dictionary.Add("tournament", string.Empty + this.TournamentId);
		return dictionary;
	}

	[ProtoMember(1)]
	public bool AcceptedLicense;

	[ProtoMember(2)]
	public string Edition;

	[ProtoMember(3)]
	public bool FirstPerson;

	[ProtoMember(20)]
	public string FriendDuelNick;

	[ProtoMember(4)]
	public string GhostMode;

	[ProtoMember(5)]
	public string GhostParam;

	[ProtoMember(6)]
	public string LastActivatedTrack;

	[ProtoMember(7)]
	public string LastLoadingHint;

	[ProtoMember(8)]
	public bool LocationChosen;

	[ProtoMember(9)]
	public int MainMenuVisits;

	/// <summary>
	/// Filled by the list initializer, while MultiGhost is a separate bool stored under number 16.
	/// </summary>
	[ProtoMember(19)]
	public List<XmlReplayGhost> MultiGhosts = new List<XmlReplayGhost>();

	[ProtoMember(16)]
	public bool MultiGhost;

	[ProtoMember(17)]
	public bool MultiModeManual;

	[ProtoMember(23)]
	public GameMode PtCreateSelectedMode = GameMode.DEFAULT;

	[ProtoMember(22)]
	public int PtCreateSelectedTrackId = -1;

	[ProtoMember(24)]
	public CreatePrivateTournamentRequest.Duration PtCreateSeletedDuration = CreatePrivateTournamentRequest.Duration.Minutes15;

	/// <summary>
	/// No initializer, so it starts as DateTime's default value until set or loaded.
	/// </summary>
	[ProtoMember(21)]
	public DateTime PtCreateStartTime;

	[ProtoMember(13)]
	public RatingDialog RateDialog = new RatingDialog();

	[ProtoMember(10)]
	public List<string> SeenLoadingHints = new List<string>();

	[ProtoMember(11)]
	public bool ShowControlHint;

	[ProtoMember(12)]
	public bool ShowGhost;

	[ProtoMember(25)]
	public float TotalRaceTime;

	[ProtoMember(26)]
	public bool TrackTypeIsParallel;

	/// <summary>
	/// The fallback source that GetTrainingGhostForRacing searches when the chosen profile has no
	/// matching ghost.
	/// </summary>
	[ProtoMember(14)]
	public List<XmlGameOfflineProfile.GhostDataPair> TrainerGhosts = new List<XmlGameOfflineProfile.GhostDataPair>();

	[ProtoMember(18)]
	public string TrainingGhostNick;

	[ProtoMember(15)]
	public bool Vibration;
}
