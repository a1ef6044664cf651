/*
 * Runs the pre-duel menu and the two states around it: replaying a stored duel and reporting a
 * finished duel. DuelStartScreen pushes itself onto the MenuStack on entry and shows an ad banner.
 * It builds its GUI either now or after loading, through RunAfterLoading. It also queues pending
 * achievement commands for StateNetworkTransfer. While open, it parks the world camera on a
 * "StartMenuCam" animation, and OnExit puts it back. It counts down to the track's end time and
 * moves to DuelResultScreen2 when that passes. ReplayDuelScreen plays a stored replay once and
 * deletes it. DuelResultScreen2 sends a friend-duel result and waits for its transfer to finish.
 */
using System;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using AssetStreaming;
using App.Globals;
using App.Achievements;
using App.Flow;
using App.Registration;
using App.Commands;
using AmbientAudio;
using Client.Network;
using ClientFeatures;
using Configuration;
using Geometry;
using Json;
using LightmapTransfer;

namespace App.Controls
{
	public class DuelStartScreen : MenuScreen
	{
		/// <summary>
		/// Main content canvas; hidden while a sub-screen is open and shown again when one closes.
		/// </summary>
		public Magic.Gui.Unity.Controls.Canvas CanvasContent			= null;

		[Platform( new MagicPlatform[]{} )]
		public Magic.Gui.Unity.Controls.Button ButtonAvatar				= null;
		public Magic.Gui.Unity.Controls.Button ButtonSettings			= null;
		public Magic.Gui.Unity.Controls.Button ButtonSki				= null;
		
		public Magic.Gui.Unity.Controls.Button ButtonBack				= null;
		public Magic.Gui.Unity.Controls.Button ButtonStartDuel			= null;
		
		public Magic.Gui.Unity.Controls.Button ButtonSurrender			= null;
		
		//labels
		public Magic.Gui.Unity.Controls.Label LabelCountdown			= null;
		
		public Magic.Gui.Unity.Controls.Label LabelP1					= null;
		public Magic.Gui.Unity.Controls.Label LabelP2					= null;
		
		public Magic.Gui.Unity.Controls.Label LabelWinsP1				= null;
		public Magic.Gui.Unity.Controls.Label LabelWinsP2				= null;
		//labels

		private RaceTrackController m_track								= null;
		/// <summary>
		/// The world camera and its original parent, saved while the camera is re-parented under
		/// m_camcut; both are cleared in OnExit.
		/// </summary>
		private UnityEngine.GameObject m_camera							= null;
		private UnityEngine.Transform m_cameraParent					= null;
		
		private MenuStack m_menuStack									= null;
		public bool IsRunning											= false;
		/// <summary>
		/// Set once the track reports an end time, after which m_endTime holds the capped deadline
		/// in Global.ElapsedTime units.
		/// </summary>
		private bool m_countdownStarted									= false;
		private float m_endTime											= 0f;
		/// <summary>
		/// Holds the last IsHidden() result so OnUpdate changes MenuStack visibility only when it
		/// flips.
		/// </summary>
		private bool m_overlayShown										= false;
	    private UnityEngine.GameObject m_camcut							= null;
		AdMobPluginManager m_ad 										= null;
		/// <summary>
		/// Desired banner visibility; OnUpdate makes the ad manager match it each frame.
		/// </summary>
		bool m_adShowing = false;
		
		public DuelStartScreen()
		{
		}
		
		/// <summary>
		/// Opening a sub-screen hides the banner and swaps Surrender for Back until the sub-screen
		/// is closed.
		/// </summary>
		protected override void ShowSubScreen(ServiceLocator a_cs)
		{
			base.ShowSubScreen(a_cs);
			m_adShowing = false;
			if( currentSubScreen != null )
			{
				ButtonSurrender.isVisible = false;
				ButtonBack.isVisible = true;
			}
		}

		protected override void OnBackRequested()
		{
			if( CloseSubScreen() )
			{
				if( CanvasContent != null ) CanvasContent.isVisible = true;
				ButtonSurrender.isVisible = true;
				ButtonBack.isVisible = false;
			}
		}
		
		/// <summary>
		/// Network transfer messages are forwarded to the achievement manager. A confirmed
		/// ConfirmState, the one raised by the surrender prompt, leads to the result state.
		/// </summary>
		public override void HandleMessage(GameMessage a_event)
		{
			base.HandleMessage(a_event);
			
			StateNetworkTransfer eventResult = a_event as StateNetworkTransfer;
			if( eventResult != null )
			{
				ServiceLocator.Get<AchievementManager>().OnCommandCompleted(eventResult);
			}
			
			if( a_event is ConfirmState )
			{
				ConfirmState eventResult2 = a_event as ConfirmState;
				if( eventResult2.IsConfirmed() )
				{
					PushState<DuelResultScreen2>();
				}
			}
		}
			
