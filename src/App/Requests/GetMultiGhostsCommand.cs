/*
 * Sends getmultighosts for either a track and weather or a tournament, with a rank range and a
 * ghost count. It parses a leader entry and a list of ghosts. Response value 0 is one ranking
 * entry for Leader. Value 1 is a list whose items are nested lists of owner, URL and ranking
 * entry, each becoming a GhostInfo in Ghosts.
 */
using System.Collections.Generic;
using Configuration;
using App.Globals;
using Client.Network;
using Magic.Game.Common.User;
using LightmapTransfer;
namespace App.Requests
{
	public class GetMultiGhostsCommand : ClientCommand
	{
		public List<GetGhostCommand.GhostInfo> Ghosts = new List<GetGhostCommand.GhostInfo>();
		
		public GetRankingCommand.RankingEntry Leader;
		
		public GetMultiGhostsCommand(ServiceLocator block, int track, int weatherId, int highRange, int lowerRange, int numberOfGhosts, GameMode gameMode) : base(block, "getmultighosts")
		{
			this.AddParameter("trackid", track);
			this.AddParameter("weatherid", weatherId);
			this.AddParameter("highrange", highRange);
			this.AddParameter("lowrange", lowerRange);
			this.AddParameter("numghosts", numberOfGhosts);
			this.AddParameter("raceclass", (int)gameMode);
		}
		
		/// <summary>
		/// The tournament form sends no race class; privateTournament only switches the parameter
		/// name used for the id.
		/// </summary>
		public GetMultiGhostsCommand(ServiceLocator block, int tournamentId, bool privateTournament, int highRange, int lowerRange, int numberOfGhosts) : base(block, "getmultighosts")
		{
			string text = (!privateTournament) ? "tournamentid" : "privatetournamentid";
			this.AddParameter(text, tournamentId);
			this.AddParameter("highrange", highRange);
			this.AddParameter("lowrange", lowerRange);
			this.AddParameter("numghosts", numberOfGhosts);
		}
		
		public override bool ProcessResponse()
		{
			if (HasError()) return false;
			
			int num = this.GetResponseCount();
			// Fewer than two values returns false with Leader and Ghosts untouched. A failed
			// leader or ghost parse also returns false, and Ghosts may then hold the ghosts read
			// before it.
			if (num > 1)
			{
				string userString;
				this.GetResponseValue(0, out userString);
				GetRankingCommand.RankingEntry gm = new GetRankingCommand.RankingEntry();
				bool flag = gm.ParseEntry(userString);
				
				if (!flag) return false;
				
				this.Leader = gm;
				this.GetResponseValue(1, out userString);
				ListReader strEnum = new ListReader(ref userString);
				while (strEnum.MoveNext())
				{
					string text = strEnum.ReadString();
					GetGhostCommand.GhostInfo item = default(GetGhostCommand.GhostInfo);
					// Each ghost item is a nested list read in a fixed order: owner, URL, then the
					// ranking entry text.
					ListReader ghostFields = new ListReader(ref text);
					item.Owner = ghostFields.ReadString();
					item.Url = ghostFields.ReadString();
					string userContent = ghostFields.ReadString();
					GetRankingCommand.RankingEntry user = new GetRankingCommand.RankingEntry();
					if (!user.ParseEntry(userContent))
					{
						return false;
					}
					item.Entry = user;
					this.Ghosts.Add(item);
				}
				return true;
			}
			return false;
		}
	}
}
