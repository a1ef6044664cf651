namespace AmbientAudio
{
	using System.Collections.Generic;
	using App.Flow;
	using App.Requests;
	using Configuration;
	using LightmapTransfer;
	using Magic.Game.Common.User;

	/// <summary>
	/// Fetches the ranking of the player's Facebook friends on the race's track (or tournament), then closes: the
	/// screen that opened it reads Entries.
	/// </summary>
	public class FacebookRankingState : ServiceLocator
	{
		public List<GetRankingCommand.RankingEntry> Entries;

		private GetFriendsCommand request;

		private bool hasResults;

		/// <summary>
		/// True if the server answered with at least one friend.
		/// </summary>
		public bool HasResults()
		{
			return hasResults;
		}

		public override void OnEnter()
		{
			base.OnEnter();
			Entries = null;
			hasResults = false;
			RaceTrackController track = Get<RaceTrackController>();
			if (track.GetRaceType() == RaceType.TOURNAMENT || track.GetRaceType() == RaceType.PRIVATETOURNAMENT)
			{
				request = new GetFriendsCommand(this, track.CarIndex);
			}
			else
			{
				request = new GetFriendsCommand(this, track.PlayerIndex, track.Weather, track.GameMode);
			}
			Get<StateNetworkTransfer>().EnqueueCommand(request);
			PushState<StateNetworkTransfer>();
		}

		public override void HandleMessage(GameMessage child)
		{
			base.HandleMessage(child);
			if (!(child is StateNetworkTransfer))
			{
				return;
			}
			if (request != null && request.Friends != null)
			{
				Entries = new List<GetRankingCommand.RankingEntry>(request.Friends);
				hasResults = Entries.Count > 0;
			}
			request = null;
			NextState();
		}
	}
}