		/// <summary>
		/// Depends on OnEnter having run, since m_ad is dereferenced here without a check.
		/// </summary>
		public override void OnExit()
		{
			ServiceLocator.Get<MenuStack>().Pop(this);
			base.OnExit();

			IsRunning = false;

			if( m_camcut != null )
			{
				m_camcut.animation.Stop();
				// restore camera to original parent
				m_camera.transform.parent = m_cameraParent;
				m_camera.transform.localPosition = UnityEngine.Vector3.zero;
				m_camera.transform.localRotation = UnityEngine.Quaternion.identity;
				m_camera.transform.localScale = UnityEngine.Vector3.one;
				TargetCameraBase camera = m_camera.GetComponent<TargetCameraBase>();
				camera.Pause = false;
				camera.Reset();
				camera.UpdateCamera(0f);
			}

			m_camera = null;
			m_cameraParent = null;
			m_camcut = null;
			m_adShowing = false;
			m_ad.SetVisible(false);

		}
		
		public override void OnEnter()
		{

			base.OnEnter();
			
			m_countdownStarted = false;
			m_menuStack = ServiceLocator.Get<MenuStack>();
			m_menuStack.Push(this);
			
			// Seeded from the current hidden state so the first OnUpdate does not toggle the menu
			// stack needlessly.
			m_overlayShown = base.IsHidden();

			m_ad = ServiceLocator.Get<AdMobPluginManager>();

			m_adShowing = true;
			m_ad.SetVisible(true);

			ServiceLocator.Get<AdMobPluginManager>().RequestNewAd();
			
			m_track = ServiceLocator.Get<RaceTrackController>();
			m_track.SetTimeScale(1f);
			
			AchievementManager challengeManager = ServiceLocator.Get<AchievementManager>();
			
			LoadingStatus a_model = ServiceLocator.Get<LoadingStatus>(); 
			// While loading, setup is deferred under the "InitScene" key; SetupDuelScreen returns
			// false and does nothing if the world or track is not ready yet.
			if( a_model.IsLoading() )
			{
				m_track.RunAfterLoading("InitScene",new PostLoadingAction(SetupDuelScreen));
			}
			else
			{
				SetupDuelScreen();
			}

			// Training races skip achievement sync. The transfer state is pushed only if at least
			// one command was actually queued.
			if (!m_track.IsTraining())
			{
				ClientCommand persistedChallenge = challengeManager.CreateSendCommand();
				if (persistedChallenge != null)
				{
					ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(persistedChallenge);
				}
				
				List<ClientCommand> delayed = challengeManager.CreateCommands();
				if (delayed.Count > 0)
				{
					ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommands(delayed);
				}
				if (persistedChallenge != null || 0 < delayed.Count)
				{
					PushState<StateNetworkTransfer>();
				}
			}
		}
		
		

		/// <summary>
		/// Ignored while the menu bar is hidden; otherwise the press is marked as handled and
		/// treated like the Back button.
		/// </summary>
		public override void HandleBackPressed(ref bool a_isTouched)
		{
			if( !CanvasMenuBar.isVisible ) return;
			a_isTouched = true;
			OnBackRequested();
			
		}
		
		protected override bool CloseSubScreen()
		{
			// Captured before the base call so the type test below sees the screen that was open
			// when closing began.
			ServiceLocator a_cs = currentSubScreen;
			
			if( base.CloseSubScreen() )
			{
				m_adShowing = true;
				if( a_cs is AvatarOptions )
				{
					m_track.RefreshPlayerSettings();
				}
				else if( a_cs is SkiAdvancedScreen )
				{
					SkiAdvancedScreen skiScreen			= ServiceLocator.Get<SkiAdvancedScreen>();
					RaceTrackController track			= ServiceLocator.Get<RaceTrackController>();
					SkiSettings settings				= skiScreen.GetSettings();
					XmlDictionary<string> dictSettings	= ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Settings;
					// True only when the profile has an OnlineSaved value and it is true.
					bool saveOnline						= dictSettings.OnlineSaved.HasValue() && dictSettings.OnlineSaved.GetValue();

					// Settings not valid for the current game mode, track and weather are reset to
					// defaults before being applied and saved.
					if (!settings.IsValidFor(track.GameMode, track.TrackName, track.Weather))
					{
						settings.ApplyDefaults();
					}
					if (saveOnline)
					{
						// Stays marked as saved online only if the ski screen reports no changes.
						dictSettings.OnlineSaved = (OptionalValue<bool>)!skiScreen.IsModified();
					}
					track.ApplySettings(settings);
					settings.Save();
				}
				return true;
			}
			return false;
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			if( m_ad.IsShowing() != m_adShowing)
			{
				m_ad.SetVisible(m_adShowing);
			}
			// Nothing runs until SetupDuelScreen has installed a screen state.
			if (GetScreenState() != null)
			{
				if (m_overlayShown != IsHidden())
				{
					bool visible = !IsHidden();
					m_overlayShown = IsHidden();
					m_menuStack.SetVisible(this,visible);
				}
				UpdateTimeBar();
			}
		}
		
