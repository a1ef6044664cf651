/*
 * Sends getcompetitioncalendar with an edition argument. When more than two values come back, it
 * reads a millisecond Unix timestamp into EditionDate, stores Global.ElapsedTime in Value and
 * reads the edition string. With two or fewer values it still returns true and leaves all three
 * fields unchanged.
 */
using App.Globals;
using Client.Network;
using LightmapTransfer;
using System;
using UnityEngine;

namespace App.Requests
{
	public class GetCompetitionCalendarCommand : ClientCommand
	{
		public DateTime EditionDate;
		
		public string Edition;
		
		public double Value;
		
		public GetCompetitionCalendarCommand(ServiceLocator block, string calendarEdition) : base(block, "getcompetitioncalendar")
		{
			this.AddParameter("edition", calendarEdition);
		}
		
		public override bool ProcessResponse()
		{
			if(HasError()) return false;
			
			int responseLength = this.GetResponseCount();
			
			if (responseLength > 2)
			{
				string localTimeString;
				this.GetResponseValue(0, out localTimeString);
				long num = long.Parse(localTimeString);
				// Counts milliseconds from the Unix epoch; the constructed DateTime has
				// unspecified kind, which ToLocalTime treats as UTC. For example, 86400000 is one
				// day after the epoch in UTC, then shifted to the local time zone. long.Parse
				// throws on a non-numeric value.
				this.EditionDate = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddMilliseconds((double)num).ToLocalTime();
				this.Value = Global.ElapsedTime;
				this.GetResponseValue(1, out this.Edition);
			}
			
			return true;
		}
	}
}
