/*
 * Sends getcountry and stores the first response value in Country, returning false on a server
 * error or when no values arrive.
 */
using UnityEngine;
using Client.Network;
using App.Globals;

namespace App.Requests
{
	public class GetCountryCommand : ClientCommand
	{
		public string Country;
		
		public GetCountryCommand() : base(null, "getcountry")
		{
		}
		
		public override bool ProcessResponse()
		{
			if (HasError()) return false;
			
			int num = this.GetResponseCount();
			if (num > 0)
			{
				this.GetResponseValue(0, out this.Country);
				return true;
			}
			return false;
		}
	}
}
