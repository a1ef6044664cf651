/*
 * Each class here wraps one named server command: the string passed to the ClientCommand base
 * constructor, and the parameters its own constructor adds with AddParameter. Results are read
 * back in ProcessResponse through HasError, GetResponseCount, GetResponseValue (by position) or
 * TryGetResponse (by numeric string key), and stored in public fields for the caller. Reply values
 * are mostly comma-separated tuples, some in parentheses. They are split by hand, matched with
 * Regex or walked with ListReader. Timestamps arrive as milliseconds since 1970-01-01 and become
 * local DateTime values. What ProcessResponse returns differs: some return true on success, and
 * some return HasError() itself.
 */
using App.Globals;
using App.Requests;
using Client.Network;
using Configuration;
using LightmapTransfer;
using Magic.Game.Common;
using User = Magic.Game.Common.User;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace App.Requests
{
	/// <summary>
	/// Sends getprivatetournaments with no parameters. Reply value 0 holds the start time in
	/// milliseconds and reply value 1 holds the list of tournament tuples.
	/// </summary>
	public class PrivateTournamentsRequest : ClientCommand
	{
		/// <summary>
		/// One participant, read by TournamentInfo.Parse from the decoded participant text.
		/// </summary>
		public class TournamentParticipant
		{
			public int Rank;

			public string Nick;
		}

		/// <summary>
		/// One private tournament, filled from a single tuple string by Parse.
		/// </summary>
		public class TournamentInfo
		{
			public int Capacity;

			public int Credit;

			public int Id;

			public string Name;

			public int Level;

			/// <summary>
			/// Local time, from the fifth field read as milliseconds since the Unix epoch.
			/// </summary>
			public DateTime Deadline;

			public List<TournamentParticipant> Participants = new List<TournamentParticipant>();

			/// <summary>
			/// Expects at least seven comma-separated fields, in this order: id, name, level,
			/// capacity, deadline in milliseconds, credit, and a Base64 participant list. With
			/// fewer fields it returns false. A field that is not numeric makes Convert.ToInt32 or
			/// long.Parse throw instead of returning false. Participants are appended to the
			/// existing list.
			/// </summary>
			public bool Parse(string k)
			{
				// Drops the first and last characters when the string starts with '(', so
				// "(3,Cup,...)" becomes "3,Cup,...".
				if (k[0] == '(' && k.Length >= 2)
				{
					k = k.Substring(1, k.Length - 2);
				}
				string[] array = k.Split(',');
				if (array.Length >= 7)
				{
					Id = Convert.ToInt32(array[0]);
					Name = array[1];
					Level = Convert.ToInt32(array[2]);
					Capacity = Convert.ToInt32(array[3]);
					long num = long.Parse(array[4]);
					// The DateTime built here has Unspecified kind, so ToLocalTime treats it as
					// UTC. For example, 86400000 ms is 1970-01-02 00:00 UTC, which is then shifted
					// to local time.
					DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
					Deadline = dateTime.AddMilliseconds(num).ToLocalTime();
					Credit = Convert.ToInt32(array[5]);
					// The seventh field is Base64 over UTF-8 text that holds the participant
					// tuples. That text is scanned by hand below rather than split.
					byte[] bytes = Convert.FromBase64String(array[6]);
					string text = Encoding.UTF8.GetString(bytes);
					// Text shorter than two characters adds no participants, but the method still
					// succeeds. Both branches return true.
					if (text.Length >= 2)
					{
						// Starts at index 2 to skip the two leading brackets. Trace for
						// "((1,Ann),(2,Bob))", length 17: rank "1" at 2, i becomes 4; nick "Ann",
						// i becomes 4+3+3=10, which skips "),(" ; rank "2", i becomes 12; nick
						// "Bob", i becomes 18. The loop stops because 18 is not below 14.
						int i = 2;
						while (i < text.Length - 3)
						{
							string text2 = ReadUntil(text, i, ',');
							i += text2.Length + 1;
							string nick = ReadUntil(text, i, ')');
							i += nick.Length + 3;
							TournamentParticipant item = new TournamentParticipant
							{
								Rank = Convert.ToInt32(text2),
								Nick = nick
							};
							Participants.Add(item);
						}
						return true;
					}
					return true;
				}
				return false;
			}

			/// <summary>
			/// Returns the text from index l up to, but not including, the next m at or after l. If
			/// m never appears, it returns the rest of the string.
			/// </summary>
			private string ReadUntil(string k, int l, char m)
			{
				int num = k.IndexOf(m, l);
				if (num != -1)
				{
					return k.Substring(l, num - l);
				}
				return k.Substring(l);
			}
		}

		/// <summary>
		/// Stays at its default unless reply value 0 is a positive millisecond count.
		/// </summary>
		public DateTime StartTime;

		public List<TournamentInfo> Tournaments = new List<TournamentInfo>();

		public PrivateTournamentsRequest(ServiceLocator k)
			: base(k, "getprivatetournaments")
		{
		}

		/// <summary>
		/// Returns true only when there are at least two reply values and every tournament tuple
		/// parses. With a single value it can set StartTime and still return false. If a tuple
		/// fails to parse, it returns false with the tournaments read so far already added.
		/// </summary>
		public override bool ProcessResponse()
		{
			if (!HasError())
			{
				int num = GetResponseCount();
				if (num > 0)
				{
					string k2;
					GetResponseValue(0, out k2);
					ListReader reader = new ListReader(ref k2);
					if (reader.MoveNext())
					{
						string text = reader.ReadString();
						long num2 = long.Parse(text);
						// A zero or negative count leaves StartTime unchanged.
						if (num2 > 0)
						{
							DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
							StartTime = dateTime.AddMilliseconds(num2).ToLocalTime();
						}
					}
				}
				if (num > 1)
				{
					// Cleared so that processing again does not append duplicates to the list.
					Tournaments.Clear();
					string k3;
					GetResponseValue(1, out k3);
					ListReader reader2 = new ListReader(ref k3);
					while (reader2.MoveNext())
					{
						string k4 = reader2.ReadString();
						TournamentInfo tournament = new TournamentInfo();
						bool num3 = tournament.Parse(k4);
						if (!num3)
						{
							return false;
						}
						Tournaments.Add(tournament);
					}
					return true;
				}
			}
			return false;
		}
	}
}
namespace App.Requests
{
	/// <summary>
	/// Reads server properties and decodes their Base64 UTF-8 values into a dictionary keyed by the
	/// Property enum. It passes null as the service locator.
	/// </summary>
	public class PropertiesRequest : ClientCommand
	{
		public Dictionary<Property, string> Values = new Dictionary<Property, string>();

