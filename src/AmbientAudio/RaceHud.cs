namespace AmbientAudio
{
	using App.Controls;
	using App.Globals;
	using App.Replay;
	using LightmapTransfer;
	using UnityEngine;

	/// <summary>
	/// The race's head-up display. It follows the run of the skier in focus through its states (before the start,
	/// starting, racing, checkpoints, finished) and hands the texts to show (status, opponent, clock, speed, distance)
	/// to the subclass, which draws them in the elements of the Hud scene.
	/// </summary>
	public class RaceHud : ServiceLocator
	{
		public enum HudState
		{
			HIDDEN,
			BEFORE_START,
			STARTING,
			RACING,
			PRE_CHECKPOINT,
			CHECKPOINT,
			FOCUS,
			FINISHED
		}

		/// <summary>
		/// A panel of the HUD that can be shown and hidden.
		/// </summary>
		public class PanelController
		{
			private bool visible = true;

			public bool Visible
			{
				get { return IsVisible(); }
				set { SetVisible(value); }
			}

			public virtual bool IsVisible()
			{
				return visible;
			}

			public virtual void SetVisible(bool flag)
			{
				visible = flag;
			}
		}

		/// <summary>
		/// Seconds a checkpoint's time difference stays shown.
		/// </summary>
		public const float CheckpointDisplaySeconds = 3f;

		/// <summary>
		/// Metres before a checkpoint at which the distance to it is shown.
		/// </summary>
		public const float PreCheckpointDistance = 100f;

		/// <summary>
		/// The on-screen input controls of the chosen control scheme, or the replay speed buttons.
		/// </summary>
		public ElementFader Widget;

		public PanelController PlayerPanel;

		public PanelController OpponentPanel;

		public PanelController SpeedPanel;

		public PanelController TimePanel;

		public RaceTrackController Session;

		/// <summary>
		/// The skier whose run the HUD shows.
		/// </summary>
		public SkierBase LocalRacer;

		/// <summary>
		/// The ghost raced against, or null.
		/// </summary>
		public SkierBase Opponent;

		public string PlayerName = string.Empty;

		public string OpponentName = string.Empty;

		public HudState CurrentState;

		private int shownCheckpoints;

		private float checkpointTimer;

		/// <summary>
		/// Sets the HUD up once the Hud scene is loaded (the race's InitWorld calls it).
		/// </summary>
		public new virtual void Initialize()
		{
			Session = Get<RaceTrackController>();
			LoadLayout();
			CurrentState = HudState.HIDDEN;
		}

		/// <summary>
		/// Finds the HUD's elements in the Hud scene.
		/// </summary>
		public virtual void LoadLayout()
		{
		}

		/// <summary>
		/// Lets go of the HUD's elements when the race's scenes go.
		/// </summary>
		public virtual void Release()
		{
			Widget = null;
			PlayerPanel = null;
			OpponentPanel = null;
			SpeedPanel = null;
			TimePanel = null;
			LocalRacer = null;
			Opponent = null;
			CurrentState = HudState.HIDDEN;
		}

		/// <summary>
		/// The control scheme of the run changed (null for a replay or no control).
		/// </summary>
		public virtual void OnRaceEvent(PedalControl activeCtrl)
		{
			Session = Get<RaceTrackController>();
		}

		/// <summary>
		/// Prepares the HUD for a new run: the skier in focus and the ghost raced against.
		/// </summary>
		public void Reset()
		{
			Session = Get<RaceTrackController>();
			LocalRacer = null;
			Opponent = null;
			PlayerName = Get<App.Flow.ProfileManager>().GetCurrentProfile().Player.Nickname;
			OpponentName = string.Empty;
			if (Session.World() != null)
			{
				LocalRacer = Session.World().FocusSkier;
				foreach (SkierPhysicsController skier in Session.World().Skiers)
				{
					if (skier != LocalRacer && Opponent == null)
					{
						Opponent = skier;
					}
				}
			}
			if (LocalRacer != null && LocalRacer.Context != null && LocalRacer.Context.Entry != null)
			{
				PlayerName = LocalRacer.Context.Entry.EntryName;
			}
			if (Opponent != null && Opponent.Context != null && Opponent.Context.Entry != null)
			{
				OpponentName = Opponent.Context.Entry.EntryName;
			}
			SetState(HudState.BEFORE_START);
		}

		public void SetState(HudState state)
		{
			CurrentState = state;
			switch (state)
			{
			case HudState.BEFORE_START:
				shownCheckpoints = 0;
				ShowClock(string.Empty);
				ShowSpeedText(string.Empty);
				EnterBeforeStart();
				break;
			case HudState.STARTING:
				EnterStarting();
				break;
			case HudState.RACING:
				EnterRacing();
				break;
			case HudState.FOCUS:
				EnterFocus();
				break;
			case HudState.FINISHED:
				EnterFinished();
				break;
			}
		}

		/// <summary>
		/// Hides the panels and the input controls (the input node itself stays, for the controls of the next run to find).
		/// </summary>
		public void HideAllObjects()
		{
			SetPanelsVisible(false);
			GameObject input = GameObject.Find("Input");
			if (input != null)
			{
				Global.SetActiveRecursive(input, false);
				input.SetActive(true);
			}
		}

		public void SetPanelsVisible(bool visible)
		{
			foreach (PanelController panel in new PanelController[] { PlayerPanel, OpponentPanel, SpeedPanel, TimePanel })
			{
				if (panel != null)
				{
					panel.SetVisible(visible);
				}
			}
		}

		public virtual void ShowLapText(string s)
		{
		}

		protected virtual void EnterBeforeStart()
		{
			SetPanelsVisible(true);
			if (OpponentPanel != null)
			{
				OpponentPanel.SetVisible(Opponent != null);
			}
			ShowStatus(FormatTime(0), false);
			if (Opponent != null)
			{
				ShowLabel(OpponentName);
			}
		}

		protected virtual void EnterStarting()
		{
		}

		protected virtual void EnterRacing()
		{
		}

		protected virtual void EnterFocus()
		{
			if (OpponentPanel != null)
			{
				OpponentPanel.SetVisible(false);
			}
		}

		/// <summary>
		/// The local skier is near the next checkpoint.
		/// </summary>
		protected virtual void EnterPreCheckpoint(int distance)
		{
			ShowInfo(distance + "m");
		}

		/// <summary>
		/// The local skier passed a checkpoint in intAvgElapsedTimeMS; the opponent passed it in oldTime.
		/// </summary>
		protected virtual void EnterCheckpoint(int intAvgElapsedTimeMS, int oldTime)
		{
			if (oldTime > 0)
			{
				int difference = intAvgElapsedTimeMS - oldTime;
				ShowMessage(RaceTrackController.FormatSignedTime(difference), difference < 0);
			}
			ShowStatus(FormatTime(intAvgElapsedTimeMS), true);
		}

		protected virtual void EnterFinished()
		{
			if (LocalRacer != null)
			{
				int time = GetFinalTime(LocalRacer);
				ShowStatus(FormatTime(time), true);
				ShowClock(FormatTime(time));
				if (Opponent != null && GetFinalTime(Opponent) > 0)
				{
					int difference = time - GetFinalTime(Opponent);
					ShowMessage(RaceTrackController.FormatSignedTime(difference), difference < 0);
				}
			}
		}

		protected virtual void ShowMessage(string s, bool flag)
		{
		}

		protected virtual void ShowLabel(string s)
		{
		}

		protected virtual void ShowInfo(string s)
		{
		}

		protected virtual void ShowSpeedText(string s)
		{
		}

		protected virtual void ShowStatus(string s, bool flag)
		{
		}

		protected virtual void ShowClock(string s)
		{
		}

		/// <summary>
		/// Shows the distance still to go to the next checkpoint.
		/// </summary>
		protected virtual void UpdateDistance()
		{
			SkierPhysicsController skier = LocalRacer as SkierPhysicsController;
			if (skier == null || Session.World() == null)
			{
				return;
			}
			int next = shownCheckpoints;
			if (next < Session.World().Checkpoints.Count)
			{
				float toGo = Session.World().Checkpoints[next] - skier.GetProgress();
				if (toGo > 0f && toGo < PreCheckpointDistance)
				{
					EnterPreCheckpoint((int)toGo);
				}
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			if (Widget != null)
			{
				Widget.Update();
			}
			if (Session == null || Session.IsPausedState() || LocalRacer == null)
			{
				return;
			}
			if (Session.IsActiveState() == false && CurrentState == HudState.FOCUS)
			{
				return;
			}
			SkierBase.SkierStatus status = LocalRacer.GetStatus();
			switch (CurrentState)
			{
			case HudState.BEFORE_START:
				if (status == SkierBase.SkierStatus.STARTANIMATION || status == SkierBase.SkierStatus.STARTING)
				{
					SetState(HudState.STARTING);
				}
				else if (status == SkierBase.SkierStatus.RACING)
				{
					SetState(HudState.RACING);
				}
				break;
			case HudState.STARTING:
				if (status == SkierBase.SkierStatus.RACING)
				{
					SetState(HudState.RACING);
				}
				break;
			case HudState.RACING:
			case HudState.PRE_CHECKPOINT:
			case HudState.CHECKPOINT:
				UpdateRacing(status);
				break;
			}
		}

		private void UpdateRacing(SkierBase.SkierStatus status)
		{
			if (status >= SkierBase.SkierStatus.FINISHED)
			{
				SetState(HudState.FINISHED);
				return;
			}
			int elapsed = (int)(Session.World().PhysicsWorld.GetElapsedTime() * 1000f);
			ShowClock(RaceTrackController.SetRaceProgress(elapsed));
			SkierPhysicsController skier = LocalRacer as SkierPhysicsController;
			if (skier != null)
			{
				ShowSpeedText(((int)(Mathf.Abs(skier.GetDistance()) * 3.6f)) + " km/h");
			}
			RaceRound round = LocalRacer.Context != null ? LocalRacer.Context.GetCurrentRound() : null;
			if (round != null && round.CheckPointTimes != null && round.CheckPointTimes.Count > shownCheckpoints)
			{
				int time = round.CheckPointTimes[shownCheckpoints];
				int oldTime = 0;
				RaceRound opponentRound = (Opponent != null && Opponent.Context != null) ? Opponent.Context.GetCurrentRound() : null;
				if (opponentRound != null && opponentRound.CheckPointTimes != null && opponentRound.CheckPointTimes.Count > shownCheckpoints)
				{
					oldTime = opponentRound.CheckPointTimes[shownCheckpoints];
				}
				shownCheckpoints++;
				CurrentState = HudState.CHECKPOINT;
				checkpointTimer = CheckpointDisplaySeconds;
				EnterCheckpoint(time, oldTime);
				return;
			}
			if (CurrentState == HudState.CHECKPOINT)
			{
				checkpointTimer -= Time.deltaTime;
				if (checkpointTimer <= 0f)
				{
					SetState(HudState.RACING);
				}
				return;
			}
			UpdateDistance();
		}

		private static int GetFinalTime(SkierBase skier)
		{
			if (skier.Context == null || skier.Context.GetCurrentRound() == null)
			{
				return 0;
			}
			return skier.Context.GetCurrentRound().FinalTime;
		}

		private static string FormatTime(int milliseconds)
		{
			return RaceTrackController.SetRaceProgress(milliseconds);
		}
	}
}
