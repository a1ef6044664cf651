/*
 * Three commands: create a private tournament, delete one, and upload "stats_diga" data. Each
 * packs its parameters in the constructor and reports success only when the response has no error.
 */
using System;
using Client.Network;
using LightmapTransfer;

namespace App.Requests
{
	public class CreatePrivateTournamentRequest : ClientCommand
	{
		/// <summary>
		/// Values are seconds and go out unchanged through the int cast; e.g. Minutes30 is sent as
		/// 1800.
		/// </summary>
		public enum Duration
		{
			Minutes15 = 900,
			Minutes30 = 1800,
			Minutes60 = 3600,
			Minutes120 = 7200,
			Minutes240 = 14400
		}

		public CreatePrivateTournamentRequest(ServiceLocator requester, DateTime startTime, CreatePrivateTournamentRequest.Duration duration, int tournamentId, string properties) : base(requester, "createprivatetournament")
		{
            DateTime universalTime = startTime.ToUniversalTime();
            DateTime d = new DateTime(1970, 1, 1);
            // Milliseconds since 1970-01-01 UTC. The start time is converted to universal time
            // first, so no local offset leaks into the value; e.g. 1970-01-01 00:00:01 UTC gives
            // 1000.
            long num = (universalTime.Ticks - d.Ticks) / TimeSpan.TicksPerMillisecond;

			this.AddParameter("starttime", num);
			this.AddParameter("duration", (int)duration);
			this.AddParameter("tournamentid", tournamentId);
			// Properties are optional, and a null or empty value leaves the parameter out
			// entirely.
			if (!string.IsNullOrEmpty(properties))
			{
				this.AddParameter("properties", properties);
			}
		}

		public override bool ProcessResponse()
		{
			return !this.HasError();
		}
	}

	public class DeletePrivateTournamentRequest : ClientCommand
	{
		public DeletePrivateTournamentRequest(ServiceLocator requester, int privateTournamentId) : base(requester, "deleteprivatetournament")
		{
			this.AddParameter("ptid", privateTournamentId);
		}

		public override bool ProcessResponse()
		{
			return !this.HasError();
		}
	}

	public class StatsDigaRequest : ClientCommand
	{
		public StatsDigaRequest(ServiceLocator requester, string edit_serialization, string edition) : base(requester, "stats_diga")
		{
			this.AddParameter("data", edit_serialization);
			this.AddParameter("edition", edition);
		}

		public override bool ProcessResponse()
		{
			return !this.HasError();
		}
	}
}
