/*
 * Holds one skier's race record as a protobuf contract on top of RaceData: a list of rounds, a
 * copy of the ski settings, the game mode stored as an int and a platform device code. The full
 * constructor takes a copy of the settings, derives the device code from the build target and
 * stores the mode. The query methods walk Rounds: score, time and distance are summed, while jump
 * distance and top speed take the maximum only when DataType2 is positive. Serialize and TryParse
 * both go through the base class string serialization.
 */
using App.Globals;
using App.Registration;
using Magic.Game.Common.User;
using ProtoBuf;
using System.Collections.Generic;

namespace App.Controls
{
	[ProtoContract]
	public class RaceGameData : RaceData
	{
		public RaceGameData()
		{
		}

		/// <summary>
		/// Device codes follow the DeviceTypes order: iPhone gives 1, Android gives 2, and PS3,
		/// XBOX360 and any other target give 0.
		/// </summary>
		public RaceGameData(RaceData.DataType dataType, int playerId, RaceEntryInfo skierProperties, SkierAppearance profile, SkiSettings settings, GameMode gameMode) : base(dataType, playerId, skierProperties, profile)
		{
			// SetSettings stores a copy, so later changes to the caller's settings object do not
			// reach this record.
			this.SetSettings(settings);
			switch (Global.BuildTarget)
			{
			case MagicBuildTarget.iPhone:
				this.DeviceType = 1;
				break;
			case MagicBuildTarget.Android:
				this.DeviceType = 2;
				break;
			case MagicBuildTarget.PS3:
			case MagicBuildTarget.XBOX360:
			default:
				this.DeviceType = 0;
				break;
			}
			this.gameMode = (int)gameMode;
		}

		public RaceRound GetCurrentRound()
		{
			// An empty Rounds list is reported through Global.Fail and yields null; otherwise
			// CurrentRoundIndex must be a valid index, or the list indexer throws.
			if (this.Rounds.Count == 0)
			{
				Global.Fail(string.Empty);
				return null;
			}
			return this.Rounds[this.CurrentRoundIndex];
		}

		public GameMode GetGameMode()
		{
			return (GameMode)this.gameMode;
		}

		public SkiSettings GetSettings()
		{
			return this.settings;
		}

		public void SetSettings(SkiSettings value)
		{
			this.settings = new SkiSettings(value);
		}

		public override string Serialize()
		{
			string text = base.Serialize();
			// Size is the string length divided by 1024, so a 2048-character string logs 2kB.
			Global.LogCategoryMessage(LogCat.PHYSICS, "RaceGameData size=" + (float)text.Length / 1024f + "kB", null);
			return text;
		}

		public override string ToString()
		{
			string text = base.ToString();
			foreach (RaceRound current in this.Rounds)
			{
				text += current.ToString();
			}
			return text;
		}

		public static bool TryParse(string data, out RaceGameData dest)
		{
			// A null result from the base deserializer is the only failure signal, and dest is
			// null in that case.
			dest = RaceData.DeserializeFromString<RaceGameData>(data);
			return dest != null;
		}

		public int GetTotalScore()
		{
			int num = 0;
			foreach (RaceRound current in this.Rounds)
			{
				num += current.Score;
			}
			return num;
		}

		public int GetTotalTime()
		{
			int num = 0;
			foreach (RaceRound current in this.Rounds)
			{
				num += current.FinalTime;
			}
			return num;
		}

		public int GetMaxJumpDistance()
		{
			// When DataType2 is zero or negative the result is 0 whatever the rounds hold; the
			// running maximum also starts at 0, so negative round values never win.
			if (this.DataType2 <= 0)
			{
				return 0;
			}
			int num = 0;
			foreach (RaceRound current in this.Rounds)
			{
				if (num < current.GetMaxJumpDistance())
				{
					num = current.GetMaxJumpDistance();
				}
			}
			return num;
		}

		public int GetTopSpeed()
		{
			if (this.DataType2 <= 0)
			{
				return 0;
			}
			int num = 0;
			foreach (RaceRound current in this.Rounds)
			{
				if (num < current.GetTopSpeed())
				{
					num = current.GetTopSpeed();
				}
			}
			return num;
		}

		public int GetTotalDistance()
		{
			int num = 0;
			foreach (RaceRound current in this.Rounds)
			{
				num += current.Distance;
			}
			return num;
		}

		public bool AllRoundsFinished()
		{
			// A round counts as finished only when FinalTime is positive; an empty Rounds list
			// returns true.
			foreach (RaceRound current in this.Rounds)
			{
				if (current.FinalTime <= 0)
				{
					return false;
				}
			}
			return true;
		}

		[ProtoMember(2)]
		public int DeviceType;

		/// <summary>
		/// This field has no ProtoMember tag, so protobuf serialization does not carry it.
		/// </summary>
		public int CurrentRoundIndex;

		[ProtoMember(3)]
		private int gameMode;

		[ProtoMember(1)]
		public List<RaceRound> Rounds = new List<RaceRound>();

		/// <summary>
		/// GetSettings returns this stored object itself, so changes made through it alter the
		/// record.
		/// </summary>
		[ProtoMember(4)]
		private SkiSettings settings;

		public enum DeviceTypes
		{
			DEFAULT,
			IPHONE,
			ANDROID
		}
	}
}