		/// <summary>
		/// This constructor adds no name parameter.
		/// </summary>
		public PropertiesRequest()
			: base(null, "getproperty")
		{
		}

		public PropertiesRequest(Property k)
			: base(null, "getproperty")
		{
			// Sends the enum name in lowercase, so Property.APPEARANCE is sent as "appearance".
			AddParameter("name", k.ToString().ToLower());
		}

		public override bool ProcessResponse()
		{
			// Cleared before the error check, so a failed reply leaves the dictionary empty.
			Values.Clear();
			if (!HasError())
			{
				for (int i = 0; i < GetResponseCount(); i++)
				{
					GetResponseValue(i, out string k);
					if (!string.IsNullOrEmpty(k))
					{
						// This is only an initial value for the ref argument. It is overwritten
						// when the name parses.
						Property Value = Property.APPEARANCE;
						// Matches a "(name,value)" pair: group 1 is word characters, and group 2
						// is everything up to the first ')'.
						Match match = Regex.Match(k, "\\((\\w+),([^\\)]+)\\)");
						// Skips the pair when either group is empty, when the value is the literal
						// text "null", or when the name is not a Property member, compared without
						// regard to case.
						if (match.Success && !string.IsNullOrEmpty(match.Groups[1].Value) && !string.IsNullOrEmpty(match.Groups[2].Value) && match.Groups[2].Value != "null" && Global.TryParseEnumIgnoreCase(match.Groups[1].Value, ref Value, true))
						{
							try
							{
								// If the same property comes twice, the later value replaces the
								// earlier one.
								Values[Value] = Encoding.UTF8.GetString(Convert.FromBase64String(match.Groups[2].Value));
							}
							catch (Exception)
							{
								Global.LogErrorMessage(Value.ToString() + ": got invalid property from the server", null);
							}
						}
					}
				}
				// Returns true whenever there is no error, even if no property was stored.
				return true;
			}
			return false;
		}
	}
}
namespace App.Requests
{
	/// <summary>
	/// Fills RankInfos from reply value "0", which holds a run of five-field tuples: id, rank,
	/// points, unlocked flag, active flag.
	/// </summary>
	public class RankInfoRequest : ClientCommand
	{
		public Dictionary<int, ProgressValue> RankInfos = new Dictionary<int, ProgressValue>();

		public RankInfoRequest(ServiceLocator k)
			: base(k, "getrankinfo")
		{
		}

		public override bool ProcessResponse()
		{
			if (!HasError())
			{
				TryGetResponse("0", out string k);
				// Each field may be empty or contain '-', '?' and digits. Every match becomes one
				// group collection.
				foreach (GroupCollection item in Enumerable.Cast<Match>(Regex.Matches(k, "\\(([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*)\\)")).Select((Match Match) => Match.Groups))
				{
					ProgressValue progress = new ProgressValue();
					// Every field is parsed with -1 passed as the fallback value.
					progress.Id = Global.ParseIntOrDefault(item[1].Value, -1, 10);
					// The reply rank is shifted up by one, so "0" becomes rank 1. An unparseable
					// rank falls back to -1 and becomes 0.
					progress.Rank = Global.ParseIntOrDefault(item[2].Value, -1, 10) + 1;
					progress.Points = Global.ParseIntOrDefault(item[3].Value, -1, 10);
					// Only a field equal to 1 counts as true, for both IsUnlocked and IsActive.
					progress.IsUnlocked = Global.ParseIntOrDefault(item[4].Value, -1, 10) == 1;
					progress.IsActive = Global.ParseIntOrDefault(item[5].Value, -1, 10) == 1;
					// Dictionary.Add throws ArgumentException on a repeated Id. That includes Ids
					// left from an earlier call, because RankInfos is not cleared here.
					RankInfos.Add(progress.Id, progress);
				}
				return true;
			}
			return false;
		}
	}
}
namespace App.Requests
{
	/// <summary>
	/// Reads the stored registration profile from reply keys "0" to "13" into the public fields
	/// below.
	/// </summary>
	public class RegisterDataRequest : ClientCommand
	{
		public string Street = string.Empty;

		public string Nick = string.Empty;

		public string CountryId = string.Empty;

		public string ZipCode = string.Empty;

		public string Language = string.Empty;

		public string InfoMode = string.Empty;

		public string Place = string.Empty;

		public DateTime Birthday = default(DateTime);

		public bool IsMale;

		public string StreetNumber = string.Empty;

		public string Email = string.Empty;

		public string Password = string.Empty;

		public string LocationId = string.Empty;

		public string ClientEdition = string.Empty;

		public RegisterDataRequest(ServiceLocator k)
			: base(k, "getregisterdata")
		{
		}