		protected virtual void BeginDuelRequest()
		{
			// Saves the profile with a completion callback; the switch to the race happens only in
			// OnProfileSaved.
			SaveProfile(new Action(OnProfileSaved), true);
		}

		protected virtual void OnMenuButtonClicked(Magic.Gui.Unity.Controls.Button a_sender)
		{
			if( CanvasContent != null ) CanvasContent.isVisible = false;
			RememberFocus(a_sender);
			
			// Settings opens PlainAvatarOptions and Avatar opens AvatarOptions. Ski first loads
			// the track's session settings into the ski screen so it edits the current values.
			if(a_sender == ButtonSettings)
			{
				ShowSubScreen(ServiceLocator.Get<PlainAvatarOptions>());
			}
			else if(a_sender == ButtonSki)
			{
				ServiceLocator.Get<SkiAdvancedScreen>().SetSettings(ServiceLocator.Get<RaceTrackController>().GetSessionSettings());
				ShowSubScreen(ServiceLocator.Get<SkiAdvancedScreen>());
			}
			else if(a_sender == ButtonAvatar)
			{
				ShowSubScreen(ServiceLocator.Get<AvatarOptions>());
			}
		}
		
		protected void RequestLoading()
		{
			if( !ServiceLocator.Get<LoadingStatus>().IsLoading() )
			{
				ServiceLocator.Get<App.Registration.LoadingState>().WaitUntilReady();
			}
		}
		
