namespace AmbientAudio
{
	using System.Collections.Generic;
	using App.Flow;
	using App.Globals;
	using App.Replay;
	using App.Requests;
	using LightmapTransfer;
	using UnityEngine;

	/// <summary>
	/// The state that runs while a race is on: it ends the race, either finished or disqualified (crash, missed flag, or
	/// the time limit of a duel running out).
	/// </summary>
	public class RaceReporter : ServiceLocator
	{
		/// <summary>
		/// The race reacts to the player (false while a finished duel's replay runs).
		/// </summary>
		public bool IsEnabled = true;

		/// <summary>
		/// The race was restarted rather than started from the menu.
		/// </summary>
		public bool IsRestart;

		/// <summary>
		/// Seconds from the gameplay's start to the skiers' start.
		/// </summary>
		public const float StartDelaySeconds = 3f;

		/// <summary>
		/// The speeds a replay runs at; index 1 is real time.
		/// </summary>
		protected static readonly float[] ReplaySpeeds = new float[] { 0.5f, 1f, 2f, 4f };

		protected RaceTrackController Race;

		/// <summary>
		/// The skier the player drives (or whose replay runs).
		/// </summary>
		protected SkierPhysicsController Skier;

		protected XmlGameUserConfig Config;

		protected int ReplaySpeedIndex = 1;

		/// <summary>
		/// What a crash or a missed flag costs in this race.
		/// </summary>
		protected RaceRules Rules;

		private float startTime;

		private bool started;

		private bool crashReported;

		private bool flagMissReported;

		private float timeLimit;

		private bool raceOver;

		/// <summary>
		/// Sets the time (Global.ElapsedTime) at which the race is over as a timeout; 0 for none.
		/// </summary>
		public void SetTimeLimit(float endTime)
		{
			timeLimit = endTime;
		}

		/// <summary>
		/// Ends the race as disqualified, showing the reason.
		/// </summary>
		public void Disqualify(DisqualifiedScreen.DisqualifiedReason reason)
		{
			if (raceOver)
			{
				return;
			}
			raceOver = true;
			Global.LogMessage("race disqualified: " + reason, null);
			DisqualifiedScreen screen = Get<DisqualifiedScreen>();
			screen.Reason = reason;
			ChangeState<DisqualifiedScreen>();
		}

		/// <summary>
		/// Ends the race as finished.
		/// </summary>
		public void FinishRace()
		{
			if (raceOver)
			{
				return;
			}
			if (Skier != null && Skier.GetStatus() < SkierBase.SkierStatus.FINISHED)
			{
				// The recorded run ends here, which is where its replay stops.
				Race.World().StoreFinishTimer();
				// Ended before the finish: the gates still ahead are missed, which disqualifies a race that counts.
				Rules.ReportFlagMissed(null);
				if (raceOver)
				{
					return;
				}
			}
			raceOver = true;
			OnRaceCompleted();
		}

		/// <summary>
		/// The run is over: a duel's replay goes to the duel's results, another replay or a training to the results, a duel
		/// or a race that counts sends its data first.
		/// </summary>
		protected virtual void OnRaceCompleted()
		{
			if (Race.IsActiveState() && Race.IsDuelRace())
			{
				ChangeState<App.Controls.RaceFinishedDuelState>();
			}
			else if (Race.IsActiveState() || Race.IsTraining())
			{
				// A training's finish sets this run beside the player's stored best for the track, weather and mode.
				XmlGameOfflineProfile.GhostDataPair best = Race.IsTraining() ? ((XmlGameOfflineProfile)Get<OfflineProfileService>().GetPlayerProfile()).GetTrainingGhost(Race.TrackName, Race.Weather, Race.GameMode) : null;
				if (best != null)
				{
					App.Controls.RaceGameData.TryParse(best.Data, out Get<RaceFinishedScreen>().BestResult);
				}
				ChangeState<RaceFinishedScreen>();
			}
			else if (Race.IsDuelRace())
			{
				ChangeState<App.Controls.RaceFinishedRouter>();
			}
			else
			{
				ChangeState<RaceLoadState>();
			}
		}

		/// <summary>
		/// Seconds before the skiers start.
		/// </summary>
		protected virtual float GetStartDelay()
		{
			return StartDelaySeconds;
		}

		/// <summary>
		/// Pauses the race and opens the pause menu.
		/// </summary>
		public virtual void ShowPauseMenu()
		{
			if (raceOver || Race.IsPausedState())
			{
				return;
			}
			Race.OnPausedChanged(true);
			PushState<MemoryScreen>();
		}

		/// <summary>
		/// The HUD's pit area was touched: the race stops for the menu.
		/// </summary>
		protected virtual void ShowPitMenu()
		{
			ShowPauseMenu();
		}

		/// <summary>
		/// Lets the race run on (a menu over it closed) or holds it.
		/// </summary>
		protected void SetRunning(bool running)
		{
			Race.OnPausedChanged(!running);
		}

