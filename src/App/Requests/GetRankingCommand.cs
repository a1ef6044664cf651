/*
 * Requests the "getranking" leaderboard for either a track and weather, or a tournament, and
 * parses the rows it returns. RankingEntry is the shared row parser, which GetGhostPreviewCommand
 * also uses. ProcessResponse clears Results and TournamentResults, then refills them from the
 * first and the optional second response value.
 */
using System;
using App.Globals;
using Client.Network;
using System.Collections.Generic;
using Configuration;
using LightmapTransfer;
using Magic.Game.Common.User;
namespace App.Requests
{
	public class GetRankingCommand : ClientCommand
	{
		public enum RankingType
		{
			Default,
			Friends,
			All
		}
		
		public class RankingEntry
		{
			public string Name;
			
			public int Track;
			
			public int Weather;
			
			public string Country;
			
			public float Time;
			
			public int Id;
			
			public int Level;
			
			public int Score;
			
			public int Position;
			
			public string Vehicle;
			
			public string Message;
			
			public int Points;
			
			public RankingEntry()
			{
			}
			
			/// <summary>
			/// Shows only the name and score, for example "name: 1200".
			/// </summary>
			public override string ToString()
			{
				return this.Name + ": " + this.Score;
			}
			
			public bool ParseEntry(string recordLine)
			{
				// Entries are comma-separated and optionally wrapped in parentheses, which are
				// stripped by dropping the first and last characters.
				if (recordLine[0] == '(' && recordLine.Length >= 2)
				{
					recordLine = recordLine.Substring(1, recordLine.Length - 2);
				}
				string[] array = recordLine.Split(new char[]
				{
					','
				});
				// Five fields are the minimum: id, name, score, time and country. For example,
				// "(7,name,1200,83.5,XX)" sets Time to 83.5, and Track, Weather, Vehicle, Level
				// and Message stay at their defaults.
				if (array.Length >= 5)
				{
					this.Id = Convert.ToInt32(array[0]);
					this.Name = array[1];
					this.Score = Convert.ToInt32(array[2]);
					// The time is parsed with the invariant culture, so '.' is always the decimal
					// point here. This differs from the integer fields, which use Convert's
					// default culture.
					this.Time = (float)Convert.ToDouble(array[3], System.Globalization.CultureInfo.InvariantCulture);
					this.Country = array[4];
					// With nine or more fields, track, weather, vehicle and level are added, and
					// Message is reset to empty.
					if (array.Length >= 9)
					{
						this.Track = Convert.ToInt32(array[5]);
						this.Weather = Convert.ToInt32(array[6]);
						this.Vehicle = array[7];
						this.Level = Convert.ToInt32(array[8]);
						this.Message = string.Empty;
						if (array.Length >= 10)
						{
							// A tenth field holds the message as Base64 of UTF-8 bytes.
							byte[] bytes = Convert.FromBase64String(array[9]);
							this.Message = System.Text.Encoding.UTF8.GetString(bytes);
						}
					}
					return true;
				}
				return false;
			}
		}
		
		public List<GetRankingCommand.RankingEntry> Results = new List<GetRankingCommand.RankingEntry>();
		
		public List<GetRankingCommand.RankingEntry> TournamentResults = new List<GetRankingCommand.RankingEntry>();
		
		public GetRankingCommand(ServiceLocator block, int track, int weatherId, int numberOfPlayers, GameMode gameMode = GameMode.DEFAULT, GetRankingCommand.RankingType typeRanking = GetRankingCommand.RankingType.Default) : base(block, "getranking")
		{
			this.AddParameter("track", track);
			this.AddParameter("weather", weatherId);
			this.AddParameter("maxquantity", numberOfPlayers);
			this.AddParameter("raceclass", (int)gameMode);
			// The All type is logged and skipped. The request is still sent, with no "rankingtype"
			// key.
			if (typeRanking == GetRankingCommand.RankingType.All)
			{
				Global.LogErrorCategory(LogCat.NETWORK, "ranking type ALL currently not supported", null);
				return;
			}
			this.AddParameter("rankingtype", (int)typeRanking);
		}
		
		public GetRankingCommand(ServiceLocator block, int privateTournamentid, int numberOfPlayers, GetRankingCommand.RankingType typeRanking = GetRankingCommand.RankingType.Default) : base(block, "getranking")
		{
			this.AddParameter("tournamentid", privateTournamentid);
			this.AddParameter("maxquantity", numberOfPlayers);
			// Same handling of All as in the track constructor.
			if (typeRanking == GetRankingCommand.RankingType.All)
			{
				Global.LogErrorCategory(LogCat.NETWORK, "ranking type ALL currently not supported", null);
				return;
			}
			this.AddParameter("rankingtype", (int)typeRanking);
		}
		
		public override bool ProcessResponse()
		{
			if (HasError()) return false;
			
			int responseCount = this.GetResponseCount();
			// An empty reply returns false without clearing the lists. Any reply with values first
			// clears both lists, so results never accumulate across calls.
			if (responseCount > 0)
			{
				this.Results.Clear();
				this.TournamentResults.Clear();
				string listText;
				this.GetResponseValue(0, out listText);
				ListReader reader = new ListReader(ref listText);
				while (reader.MoveNext())
				{
					string entryText = reader.ReadString();
					GetRankingCommand.RankingEntry entry = new GetRankingCommand.RankingEntry();
					// A single malformed row aborts with false, keeping the rows parsed before it.
					if (!entry.ParseEntry(entryText))
					{
						return false;
					}
					this.Results.Add(entry);
				}
				// The second value, if present, holds tournament standings and is parsed in the
				// same way into TournamentResults.
				if (responseCount > 1)
				{
					this.GetResponseValue(1, out listText);
					reader = new ListReader(ref listText);
					while (reader.MoveNext())
					{
						string entryText = reader.ReadString();
						GetRankingCommand.RankingEntry entry = new GetRankingCommand.RankingEntry();
						if (!entry.ParseEntry(entryText))
						{
							return false;
						}
						this.TournamentResults.Add(entry);
					}
				}
				return true;
			}
			
			return false;
		}
	}
}