		public override bool ProcessResponse()
		{
			if (!HasError())
			{
				// Key "1" holds the gender flag and key "9" holds the birthday. Both go into
				// locals and are converted after all the reads.
				TryGetResponse("0", out Nick);
				TryGetResponse("1", out string k);
				TryGetResponse("2", out Email);
				TryGetResponse("3", out Password);
				TryGetResponse("4", out Street);
				TryGetResponse("5", out StreetNumber);
				TryGetResponse("6", out Place);
				TryGetResponse("7", out ZipCode);
				TryGetResponse("8", out CountryId);
				TryGetResponse("9", out string s);
				TryGetResponse("10", out Language);
				TryGetResponse("11", out InfoMode);
				TryGetResponse("12", out ClientEdition);
				TryGetResponse("13", out LocationId);
				// Any value other than "0" sets IsMale.
				IsMale = (k != "0");
				// Expects a date such as "1990-05-17". If parsing fails, TryParseExact sets
				// Birthday to DateTime.MinValue.
				DateTime.TryParseExact(s, "yyyy-MM-dd", new CultureInfo("de-DE"), DateTimeStyles.None, out Birthday);
				return true;
			}
			return false;
		}
	}
}
namespace App.Requests
{
	/// <summary>
	/// Reads the server clock from reply value 0, given in milliseconds since the Unix epoch.
	/// </summary>
	public class ServerTimeRequest : ClientCommand
	{
		public DateTime ServerTime = default(DateTime);

		public ServerTimeRequest(ServiceLocator k)
			: base(k, "getservertime")
		{
		}

		public override bool ProcessResponse()
		{
			if (!HasError())
			{
				// An empty reply counts as failure, even without an error.
				if (GetResponseCount() < 1)
				{
					return false;
				}
				GetResponseValue(0, out string k);
				// long.Parse throws if the value is not an integer.
				long num = long.Parse(k);
				DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
				ServerTime = dateTime.AddMilliseconds(num).ToLocalTime();
				return true;
			}
			return false;
		}
	}
}
namespace App.Requests
{
	/// <summary>
	/// Fetches games waiting to be checked, either for a track and weather or for a tournament, and
	/// parses each reply value into an UncheckedGame.
	/// </summary>
	public class UncheckedGamesRequest : ClientCommand
	{
		public class UncheckedGame
		{
			public int MaxRankingPos;

			public int Track;

			public int Weather;

			public int MinRankingPos;

			public string Nick;

			public string Comment;

			public int Credit;

			public bool IsChecked;

			/// <summary>
			/// Arguments in order: nick, track, weather, min ranking position, max ranking
			/// position, comment, credit. IsChecked always starts false.
			/// </summary>
			public UncheckedGame(string k, int l, int m, int n, int o, string p, int q)
			{
				Nick = k;
				Track = l;
				Weather = m;
				MinRankingPos = n;
				MaxRankingPos = o;
				Comment = p;
				Credit = q;
				IsChecked = false;
			}
		}

		public List<UncheckedGame> UncheckedGames = new List<UncheckedGame>();

		/// <summary>
		/// The fourth argument n is sent as maxrankingpos and the fifth, o, as minrankingpos.
		/// </summary>
		public UncheckedGamesRequest(ServiceLocator k, int l, int m, int n, int o, int p, int q, User.GameMode r = User.GameMode.DEFAULT)
			: base(k, "getuncheckedgames")
		{
			AddParameter("track", l);
			AddParameter("weather", m);
			AddParameter("minrankingpos", o);
			AddParameter("maxrankingpos", n);
			AddParameter("maxlevel", p);
			AddParameter("maxquantity", q);
			AddParameter("raceclass", (int)r);
		}

		/// <summary>
		/// Tournament form: m is sent as maxrankingpos, n as minrankingpos, o as maxlevel, p as
		/// maxquantity.
		/// </summary>
		public UncheckedGamesRequest(ServiceLocator k, int l, int m, int n, int o, int p)
			: base(k, "getuncheckedgames")
		{
			AddParameter("tournamentid", l);
			AddParameter("minrankingpos", n);
			AddParameter("maxrankingpos", m);
			AddParameter("maxlevel", o);
			AddParameter("maxquantity", p);
		}

		/// <summary>
		/// Clears the list first. Each reply value is split on commas, and values with fewer than
		/// five fields are skipped.
		/// </summary>
		public override bool ProcessResponse()
		{
			UncheckedGames.Clear();
			if (!HasError())
			{
				for (int i = 0; i < GetResponseCount(); i++)
				{
					GetResponseValue(i, out string k);
					string[] array = k.Split(',');
					if (array.Length >= 5)
					{
						UncheckedGame game = null;
						// With five or six fields the short form is read: nick, track, max
						// position, comment, credit. Weather and min position are set to -1, so
						// "Ann,3,10,hi,50" gives Track 3, MaxRankingPos 10, Credit 50. With seven
						// or more fields every value is taken by position. int.Parse throws on a
						// non-numeric field.
						game = ((array.Length < 7) ? new UncheckedGame(array[0], int.Parse(array[1]), -1, -1, int.Parse(array[2]), array[3], int.Parse(array[4])) : new UncheckedGame(array[0], int.Parse(array[1]), int.Parse(array[2]), int.Parse(array[3]), int.Parse(array[4]), array[5], int.Parse(array[6])));
						UncheckedGames.Add(game);
					}
				}
			}
			// Every path returns false, including the one that filled the list.
			return false;
		}
	}
}
namespace App.Requests
{
	/// <summary>
	/// Starts a game either for a track, weather and race class, or for a tournament. It reads back
	/// the balance and a time value.
	/// </summary>
	public class NewGameRequest : ClientCommand
	{
		public int Balance;

		public float Seconds;

		public NewGameRequest(ServiceLocator k, int l, int m, User.GameMode n = User.GameMode.DEFAULT)
			: base(k, "newgame")
		{
			AddParameter("track", l);
			AddParameter("weather", m);
			AddParameter("raceclass", (int)n);
		}

		/// <summary>
		/// m picks the parameter name: privatetournamentid when true, tournamentid when false.
		/// </summary>
		public NewGameRequest(ServiceLocator k, int l, bool m)
			: base(k, "newgame")
		{
			if (m)
			{
				AddParameter("privatetournamentid", l);
			}
			else
			{
				AddParameter("tournamentid", l);
			}
		}

