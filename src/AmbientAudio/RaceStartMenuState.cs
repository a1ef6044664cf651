/*
 * Runs the pre-race menu. On entry it snapshots the ghost settings, shows ads, sets the race time
 * scale to 1, builds the menu either immediately or after loading finishes, and sends any pending
 * achievement commands. SetupStartMenu starts the track, loads the GUI and wires the buttons. If a
 * "StartMenuCam" object exists, it reparents the camera object under it and plays its animation,
 * and OnExit undoes that reparenting. Closing the ski sub-screen applies and saves the chosen
 * settings. Start saves the profile and then goes either to a network ghost load or straight to
 * the race reporter.
 */
using App.Achievements;
using App.Controls;
using App.Flow;
using App.Registration;
using AssetStreaming;
using Client.Network;
using Configuration;
using Geometry;
using Json;
using LightmapTransfer;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using LoadingState = App.Registration.LoadingState;
using ProfileManager = App.Flow.ProfileManager;

namespace AmbientAudio
{
	public class RaceStartMenuState : MenuScreen
	{
		[Platform(new MagicPlatform[] { })]
		public Button ButtonAvatar;

		public Button ButtonBack;
		public Button ButtonGhost;
		public Button ButtonSettings;
		public Button ButtonSki;
		public Button ButtonStart;

        /// <summary>
        /// Once true, this stays true until OnExit clears it, and LaunchRace stops rechecking the
        /// ghost settings.
        /// </summary>
        public bool GhostConfigChanged;

        /// <summary>
        /// This is the desired banner visibility. OnUpdate pushes it to the ad manager whenever the
        /// two differ.
        /// </summary>
        protected bool adsVisible;
        private AdMobPluginManager adManager;
        private UnityEngine.GameObject skierObject;
        private UnityEngine.Transform skierParent;
        private UnityEngine.GameObject startMenuCamera;

        /// <summary>
        /// initialMultiGhost, initialMultiModeManual and initialGhostNames hold the ghost settings
        /// as they were at OnEnter, for comparison in HasGhostConfigChanged.
        /// </summary>
        private bool initialMultiGhost;
        /// <summary>
        /// Last seen hidden state, so OnUpdate only reports changes.
        /// </summary>
        private bool wasHidden;
        private bool initialMultiModeManual;
        private System.Collections.Generic.List<string> initialGhostNames;
        private MenuStack menuStack;

        public RaceStartMenuState()
		{
		}

        protected override void ShowSubScreen(ServiceLocator state)
        {
            base.ShowSubScreen(state);
			// Ads are hidden while a sub-screen is open. CloseSubScreen turns them back on.
			adsVisible = false;
        }

        protected override void OnBackRequested()
        {
            // Back first closes an open sub-screen. Only when none was open is the profile saved,
            // with ShowLoadingIfNotReady as the callback.
            if (!CloseSubScreen())
            {
                SaveProfile(ShowLoadingIfNotReady, true);
            }
        }

		public override void HandleMessage(GameMessage message)
        {
			// React on ServerDataSending message
			base.HandleMessage(message);

            StateNetworkTransfer mTransfer = message as StateNetworkTransfer;
            if (mTransfer != null)
            {
				// Get received results from server
                ServiceLocator.Get<AchievementManager>().OnCommandCompleted(mTransfer);
            }
        }

		public override void OnExit()
		{
            ServiceLocator.Get<MenuStack>().Pop(this);
			base.OnExit();
        	GhostConfigChanged = false;

			// Reattach race to parent
            if (startMenuCamera != null)
            {
                startMenuCamera.animation.Stop();
                skierObject.transform.parent = skierParent;
            }
			
            skierObject = null;
            skierParent = null;
			startMenuCamera = null;

            adsVisible = false;
            
            adManager.SetVisible(false);
        }

		public override void OnEnter()
		{
            base.OnEnter();
            
            // Backup states
            menuStack = ServiceLocator.Get<MenuStack>();
            menuStack.Push(this);

            wasHidden = base.IsHidden();

            XmlGameUserConfig tmp_ughConf = (XmlGameUserConfig)ServiceLocator.Get<UserConfigSection>().GetConfig();
            initialMultiGhost = tmp_ughConf.MultiGhost;
            initialMultiModeManual = tmp_ughConf.MultiModeManual;
            // Names are copied in order because HasGhostConfigChanged compares them position by
            // position.
            initialGhostNames = new System.Collections.Generic.List<string>();
            foreach(var rg in tmp_ughConf.MultiGhosts)
            {
                initialGhostNames.Add(rg.Name);
            }

            adManager = ServiceLocator.Get<AdMobPluginManager>();
            adsVisible = true;
            adManager.SetVisible(true);
            
            ServiceLocator.Get<AdMobPluginManager>().RequestNewAd();

            // Init race!
            (ServiceLocator.Get<RaceTrackController>() as RaceSession).SetTimeScale(1f);

            LoadingStatus mLoadingStatus = ServiceLocator.Get<LoadingStatus>();
            // While loading is still running, SetupStartMenu is deferred until it finishes instead
            // of being called now.
            if (mLoadingStatus.IsLoading())
            {
                // Parallel initRace
                ServiceLocator.Get<RaceTrackController>().RunAfterLoading("InitScene", new PostLoadingAction(SetupStartMenu));
            }
            else
            {
                // Serial initRace
                SetupStartMenu();
            }

			// Training skips the achievement sync. The transfer state is pushed only when at least
			// one command was queued.
			if (!ServiceLocator.Get<RaceTrackController>().IsTraining())
			{
            	ClientCommand mBestResult = ServiceLocator.Get<AchievementManager>().CreateSendCommand();
				if (mBestResult != null)
				{
					ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(mBestResult);
				}

            	var mHighscoreResults = ServiceLocator.Get<AchievementManager>().CreateCommands();
            	if (mHighscoreResults.Count > 0)
            	{
                	ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommands(mHighscoreResults);
            	}

				if (mBestResult != null || mHighscoreResults.Count > 0)
				{
					PushState<StateNetworkTransfer>();
				}
			}
		}

