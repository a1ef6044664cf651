/*
 * Sends getbestrank and reads the first response value as an integer into Rank. It returns false
 * on a server error and otherwise returns the result of that read.
 */
using App.Globals;
using Client.Network;
using LightmapTransfer;

namespace App.Requests
{
	public class GetBestRankCommand : ClientCommand
	{
		public int Rank;
		
		public GetBestRankCommand(ServiceLocator block) : base(block, "getbestrank")
		{
		}
		
		public override bool ProcessResponse()
		{
			if(HasError()) return false;
			return this.GetResponseValue(0, out this.Rank);
		}
	}
}
