using App.Flow;
using App.Globals;
using App.Requests;
using Configuration;
using LightmapTransfer;

namespace App.Controls
{
	/// <summary>
	/// The race checker's loop: loads the track, logs in, fetches the games that the server has not checked yet, and hands
	/// each one to the subclass to re-simulate (LoadRaceData, UpdateRace) and to judge (ValidateRun), one after the other.
	/// </summary>
	public abstract class RaceSessionBase : ServiceLocator
	{
		/// <summary>
		/// Where the checker stands with the current game.
		/// </summary>
		public enum CheckState
		{
			Stopped,
			Loading,
			LoggingIn,
			FetchingGames,
			NextGame,
			Racing,
			RaceOver,
			Reporting
		}

		public string TrackName;

		public Magic.Game.Common.User.GameMode RaceGameMode = Magic.Game.Common.User.GameMode.DEFAULT;

		public Magic.Game.Common.User.Weather TrackWeather;

		public string Nick;

		public string Password;

		/// <summary>
		/// The tournament whose games are checked, or -1 for the track's ranking.
		/// </summary>
		public int TournamentId = -1;

		public int MinRankingPos;

		public int MaxRankingPos = 100;

		public int MaxLevel = 2;

		public int MaxQuantity = 10;

		/// <summary>
		/// Stop after each game instead of reporting it (the game's credit + 1 is kept in ResumeCredit).
		/// </summary>
		public bool StopAfterEachGame;

		/// <summary>
		/// Stop at the first game that fails instead of reporting it.
		/// </summary>
		public bool StopOnFailure;

		public int ResumeCredit;

		public CheckState State;

		public UncheckedGamesRequest GamesRequest;

		public int GameIndex;

		public abstract void ValidateRun();

		public abstract void CreateController();

		public abstract void LoadRaceData(UncheckedGamesRequest.UncheckedGame game);

		public abstract void UpdateRace();

		/// <summary>
		/// The track's id, as the server knows it.
		/// </summary>
		public int GetTrackId()
		{
			XmlAppTrack track = Get<Geometry.TrackCatalog>().Edition.GetTrack(TrackName);
			if (track == null)
			{
				return -1;
			}
			return track.Id;
		}

		protected void SetGameIndex(int index)
		{
			GameIndex = index;
		}

		public override void OnEnter()
		{
			base.OnEnter();
			StartLoading();
		}

		public override void OnExit()
		{
			Cleanup();
			base.OnExit();
		}

		public virtual void StartLoading()
		{
			State = CheckState.Loading;
			RunAfterLoading("SendLogin", OnTrackLoaded);
		}

		public virtual void Cleanup()
		{
			State = CheckState.Stopped;
			GamesRequest = null;
		}

		protected virtual void SendLogin()
		{
			State = CheckState.LoggingIn;
		}

		protected virtual void FetchGames()
		{
			State = CheckState.FetchingGames;
			if (TournamentId > -1)
			{
				GamesRequest = new UncheckedGamesRequest(this, TournamentId, MinRankingPos, MaxRankingPos, MaxLevel, MaxQuantity);
			}
			else
			{
				GamesRequest = new UncheckedGamesRequest(this, GetTrackId(), (int)TrackWeather, MinRankingPos, MaxRankingPos, MaxLevel, MaxQuantity, RaceGameMode);
			}
			GameIndex = 0;
			Get<StateNetworkTransfer>().EnqueueCommand(GamesRequest);
			PushState<StateNetworkTransfer>();
		}

		private bool OnTrackLoaded()
		{
			SendLogin();
			return true;
		}

		public override void HandleMessage(GameMessage child)
		{
			base.HandleMessage(child);
			if (!(child is StateNetworkTransfer))
			{
				return;
			}
			switch (State)
			{
			case CheckState.LoggingIn:
				// A login that failed leaves the transfer transferring (as StateMenuLogin reads it): the checker stops.
				if (((StateNetworkTransfer)child).IsTransferring)
				{
					Global.LogMessage("login of " + Nick + " failed, checker stopped", null);
					NextState();
				}
				else
				{
					FetchGames();
				}
				break;
			case CheckState.FetchingGames:
			case CheckState.Reporting:
				State = CheckState.NextGame;
				break;
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			switch (State)
			{
			case CheckState.NextGame:
				if (GamesRequest == null || GameIndex >= GamesRequest.UncheckedGames.Count)
				{
					if (GamesRequest != null && GamesRequest.UncheckedGames.Count > 0)
					{
						FetchGames();
					}
					else
					{
						Global.LogMessage("no unchecked games left", null);
						NextState();
					}
				}
				else
				{
					LoadRaceData(GamesRequest.UncheckedGames[GameIndex]);
				}
				break;
			case CheckState.Racing:
				UpdateRace();
				break;
			case CheckState.RaceOver:
				State = CheckState.Reporting;
				ValidateRun();
				break;
			}
		}
	}
}