		/// <summary>
		/// Returns false and changes nothing until a world exists with a ready track. After that it
		/// starts the session inactive and spawns the skier unless the track is parallel. It
		/// applies pending ghosts, resets the HUD, then loads the GUI and wires it.
		/// </summary>
		protected virtual bool SetupDuelScreen()
		{
			RaceTrackController ct	= ServiceLocator.Get<RaceTrackController>();
			
			if( ct.World() == null )
			{
				return false;
			}
			else if( !ct.World().IsTrackReady	)
			{
				return false;
			}
			
			ct.Begin();
			ct.OnActiveChanged(false);
			
			if( !ct.ParallelTrack )
			{
				ct.SpawnSkier();
			}
			ct.Ghosts.ApplyPending();
			
			ServiceLocator.Get<RaceHud>().Reset();
			
			RaceTrackController a_cg = ServiceLocator.Get<RaceTrackController>();
			
			XmlGameEdition xmlEdition			= (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;
			// Picks the GUI descriptor variant by whether the edition allows dress customization.
			string strBike						= ( (bool)xmlEdition.DressCustomization )? "avatar": "non-avatar";
			
			List<string> descriptorList			= new List<string>(new string[]{strBike});
			SetScreenState((ScreenState)GuiReader.LoadGui(this,"StateGameRaceStartDuel",descriptorList));
			
			InitMenuBar();
			
			ButtonBack.isVisible = false;
			
			ButtonStartDuel.OnClick	= OnClickedStartDuel;
			ButtonSurrender.OnClick	= OnClickedSurrender;
			ButtonBack.OnClick		= OnClickedBack;
			
			ButtonSettings.OnClick	= OnClickedSettings;

			// ButtonAvatar may be absent from the loaded GUI, so it is the only button checked for
			// null.
			if(ButtonAvatar != null)
			{
				ButtonAvatar.OnClick	= OnClickedAvatar;
			}
			ButtonSki.OnClick 		= OnMenuButtonClicked;
			
			LabelP1.SetText(a_cg.Replay.PlayerItem.Name);
			LabelP2.SetText(a_cg.Replay.OpponentItem.Name);
			// Friend duels show head-to-head wins and losses; other duels show each player's
			// points.
			if(a_cg.GetRaceType() == Magic.Game.Common.User.RaceType.DUEL_FRIEND)
			{
				LabelWinsP1.SetText(a_cg.Replay.Wins.ToString());
				LabelWinsP2.SetText(a_cg.Replay.Losses.ToString());
			}
			else
			{
				LabelWinsP1.SetText(a_cg.Replay.PlayerItem.Points.ToString());
				LabelWinsP2.SetText(a_cg.Replay.OpponentItem.Points.ToString());
			}
			
			GetScreenState().Show();
			
			// If the scene has no "StartMenuCam" object the camera is left alone, and OnExit skips
			// restoring it because m_camcut stays null.
			m_camcut = UnityEngine.GameObject.Find("StartMenuCam");
			if (m_camcut != null)
			{
				m_camera = ct.World().CameraObject;
				m_cameraParent = m_camera.transform.parent;
				// locate camera to its cut view
				m_camera.transform.parent = m_camcut.transform;
				m_camera.transform.localPosition = UnityEngine.Vector3.zero;
				m_camera.transform.localRotation = UnityEngine.Quaternion.identity;
				m_camera.transform.localScale = UnityEngine.Vector3.one;
				TargetCameraBase renderCam = m_camera.GetComponent<TargetCameraBase>();
				// Paused so the camera's own tracking does not fight the cut animation that now
				// drives it through its parent.
				renderCam.Pause = true;
				m_camcut.animation.Play();
			}


			ServiceLocator.Get<AdMobPluginManager>().SetPosition(AdMobPluginManager.BannerState.Visible,AdMobPluginManager.HorizontalAlignment.Right);
			return true;
		}
		
		private void SendAskSurrenderEvent()
		{
			PushState<ConfirmState>().Text.SetText(Localization.Get("Duel.AskSurrender"));
		}
		
		private void SwitchToReporter( )
		{
			ChangeState<RaceReporter>();
			// Passes the countdown deadline; it is still 0 if the track never reported an end
			// time.
			ServiceLocator.Get<RaceReporter>().SetTimeLimit(m_endTime);
			AssetBundleManager.DeleteUnusedAssets();
		}

		private void OnClickedStartDuel(Magic.Gui.Unity.Controls.Button a_sender)
		{
			BeginDuelRequest();
		}
		
		private void OnClickedSurrender(Magic.Gui.Unity.Controls.Button a_sender)
		{
			SendAskSurrenderEvent();
		}
		
		private void OnClickedBack(Magic.Gui.Unity.Controls.Button a_sender)
		{
			OnBackRequested();
		}

		/// <summary>
		/// Starts the countdown on the first frame the track gives an end time above 0, capped to
		/// now plus the time limit. Example: end 500, now 100, limit 300 gives a deadline of 400.
		/// Once the deadline has passed, it changes to DuelResultScreen2.
		/// </summary>
		private void UpdateTimeBar()
		{
			if (!m_countdownStarted)
			{
				if (m_track.GetEndTime() > 0f)
				{
					m_countdownStarted = true;
					m_endTime = m_track.GetEndTime();
					float currentTime = Global.ElapsedTime;
					if (m_endTime > (currentTime + m_track.GetTimeLimit()))
					{
						m_endTime = currentTime + m_track.GetTimeLimit();
					}
				}
			}
			
			if (!m_countdownStarted)
			{
				return;
			}
			
			float timeLeftSeconds = m_endTime - Global.ElapsedTime;
			
			if (timeLeftSeconds < 0f)
			{
				ChangeState<DuelResultScreen2>();
				return;
			}
			
			// Example: 125.7 seconds left gives minutes 2 and seconds 5, shown as "2:05".
			int minutes = (int)timeLeftSeconds / 60;
			int seconds = (int)(timeLeftSeconds - minutes * 60);
			
			string strRemainingTime = minutes + ":" + seconds.ToString("00");
			if (LabelCountdown != null) 
			{
				LabelCountdown.SetText(strRemainingTime);
			}
		}

		private void OnProfileSaved ()
		{
			SwitchToReporter( );
		}
	    private void OnClickedSettings(Magic.Gui.Unity.Controls.Button a_sender)
	    {
	        // Settings and Avatar clicks reach OnMenuButtonClicked through DeferredExecutor. Ski
	        // clicks call it directly.
	        DeferredExecutor.Run(this, delegate { OnMenuButtonClicked(a_sender); });
	    }
	    private void OnClickedAvatar(Magic.Gui.Unity.Controls.Button a_sender)
	    {
	        DeferredExecutor.Run(this, delegate { OnMenuButtonClicked(a_sender); });
	    }
	}
	
