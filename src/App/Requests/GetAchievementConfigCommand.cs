/*
 * Sends the getachievementconfig request and turns the first response value into a list of
 * WeatherWindow records. ProcessResponse scans that text for parenthesised groups of five
 * comma-separated fields. It maps each group by position to Id, Level, Weather, To and From.
 */
using Client.Network;
using App.Globals;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace App.Requests
{
	public class GetAchievementConfigCommand : ClientCommand
	{
		/// <summary>
		/// Stays null until the first ProcessResponse call that gets past the error check.
		/// </summary>
		public List<WeatherWindow> ConfigEntries;
		
		public GetAchievementConfigCommand() : base(null, "getachievementconfig")
		{
			
		}
		
		public override bool ProcessResponse()
		{
			if(HasError()) return false;
			
			// A new list is made on each such call, so records from an earlier response are
			// dropped.
			this.ConfigEntries = new List<WeatherWindow>();
			
			string response;
			this.TryGetResponse(0.ToString(), out response);
			// Only a parenthesised run of exactly five comma-separated fields matches, and text
			// between groups is skipped; "(3,1,2,10,20)" yields Id 3, Level 1, Weather 2, To 10,
			// From 20.
			var matches = Regex.Matches(response, @"\(([-?\d]*),([-?\d]*),([-?\d]*),([-?\d]*),([-?\d]*)\)").Cast<Match>();
			
			foreach (var groups in matches.Select((Match k) => k.Groups))
			{
				var acf = new WeatherWindow();
				// Each field goes through Global.ParseIntOrDefault with -1 passed as the default
				// argument and base 10.
				acf.Id = Global.ParseIntOrDefault(groups[1].Value, -1, 10);
				acf.Level = Global.ParseIntOrDefault(groups[2].Value, -1, 10);
				acf.Weather = Global.ParseIntOrDefault(groups[3].Value, -1, 10);
				acf.To = Global.ParseIntOrDefault(groups[4].Value, -1, 10);
				acf.From = Global.ParseIntOrDefault(groups[5].Value, -1, 10);
				
				this.ConfigEntries.Add(acf);
			}
			
			return true;
		}
	}
	
	public class WeatherWindow
	{
		public int Level;
		
		public int To;
		
		public int From;
		
		public int Id;
		
		public int Weather;
		
		public WeatherWindow()
		{
		}
		
		public WeatherWindow(int id, int level, int weather, int to, int from)
		{
			this.Id = id;
			this.Level = level;
			this.Weather = weather;
			this.To = to;
			this.From = from;
		}
		
		public override string ToString()
		{
			return "Id: " + this.Id + " Level: " + this.Level + " Weather: " + this.Weather + " From: " + this.To + " To: " + this.From;
		}
	}
}