        public override void HandleBackPressed(ref bool handled)
        {
            // While the menu bar is hidden, handled stays false and the back press is left for
            // other handlers.
            if(!CanvasMenuBar.isVisible)
            {
                return;
            }

            handled = true;

            OnBackRequested();
        }

        protected override void OnLateEnable()
		{
			base.OnLateEnable();

			ServiceLocator.TrackEvent("racestartmenu", null);
        }

        protected override bool CloseSubScreen()
        {
            // The sub-screen is captured before closing so the code can tell which one was closed.
            ServiceLocator mPreviousState = currentSubScreen;
            if (base.CloseSubScreen())
            {
                adsVisible = true;
                if (mPreviousState is AvatarOptions)
                {
                    ServiceLocator.Get<RaceTrackController>().RefreshPlayerSettings();
                }
                else if (mPreviousState is SkiAdvancedScreen)
                {
                    SkiAdvancedScreen mSkiScreen = ServiceLocator.Get<SkiAdvancedScreen>();
                    RaceTrackController mTrack = ServiceLocator.Get<RaceTrackController>();
                    XmlDictionary<string> mSettings = ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Settings;

                    // Counts as online settings only when OnlineSaved has a value and that value
                    // is true.
                    bool mUsedOnlineSettings = mSettings.OnlineSaved.HasValue() && mSettings.OnlineSaved.GetValue();

                    SkiSettings mDeck = mSkiScreen.GetSettings();
                    // Settings that are not valid for the current mode, track and weather are
                    // reset to defaults before being applied and saved.
                    if (!mDeck.IsValidFor(mTrack.GameMode, mTrack.TrackName, mTrack.Weather))
                    {
                        mDeck.ApplyDefaults();
                    }
                    
                    if (mUsedOnlineSettings)
                    {
                        // The online flag stays true only if the ski screen reports no
                        // modifications.
                        mSettings.OnlineSaved = (OptionalValue<bool>)!mSkiScreen.IsModified();
                    }
                    
                    mTrack.ApplySettings(mDeck);
                    mDeck.Save();
                }

                return true;
            }

            return false;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if(adManager.IsShowing() != adsVisible)
                adManager.SetVisible(adsVisible);

            // Acts only after the GUI exists, and only when the hidden state has flipped since the
            // last frame.
            if (GetScreenState() != null && wasHidden != base.IsHidden())
            {
                bool visible = !base.IsHidden();
                wasHidden = base.IsHidden();

                menuStack.SetVisible(this, visible);
            }
        }

        /// <summary>
        /// Evaluates and opens the appropriate 
        /// state for the ghost button.
        /// </summary>
        protected virtual void OpenGhostRace()
        {
			// Training opens RaceFinishedDialog; otherwise RaceFinishedHud opens.
			if (ServiceLocator.Get<RaceTrackController>().IsTraining())
			{
				ShowSubScreen(ServiceLocator.Get<RaceFinishedDialog>());
			}
			else
			{
            	ShowSubScreen(ServiceLocator.Get<RaceFinishedHud>());
			}
        }

        protected virtual void StartRace()
        {
            SaveProfile(OnStartRequested, true);
        }
		
        protected virtual void OnMenuButtonClicked(Button button)
        {
            RememberFocus(button);
			
            if (button == ButtonSettings)
            {
                ShowSubScreen(ServiceLocator.Get<PlainAvatarOptions>());
            }
            else if (button == ButtonSki)
            {
                ServiceLocator.Get<SkiAdvancedScreen>().SetSettings(ServiceLocator.Get<RaceTrackController>().GetSessionSettings());
                ShowSubScreen(ServiceLocator.Get<SkiAdvancedScreen>());
            }
            else if (button == ButtonGhost)
            {
                OpenGhostRace();
            }
            else if (button == ButtonAvatar)
            {
                ShowSubScreen(ServiceLocator.Get<AvatarOptions>());
            }
        }

        protected void ShowLoadingIfNotReady()
        {
            if (!ServiceLocator.Get<LoadingStatus>().IsLoading())
            {
                ServiceLocator.Get<LoadingState>().WaitUntilReady();
            }
        }
		
