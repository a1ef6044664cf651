/*
 * Sends getfriends for either a track, weather and race class or a tournament id, and parses two
 * lists of ranking entries into Friends and OtherFriends. Each list value is split by ListReader,
 * and every item goes through RankingEntry.ParseEntry.
 */
using UnityEngine;
using Client.Network;
using Magic.Game.Common.User;
using System.Collections.Generic;
using App.Globals;
using Configuration;
using LightmapTransfer;
namespace App.Requests
{
	public class GetFriendsCommand : ClientCommand
	{
		public List<GetRankingCommand.RankingEntry> Friends;
		public List<GetRankingCommand.RankingEntry> OtherFriends;
		
		public GetFriendsCommand(ServiceLocator block, int track, Weather weather, GameMode gameMode) : base(block, "getfriends")
		{
			this.AddParameter("track", track);
			this.AddParameter("weather", (int)weather);
			this.AddParameter("raceclass", (int)gameMode);
		}
		
		/// <summary>
		/// The tournament form sends only the tournament id, with no track, weather or race class.
		/// </summary>
		public GetFriendsCommand(ServiceLocator block, int tournamentId) : base(block, "getfriends")
		{
			this.AddParameter("tournamentid", tournamentId);
		}
		
		public override bool ProcessResponse()
		{
			// Both lists are recreated before the error check, so even a failed call leaves them
			// empty rather than holding earlier results.
			this.Friends = new List<GetRankingCommand.RankingEntry>();
			this.OtherFriends = new List<GetRankingCommand.RankingEntry>();
			if (HasError()) return false;
			
			int num = this.GetResponseCount();
			// The first list needs more than one value and the second more than two; with exactly
			// two values only Friends is filled.
			if (num > 1)
			{
				string userString;
				this.TryGetResponse("0", out userString);
				
				ListReader strEnum = new ListReader(ref userString);
				while (strEnum.MoveNext())
				{
					string userContent = strEnum.ReadString();
					GetRankingCommand.RankingEntry user = new GetRankingCommand.RankingEntry();
					if (!user.ParseEntry(userContent))
					{
						// One unparsable entry returns false and abandons the rest of the list,
						// leaving any entries already added in place.
						return false;
					}
					this.Friends.Add(user);
				}
			}
			
			if (num > 2)
			{
				string response2;
				this.TryGetResponse("1", out response2);
				ListReader strEnum2 = new ListReader(ref response2);
				while (strEnum2.MoveNext())
				{
					string userContent = strEnum2.ReadString();
					GetRankingCommand.RankingEntry user = new GetRankingCommand.RankingEntry();
					if (!user.ParseEntry(userContent))
					{
						return false;
					}
					this.OtherFriends.Add(user);
				}
			}
			
			return true;
		}
	}
}