	/// <summary>
	/// Plays back a duel replay saved in the offline profile, once the track is ready, and hands
	/// control to a disabled RaceReporter.
	/// </summary>
	public class ReplayDuelScreen : ServiceLocator
	{
		public bool IsLoaded = false;
		
		private RaceTrackController m_track = null;
		public ReplayDuelScreen()
		{
			
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
			
			m_track = ServiceLocator.Get<RaceTrackController>();
			m_track.SetTimeScale(1f);
			
			LoadingStatus a_model = ServiceLocator.Get<LoadingStatus>(); 
			if( a_model.IsLoading() )
			{
				m_track.RunAfterLoading("InitScene",new PostLoadingAction(LoadReplay));
			}
			else
			{
				LoadReplay();
			}
		}
		
		/// <summary>
		/// Returns false until a world with a ready track exists. It then looks up the stored
		/// replay whose Id matches the track's current replay. The challenger's Name is parsed into
		/// RaceGameData and used with the challenger item as the session.
		/// </summary>
		virtual protected bool LoadReplay()
		{
			RaceTrackController ct	= ServiceLocator.Get<RaceTrackController>();
			
			if( ct.World() == null )
			{
				return false;
			}
			else if( !ct.World().IsTrackReady	)
			{
				return false;
			}
			
			XmlGameOfflineProfile rt	= (XmlGameOfflineProfile)ServiceLocator.Get<OfflineProfileService>().GetPlayerProfile();
			
			DuelReplay duelReplay = rt.DuelReplays.Find(
				(DuelReplay a_replay)=>
				{
					return a_replay.Id.Equals(ct.Replay.Id);
				}				
			);
			
			RaceGameData gameData;
			RaceGameData.TryParse(duelReplay.Recording.Challenger.Name,out gameData);
			ct.SetSession(gameData,duelReplay.Recording.Challenger.Item);
			ct.OnActiveChanged(true);
			
			if( !ct.ParallelTrack )
			{
				ct.SpawnSkier();
			}
			// Removes the replay from the profile and saves, so each stored replay is played back
			// only once.
			rt.DuelReplays.Remove(duelReplay);
			ServiceLocator.Get<OfflineProfileService>().Save();
			
			ServiceLocator.Get<RaceHud>().Reset();
			
			RaceReporter reporter = ServiceLocator.Get<RaceReporter>();
			reporter.IsEnabled = false;
			ChangeState<RaceReporter>();

			return true;
		}
	}
	
	/// <summary>
	/// Pauses the race on entry. Friend duels then send their result to the server before moving on
	/// to DuelResultScreen; other race types move on at once.
	/// </summary>
	public class DuelResultScreen2 : ServiceLocator
	{
		public DuelResultScreen2()
		{
		}

		public override void HandleMessage(GameMessage a_event)
		{
			base.HandleMessage(a_event);
			
			StateNetworkTransfer eventResult = a_event as StateNetworkTransfer;
			if( eventResult != null )
			{
				// Moves on only after the transfer has finished and its commands include a
				// SendFriendDuelRequest.
				if( !eventResult.IsTransferring )
				{
					SendFriendDuelRequest replayDone = eventResult.FindCommand<SendFriendDuelRequest>();
					if( replayDone != null )
					{
						ChangeState<DuelResultScreen>();
					}
				}
			}
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
			
			ServiceLocator.Get<RaceTrackController>().OnPausedChanged(true);
			
			if( ServiceLocator.Get<RaceTrackController>().GetRaceType() == Magic.Game.Common.User.RaceType.DUEL_FRIEND )
			{
				RaceGameData result		= ServiceLocator.Get<RaceTrackController>().World().FocusSkier.Context;
				// Credit is used as the seed; a zero credit falls back to the track's race
				// progress.
				int seed				= result.Credit;
				if(  0 == seed )
				{
					seed				= ServiceLocator.Get<RaceTrackController>().GetRaceProgress( );
				}
				DuelBase duel			= ServiceLocator.Get<RaceTrackController>().Replay;
				// Example: a total time of 61234 gives the filter "(time_ms,61234)".
				string strFilter		= "("+"time_ms"+","+result.GetTotalTime()+")";
				
				SendFriendDuelRequest challenge	= new SendFriendDuelRequest(this,duel.Id,seed,result.Serialize(),strFilter,true);
				ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(challenge);
				PushState<StateNetworkTransfer>();
			}
			else
			{
				ChangeState<DuelResultScreen>();
			}
		}
	}
}