        protected virtual bool SetupStartMenu()
        {
            RaceTrackController mTrack = ServiceLocator.Get<RaceTrackController>();
            // Returns false without changing anything while the world is missing or the track is
            // not ready.
            if (mTrack.World() == null || !mTrack.World().IsTrackReady)
            {
                return false;
            }

            mTrack.Begin();
            mTrack.OnActiveChanged(false);

            // The skier is spawned here only for non-parallel tracks.
            if (!mTrack.ParallelTrack)
            {
                mTrack.SpawnSkier();
            }

            mTrack.Ghosts.ApplyPending();
			
			ServiceLocator.Get<RaceHud>().Reset();

            XmlGameEdition ge = (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;
            // Picks the "avatar" or "non-avatar" GUI variant from the edition's DressCustomization
            // flag.
            string tmp_type = ge.DressCustomization ? "avatar" : "non-avatar";
            SetScreenState(GuiReader.LoadGui(this, "StateGameRaceStartMenu", new System.Collections.Generic.List<string>(2){tmp_type}));
            
            InitMenuBar();

            ButtonStart.OnClick = OnStartClicked;
            ButtonBack.OnClick = OnBackClicked;
            ButtonSettings.OnClick = OnSettingsClicked;

            // ButtonAvatar can be absent from the loaded GUI, so it is wired only when set.
            if (ButtonAvatar != null)
            {
                ButtonAvatar.OnClick = OnAvatarClicked;
            }
            
            ButtonSki.OnClick = OnMenuButtonClicked;
            ButtonGhost.OnClick = OnMenuButtonClicked;

            GetScreenState().Show();

            // Run start menu camera animation
            startMenuCamera = UnityEngine.GameObject.Find("StartMenuCam");
            if (startMenuCamera != null)
            {
                skierObject = mTrack.World().CameraObject;
                skierParent = skierObject.transform.parent;
                // The camera object is placed under the animated camera with an identity local
                // transform so it follows the animation. Its TargetCameraBase is paused meanwhile.
                skierObject.transform.parent = startMenuCamera.transform;
                skierObject.transform.localPosition = UnityEngine.Vector3.zero;
                skierObject.transform.localRotation = UnityEngine.Quaternion.identity;
                skierObject.transform.localScale = UnityEngine.Vector3.one;

                TargetCameraBase mTargCamBase = skierObject.GetComponent<TargetCameraBase>();
                mTargCamBase.Pause = true;

                startMenuCamera.animation.Play();
            }

            ServiceLocator.Get<AdMobPluginManager>().SetPosition(AdMobPluginManager.BannerState.Visible, AdMobPluginManager.HorizontalAlignment.Right);

            return true;
        }
        
        /// <summary>
        /// The comparison is order-sensitive. Saved names [A, B] against current [B, A] count as a
        /// change.
        /// </summary>
        private bool HasGhostConfigChanged()
        {
            XmlGameUserConfig tmp_ughConf = (XmlGameUserConfig)ServiceLocator.Get<UserConfigSection>().GetConfig();
            if (initialMultiGhost != tmp_ughConf.MultiGhost || initialMultiModeManual != tmp_ughConf.MultiModeManual)
            {
                return true;
            }
            
            if (initialGhostNames.Count != tmp_ughConf.MultiGhosts.Count)
            {
                return true;
            }
            
            for (int i = 0; i < tmp_ughConf.MultiGhosts.Count; ++i)
            {
                XmlReplayGhost rg = tmp_ughConf.MultiGhosts[i];
                if (rg.Name != initialGhostNames[i])
                {
                    return true;
                }
            }
            
            return false;
        }
		
        private void LaunchRace()
		{
            RaceTrackController mTrack = ServiceLocator.Get<RaceTrackController>();
        	
			if(!GhostConfigChanged)
            	GhostConfigChanged |= HasGhostConfigChanged();
        	
            // Goes through the network ghost load when the race is not training and any of these
            // holds: little time remains, a ghost reload is forced, or the ghost settings changed.
            // Otherwise it goes straight to the reporter.
            if (!mTrack.IsTraining() && (!mTrack.HasLongTimeRemaining() || mTrack.Ghosts.ForceReload || GhostConfigChanged))	// Network race
            {
                ChangeState<RaceGhostLoadState>();
            }
            else
            {
				ChangeState<RaceReporter>();
			}
            
            AssetBundleManager.DeleteUnusedAssets();
        }

        private void OnStartRequested()
        {
            LaunchRace();
        }
        
        private void OnStartClicked(Button button)
        {
            StartRace();
        }
        
        private void OnBackClicked(Button button)
        {
            OnBackRequested();
        }
        
        private void OnSettingsClicked(Button button)
        {
            // Settings and avatar clicks are run through DeferredExecutor, while ski and ghost
            // clicks call OnMenuButtonClicked directly.
            DeferredExecutor.Run(this, delegate() { OnMenuButtonClicked(button); });
        }

        private void OnAvatarClicked(Button button)
        {
            DeferredExecutor.Run(this, delegate() { OnMenuButtonClicked(button); });
        }
	}
}