		/// <summary>
		/// Runs the replay one step faster or slower.
		/// </summary>
		protected void ChangeReplaySpeed(bool faster)
		{
			ReplaySpeedIndex = Mathf.Clamp(ReplaySpeedIndex + (faster ? 1 : -1), 0, ReplaySpeeds.Length - 1);
			Race.SetTimeScale(ReplaySpeeds[ReplaySpeedIndex]);
			SpeedControls player = Get<RaceHud>().Widget as SpeedControls;
			if (player != null && player.TextSpeed != null)
			{
				player.TextSpeed.text = ReplaySpeeds[ReplaySpeedIndex] + "x";
			}
		}

		/// <summary>
		/// Starts the run anew.
		/// </summary>
		protected void RestartRace()
		{
			ChangeState<RaceRestartState>();
		}

		public override void HandleBackPressed(ref bool handled)
		{
			base.HandleBackPressed(ref handled);
			if (!handled)
			{
				// Before the run starts (the ski's health check) there is no race to pause.
				handled = true;
				if (started)
				{
					ShowPauseMenu();
				}
			}
		}

		public override void OnEnter()
		{
			base.OnEnter();
			raceOver = false;
			Race = Get<RaceTrackController>();
			Config = (XmlGameUserConfig)Get<UserConfigSection>().GetConfig();
			Skier = Race.World() != null ? Race.World().FocusSkier : null;
			Rules = RaceRules.Create(Race.GameMode, Race.GetRaceType());
			ReplaySpeedIndex = 1;
			started = false;
			crashReported = false;
			flagMissReported = false;
			startTime = Global.ElapsedTime + GetStartDelay();
			if (Race.IsTraining() && Race.World() != null)
			{
				bool isTrainer;
				XmlGameOfflineProfile.GhostDataPair ghost = XmlGameOfflineProfile.GetTrainingGhostForRacing(Race.TrackName, Race.Weather, Race.GameMode, out isTrainer);
				Race.Ghosts.SetSkiers(ghost == null ? null : new List<GetGhostCommand.GhostInfo> { new GetGhostCommand.GhostInfo { Url = ghost.Data, IsValid = isTrainer, Entry = new GetRankingCommand.RankingEntry { Name = Get<OfflineProfileService>().GetPlayerProfile().Nickname, Score = ghost.Time } } });
			}
			if (Race.World() != null)
			{
				Race.SetPaused(Config.ShowGhost);
				if (Race.ParallelTrack)
				{
					SpawnBesideGhosts();
				}
				Race.RestartRace();
				Get<RaceHud>().Reset();
			}
			Race.OnPausedChanged(false);
			AddChild(Get<RaceHud>());
		}

		/// <summary>
		/// A parallel track's skier starts here rather than in the start menu: on a lane beside the ghosts it races.
		/// </summary>
		private void SpawnBesideGhosts()
		{
			foreach (SkierPhysicsController ghost in Race.World().Skiers)
			{
				Race.AdvanceSlot(ghost.Context.GetCurrentRound().LaneIndex);
			}
			Race.SpawnSkier();
			Skier = Race.World().FocusSkier;
		}

		public override void OnExit()
		{
			base.OnExit();
			timeLimit = 0f;
			IsEnabled = true;
			IsRestart = false;
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			if (IsEnabled && timeLimit > 0f && Global.ElapsedTime > timeLimit)
			{
				Disqualify(DisqualifiedScreen.DisqualifiedReason.REASON_TIMEOUT);
			}
			if (!raceOver && Skier != null && Skier.GetStatus() == SkierBase.SkierStatus.STOPPED)
			{
				// A replay reached the step where the recorded run ended (on a desktop the world holds there).
				FinishRace();
			}
			if (raceOver || Race == null || Race.World() == null || Race.IsPausedState())
			{
				return;
			}
			if (!started)
			{
				if (Global.ElapsedTime < startTime)
				{
					return;
				}
				started = true;
				Race.World().StartAllSkiers();
			}
			if (Skier == null)
			{
				return;
			}
			SkierBase.SkierStatus status = Skier.GetStatus();
			if (IsEnabled && !crashReported && (status == SkierBase.SkierStatus.CRASHING || status == SkierBase.SkierStatus.FINISHEDCRASH))
			{
				crashReported = true;
				Rules.ReportCrash();
			}
			if (IsEnabled && !raceOver && !flagMissReported && Skier.HasMissedFlag())
			{
				flagMissReported = true;
				Rules.ReportFlagMissed(null);
			}
			if (!raceOver && (status == SkierBase.SkierStatus.FINISHED || status == SkierBase.SkierStatus.FINISHANIMATION || status == SkierBase.SkierStatus.FINISHEDCRASH))
			{
				FinishRace();
			}
		}
	}
}
