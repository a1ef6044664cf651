/*
 * Shows a disqualification menu over a running race. On entry it loads its GUI state, pushes
 * itself on the menu stack, shows a banner ad, wires the four buttons and picks the reason text
 * from Reason. Each frame it moves the content canvas down by the banner height once after layout,
 * keeps the ad's visibility equal to isInteractive, and after delay seconds finishes the world and
 * pauses the race. Restart, replay and back each save the profile first and change state only in
 * the save callback.
 */
namespace AmbientAudio {
	using App.Achievements;
	using App.Globals;
	using Geometry;
	using LightmapTransfer;
	using Magic.Gui.Unity.Controls;
	using Magic.Gui.Unity.Reader;
	using System;
	using UnityEngine;

	public class DisqualifiedScreen: MenuScreen {
		public Button ButtonBack;
		public Button ButtonReplay;
		public Button ButtonRestart;
		public Button ButtonSettings;
		public Magic.Gui.Unity.Controls.Canvas CanvasContent;
		private AdMobPluginManager m_AdManager;
		private bool m_PendingBannerOffset;
		/// <summary>
		/// Deadline in Global.ElapsedTime; OnExit sets it to 0 and OnEnter sets it to entry time
		/// plus delay.
		/// </summary>
		private float m_AutoPauseTime;
		/// <summary>
		/// False while a sub-screen is open, which makes OnUpdate hide the banner ad.
		/// </summary>
		protected bool isInteractive;
		/// <summary>
		/// Seconds before auto-finish; entering at ElapsedTime 10 gives a deadline of 12.
		/// </summary>
		protected float delay = 2.0f;
		public Text TextReason;
		public DisqualifiedReason Reason;
		protected override void ShowSubScreen( ServiceLocator previous ) {
			base.ShowSubScreen (previous);
			isInteractive = false;
		}

		protected override void OnBackRequested() {
			// An open sub-screen takes the back press and the hidden content canvas comes back;
			// only with none open does back save and leave.
			if (CloseSubScreen ()) {
				CanvasContent.isVisible = true;
			} else {
				SaveProfile (OnBackSaved, true);
			}
		}

		protected override void LayoutPages() {
			base.LayoutPages ();
			// A relayout needs the banner offset again; OnUpdate applies it once the ad reports a
			// height.
			m_PendingBannerOffset = true;
		}

		public override void OnExit() {
			base.OnExit ();
			m_AutoPauseTime = 0.0f;
			isInteractive = false;
			ServiceLocator.Get<RaceTrackController> ().OnPausedChanged (false);
			ServiceLocator.Get<AdMobPluginManager> ().SetVisible (false);
			ServiceLocator.Get<MenuStack> ().Pop (this);
			m_PendingBannerOffset = false;
		}
		
		public override void OnEnter() {
			base.OnEnter ();

			m_AdManager = ServiceLocator.Get<AdMobPluginManager> ();
			isInteractive = true;
			m_AdManager.SetVisible(true);
			m_AdManager.RequestNewAd();

			SetScreenState((ScreenState)GuiReader.LoadGui( this, "StateGameRaceDisqualified", null ) );

			ServiceLocator.Get<MenuStack> ().Push (this);

			InitMenuBar ();

			ButtonRestart.OnClick = new Action<Button>(OnRestartClicked);
			ButtonReplay.OnClick = new Action<Button>(OnReplayClicked );
			ButtonBack.OnClick = new Action<Button>(OnBackClicked);
			ButtonSettings.OnClick = new Action<Button>(OnSettingsClicked);

			// The localization key is the text's qualified id plus a reason suffix.
			switch (Reason) {
			case DisqualifiedReason.REASON_CRASH:
				TextReason.SetText (Localization.Get(TextReason.GetQualifiedId() + ".Crash"));
				break;
			case DisqualifiedReason.REASON_FLAGMISSED:
				TextReason.SetText (Localization.Get(TextReason.GetQualifiedId() + ".FlagMissed"));
				break;
			case DisqualifiedReason.REASON_TIMEOUT:
				TextReason.SetText (Localization.Get(TextReason.GetQualifiedId() + ".Timeout"));
				break;
			}

			ServiceLocator.Get<RaceHud> ().HideAllObjects ();
			m_AutoPauseTime = Global.ElapsedTime + delay;
		}

		protected override bool CloseSubScreen() {
			if (base.CloseSubScreen ()) {
				isInteractive = true;
				return true;
			}
			return false;
		}
		
		public override void OnUpdate() {
			base.OnUpdate ();
			// Waits until the ad is loaded, the GUI state exists and the banner height is
			// positive, then shifts the canvas once.
			if(m_PendingBannerOffset && m_AdManager != null && m_AdManager.IsLoaded() && GetScreenState() != null && m_AdManager.ScreenHeight > 0){
				CanvasContent.SetY( CanvasContent.GetBounds().y + m_AdManager.ScreenHeight );
				m_PendingBannerOffset = false;
			}

			if (m_AdManager != null) {
				if (m_AdManager.IsShowing () != isInteractive) {
					m_AdManager.SetVisible(isInteractive);
				}
			}

			RaceTrackController game = ServiceLocator.Get<RaceTrackController> ();
			// Runs every frame after the deadline while the game is not in its paused state.
			if (!game.IsPausedState () && Global.ElapsedTime > m_AutoPauseTime) {
				game.World().BeginFinish();
				game.OnPausedChanged (true);
			}
		}

		protected virtual void OnButtonClicked( Button sender ) {
			CanvasContent.isVisible = false;

			if (sender == ButtonSettings) {
				ShowSubScreen( ServiceLocator.Get<PlainAvatarOptions>() );
			}
		}

		/// <summary>
		/// Replay passes the focused skier's context and the player's ghost rank data to the replay
		/// state.
		/// </summary>
		void Leave( bool replay ) {
			if( replay ) {
				RaceTrackController game = ServiceLocator.Get<RaceTrackController> ();
				game.World().BeginFinish();
				ReplayStartState state = ServiceLocator.Get<ReplayStartState> ();
				state.ReplaySource = game.World().FocusSkier.Context;
				state.ReplayData = game.Ghosts.PlayerRank;
				ChangeState<ReplayStartState> ();
			} else {
				ChangeState<RaceStartMenuState> ();
			}
		}

		void RestartRace() {
			ChangeState<RaceRestartState> ();
		}

		void OnBackSaved() {
			Leave (false);
		}

		void OnRestartClicked( Button sender ) {
			SaveProfile ( OnRestartSaved, true );
		}

		void OnReplayClicked( Button sender ) {
			SaveProfile ( OnReplaySaved, true );
		}

		void OnBackClicked( Button sender ) {
			OnBackRequested ();
		}
		
		void OnSettingsClicked( Button button ) {
			// Opening the settings screen is deferred through DeferredExecutor instead of running
			// inside the click handler.
			DeferredExecutor.Run(this, delegate {
				OnButtonClicked (button);
			});
		}


		void OnRestartSaved() {
			RestartRace ();
		}

		void OnReplaySaved() {
			Leave (true);
		}
		
		public enum DisqualifiedReason {
			REASON_CRASH,
			REASON_TIMEOUT,
			REASON_FLAGMISSED,
		}
	}
}