		public override bool ProcessResponse()
		{
			if (!HasError())
			{
				TryGetResponse("0", out Balance);
				TryGetResponse("1", out int k);
				// The milliseconds are converted to seconds, so 90500 becomes 90.5f.
				Seconds = (float)k / 1000f;
				return true;
			}
			return false;
		}
	}
}
namespace App.Requests
{
	/// <summary>
	/// Searches players by pattern, either for a track, weather and race class or for a tournament,
	/// and parses ranking entries from reply value "0".
	/// </summary>
	public class PlayersQueryRequest : ClientCommand
	{
		public List<GetRankingCommand.RankingEntry> Players;

		public PlayersQueryRequest(ServiceLocator k, string l, int m, User.Weather n, User.GameMode o)
			: base(k, "queryplayers")
		{
			AddParameter("pattern", l);
			AddParameter("trackid", m);
			AddParameter("raceclass", (int)o);
			AddParameter("weatherid", (int)n);
		}

		public PlayersQueryRequest(ServiceLocator k, string l, int m)
			: base(k, "queryplayers")
		{
			AddParameter("pattern", l);
			AddParameter("tournamentid", m);
		}

		public override bool ProcessResponse()
		{
			// A new list is created on each call, so an error leaves an empty list rather than
			// null.
			Players = new List<GetRankingCommand.RankingEntry>();
			if (!HasError())
			{
				int num = GetResponseCount();
				// Needs at least two reply values, although only "0" is read. With fewer it
				// returns true and an empty list.
				if (num > 1)
				{
					string k;
					TryGetResponse("0", out k);
					// Wraps the value in one more pair of parentheses, so "a,b" becomes "(a,b)",
					// before ListReader walks it.
					k = "(" + k + ")";
					ListReader reader = new ListReader(ref k);
					while (reader.MoveNext())
					{
						string k2 = reader.ReadString();
						GetRankingCommand.RankingEntry entry = new GetRankingCommand.RankingEntry();
						bool flag = entry.ParseEntry(k2);
						if (!flag)
						{
							// One bad entry fails the whole reply, with the earlier entries
							// already added.
							return false;
						}
						Players.Add(entry);
					}
				}
				return true;
			}
			return false;
		}
	}
}
namespace App.Requests
{
	/// <summary>
	/// Input for RegisterRequest and SetRegisterDataRequest. The nullable fields let a value be
	/// left unset.
	/// </summary>
	public class RegistrationData
	{
		public string StreetNumber;

		public string Street;

		public string LastName;

		public string BirthDay;

		public string BirthMonth;

		public string BirthYear;

		public int? CountryId;

		public string ClientEdition;

		public string Email;

		public string Password;

		public string FacebookId;

		public string InfoMode;

		public bool? IsMale;

		public string Language;

		public int? LocationId;

		public string FirstName;

		public string Nick;

		public string OptionalFields;

		public string Place;

		public string ZipCode;

		public RegistrationData()
		{
		}

		/// <summary>
		/// Returns null if month or day is missing. Otherwise it rewrites BirthMonth and BirthDay
		/// in place as two-digit strings. A month that is not a number becomes "12" and a day that
		/// is not a number becomes "31", so year "1990", month "5", day "x" gives "1990-05-31". The
		/// year is not checked, and a null year leaves the result starting with "-". Calling it
		/// twice gives the same text.
		/// </summary>
		public string FormatBirthday()
		{
			if (BirthMonth == null || BirthDay == null)
			{
				return null;
			}
			BirthMonth = ((!int.TryParse(BirthMonth, out int result)) ? "12" : result.ToString("D2"));
			BirthDay = ((!int.TryParse(BirthDay, out result)) ? "31" : result.ToString("D2"));
			return string.Concat(new object[5]
			{
				BirthYear,
				"-",
				BirthMonth,
				"-",
				BirthDay
			});
		}
	}
}
namespace App.Requests
{
	/// <summary>
	/// Sends the whole RegistrationData together with device information, the device id and the
	/// installation id from Global.
	/// </summary>
	public class RegisterRequest : ClientCommand
	{
		public RegisterRequest(ServiceLocator k, RegistrationData l)
			: base(k, "register")
		{
			AddParameter("nick", l.Nick);
			AddParameter("pass", l.Password);
			AddParameter("fbid", l.FacebookId);
			AddParameter("email", l.Email);
			AddParameter("firstname", l.FirstName);
			AddParameter("lastname", l.LastName);
			// FormatBirthday also rewrites the month and day fields of the RegistrationData passed
			// in.
			AddParameter("birthday", l.FormatBirthday());
			AddParameter("fk_country", l.CountryId);
			AddParameter("street", l.Street);
			AddParameter("streetnumber", l.StreetNumber);
			AddParameter("place", l.Place);
			AddParameter("zipcode", l.ZipCode);
			AddParameter("male", l.IsMale);
			AddParameter("optional_fields", l.OptionalFields);
			AddParameter("location", l.LocationId);
			AddParameter("clientedition", l.ClientEdition);
			AddParameter("language", l.Language);
			AddParameter("hardwareinfo", Global.DialogState.GetDeviceInfo());
			AddParameter("devicehash", Global.DialogState.GetDeviceId());
			AddParameter("installationid", Global.InstallationId);
			AddParameter("infomode", l.InfoMode);
		}

		public override bool ProcessResponse()
		{
			// Returns HasError() unchanged, so true here means the reply carried an error.
			return HasError();
		}
	}
}
namespace App.Requests
{
	/// <summary>
	/// Sends a credit value, the achievements as a tuple list, and a hash over both.
	/// </summary>
	public class SendAchievementsRequest : ClientCommand
	{
		public SendAchievementsRequest(int k, Dictionary<int, int> l)
			: base(null, "sendachievements")
		{
			AddParameter("credit", k);
			// Builds "(key,value)" pairs joined by commas, so {3:1, 7:2} gives "(3,1),(7,2)", in
			// the dictionary's enumeration order. An empty dictionary gives an empty string.
			string text = string.Empty;
			using (Dictionary<int, int>.KeyCollection.Enumerator enumerator = l.Keys.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					int current = enumerator.Current;
					// Always succeeds, because the key comes from the dictionary's own key
					// collection.
					if (l.TryGetValue(current, out int value))
					{
						if (text.Length > 0)
						{
							text += ",";
						}
						text = text + "(" + current + "," + value + ")";
					}
				}
			}
			AddParameter("achievements", text);
			// The hash is computed over the same credit and the exact text sent above. Changing
			// the text format without matching the hash input would desynchronize them.
			AddParameter("ahash", HashUtility.Compute(k, text));
		}

