/*
 * Requests a single ghost for a track and weather or for a tournament, selected by a GhostModes
 * value and an optional parameter string. AddModeParameters turns the mode into request arguments,
 * converting time, points and distance text to integers through ParseTime and ParsePoints.
 * ProcessResponse reads the ghost's owner, URL and a list of ranking entries. From that list it
 * takes the ghost's own entry and an opponent.
 */
using System;
using UnityEngine;
using Client.Network;
using Magic.Game.Common.User;
using System.Collections.Generic;
using App.Globals;
using Configuration;
using App.Flow;
using LightmapTransfer;
namespace App.Requests
{
	public class GetGhostCommand : ClientCommand
	{
		/// <summary>
		/// Each member's position is sent as the integer "mode" argument, so reordering members
		/// changes what the server receives.
		/// </summary>
		public enum GhostModes
		{
			NOGHOST,
			NEXT,
			BEST,
			RANK,
			NAME,
			TIME,
			POINTS,
			DISTANCE,
			OWN,
			QUANTITY,
			ALL
		}
		
		public struct GhostInfo
		{
			public string Owner;
			
			public string Url;
			
			public GetRankingCommand.RankingEntry Entry;
			
			public bool IsValid;
		}
		
		public GhostModes Mode;
		
		public GhostInfo Ghost;
		
		public GetRankingCommand.RankingEntry Opponent;
		
		public GetGhostCommand(ServiceLocator block, GhostModes mode, string modeParameter, int track, int weatherId, GameMode gameMode = GameMode.DEFAULT) : base(block, "getghost")
		{
			this.Mode = mode;
			this.AddModeParameters(mode, modeParameter);
			this.AddParameter("trackid", track);
			this.AddParameter("weatherid", weatherId);
			this.AddParameter("raceclass", (int)gameMode);
		}
		
		public GetGhostCommand(ServiceLocator block, GhostModes mode, string modeParameter, int tournamentId, bool privateTournament) : base(block, "getghost")
		{
			this.Mode = mode;
			this.AddModeParameters(mode, modeParameter);
			// Private tournaments use a different parameter name for the same id; this overload
			// sends no track, weather or race class.
			string text = (!privateTournament) ? "tournamentid" : "privatetournamentid";
			this.AddParameter(text, tournamentId);
		}
		
		public override bool ProcessResponse()
		{
			if (HasError()) return false;
			
			int num = this.GetResponseCount();
			// Needs at least three values: owner, URL and a list of ranking entries. A failed
			// entry parse returns false after Owner and Url are already set.
			if (num > 2)
			{
				this.GetResponseValue(0, out this.Ghost.Owner);
				this.GetResponseValue(1, out this.Ghost.Url);
				string userString;
				this.GetResponseValue(2, out userString);
				List<GetRankingCommand.RankingEntry> users = new List<GetRankingCommand.RankingEntry>();
				ListReader strEnum = new ListReader(ref userString);
				while (strEnum.MoveNext())
				{
					string userContent = strEnum.ReadString();
					GetRankingCommand.RankingEntry user = new GetRankingCommand.RankingEntry();
					if (!user.ParseEntry(userContent))
					{
						return false;
					}
					users.Add(user);
				}
				// Only with two or more entries do the first and second become the ghost's entry
				// and the opponent; with fewer, both keep their earlier values.
				if (users.Count >= 2)
				{
					this.Ghost.Entry = users[0];
					this.Opponent = users[1];
				}
				
				return true;
			}
			
			return false;
		}
		
		private void AddModeParameters(GhostModes mode, string modeParameter)
		{
			// OWN is not sent as its own value (8); it goes out as mode 4, the NAME value, with
			// the current profile's nickname as the parameter.
			if (mode == GhostModes.OWN)
			{
				string @string = ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.Nickname;
				this.AddParameter("mode", 4);
				this.AddParameter("parameter", @string);
			}
			else
			{
				this.AddParameter("mode", (int)mode);
				// Modes 0 to 2 (NOGHOST, NEXT, BEST) send no parameter. From RANK upward a
				// parameter is added: TIME, POINTS and DISTANCE are converted, and other modes
				// pass the string through unchanged.
				if ((int)mode > 2)
				{
					GhostModes ghostModes = mode;
					if (ghostModes == GhostModes.TIME)
					{
						this.AddParameter("parameter", this.ParseTime(modeParameter));
					}
					else if (ghostModes != GhostModes.DISTANCE)
					{
						if (ghostModes != GhostModes.POINTS)
						{
							this.AddParameter("parameter", modeParameter);
						}
						else
						{
							this.AddParameter("parameter", this.ParsePoints(modeParameter));
						}
					}
					else
					{
						this.AddParameter("parameter", this.ParseDistance(modeParameter));
					}
				}
			}
		}
		
		private int ParseDistance(string time)
		{
			return this.ParsePoints(time);
		}
		
		private int ParsePoints(string points)
		{
			int num = 0;
			if (string.IsNullOrEmpty(points))
			{
				Global.LogErrorMessage("CommandGetGhost: empty points string", null);
			}
			else
			{
				try
				{
					double num2 = Convert.ToDouble(points);
					num = (int)(num2 * 1000.0);
				}
				catch (FormatException)
				{
					Global.LogErrorMessage("CommandGetGhost: invalid points string: " + points, null);
				}
			}
			return num;
		}
		
		/// <summary>
		/// Reads "minutes:seconds.fraction" as total milliseconds: "1:23.456" gives 60000 + 23000 +
		/// 456 = 83456. With no colon the whole string counts as minutes, so "2" gives 120000. The
		/// fraction is added as a raw count, so "1:23.5" gives 83005.
		/// </summary>
		private int ParseTime(string time)
		{
			int num = 0;
			if (string.IsNullOrEmpty(time))
			{
				Global.LogErrorMessage("CommandGetGhost: empty time string", null);
			}
			else
			{
				try
				{
					int num2 = time.IndexOf(':');
					string value = (num2 < 0) ? time : time.Substring(0, num2);
					num = Convert.ToInt32(value) * 60 * 1000;
					if (num2 >= 0)
					{
						time = time.Substring(num2 + 1);
						num2 = time.IndexOf('.');
						value = ((num2 < 0) ? time : time.Substring(0, num2));
						num += Convert.ToInt32(value) * 1000;
						if (num2 >= 0)
						{
							time = time.Substring(num2 + 1);
							num += Convert.ToInt32(time);
						}
					}
				}
				catch (FormatException)
				{
					// The total built so far is returned, so "1:xx" yields 60000, and the logged
					// text is whatever remains of the string at that point.
					Global.LogErrorMessage("CommandGetGhost: invalid time string: " + time, null);
				}
			}
			return num;
		}
	}
}
