/*
 * Holds a Speed, Stability and Jump point split for a single mode, course and weather combination.
 * The split is stored in the current profile's settings dictionary as "speed-stability-jump" under
 * a key formed by concatenating the mode, course and weather. The loading constructor parses the
 * stored entry, and falls back to a preset when there is no entry or the parsed values fail
 * validation. Validation requires all values to be non-negative, a total of at most 100 and the
 * same combination. Every preset totals exactly 100.
 */
using App.Flow;
using App.Globals;
using LightmapTransfer;
using Magic.Game.Common.User;
using ProtoBuf;
using System;

namespace App.Controls
{
	[ProtoContract]
	public class SkiSettings
	{
		public SkiSettings()
		{
		}

		/// <summary>
		/// Copies all seven fields; a null argument throws on the first member access.
		/// </summary>
		public SkiSettings(SkiSettings settings)
		{
			this.Mode = settings.Mode;
			this.Course = settings.Course;
			this.Weather = settings.Weather;
			this.Speed = settings.Speed;
			this.Stability = settings.Stability;
			this.Jump = settings.Jump;
			this.Revision = settings.Revision;
		}

		public SkiSettings(GameMode gameMode, string trackName, Weather weather)
		{
			this.Mode = gameMode;
			this.Course = trackName;
			this.Weather = weather;
			XmlDictionary<string> settings = ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Settings;
			string text;
			// Mode, course and weather are joined with no separator, and the same key is built
			// again in Save.
			string str = string.Concat(new object[]
			{
				gameMode,
				trackName,
				weather
			});
			if (settings.TryGetValue(str, out text))
			{
				string[] array = text.Split(new char[]
				{
					'-'
				});
				// Any other number of parts leaves the fields as they were before the split; a
				// part that fails to parse gets a value that HasValidValues rejects whenever it is
				// negative.
				if (array.Length == 3)
				{
					this.Speed = Global.ParseIntOrDefault(array[0], -1, 10);
					this.Stability = Global.ParseIntOrDefault(array[1], -1, 10);
					this.Jump = Global.ParseIntOrDefault(array[2], -1, 10);
				}
				// For example, "70-15-15" totals 100 and is kept, while "60-30-20" totals 110 and
				// falls back to the defaults.
				if (!this.IsValidFor(this.Mode, this.Course, this.Weather))
				{
					Global.LogCategory(LogCat.PHYSICS, "ski settings not valid, resetting to default");
					this.ApplyDefaults();
				}
				return;
			}
			this.ApplyDefaults();
		}

		public bool IsSpeedAboveThreshold()
		{
			// The comparison includes the threshold, so a Speed of exactly 50 counts.
			return (float)this.Speed >= 50f;
		}

		public bool IsSameAs(SkiSettings other)
		{
			// Revision does not take part in the comparison.
			return this.Mode == other.Mode && this.Course == other.Course && this.Weather == other.Weather && this.Speed == other.Speed && this.Stability == other.Stability && this.Jump == other.Jump;
		}

		public bool IsValidFor(GameMode gameMode, string track, Weather weather)
		{
			bool flag = gameMode == this.Mode && track == this.Course && weather == this.Weather;
			return this.HasValidValues() && flag;
		}

		public void ApplyDefaults()
		{
			// Extreme ice mode gets 25/75/0; every other mode gets the beginner split of 70/15/15.
			if (this.Mode == GameMode.MINIMODE_EXTREMEICE)
			{
				this.ApplyPreset(SkiSettings.Preset.MM_EXTREMEICE);
				return;
			}
			this.ApplyPreset(SkiSettings.Preset.BEGINNER);
		}

		public void Save()
		{
			XmlDictionary<string> settings = ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Settings;
			string key = string.Concat(new object[]
			{
				this.Mode,
				this.Course,
				this.Weather
			});
			string str = string.Concat(new object[]
			{
				this.Speed,
				"-",
				this.Stability,
				"-",
				this.Jump
			});
			// This overwrites any earlier entry for the same combination and then saves the whole
			// profile.
			settings[key] = str;
			ServiceLocator.Get<ProfileManager>().Save();
		}

		public void ApplyPreset(SkiSettings.Preset p)
		{
			SkiSettings.Preset preset = p;
			switch (preset)
			{
			case SkiSettings.Preset.ALLROUND:
				this.Speed = 33;
				this.Stability = 33;
				this.Jump = 34;
				return;
			case SkiSettings.Preset.BEGINNER:
				this.Speed = 70;
				this.Stability = 15;
				this.Jump = 15;
				return;
			case SkiSettings.Preset.CLASSIC:
				this.Speed = 35;
				this.Stability = 50;
				this.Jump = 15;
				return;
			case SkiSettings.Preset.EXTREME:
				this.Speed = 25;
				this.Stability = 15;
				this.Jump = 60;
				return;
			default:
				// The enum's five values are all handled, so the early return leaves the fields
				// unchanged only for an out-of-range value.
				if (preset != SkiSettings.Preset.MM_EXTREMEICE)
				{
					return;
				}
				this.Speed = 25;
				this.Stability = 75;
				this.Jump = 0;
				return;
			}
		}

		public int GetTotal()
		{
			return this.Speed + this.Stability + this.Jump;
		}

		private bool HasValidValues()
		{
			// Revision must be non-negative too, although the loading constructor never reads it
			// from the profile.
			bool result = this.Speed >= 0 && this.Stability >= 0 && this.Jump >= 0 && this.Revision >= 0;
			return result && this.GetTotal() <= 100;
		}

		[ProtoMember(7)]
		public int Revision;

		[ProtoMember(1)]
		public int Speed;

		[ProtoMember(6)]
		public GameMode Mode;

		[ProtoMember(2)]
		public int Stability;

		[ProtoMember(3)]
		public int Jump;

		[ProtoMember(4)]
		public string Course;

		[ProtoMember(5)]
		public Weather Weather;

		/// <summary>
		/// These constants hold the same numbers as the literals in ApplyPreset, so changing a
		/// preset means changing both.
		/// </summary>
		public const int ClassicJump = 15;

		public const int ExtremeSpeed = 25;

		public const int DefaultJump = 15;

		public const int ExtremeJump = 60;

		public const int IceSpeed = 25;

		public const int IceStability = 75;

		public const int IceJumpFloor = 0;

		public const int AllroundSpeed = 33;

		public const int AllroundStability = 33;

		public const int AllroundJump = 34;

		public const int BeginnerSpeed = 70;

		public const int BeginnerStability = 15;

		public const int BeginnerJump = 15;

		public const float SpeedThreshold = 50f;

		public const int ClassicSpeed = 35;

		public const int ClassicStability = 50;

		public enum Preset
		{
			BEGINNER,
			CLASSIC,
			EXTREME,
			ALLROUND,
			MM_EXTREMEICE
		}
	}
}