		public override bool ProcessResponse()
		{
			if (!HasError())
			{
				return true;
			}
			return false;
		}
	}
}
namespace App.Requests
{
	/// <summary>
	/// Uploads a finished game's results and reads back a game id, extras, a note, sector times and
	/// checkpoints. Subclasses reuse it under other command names.
	/// </summary>
	public class SendGameRequest : ClientCommand
	{
		/// <summary>
		/// Every field is sent as its own parameter by SendResult.
		/// </summary>
		public struct GameResultData
		{
			public int Credit;

			public string Data;

			public int Efficiency;

			public int FpsCount;

			public int FpsSum;

			public int FpsSumSquared;

			public int Fuel;

			public int PhysCount;

			public int PhysSum;

			public int PhysSumSquared;

			public int Time;
		}

		public string Note;

		public string GameId;

		public List<string> Extras = new List<string>();

		public List<int> Checkpoints = new List<int>();

		public List<int> Sectors = new List<int>();

		public SendGameRequest(ServiceLocator k, GameResultData l)
			: base(k, "sendgame")
		{
			SendResult(l);
		}

		/// <summary>
		/// Lets a subclass send the same result parameters under its own command name.
		/// </summary>
		protected SendGameRequest(ServiceLocator k, string l, GameResultData m)
			: base(k, l)
		{
			SendResult(m);
		}

