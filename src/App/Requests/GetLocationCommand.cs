/*
 * Sends getlocation and reads the first response value as an integer into Location, returning
 * false on a server error or when no values arrive.
 */
using App.Globals;
using Client.Network;

namespace App.Requests
{
	public class GetLocationCommand : ClientCommand
	{
		public int Location;
		
		public GetLocationCommand() : base(null, "getlocation")
		{
		}
		
		public override bool ProcessResponse()
		{
			if(HasError()) return false;
			
			int num = this.GetResponseCount();
			
			if (num > 0)
			{
				this.GetResponseValue(0, out this.Location);
				return true;
			}
			
			return false;
		}
	}
}
