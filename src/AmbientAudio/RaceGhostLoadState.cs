namespace AmbientAudio
{
	using App.Flow;
	using App.Requests;
	using Configuration;
	using LightmapTransfer;
	using Magic.Game.Common.User;

	/// <summary>
	/// Before a race that counts: asks the server for a new game (the credit and the time it runs) and for the ghosts
	/// to race against, then starts the race; if the server gives no new game, it goes back to the start menu.
	/// </summary>
	public class RaceGhostLoadState : ServiceLocator
	{
		private NewGameRequest newGame;

		public override void OnEnter()
		{
			base.OnEnter();
			RaceTrackController track = Get<RaceTrackController>();
			XmlGameUserConfig config = (XmlGameUserConfig)Get<UserConfigSection>().GetConfig();
			StateNetworkTransfer transfer = Get<StateNetworkTransfer>();
			track.Ghosts.SetPendingSkiers(null);
			if (track.GetRaceType() == RaceType.TOURNAMENT || track.GetRaceType() == RaceType.PRIVATETOURNAMENT)
			{
				bool privateTournament = track.GetRaceType() == RaceType.PRIVATETOURNAMENT;
				newGame = new NewGameRequest(null, track.CarIndex, privateTournament);
				transfer.EnqueueCommand(newGame);
				if (config.MultiGhost)
				{
					transfer.EnqueueCommand(new GetMultiGhostsCommand(null, track.CarIndex, privateTournament, track.MaxSkiers, track.MaxTrailPoints, track.WarmupFrames));
				}
				else
				{
					transfer.EnqueueCommand(new GetGhostCommand(null, track.GhostMode, track.GhostParam, track.CarIndex, privateTournament));
				}
			}
			else
			{
				newGame = new NewGameRequest(null, track.PlayerIndex, (int)track.Weather, track.GameMode);
				transfer.EnqueueCommand(newGame);
				if (config.MultiGhost)
				{
					transfer.EnqueueCommand(new GetMultiGhostsCommand(null, track.PlayerIndex, (int)track.Weather, track.MaxSkiers, track.MaxTrailPoints, track.WarmupFrames, track.GameMode));
				}
				else
				{
					transfer.EnqueueCommand(new GetGhostCommand(null, track.GhostMode, track.GhostParam, track.PlayerIndex, (int)track.Weather, track.GameMode));
				}
			}
			PushState<StateNetworkTransfer>();
		}

		public override void HandleMessage(GameMessage message)
		{
			base.HandleMessage(message);
			StateNetworkTransfer transfer = message as StateNetworkTransfer;
			if (transfer == null)
			{
				return;
			}
			RaceTrackController track = Get<RaceTrackController>();
			NewGameRequest game = transfer.FindCommand<NewGameRequest>();
			if (game == null || game != newGame || game.HasError())
			{
				newGame = null;
				ChangeState<RaceStartMenuState>();
				return;
			}
			newGame = null;
			track.SetProgressAndEndTime(game.Balance, game.Seconds);
			foreach (GetGhostCommand ghostCommand in transfer.FindCommands<GetGhostCommand>())
			{
				track.Ghosts.QueueSkier(ghostCommand.Ghost);
				track.StartMode = ghostCommand.Opponent;
			}
			GetMultiGhostsCommand multiGhosts = transfer.FindCommand<GetMultiGhostsCommand>();
			if (multiGhosts != null)
			{
				track.Ghosts.SetPendingSkiers(multiGhosts.Ghosts);
				track.StartMode = multiGhosts.Leader;
			}
			track.Ghosts.ApplyPending();
			track.Ghosts.ForceReload = false;
			ChangeState<RaceReporter>();
		}
	}
}