		/// <summary>
		/// Reads the reply by position. Value 0 is GameId and value 1 is the count k of extras that
		/// follow from index 2. After those come an optional note, sector list and checkpoint list,
		/// each read only if the index is still below the response count. For example, with 6
		/// values and k=2: extras at 2 and 3, note at 4, sectors at 5, no checkpoints.
		/// </summary>
		public override bool ProcessResponse()
		{
			if (!HasError())
			{
				int num = GetResponseCount();
				if (num > 1)
				{
					TryGetResponse("0", out GameId);
					TryGetResponse("1", out int k);
					int num2 = 2;
					for (int i = 0; i < k; i++)
					{
						GetResponseValue(num2++, out string text);
						// An empty extra is skipped but still uses up its index.
						if (text.Length > 0)
						{
							Extras.Add(text);
						}
					}
					if (num2 < num)
					{
						GetResponseValue(num2++, out string text2);
						if (text2.Length > 0)
						{
							Note = text2;
						}
					}
					if (num2 < num)
					{
						GetResponseValue(num2++, out string k3);
						// "(12,34)" is stripped to "12,34" and gives [12, 34]. Each field is
						// parsed with -1 as the fallback. "()" leaves one empty field, which is
						// also passed to ParseIntOrDefault.
						if (k3.Length > 1)
						{
							k3 = k3.Substring(1, k3.Length - 2);
							string[] array = k3.Split(',');
							foreach (string s in array)
							{
								Sectors.Add(Global.ParseIntOrDefault(s, -1, 10));
							}
						}
					}
					if (num2 < num)
					{
						GetResponseValue(num2, out string k4);
						if (k4.Length > 1)
						{
							k4 = k4.Substring(1, k4.Length - 2);
							string[] array2 = k4.Split(',');
							foreach (string s2 in array2)
							{
								Checkpoints.Add(Global.ParseIntOrDefault(s2, -1, 10));
							}
						}
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Adds each of the eleven GameResultData fields as a parameter. Both constructors call it
		/// from the base constructor path, before any subclass adds more parameters.
		/// </summary>
		protected void SendResult(GameResultData k)
		{
			AddParameter("credit", k.Credit);
			AddParameter("data", k.Data);
			AddParameter("time", k.Time);
			AddParameter("fuel", k.Fuel);
			AddParameter("efficiency", k.Efficiency);
			AddParameter("fps_sum", k.FpsSum);
			AddParameter("fps_sum2", k.FpsSumSquared);
			AddParameter("fps_count", k.FpsCount);
			AddParameter("phys_sum", k.PhysSum);
			AddParameter("phys_sum2", k.PhysSumSquared);
			AddParameter("phys_count", k.PhysCount);
		}
	}
}
namespace App.Commands
{
	/// <summary>
	/// Marks a game as checked, either within a tournament or for a track, weather and race class.
	/// It returns HasError() unchanged.
	/// </summary>
	public class SetCheckedGameRequest : ClientCommand
	{
		public SetCheckedGameRequest(ServiceLocator k, int l, string m, int n, string o, int p)
			: base(k, "setcheckedgame")
		{
			AddParameter("tournamentid", l);
			AddParameter("nick", m);
			AddParameter("level", n);
			AddParameter("comment", o);
			AddParameter("credit", p);
		}

		public SetCheckedGameRequest(ServiceLocator k, int l, int m, string n, int o, string p, int q, User.GameMode r = User.GameMode.DEFAULT)
			: base(k, "setcheckedgame")
		{
			AddParameter("track", l);
			AddParameter("weather", m);
			AddParameter("nick", n);
			AddParameter("level", o);
			AddParameter("comment", p);
			AddParameter("credit", q);
			AddParameter("raceclass", (int)r);
		}

		public override bool ProcessResponse()
		{
			return HasError();
		}
	}
}
namespace App.Commands
{
	/// <summary>
	/// Adds or removes a friend. The flag is stored in IsActive and sent as 1 or 0.
	/// </summary>
	public class SetFriendRequest : ClientCommand
	{
		public bool IsActive;

		public SetFriendRequest(ServiceLocator k, string l, bool m)
			: base(k, "setfriend")
		{
			IsActive = m;
			AddParameter("nick", l);
			AddParameter("active", (!m) ? 0 : 1);
		}

		public override bool ProcessResponse()
		{
			return HasError();
		}
	}
}
namespace App.Commands
{
	/// <summary>
	/// Sends one group membership action for a nick in a group.
	/// </summary>
	public class SetGroupPlayerRequest : ClientCommand
	{
		public enum GroupPlayerAction
		{
			Unknown = -1,
			Invite,
			Accept,
			Decline,
			Cancel,
			Remove,
			Immediate
		}

		public SetGroupPlayerRequest(ServiceLocator k, GroupPlayerAction l, int m, string n)
			: base(k, "setgroupplayer")
		{
			AddParameter("action", GetActionName(l));
			AddParameter("groupid", m);
			AddParameter("nick", n);
		}

		/// <summary>
		/// Unlike several siblings here, this returns true when there is no error.
		/// </summary>
		public override bool ProcessResponse()
		{
			return !HasError();
		}

		/// <summary>
		/// Maps each action to its lowercase name. Unknown and any other value map to null, which
		/// is then passed to AddParameter as the action.
		/// </summary>
		private string GetActionName(GroupPlayerAction k)
		{
			switch (k)
			{
			case GroupPlayerAction.Invite:
				return "invite";
			case GroupPlayerAction.Accept:
				return "accept";
			case GroupPlayerAction.Decline:
				return "decline";
			case GroupPlayerAction.Cancel:
				return "cancel";
			case GroupPlayerAction.Remove:
				return "remove";
			case GroupPlayerAction.Immediate:
				return "immediate";
			default:
				return null;
			}
		}
	}
}
namespace App.Commands
{
	/// <summary>
	/// Sends a location id with no service locator, and returns true when there is no error.
	/// </summary>
	public class SetLocationRequest : ClientCommand
	{
		public SetLocationRequest(int k)
			: base(null, "setlocation")
		{
			AddParameter("locationid", k);
		}

		public override bool ProcessResponse()
		{
			return !HasError();
		}
	}
}
namespace App.Commands
{
	/// <summary>
	/// Sends the same result parameters and parses the same reply as SendGameRequest, under its own
	/// command name. The base constructor has already added the result fields when
	/// privatetournamentid is added.
	/// </summary>
	public class SetPrivateTournamentBestTimeRequest : SendGameRequest
	{
		public SetPrivateTournamentBestTimeRequest(ServiceLocator k, SendGameRequest.GameResultData l, int m)
			: base(k, "setprivatetournamentbesttime", l)
		{
			AddParameter("privatetournamentid", m);
		}
	}
}
namespace App.Commands
{
	/// <summary>
	/// The counterpart of PropertiesRequest: the name is sent in lowercase and the value as Base64
	/// of its UTF-8 bytes. A null value makes Encoding.GetBytes throw. It returns HasError()
	/// unchanged.
	/// </summary>
	public class SetPropertyRequest : ClientCommand
	{
		public SetPropertyRequest(Property k, string l)
			: base(null, "setproperty")
		{
			AddParameter("name", k.ToString().ToLower());
			AddParameter("value", Convert.ToBase64String(Encoding.UTF8.GetBytes(l)));
		}

		public override bool ProcessResponse()
		{
			return HasError();
		}
	}
}
namespace App.Commands
{
	/// <summary>
	/// Updates a profile with the same fields as RegisterRequest, but without nick, Facebook id,
	/// client edition or device details. It returns HasError() unchanged.
	/// </summary>
	public class SetRegisterDataRequest : ClientCommand
	{
		public SetRegisterDataRequest(ServiceLocator k, RegistrationData l)
			: base(k, "setregisterdata")
		{
			AddParameter("pass", l.Password);
			AddParameter("email", l.Email);
			AddParameter("firstname", l.FirstName);
			AddParameter("lastname", l.LastName);
			AddParameter("birthday", l.FormatBirthday());
			AddParameter("fk_country", l.CountryId);
			AddParameter("street", l.Street);
			AddParameter("streetnumber", l.StreetNumber);
			AddParameter("place", l.Place);
			AddParameter("zipcode", l.ZipCode);
			AddParameter("male", l.IsMale);
			AddParameter("optional_fields", l.OptionalFields);
			AddParameter("location", l.LocationId);
			AddParameter("language", l.Language);
			AddParameter("infomode", l.InfoMode);
		}

		public override bool ProcessResponse()
		{
			return HasError();
		}
	}
}
namespace App.Commands
{
	/// <summary>
	/// Reads reply key "0" into TrackId and key "1" into Mode.
	/// </summary>
	public class StartQualifyingModeRequest : ClientCommand
	{
		public string Mode;

		public string TrackId;

		public StartQualifyingModeRequest(ServiceLocator k)
			: base(k, "startqualifyingmode")
		{
		}

		public override bool ProcessResponse()
		{
			if (!HasError())
			{
				TryGetResponse("0", out TrackId);
				TryGetResponse("1", out Mode);
				return true;
			}
			return false;
		}
	}
}
namespace App.Commands
{
	/// <summary>
	/// Starts tournament mode for a track and race class and reads the tournament details into a
	/// new TournamentStartInfo.
	/// </summary>
	public class StartTournamentModeRequest : ClientCommand
	{
		public class TournamentStartInfo
		{
			public string Note;

			public DateTime EndTime;

			public int Slots;

			public bool IsNotStarted;

			public string Track;

			public string Comment;

			public int Level;

			public string Name;

			public DateTime StartTime;

			public int Difficulty;

			public int Laps;

			public int Weather;

			public TournamentStartInfo()
			{
			}
		}

		public enum TournamentState
		{
			ISRUNNING,
			NOTSTARTED,
			ISOVER
		}

		public TournamentStartInfo Info;

		public StartTournamentModeRequest(ServiceLocator k, int l, User.GameMode m = User.GameMode.DEFAULT)
			: base(k, "starttournamentmode")
		{
			AddParameter("trackid", l);
			AddParameter("raceclass", (int)m);
		}

		/// <summary>
		/// Reply keys in order: name, level, comment, not-started flag, difficulty, track, laps,
		/// weather, slots, start milliseconds, end milliseconds.
		/// </summary>
		public override bool ProcessResponse()
		{
			if (!HasError())
			{
				TournamentStartInfo info = new TournamentStartInfo();
				TryGetResponse("0", out info.Name);
				TryGetResponse("1", out info.Level);
				TryGetResponse("2", out info.Comment);
				TryGetResponse("3", out int k);
				TryGetResponse("4", out info.Difficulty);
				TryGetResponse("5", out info.Track);
				TryGetResponse("6", out info.Laps);
				TryGetResponse("7", out info.Weather);
				TryGetResponse("8", out info.Slots);
				TryGetResponse("9", out long k2);
				TryGetResponse("10", out long l);
				// Only a flag of 1 marks the tournament as not started.
				info.IsNotStarted = (k == 1);
				DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
				info.StartTime = dateTime.AddMilliseconds(k2).ToLocalTime();
				info.EndTime = dateTime.AddMilliseconds(l).ToLocalTime();
				// Info is assigned only after every field is read, so an error leaves the previous
				// Info in place.
				Info = info;
				return true;
			}
			return false;
		}
	}
}
namespace App.Commands
{
	/// <summary>
	/// Reads a list of video modes. Key "0" gives the count N, and each mode then takes five
	/// consecutive keys.
	/// </summary>
	public class StartVideoModeRequest : ClientCommand
	{
		public List<VideoModeEntry> VideoModes;

		public StartVideoModeRequest(ServiceLocator k)
			: base(k, "startvideomode")
		{
		}

		public override bool ProcessResponse()
		{
			if (!HasError())
			{
				VideoModes = new List<VideoModeEntry>();
				TryGetResponse("0", out int k);
				// i steps by five, so with N=2 the first mode reads keys 1 to 5 and the second
				// reads keys 6 to 10.
				for (int i = 0; i < 5 * k; i += 5)
				{
					VideoModeEntry mode = new VideoModeEntry();
					TryGetResponse((i + 1).ToString(), out mode.Name);
					TryGetResponse((i + 2).ToString(), out mode.Width);
					TryGetResponse((i + 3).ToString(), out mode.Height);
					TryGetResponse((i + 4).ToString(), out mode.Fps);
					TryGetResponse((i + 5).ToString(), out mode.Quality);
					VideoModes.Add(mode);
				}
				return true;
			}
			return false;
		}
	}
}
namespace App.Commands
{
	public class VideoModeEntry
	{
		public string Name;

		public int Width;

		public int Height;

		public int Fps;

		public int Quality;

		public VideoModeEntry()
		{
		}

		/// <summary>
		/// Joins the fields with spaces, for example "HD 1280 720 30 2".
		/// </summary>
		public override string ToString()
		{
			return string.Concat(new object[9]
			{
				Name,
				" ",
				Width,
				" ",
				Height,
				" ",
				Fps,
				" ",
				Quality
			});
		}
	}
}
namespace App.Commands
{
	/// <summary>
	/// Sends friend ids for a track or tournament and reads two ranking lists back into Rankings
	/// and BestRankings.
	/// </summary>
	public class UpdateFriendRankingRequest : ClientCommand
	{
		public List<GetRankingCommand.RankingEntry> Rankings = new List<GetRankingCommand.RankingEntry>();

		public List<GetRankingCommand.RankingEntry> BestRankings = new List<GetRankingCommand.RankingEntry>();

		public UpdateFriendRankingRequest(int k, int l, User.GameMode m, IEnumerable<string> n)
			: base(null, "updatefriendranking")
		{
			AddParameter("trackid", k);
			AddParameter("weatherid", l);
			AddParameter("raceclass", (int)m);
			string paramName = "fbfriends";
			IEnumerable<string> source = n;
			string seed = "(";
			// Builds "(id1,id2)": ["11","22"] becomes "(11,22," and then "(11,22)". An empty
			// sequence gives "()".
			AddParameter(paramName, source.Aggregate(seed, (string x, string y) => x + y + ",").TrimEnd(',') + ")");
		}

		public UpdateFriendRankingRequest(int k, IEnumerable<string> l)
			: base(null, "updatefriendranking")
		{
			AddParameter("tournamentid", k);
			string paramName = "fbfriends";
			IEnumerable<string> source = l;
			string seed = "(";
			AddParameter(paramName, source.Aggregate(seed, (string x, string y) => x + y + ",").TrimEnd(',') + ")");
		}

		public override bool ProcessResponse()
		{
			// Needs more than two reply values, although only values 0 and 1 are read. Any entry
			// that fails to parse stops processing with false.
			if (!HasError() && GetResponseCount() > 2)
			{
				GetResponseValue(0, out string k);
				GetResponseValue(1, out string k2);
				ListReader reader = new ListReader(ref k);
				while (reader.MoveNext())
				{
					GetRankingCommand.RankingEntry entry = new GetRankingCommand.RankingEntry();
					if (!entry.ParseEntry(reader.ReadString()))
					{
						return false;
					}
					Rankings.Add(entry);
				}
				reader = new ListReader(ref k2);
				while (reader.MoveNext())
				{
					GetRankingCommand.RankingEntry entry = new GetRankingCommand.RankingEntry();
					if (!entry.ParseEntry(reader.ReadString()))
					{
						return false;
					}
					BestRankings.Add(entry);
				}
				return true;
			}
			return false;
		}
	}
}
namespace App.Commands
{
	/// <summary>
	/// Accepts or declines a friend duel and reads the duel details, the challenger and both
	/// players' ranking entries.
	/// </summary>
	public class AcceptFriendDuelRequest : ClientCommand
	{
		public bool IsAccepted;

		public int DuelId;

		public float Seconds;

		public string Track;

		public string Weather;

		public KeyValuePair<string, int> Challenger;

		public GetRankingCommand.RankingEntry SecondPlayer;

		public GetRankingCommand.RankingEntry FirstPlayer;

		public AcceptFriendDuelRequest(ServiceLocator k, int l, bool m)
			: base(k, "acceptfriendduel")
		{
			IsAccepted = m;
			AddParameter("friendduelid", l);
			AddParameter("accept", (!m) ? 0 : 1);
		}

		public override bool ProcessResponse()
		{
			// Reset before the error check, so a failed reply leaves DuelId at -1 and Track and
			// Weather empty.
			DuelId = -1;
			Track = string.Empty;
			Weather = string.Empty;
			if (!HasError())
			{
				TryGetResponse("0", out DuelId);
				TryGetResponse("1", out int k);
				Seconds = (float)k / 1000f;
				TryGetResponse("2", out Track);
				TryGetResponse("3", out Weather);
				// An empty value 4 leaves Challenger as it was. Otherwise ListReader reads a name
				// followed by an int.
				TryGetResponse("4", out string k2);
				if (!string.IsNullOrEmpty(k2))
				{
					ListReader reader = new ListReader(ref k2);
					string key = reader.ReadString();
					int value = reader.ReadInt();
					Challenger = new KeyValuePair<string, int>(key, value);
				}
				TryGetResponse("5", out k2);
				FirstPlayer = ParseRankingItem(k2);
				TryGetResponse("6", out k2);
				SecondPlayer = ParseRankingItem(k2);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Strips the outer parentheses and takes fields by position: name, country, level,
		/// vehicle, message. For example, "(Ann,X,12,V,hi)" gives Level 12 and Message "hi".
		/// Convert.ToInt32 throws on a non-numeric level.
		/// </summary>
		public static GetRankingCommand.RankingEntry ParseRankingItem(string k)
		{
			GetRankingCommand.RankingEntry entry = new GetRankingCommand.RankingEntry();
			if (k[0] == '(' && k.Length >= 2)
			{
				k = k.Substring(1, k.Length - 2);
			}
			string[] array = k.Split(',');
			entry.Name = array[0];
			entry.Country = array[1];
			entry.Level = Convert.ToInt32(array[2]);
			entry.Vehicle = array[3];
			entry.Message = array[4];
			return entry;
		}
	}
}
namespace App.Commands
{
	/// <summary>
	/// Fetches a duel from the server. Keys 0 to 10 fill a new DuelInfo: id, rank, opponent, level,
	/// player pair, track, weather, laps, milliseconds, opponent entry and player entry.
	/// </summary>
	public class AcquireDuelRequest : ClientCommand
	{
		public DuelInfo Duel;

		public AcquireDuelRequest(ServiceLocator k)
			: base(k, "acquireduel")
		{
		}

		public override bool ProcessResponse()
		{
			if (!HasError())
			{
				Duel = new DuelInfo();
				TryGetResponse("0", out Duel.Id);
				TryGetResponse("1", out Duel.Rank);
				TryGetResponse("2", out Duel.Opponent);
				TryGetResponse("3", out Duel.Level);
				TryGetResponse("4", out string k);
				ListReader reader = new ListReader(ref k);
				string key = reader.ReadString();
				// Key "4" holds the player as a name followed by an int.
				int value = reader.ReadInt();
				Duel.Player = new KeyValuePair<string, int>(key, value);
				TryGetResponse("5", out Duel.Track);
				TryGetResponse("6", out Duel.Weather);
				TryGetResponse("7", out Duel.Laps);
				TryGetResponse("8", out int k2);
				// The milliseconds are converted to seconds, so 45250 becomes 45.25f.
				Duel.Seconds = (float)k2 / 1000f;
				TryGetResponse("9", out k);
				// Keys "9" and "10" reuse the local k. Each raw string goes through
				// DuelRankingEntry to become a ranking item.
				Duel.OpponentItem = new DuelRankingEntry(k).ToRankingItem();
				TryGetResponse("10", out k);
				Duel.PlayerItem = new DuelRankingEntry(k).ToRankingItem();
				return true;
			}
			return false;
		}
	}
}
namespace App.Commands
{
	/// <summary>
	/// Shared duel fields. Rank and Opponent start at -1 and Track and Weather start empty until a
	/// reply fills them.
	/// </summary>
	public class DuelBase : GetFriendDuelStatsRequest.DuelStats
	{
		public string Track = string.Empty;

		public int Rank = -1;

		public int Laps;

		public float Seconds;

		public string Weather = string.Empty;

		public int Opponent = -1;

		public int Level;

		public int Id;

		public bool IsFinished;

		public bool IsWinner;

		public bool IsReady;

		public DuelBase()
		{
		}
	}
}
namespace App.Commands
{
	/// <summary>
	/// Adds the player as a name and int pair, filled by AcquireDuelRequest.
	/// </summary>
	public class DuelInfo : DuelBase
	{
		public KeyValuePair<string, int> Player = default(KeyValuePair<string, int>);

		public DuelInfo()
		{
		}
	}
}
namespace App.Commands
{
	/// <summary>
	/// Challenges a friend by nick and reads the new duel from keys 0 to 5. Track and Weather are
	/// not read, so they stay empty.
	/// </summary>
	public class FriendDuelChallengeRequest : ClientCommand
	{
		public DuelBase Duel;

		public FriendDuelChallengeRequest(ServiceLocator k, string l)
			: base(k, "friendduelchallenge")
		{
			AddParameter("friendnick", l);
		}

		public override bool ProcessResponse()
		{
			if (!HasError())
			{
				Duel = new DuelBase();
				TryGetResponse("0", out Duel.Id);
				TryGetResponse("1", out Duel.Rank);
				TryGetResponse("2", out Duel.Opponent);
				TryGetResponse("3", out Duel.Level);
				TryGetResponse("4", out Duel.Laps);
				TryGetResponse("5", out int k);
				Duel.Seconds = (float)k / 1000f;
				return true;
			}
			return false;
		}
	}
}
