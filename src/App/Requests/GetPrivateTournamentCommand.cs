/*
 * Sends getprivatetournament with an id and a maximum player count. When at least eight values
 * come back, it reads name, description, start, end and quantity from values 0 to 4. It then reads
 * a list of ranking entries from value 5.
 */
using UnityEngine;
using Client.Network;
using System.Collections.Generic;
using App.Globals;
using Configuration;
using LightmapTransfer;
namespace App.Requests
{
	public class GetPrivateTournamentCommand : ClientCommand
	{
		public string Name;
		
		public string Description;
		
		public int Start;
		
		public int End;
		
		public int Quantity;
		
		public List<GetRankingCommand.RankingEntry> Entries = new List<GetRankingCommand.RankingEntry>();
		
		public GetPrivateTournamentCommand(ServiceLocator block, int privateTournamentid, int numberOfPlayers) : base(block, "getprivatetournament")
		{
			this.AddParameter("privatetournamentid", privateTournamentid);
			this.AddParameter("maxquantity", numberOfPlayers);
		}
		
		public override bool ProcessResponse()
		{
			if (HasError()) return false;
			
			int num = this.GetResponseCount();
			// Only values 0 to 5 are read, although eight are required before any are read.
			if (num >= 8)
			{
				this.GetResponseValue(0, out this.Name);
				this.GetResponseValue(1, out this.Description);
				this.GetResponseValue(2, out this.Start);
				this.GetResponseValue(3, out this.End);
				this.GetResponseValue(4, out this.Quantity);
				string userString;
				this.GetResponseValue(5, out userString);
				ListReader strEnum = new ListReader(ref userString);
				while (strEnum.MoveNext())
				{
					string userContent = strEnum.ReadString();
					GetRankingCommand.RankingEntry gm = new GetRankingCommand.RankingEntry();
					gm.ParseEntry(userContent);
					this.Entries.Add(gm);
				}
			}
			// Returns true even when fewer than eight values arrive; the fields then keep their
			// previous values and Entries is unchanged.
			return true;
		}
	}
}
