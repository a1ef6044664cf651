/*
 * Runs the track selection screen: it builds a swipeable carousel of track slots from the
 * edition's track list, decides for each track whether it is open or locked and what state its
 * tournament is in, and keeps one selected track whose details panel, mode buttons and ranking
 * link are redrawn from that state. OnEnter fetches the user config and profile manager.
 * OnLateEnable loads the layout, builds the pages and queues any missing network data. LayoutPages
 * positions the pages and makes the first call to RefreshTrackStates, and OnUpdate re-evaluates
 * the selected track about once a second. Starting a race runs as a chain of pushed states
 * (version check, track activation, network transfer, dialogs). HandleMessage resumes that chain
 * when each state returns, using m_SelectedButton to remember which mode was asked for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AmbientAudio;
using App.Achievements;
using App.Commands;
using App.Flow;
using App.Globals;
using App.Registration;
using App.Requests;
using AssetStreaming;
using Client.Network;
using Configuration;
using Geometry;
using LightmapTransfer;
using ProfileManager = App.Flow.ProfileManager;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace App.Controls
{
    /// <summary>
    /// Screen registered on the MenuStack while enabled; it owns the track carousel, the tournament
    /// panel and the user menu, and hands control to other states through PushState and
    /// ChangeState.
    /// </summary>
    public class TrackSelectionMenu : MenuScreen
    {
        #region sub classes

        /// <summary>
        /// Derived in UpdateTrackState from whether the slot's lock image is visible;
        /// RefreshTournamentPanel disables every mode button while the selected track is Locked.
        /// </summary>
        public enum TrackLockState
        {
            Locked = 0,
            Unlocked = 1
        }

        /// <summary>
        /// One cloned copy of the CanvasPage template plus the track items placed into its
        /// "CanvasTrack" slots, in slot order.
        /// </summary>
        protected class TrackPage
        {
            public Canvas Canvas;
            public List<TrackItem> Tracks;

            public TrackPage()
            {
                Tracks = new List<TrackItem>();
            }
        }

        /// <summary>
        /// Per-slot data: the controls are bound once in BuildTrackPages, while the activators,
        /// progress, access flag and states are recomputed by RefreshTrackStates and
        /// UpdateTrackState.
        /// </summary>
        public class TrackItem
        {
            public Canvas Canvas;
            public int TrackId;
            public Image ImageLocked;
            public bool IsBonus;
            public bool IsPremium;
            public bool IsQualified;
            public Label LabelActivationDate;
            public Label LabelName;
            public Label LabelNameLocked;
            public Label LabelProgress;
            public string TrackName;
            /// <summary>
            /// RefreshTrackStates resets this to false and only SetStateLocked sets it to true;
            /// when true, Training and an up-to-date version check push TrackActivationResult
            /// instead of starting the mode directly.
            /// </summary>
            public bool HasRaceAccess;
            /// <summary>
            /// Activation entry with IsQualifier true for this track and the current game mode, or
            /// null when the decoded list has none.
            /// </summary>
            public XmlTrackActivatorEntry UnlockActivator;
            public TrackLockState LockState;
            public RadioButton RadioButton;
            /// <summary>
            /// Activation entry with IsQualifier false for this track and mode; its dates decide
            /// the tournament state, and its Id is the key for TournamentProgress.
            /// </summary>
            public XmlTrackActivatorEntry TournamentActivator;
            /// <summary>
            /// Looked up in ProgressStore by TournamentActivator.Id; it is null for the default
            /// profile or after RefreshTrackStates clears it.
            /// </summary>
            public ProgressValue TournamentProgress;
            public StartTournamentModeRequest.TournamentState TournamentStateValue;
        }
        #endregion

        #region fields

        private const float UPDATE_TIMEOUT = 1f;

        public Button ButtonAchievements;
        public Button ButtonAvatar;
        public Button ButtonBack;
        public Button ButtonCredits;
        public Button ButtonEdit;
        
        [Platform(new MagicPlatform[] { })]
        public Button ButtonFbConnect;
        
        [Platform(new MagicPlatform[] { })]
        public Button ButtonFbInvite;
        
        public Button ButtonLogin;
        public Button ButtonLogout;
        public Button ButtonQualification;
        public Button ButtonRanking;
        public Button ButtonSettings;
        public Button ButtonToggleUserMenu;
        public Button ButtonTournament;
        public Button ButtonTraining;
        
        [Platform(new MagicPlatform[] { })]
        public Button ButtonWeather;
        public Canvas CanvasContent;
        public Canvas CanvasDataBonusTrack;
        public Canvas CanvasDataDefault;
        public Canvas CanvasDataMinimode;
        public Canvas CanvasLoggedIn;
        public Canvas CanvasLoggedOut;
        public Canvas CanvasPage;
        public Canvas CanvasSubUserMenu;
        public Canvas CanvasSwipeContent;
        
        public Canvas CanvasTournamentClosed;
        public Canvas CanvasTournamentNotStarted;
        public Canvas CanvasTournamentRunning;
        
        public Canvas CanvasTrackSwipe;
        /// <summary>
        /// Null until a track is selected; RefreshTournamentPanel and UpdateTrackState return early
        /// while it is null.
        /// </summary>
        public TrackItem SelectedTrack;
        
        public Image ImageUserUp;
        
        [Platform(new MagicPlatform[] { })]
        public Image ImageWeather;
        
        public Label LabelQualificationTimeValue;
        public Label LabelUsername;
        public Text TextPremium;
        public Text TextTournamentInfo;
        public Text TextUnlock;
        protected XmlUserConfig UserConfig;
        private XmlGameEdition m_FacebookGameEdition;
        /// <summary>
        /// Set by RefreshTrackStates once pages are laid out and cleared on enable and exit;
        /// UpdateTrackState does nothing while it is false.
        /// </summary>
        protected bool TracksLoaded;
        protected GameMode GameMode;
        protected bool ShowRaceCalendar;
        /// <summary>
        /// Last value seen from GetOverlayState; OnUpdate compares against it so the MenuStack
        /// visibility is only changed when the overlay state flips.
        /// </summary>
        private bool m_LastOverlayState;
        private bool m_IsMinimodeEnabled;
        /// <summary>
        /// Becomes true only in LayoutPages; RefreshTrackStates returns immediately before that, so
        /// track states are never computed against pages that have not been positioned.
        /// </summary>
        private bool m_IsLoaded;
        private MenuStack m_MenuStack;
        protected List<TrackPage> TrackPages;
        /// <summary>
        /// Holds Training, Qualification or Tournament while a mode request is in progress;
        /// StartRace returns without starting anything when it is null, and login, navigation
        /// results and OnLateEnable clear it.
        /// </summary>
        private Button m_SelectedButton; //the button to be displayed to the user...
        private ProfileManager m_ProfileManager;
        /// <summary>
        /// Result of the last successful StartTournamentModeRequest; StartRace reads its Weather
        /// and Laps for a tournament race and then sets it back to null.
        /// </summary>
        private StartTournamentModeRequest.TournamentStartInfo m_TournamentInfo;
        private SwipeAnimator m_TrackSwipe;
        /// <summary>
        /// Number of "CanvasTrack" slots found in the CanvasPage template; BuildTrackPages uses it
        /// to size the page count.
        /// </summary>
        private int m_TracksPerPage;
        /// <summary>
        /// Counts down by the frame delta; since it starts at 0, the first OnUpdate already runs
        /// UpdateTrackState.
        /// </summary>
        private float m_TimerUpdateTimeout;
        protected PanelSlider UserMenu;
        /// <summary>
        /// Index into WeatherCycle, kept between 0 and 2 and matched to UserConfig.Weather in
        /// OnLateEnable and CycleWeather.
        /// </summary>
        protected int WeatherIndex;

        /// <summary>
        /// CycleWeather steps through this order, SUN to SNOW to ICE and back to SUN; the indexes
        /// 0, 1 and 2 set in OnLateEnable's switch follow the same order.
        /// </summary>
        protected Weather[] WeatherCycle = {Weather.SUN, Weather.SNOW, Weather.ICE};

        #endregion

        #region class methods

        /// <summary>
        /// Returns the Tracks array of the decoded activation data from the user config;
        /// FindActivatorEntry and GetDefaultTrackName read entries from it by mode, track id and
        /// index.
        /// </summary>
        protected XmlTrackActivatorEntry[] GetTrackActivations()
        {
            return UserConfig.TrackActivation.GetDecoded().Tracks;
        }

        /// <summary>
        /// HandleButtonClick hides CanvasContent when it opens a sub screen, so closing one shows
        /// the content again; with no sub screen open, back saves the profile and goes to mode
        /// selection.
        /// </summary>
        protected override void OnBackRequested()
        {
            if (CloseSubScreen())
                CanvasContent.isVisible = true;
            else
                OpenMainMenu();
        }

        /// <summary>
        /// Places the pages side by side at index times page width; a width of 800 gives X
        /// positions 0, 800 and 1600. It then activates swiping and sets m_IsLoaded before calling
        /// RefreshTrackStates, so this is the first call that actually computes track states.
        /// </summary>
        protected override void LayoutPages()
        {
            base.LayoutPages();

            for (var i = 0; i < TrackPages.Count; i++)
            {
                var page = TrackPages[i];
                page.Canvas.SetX(i * page.Canvas.GetBounds().width);
            }

            m_TrackSwipe.Activate();
            m_IsLoaded = true;
            RefreshTrackStates();
        }

        /// <summary>
        /// Receives the state that has just returned. The mode flow is: a mode button saves the
        /// profile, SelectMode pushes VersionCheckState, an up-to-date result either pushes
        /// TrackActivationResult or calls StartSelectedMode, a network transfer or dialog follows,
        /// and StartRace runs last. Each step comes back through one of the branches below, and
        /// m_SelectedButton says which mode to continue.
        /// </summary>
        public override void HandleMessage(GameMessage message)
        {
            base.HandleMessage(message);

            if (IsNavigationMessage(message))
            {
                RefreshProfileView();

                // When the profile is the default one after login, signup or delete screens, the
                // pending mode is dropped so it does not resume without a logged-in user.
                if (m_ProfileManager.GetCurrentProfile().IsDefaultProfile)
                    m_SelectedButton = null;

                if (IsReadyToLeave(message))
                {
                    m_SelectedButton = null;
                }
                else if (message is RegistrationMenu)
                {
                    // A finished registration moves on to the Facebook connect screen; that
                    // screen's return is handled in the branch below.
                    PushState<FacebookConnectScreen>();
                }
                else if (m_SelectedButton != null)
                {
                    // A navigation screen returned while a mode was pending (for example the
                    // signup pushed by SelectMode), so the mode flow continues with the version
                    // check.
                    ShowVersionCheck();
                }
                else if (currentSubScreen is AchievementsScreen)
                {
                    ServiceLocator.Get<AchievementsScreen>().Refresh();
                }
                else if (ServiceLocator.Get<ProgressStore>().GetProgress() == null)
                {
                    if (!m_ProfileManager.GetCurrentProfile().IsDefaultProfile)
                    {
                        ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new RankInfoRequest(null));
                        ServiceLocator.Get<StateNetworkTransfer>().isErrorMode = true;
                        PushState<StateNetworkTransfer>();
                    }
                    RefreshTournamentPanel();
                }
            }
            else if (message is FacebookConnectScreen)
            {
                RefreshProfileView();

                // A successful Facebook login leads on to the invite screen; otherwise any pending
                // mode continues.
                if ((message as FacebookConnectScreen).IsLoggedIn())
                    PushState<FacebookInviteScreen>();
                else if (m_SelectedButton != null)
                    ShowVersionCheck();
            }
            else if (message is FacebookInviteScreen && m_SelectedButton != null)
            {
                ShowVersionCheck();
            }

            var transfer = message as StateNetworkTransfer;

            // Every request found in the returned transfer is checked on its own, and each one is
            // handled only once the transfer has stopped transferring. The branch ends with a
            // return, so the dialog and version-check checks below never see a transfer.
            if (transfer != null)
            {
                var rankInfoRequest = transfer.FindCommand<RankInfoRequest>();

                // Rank infos are stored only from an error-free, finished request; the tournament
                // progress of every track is then looked up again, because qualification depends
                // on it.
                if (rankInfoRequest != null && !rankInfoRequest.HasError() && !transfer.IsTransferring)
                {
                    ServiceLocator.Get<ProgressStore>().SetRankInfos(rankInfoRequest.RankInfos);

                    foreach (var track in TrackPages.SelectMany(x => x.Tracks))
                    {
                        UpdateTournamentProgress(track);
                    }
                    RefreshTournamentPanel();
                }

                var videoModeRequest = transfer.FindCommand<StartVideoModeRequest>();

                if (!transfer.IsTransferring && videoModeRequest != null && !videoModeRequest.HasError())
                {
                    ServiceLocator.Get<ProgressStore>().VideoModes = videoModeRequest.VideoModes;
                }

                var qualifyingRequest = transfer.FindCommand<StartQualifyingModeRequest>();

                if (!transfer.IsTransferring && qualifyingRequest != null && !qualifyingRequest.HasError())
                {
                    // A non-empty TrackId from the qualifying request that differs from the stored
                    // MessageOfTheDay is stored and shown once in a dialog; the race then starts
                    // when that dialog returns, through the ActiveResultDialog branch with
                    // ButtonQualification. A repeated or empty value starts the race at once.
                    if (!string.IsNullOrEmpty(qualifyingRequest.TrackId) && !ServiceLocator.Get<ModeGameMenu>().MessageOfTheDay.Equals(qualifyingRequest.TrackId))
                    {
                        ServiceLocator.Get<ModeGameMenu>().MessageOfTheDay = qualifyingRequest.TrackId;
                        PushState<ActiveResultDialog>().Text.SetText(qualifyingRequest.TrackId);
                    }
                    else
                    {
                        StartRace();
                    }
                }

                var tournamentRequest = transfer.FindCommand<StartTournamentModeRequest>();

                if (!transfer.IsTransferring && tournamentRequest != null)
                {
                    if (!tournamentRequest.HasError() && tournamentRequest.Info != null)
                    {
                        m_TournamentInfo = tournamentRequest.Info;
                        // The Slots value is saved as the config's TournamentId, which
                        // SendTrackAnalytics later reports with the race.
                        ServiceLocator.Get<UserConfigSection>().GetConfig().TournamentId = tournamentRequest.Info.Slots;

                        // A non-empty Track text in the tournament info is shown to the user
                        // instead of starting; only an empty one leads straight to StartRace.
                        if (!string.IsNullOrEmpty(m_TournamentInfo.Track))
                        {
                            var message2 = m_TournamentInfo.Track;

                            // For Difficulty 1 before the start, the start time is shifted by the
                            // activation offset, and the difference to now is turned into
                            // milliseconds (10,000 ticks per millisecond) and negated to give the
                            // time remaining. For example, a start 2 h 30 min ahead gives 2.5
                            // total hours, which is shown as "02:30:00". Starts more than 6 hours
                            // away, or already passed, show the start date instead.
                            if (m_TournamentInfo.Difficulty == 1 && m_TournamentInfo.IsNotStarted)
                            {
                                long offset = ServiceLocator.Get<TrackActivationResult>().ElapsedMilliseconds;
                                DateTime startTime = m_TournamentInfo.StartTime.AddMilliseconds(offset);
                                long elapsedMilliseconds = (DateTime.Now.Ticks - startTime.Ticks) / 10000L;
                                TimeSpan remaining = TimeSpan.FromMilliseconds(elapsedMilliseconds * -1L);

                                if (remaining.TotalHours > 0d && remaining.TotalHours < 6d)
                                {
                                    message2 = Localization.Get("StateMenuTrackSelection.TournamentNotStarted.Span");
                                    var timeSpan = remaining.Hours.ToString("00") + ":" + remaining.Minutes.ToString("00") + ":" + remaining.Seconds.ToString("00");
                                    message2 = message2.Replace("%timespan%", timeSpan);
                                }
                                else
                                {
                                    message2 = Localization.Get("StateMenuTrackSelection.TournamentNotStarted.Date");
                                    message2 = message2.Replace("%date%", FormatDate(m_TournamentInfo.StartTime));
                                }

                                // This is shown as an ErrorState; when it returns, the dialog
                                // branch only starts a tournament race for Difficulty 0, so this
                                // case does not lead to a race.
                                message2 = message2 + " " + Localization.Get("TryAgainLater");
                                PushState<ErrorState>().Text.SetText(message2);
                            }
                            else
                            {
                                // When this dialog returns, a tournament race starts only if the
                                // info has Difficulty 0 and IsNotStarted.
                                PushState<ActiveResultDialog>().Text.SetText(message2);
                            }
                        }
                        else
                        {
                            StartRace();
                        }
                    }
                    else if (tournamentRequest.GetErrorCode() == ClientCommand.ErrorCodes.ERROR_SEASONOVER)
                    {
                        ButtonTournament.SetEnabled(false);
                    }
                }
                return;
            }

            var activationResult = message as TrackActivationResult;

            if (activationResult != null)
            {
                // Both active and inactive results redraw the track states, but only an active
                // track continues into the chosen mode; any other result carries on to the checks
                // below.
                if (activationResult.Result == TrackActivationResult.ActivationResult.RESULT_TRACK_ACTIVE ||
                    activationResult.Result == TrackActivationResult.ActivationResult.RESULT_TRACK_INACTIVE)
                {
                    RefreshTrackStates();

                    if (activationResult.Result == TrackActivationResult.ActivationResult.RESULT_TRACK_ACTIVE)
                        StartSelectedMode();
                    return;
                }
            }

            if (message is ActiveResultDialog || message is ErrorState)
            {
                // Runs when a message or error dialog from the qualifying or tournament branches
                // is closed, and starts the pending race in the cases shown.
                if (m_SelectedButton == ButtonQualification)
                {
                    StartRace();
                }
                else if (m_SelectedButton == ButtonTournament && m_TournamentInfo != null && m_TournamentInfo.Difficulty == 0 && m_TournamentInfo.IsNotStarted)
                {
                    StartRace();
                }
                return;
            }

            // An out-of-date version check ends the flow here. An up-to-date one routes tracks
            // with race access through TrackActivationResult first, whose result comes back in the
            // activation branch above.
            if (message is VersionCheckState && ((VersionCheckState) message).UpToDate)
            {
                if (SelectedTrack.HasRaceAccess)
                {
                    ServiceLocator.Get<TrackActivationResult>().TrackName = SelectedTrack.TrackName;
                    PushState<TrackActivationResult>();
                }
                else
                {
                    StartSelectedMode();
                }
            }
        }

        /// <summary>
        /// Clears the stored TrackName only when the selected track has race access, saves the
        /// config, and removes this screen from the MenuStack that OnLateEnable pushed it onto.
        /// Clearing TracksLoaded keeps UpdateTrackState inactive until the pages are laid out
        /// again.
        /// </summary>
        public override void OnExit()
        {
            if (SelectedTrack != null && SelectedTrack.HasRaceAccess)
                ServiceLocator.Get<UserConfigSection>().GetConfig().TrackName = string.Empty;

            ServiceLocator.Get<UserConfigSection>().Save();
            ServiceLocator.Get<MenuStack>().Pop(this);
            TracksLoaded = false;
            base.OnExit();
        }

        /// <summary>
        /// Fetches UserConfig and m_ProfileManager, which OnLateEnable and the later handlers read
        /// without checking for null.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            ShowRaceCalendar = false;
            UserConfig = ServiceLocator.Get<UserConfigSection>().GetConfig();
            m_ProfileManager = ServiceLocator.Get<ProfileManager>();
        }

        /// <summary>
        /// A profile change looks up tournament progress again for every track, because the default
        /// profile has none. A locale change re-reads every track name from Localization. The base
        /// handler runs after both.
        /// </summary>
        public override void HandleEvent(object message, ref bool handled)
        {
            if (message is ProfileManager.ProfileChangedMessage)
            {
                foreach (var track in TrackPages.SelectMany(x => x.Tracks))
                {
                    UpdateTournamentProgress(track);
                }
                RefreshTournamentPanel();
                RefreshProfileView();
            }
            if (message is CultureMap.LocaleHelper)
            {
                foreach (var track in TrackPages.SelectMany(x => x.Tracks))
                {
                    track.LabelNameLocked.SetText(Localization.Get(track.TrackName));
                    track.LabelName.SetText(Localization.Get(track.TrackName));
                }
                RefreshTournamentPanel();
                RefreshProfileView();
            }
            base.HandleEvent(message, ref handled);
        }

        /// <summary>
        /// The order matters here: the game mode and edition must be set before GetScreenTags picks
        /// the layout, BindControls must run before BuildTrackPages uses CanvasPage, and the swipe
        /// animator is created after the pages are built. Track states are not computed here; that
        /// waits for LayoutPages.
        /// </summary>
        protected override void OnLateEnable()
        {
            base.OnLateEnable();
            ServiceLocator.TrackScreen("trackselection", null);

            GameMode = UserConfig.GameMode;
            // Any game mode other than DEFAULT counts as minimode, which selects the "minimode"
            // layout tag and hides the tournament button.
            m_IsMinimodeEnabled = GameMode != GameMode.DEFAULT;
            m_FacebookGameEdition = (XmlGameEdition) ServiceLocator.Get<TrackCatalog>().Edition;

            ServiceLocator.Get<ModeGameMenu>().EnabledCameraAds = false;

            ((ServiceLocator) this).SetScreenState((ScreenState) GuiReader.LoadGui(this, "StateMenuTrackSelection", GetScreenTags()));
            BindControls();
            BuildTrackPages();

            m_MenuStack = ServiceLocator.Get<MenuStack>();
            m_MenuStack.Push(this);
            m_LastOverlayState = GetOverlayState();
            m_IsLoaded = false;
            TracksLoaded = false;

            // All detail panels start hidden; RefreshTournamentPanel shows the right ones once a
            // track is selected.
            CanvasDataBonusTrack.isVisible = false;
            CanvasDataDefault.isVisible = false;
            CanvasDataMinimode.isVisible = false;
            TextTournamentInfo.isVisible = false;
            TextPremium.isVisible = false;
            TextUnlock.isVisible = false;

            UserMenu = CreateUserMenuSlider(ButtonToggleUserMenu, CanvasSubUserMenu, ImageUserUp, null, null);

            m_TrackSwipe = new SwipeAnimator(CanvasTrackSwipe, SwipeBase.SwipeAxis.Horizontal, SwipeAnimator.SnapAlignment.Center);
            // OnPageSwiped does nothing in this class; subclasses can override it to react to page
            // changes.
            m_TrackSwipe.IndexChanged = OnPageSwiped;

            if (!m_FacebookGameEdition.DressCustomization)
                ButtonAvatar.isVisible = false;

            ButtonTraining.OnClick = OnTrainingClicked;
            ButtonQualification.OnClick = OnQualificationClicked;
            ButtonTournament.OnClick = OnTournamentClicked;

            if (ButtonWeather != null)
                ButtonWeather.OnClick = OnWeatherClicked;

            m_SelectedButton = null;
            ButtonBack.OnClick = OnBackClicked;
            ButtonSettings.OnClick = OnSettingsClicked;
            ButtonCredits.OnClick = OnCreditsClicked;
            ButtonLogin.OnClick = OnLoginClicked;
            ButtonEdit.OnClick = OnEditClicked;
            ButtonLogout.OnClick = OnLogoutClicked;
            ButtonAvatar.OnClick = OnAvatarClicked;

            if (ButtonFbConnect != null && ButtonFbInvite != null)
            {
                ButtonFbConnect.OnClick = OnFbConnectClicked;
                ButtonFbInvite.OnClick = OnFbInviteClicked;
            }

            ButtonAchievements.OnClick = OnAchievementsClicked;

            RefreshProfileView();

            //get weather info from the user profile....
            switch (UserConfig.Weather)
            {
                default:
                    UserConfig.Weather = (int) Weather.SUN;
                    WeatherIndex = 0;
                    break;
                case (int) Weather.ICE:
                    WeatherIndex = 2;
                    break;
                case (int) Weather.SNOW:
                    WeatherIndex = 1;
                    break;
            }

            if (m_IsMinimodeEnabled)
            {
                // In minimode the training button takes the hidden tournament button's vertical
                // position.
                ButtonTraining.SetTop(ButtonTournament.GetTop());
                ButtonTournament.isVisible = false;
            }

            RefreshWeatherImage();

            // For a logged-in user, missing rank infos and missing video modes are each queued on
            // the shared transfer state, and one transfer then runs with the race calendar
            // message. Their results come back through HandleMessage's transfer branch. The
            // default profile queues nothing.
            var isProgressMissing = ServiceLocator.Get<ProgressStore>().GetProgress() == null;
            var isVideoModesMissing = ServiceLocator.Get<ProgressStore>().VideoModes == null;

            if (isProgressMissing && !m_ProfileManager.GetCurrentProfile().IsDefaultProfile)
            {
                ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new RankInfoRequest(this));
                ShowRaceCalendar = true;
            }

            if (isVideoModesMissing && !m_ProfileManager.GetCurrentProfile().IsDefaultProfile)
            {
                ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new StartVideoModeRequest(this));
                ShowRaceCalendar = true;
            }

            if (ShowRaceCalendar)
            {
                ServiceLocator.Get<StateNetworkTransfer>().isErrorMode = true;
                ServiceLocator.Get<StateNetworkTransfer>().customMessage = Localization.Get("StateMenuTrackSelection.MessageRaceCalendar");
                PushState<StateNetworkTransfer>();
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Swipe input is processed only while the carousel content is visible and no overlay
            // is on top.
            if (m_TrackSwipe != null && CanvasContent != null && CanvasContent.isVisible && !GetOverlayState())
                m_TrackSwipe.Update();

            m_TimerUpdateTimeout -= UnityEngine.Time.deltaTime;

            // About once a second, for example every 60 frames at 60 fps, the selected track's
            // tournament and lock state are re-evaluated so clock-driven changes appear without
            // user input.
            if (m_TimerUpdateTimeout < 0)
            {
                m_TimerUpdateTimeout = 1f;
                UpdateTrackState(SelectedTrack);
            }

            // When the overlay state flips, the MenuStack entry is shown only while this screen is
            // on top, that is, while no overlay is present.
            if (GetTopState() != null && m_LastOverlayState != GetOverlayState())
            {
                var isTop = !GetOverlayState();
                m_LastOverlayState = GetOverlayState();
                m_MenuStack.SetVisible(this, isTop);
            }
        }

        /// <summary>
        /// The four screens whose return triggers the profile refresh and the resume logic at the
        /// start of HandleMessage.
        /// </summary>
        protected virtual bool IsNavigationMessage(GameMessage message)
        {
            return message is SignupMenuState ||
                   message is LoginScreen ||
                   message is RegistrationMenu ||
                   message is ProfileDeleteScreen;
        }

        protected virtual void OnPageSwiped(int h, int i)
        {
        }

        /// <summary>
        /// Hides CanvasContent before any sub screen opens; OnBackRequested shows it again. Credits
        /// saves the profile before switching state and does not open a sub screen.
        /// </summary>
        protected virtual void HandleButtonClick(Button button)
        {
            CanvasContent.isVisible = false;
            if (button == ButtonCredits)
            {
                SaveProfile(ShowCredits, true);
            }
            else if (button == ButtonSettings)
            {
                ShowSubScreen(ServiceLocator.Get<PlainAvatarOptions>());
            }
            else if (button == ButtonAvatar)
            {
                ButtonBack.isVisible = true;
                ShowSubScreen(ServiceLocator.Get<AvatarOptions>());
            }
            else if (button == ButtonAchievements)
            {
                ButtonBack.isVisible = true;
                ShowSubScreen(ServiceLocator.Get<AchievementsScreen>());
            }
        }

        /// <summary>
        /// Always returns two tags in this order: the Facebook tag from the edition, then the mode
        /// tag, matching the layout variants loaded in OnLateEnable.
        /// </summary>
        protected virtual List<string> GetScreenTags()
        {
            var fb = m_FacebookGameEdition.IsFacebookEnabled() ? "facebook" : "non-facebook";
            var hardcore = !m_IsMinimodeEnabled ? "default" : "minimode";

            var list = new List<string>();
            list.Add(fb);
            list.Add(hardcore); 
            return list;
        }

        /// <summary>
        /// Recomputes every track. A runtime flag opens all tracks. When the unlock or tournament
        /// activator is enabled, tracks for which IsTrackLocked is true (non-premium) open and the
        /// rest lock, and tracks with no enabled activator lock. UpdateTrackState then opens locked
        /// tracks whose unlock date has passed. Last, it chooses the selection from the config.
        /// </summary>
        protected virtual void RefreshTrackStates()
        {
            if (!m_IsLoaded)
                return;
            TracksLoaded = true;
            //verify all the tracks and present the correct state..
            foreach (var track in TrackPages.SelectMany(x => x.Tracks))
            {
                track.UnlockActivator = FindActivatorEntry(GameMode, track.TrackId, true);
                track.TournamentActivator = FindActivatorEntry(GameMode, track.TrackId, false);
                track.IsQualified = false;
                track.TournamentProgress = null;

                UpdateTournamentProgress(track);
                track.HasRaceAccess = false;

                if (Global.IsRuntimeFlagEnabled(AdConfig.UnlockAllTracks))
                {
                    SetStateOpen(track);
                }
                else if (track.UnlockActivator != null && track.UnlockActivator.IsEnabled ||
                    track.TournamentActivator != null && track.TournamentActivator.IsEnabled)
                {
                    if (IsTrackLocked(track))
                    {
                        SetStateOpen(track);
                    }
                    else
                    {
                        SetStateLocked(track);
                    }
                }
                else
                {
                    SetStateLocked(track);
                }

                UpdateTrackState(track);
            }

            var userConfig = (XmlGameUserConfig) UserConfig;

            // In non-parallel mode, a newer default track than both the last activated and the
            // current one becomes the selection. It is announced in a dialog, and the method
            // returns before the normal selection below.
            if (!userConfig.TrackTypeIsParallel && !string.IsNullOrEmpty(userConfig.LastActivatedTrack))
            {
                var lastActiveTrack = GetDefaultTrackName();
                if (!lastActiveTrack.Equals(userConfig.LastActivatedTrack) && !lastActiveTrack.Equals(userConfig.TrackName))
                {
                    userConfig.LastActivatedTrack = lastActiveTrack; 
                    userConfig.TrackName = lastActiveTrack;
                    SelectTrackByName(lastActiveTrack);
                    m_SelectedButton = null;

                    var message = Localization.Get("StateMessage.NewTrackMessage");
                    message = message.Replace("%track%", Localization.Get(lastActiveTrack));
                    PushState<ActiveResultDialog>().Text.SetText(message);
                    return;
                }
            }

            // Looks for the configured TrackName in carousel order. For example, with tracks [A,
            // B, C] and TrackName "X", nothing matches at A or B; at C, the last item, it falls
            // back to the default track name, or to the first track when there is none.
            var trackList = TrackPages.SelectMany(x => x.Tracks).ToList();

            for (var i = 0; i < trackList.Count; i++)
            {
                if (i == trackList.Count - 1 && userConfig.TrackName != trackList[i].TrackName)
                {
                    userConfig.TrackName = GetDefaultTrackName();

                    if (string.IsNullOrEmpty(userConfig.TrackName))
                        userConfig.TrackName = trackList.First().TrackName;
                    else
                        userConfig.LastActivatedTrack = userConfig.TrackName;
                    
                    // If no item carries that name, FirstOrDefault yields null, SelectTrackItem
                    // finds no page containing it, and the selection is left unchanged.
                    SelectTrackItem(trackList.FirstOrDefault(x => x.TrackName.Equals(userConfig.TrackName)));
                    break;
                }

                if (userConfig.TrackName == trackList[i].TrackName)
                {
                    SelectTrackItem(trackList[i]);
                    break;
                }
            }
        }

        /// <summary>
        /// Appended to "Gui/Textures/Map" plus the track name when BuildTrackPages loads each slot
        /// image.
        /// </summary>
        protected virtual string GetTrackImageExtension()
        {
            return ".jpg";
        }

        /// <summary>
        /// Scans the activations from last to first, and keeps only entries whose track is in the
        /// edition as neither premium nor bonus and whose RaceClass equals the current mode. Among
        /// those that are enabled or already started, it picks the one with the latest
        /// LocalStartDate. Ties keep the higher index, because only a strictly later date replaces
        /// the current pick. Returns an empty string when nothing qualifies.
        /// </summary>
        protected string GetDefaultTrackName()
        {
            var tournament = -1;

            for (var i = GetTrackActivations().Length - 1; i >= 0; i--)
            {
                var entry = GetTrackActivations()[i];
                var tracks = ServiceLocator.Get<TrackCatalog>().Edition.GetTracks();
                var trackExists = tracks.Any(e => e.Id == entry.TrackId && !e.IsPremium && !e.IsBonus);

                if (!trackExists || entry.RaceClass != (int) GameMode)
                    continue;

                if (entry.IsEnabled || DateTime.Now > entry.LocalStartDate)
                {
                    if (tournament < 0)
                        tournament = i;
                    else if (entry.LocalStartDate > GetTrackActivations()[tournament].LocalStartDate)
                        tournament = i;
                }
            }

            return tournament >= 0 ? ServiceLocator.Get<TrackCatalog>().GetTrackName(GetTrackActivations()[tournament].TrackId) : string.Empty;
        }

        /// <summary>
        /// Returns the first track in carousel order whose tournament has not started yet, or null
        /// when no pages exist or no track has a future tournament.
        /// </summary>
        public TrackItem FindNextTrack()
        {
            var current = DateTime.Now;

            if (TrackPages == null)
                return null;

            return TrackPages.SelectMany(x => x.Tracks).FirstOrDefault(x => x.TournamentActivator != null && current < x.TournamentActivator.LocalStartDate);
        }

        protected virtual void OpenMainMenu()
        {
            SaveProfile(ShowModeSelection, true);
        }

        /// <summary>
        /// Called for each new item during BuildTrackPages, after its controls are bound and before
        /// it is added to the page; empty in this class.
        /// </summary>
        protected virtual void OnTrackActivated(TrackItem track)
        {
        }

        /// <summary>
        /// Returns true exactly for tracks that are not premium. Callers use true to open a track
        /// with an enabled activator, to show the mode buttons and to hide the premium text.
        /// </summary>
        protected virtual bool IsTrackLocked(TrackItem track)
        {
            return !track.IsPremium;
        }

        /// <summary>
        /// Login returns its pending flag and registration its waiting flag, and the delete screen
        /// returns true only when the deletion was cancelled. Any other message, including
        /// SignupMenuState, returns true.
        /// </summary>
        protected virtual bool IsReadyToLeave(GameMessage message)
        {
            var loginScreen = message as LoginScreen;
            if (loginScreen != null)
                return loginScreen.GetLoginPending();

            var registrationMenu = message as RegistrationMenu;
            if (registrationMenu != null)
                return registrationMenu.GetWaiting();

            var deleteScreen = message as ProfileDeleteScreen;
            return deleteScreen == null || deleteScreen.DeleteCancelled;
        }

        /// <summary>
        /// Also writes the selected track's name into UserConfig.TrackName, so the next
        /// RefreshTrackStates selects it again. The steps, in order, are: tournament canvas and
        /// texts, mode buttons, unlock and premium texts, data panels, and ranking link.
        /// </summary>
        protected virtual void RefreshTournamentPanel()
        {
            if (SelectedTrack == null)
                return;

            UserConfig.TrackName = SelectedTrack.TrackName;
            LabelQualificationTimeValue.SetText("--:--.---");

            var tournament = SelectedTrack.TournamentActivator;

            if (tournament != null)
            {
                // The qualification label starts as "--:--.---" and is replaced by the activator's
                // threshold only when there is a tournament.
                LabelQualificationTimeValue.SetText(RaceTrackController.SetRaceProgress(tournament.QualificationThreshold));

                var tournamentLocalStartDt = tournament.LocalStartDate;
                var tournamentLocalEndDt = tournament.LocalEndDate;

                CanvasTournamentNotStarted.isVisible = SelectedTrack.TournamentStateValue == StartTournamentModeRequest.TournamentState.NOTSTARTED;
                CanvasTournamentRunning.isVisible = SelectedTrack.TournamentStateValue == StartTournamentModeRequest.TournamentState.ISRUNNING;
                CanvasTournamentClosed.isVisible = SelectedTrack.TournamentStateValue == StartTournamentModeRequest.TournamentState.ISOVER;

                // Exactly one of the three tournament canvases is visible; the chosen one provides
                // the start, end, time and weather labels filled in below.
                var canvas = CanvasTournamentNotStarted;
                var textId = TextTournamentInfo.GetQualifiedId();

                if (CanvasTournamentNotStarted.isVisible)
                {
                    if (SelectedTrack.ImageLocked.isVisible)
                        TextTournamentInfo.SetText(string.Empty);
                    else if (SelectedTrack.IsQualified)
                        TextTournamentInfo.SetText(Localization.Get(textId + ".Qualified"));
                    else
                        TextTournamentInfo.SetText(Localization.Get(textId + ".NotQualified"));
                }
                else if (CanvasTournamentRunning.isVisible)
                {
                    canvas = CanvasTournamentRunning;
                    var text = string.Empty;
                    if (!SelectedTrack.IsQualified)
                        text = Localization.Get(textId + ".NotQualified");
                    TextTournamentInfo.SetText(text);
                }
                else if (CanvasTournamentClosed.isVisible)
                {
                    canvas = CanvasTournamentClosed;
                    TextTournamentInfo.SetText(Localization.Get(textId + ".Over"));
                }

                var labelStart = canvas.GetControlById<Label>("LabelTournamentStartValue");
                if (labelStart != null)
                    labelStart.SetText(FormatDate(tournamentLocalStartDt));

                var labelEnd = canvas.GetControlById<Label>("LabelTournamentEndValue");
                if (labelEnd != null)
                    labelEnd.SetText(FormatDate(tournamentLocalEndDt));

                var labelTime = canvas.GetControlById<Label>("LabelTimeValue");
                if (labelTime != null)
                {
                    var progress = SelectedTrack.TournamentProgress;

                    if (progress != null && progress.Points > 0 && progress.Rank > 0)
                    {
                        // Points is read as milliseconds. For example, 83456 points with rank 3
                        // gives 83.456 s, which is 1 minute and 23.456 s, and displays as
                        // "1:23.456 (3.)".
                        var bestTime = progress.Points;
                        var seconds = bestTime / 1000f;
                        var minutes = (int) (seconds / 60f);
                        seconds -= minutes * 60;
                        var time = minutes + ":" + seconds.ToString("00.000");
                        var rank = "(" + progress.Rank + ".)";
                        labelTime.SetText(time + " " + rank);
                    }
                    else
                    {
                        labelTime.SetText("-:--.---");
                    }
                }

                var labelWeather = canvas.GetControlById<Label>("LabelTournamentWeatherValue");
                if (labelWeather != null)
                {
                    // Any weather id other than SNOW or ICE is shown with the sun label.
                    var weather = (Weather) tournament.WeatherId;
                    var weatherKey = "LabelSun";

                    if (weather == Weather.SNOW)
                        weatherKey = "LabelSnow";
                    else if (weather == Weather.ICE)
                        weatherKey = "LabelIce";

                    labelWeather.SetText(Localization.Get(weatherKey));
                }
            }
            else
            {
                CanvasTournamentNotStarted.isVisible = CanvasTournamentRunning.isVisible = CanvasTournamentClosed.isVisible = false;
            }

            // A locked track disables all modes. Otherwise training is always enabled and
            // qualification needs an unlock activator. Tournament is enabled only if the state is
            // running, the clock lies inside the window, the player has qualified, and the
            // activator's TrackId equals this track's.
            if (SelectedTrack.LockState == TrackLockState.Locked)
            {
                ButtonTournament.SetEnabled(false);
                ButtonQualification.SetEnabled(false);
                ButtonTraining.SetEnabled(false);
            }
            else
            {
                ButtonQualification.SetEnabled(SelectedTrack.UnlockActivator != null);
                ButtonTraining.SetEnabled(true);
                ButtonTournament.SetEnabled(false);

                if (SelectedTrack.TournamentActivator != null && SelectedTrack.TournamentStateValue == StartTournamentModeRequest.TournamentState.ISRUNNING)
                {
                    var isRunning = DateTime.Now > SelectedTrack.TournamentActivator.LocalStartDate && DateTime.Now < SelectedTrack.TournamentActivator.LocalEndDate;
                    var hasQualified = SelectedTrack.TournamentProgress != null && SelectedTrack.TournamentProgress.IsQualified;
                    var isSameTrack = SelectedTrack.TrackId == SelectedTrack.TournamentActivator.TrackId;

                    if (isRunning && hasQualified && isSameTrack)
                        ButtonTournament.SetEnabled(true);
                }
            }

            // The mode buttons are shown only for tracks where IsTrackLocked is true; tournament
            // is also hidden in minimode.
            ButtonTraining.isVisible = ButtonQualification.isVisible = IsTrackLocked(SelectedTrack);
            ButtonTournament.isVisible = IsTrackLocked(SelectedTrack) && !m_IsMinimodeEnabled;

            if (SelectedTrack.UnlockActivator != null)
            {
                var unlockText = Localization.Get(TextUnlock.GetQualifiedId());
                unlockText = unlockText.Replace("%date%", FormatDate(SelectedTrack.UnlockActivator.LocalStartDate));
                TextUnlock.SetText(unlockText);
            }

            // At most one of the premium and unlock texts is shown. The tournament info text needs
            // neither of them, a non-bonus track, and the default mode.
            TextPremium.isVisible = !IsTrackLocked(SelectedTrack);
            TextUnlock.isVisible = !TextPremium.isVisible && SelectedTrack.LockState == TrackLockState.Locked;
            TextTournamentInfo.isVisible = !m_IsMinimodeEnabled && !TextUnlock.isVisible && IsTrackLocked(SelectedTrack) && !SelectedTrack.IsBonus;

            CanvasDataDefault.isVisible = !SelectedTrack.IsBonus && !m_IsMinimodeEnabled;
            CanvasDataBonusTrack.isVisible = SelectedTrack.IsBonus;
            CanvasDataMinimode.isVisible = m_IsMinimodeEnabled && !SelectedTrack.IsBonus;

            if (SelectedTrack.IsBonus || m_IsMinimodeEnabled)
                ButtonQualification.SetText(Localization.Get("Online"));
            else
                ButtonQualification.SetText(Localization.Get("Qualification"));

            // The ranking address comes from Localization with %nick%, %id% and %lang% filled in.
            // The id is the tournament's id while the running canvas is shown, otherwise the
            // unlock activator's id, and empty when there is neither. A missing key disables the
            // button.
            var rankingUrl = Localization.GetOrDefault("EditionRankingUrl", string.Empty);

            if (string.IsNullOrEmpty(rankingUrl))
            {
                ButtonRanking.SetEnabled(false);
            }
            else
            {
                var nick = string.Empty;
                var id = string.Empty;
                var profile = m_ProfileManager.GetCurrentProfile();

                if (!profile.IsDefaultProfile)
                    nick = profile.Player.Nickname;

                if (CanvasTournamentRunning.isVisible && tournament != null)
                    id = tournament.Id.ToString();
                else if (SelectedTrack.UnlockActivator != null)
                    id = SelectedTrack.UnlockActivator.Id.ToString();

                rankingUrl = rankingUrl.Replace("%nick%", nick);
                rankingUrl = rankingUrl.Replace("%id%", id);
                rankingUrl = rankingUrl.Replace("%lang%", UserConfig.Language);

                ButtonRanking.SetEnabled(true);
                ButtonRanking.OnClick = button => PushState<WebViewPluginManager>().Invoke("Open", new[] { rankingUrl });
            }
        }

        /// <summary>
        /// Switches between the logged-in and logged-out canvases. For the default profile, the
        /// nickname is looked up as a localization key, with the nickname itself as the fallback.
        /// Exactly one of the two Facebook buttons is shown, depending on whether the player has a
        /// SocialId.
        /// </summary>
        protected virtual void RefreshProfileView()
        {
            var profile = m_ProfileManager.GetCurrentProfile();
            var isLoggedIn = !profile.IsDefaultProfile;
            CanvasLoggedIn.isVisible = isLoggedIn;
            CanvasLoggedOut.isVisible = !isLoggedIn;
            LabelUsername.SetText(!isLoggedIn ? Localization.GetOrDefault(profile.Player.Nickname, profile.Player.Nickname) : profile.Player.Nickname);

            if (ButtonFbConnect != null && ButtonFbInvite != null)
            {
                ButtonFbConnect.isVisible = string.IsNullOrEmpty(profile.Player.SocialId);
                ButtonFbInvite.isVisible = !ButtonFbConnect.isVisible;
            }

            ServiceLocator.Get<ModeGameMenu>().RefreshDressState();
        }

        /// <summary>
        /// Does nothing when the layout has no weather image; otherwise loads the texture for the
        /// current WeatherCycle entry.
        /// </summary>
        protected void RefreshWeatherImage()
        {
            if (ImageWeather == null)
                return;

            switch (WeatherCycle[WeatherIndex])
            {
                case Weather.SUN:
                    ImageWeather.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/WeatherSun.png") as UnityEngine.Texture2D);
                    break;
                case Weather.ICE:
                    ImageWeather.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/WeatherIce.png") as UnityEngine.Texture2D);
                    break;
                case Weather.SNOW:
                    ImageWeather.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/WeatherSnow.png") as UnityEngine.Texture2D);
                    break;
            }
        }

        /// <summary>
        /// Training never requires a login. Qualification and tournament push the signup screen for
        /// the default profile and return there; if signup leaves the player logged in,
        /// HandleMessage resumes with the version check because m_SelectedButton is kept.
        /// </summary>
        private void SelectMode(Button button)
        {
            m_SelectedButton = button;

            if (m_SelectedButton == ButtonTraining)
            {
                if (SelectedTrack.HasRaceAccess)
                {
                    ServiceLocator.Get<TrackActivationResult>().TrackName = SelectedTrack.TrackName;
                    PushState<TrackActivationResult>();
                }
                else
                {
                    StartRace();
                }
            }
            else
            {
                if (m_ProfileManager.GetCurrentProfile().IsDefaultProfile)
                {
                    PushState<SignupMenuState>();
                    return;
                }

                ShowVersionCheck();
            }
        }

        /// <summary>
        /// Used by the radio buttons: it selects without snapping the carousel, since the tapped
        /// slot is already on screen.
        /// </summary>
        private void SelectTrack(TrackItem track)
        {
            SelectedTrack = track;
            RefreshTournamentPanel();
        }

        /// <summary>
        /// Wraps from the last entry back to 0, so index 2 (ICE) goes to 0 (SUN), and stores the
        /// new weather in the user config right away.
        /// </summary>
        private void CycleWeather()
        {
            var userConfig = ServiceLocator.Get<UserConfigSection>().GetConfig();
            WeatherIndex++;
            if (WeatherIndex >= WeatherCycle.Length)
                WeatherIndex = 0;
            userConfig.Weather = (int) WeatherCycle[WeatherIndex];
            RefreshWeatherImage();
        }

        private void ShowVersionCheck()
        {
            PushState<VersionCheckState>();
        }

        /// <summary>
        /// Uses the "g" pattern, short date plus short time, of the culture built from the
        /// edition's culture and the user's language.
        /// </summary>
        private string FormatDate(DateTime dt)
        {
            var language = ServiceLocator.Get<UserConfigSection>().GetConfig().Language;
            var culture = ServiceLocator.Get<TrackCatalog>().Edition.Culture;
            var newCultureInfo = CultureMap.GetCulture(culture, language);
            return dt.ToString("g", newCultureInfo);
        }

        /// <summary>
        /// Qualification and tournament first run a network request, whose result reaches
        /// HandleMessage and from there StartRace; training starts at once.
        /// </summary>
        private void StartSelectedMode()
        {
            if (m_SelectedButton == ButtonQualification)
            {
                ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new StartQualifyingModeRequest(null));
                PushState<StateNetworkTransfer>();
            }
            else if (m_SelectedButton == ButtonTournament)
            {
                var trackId = ServiceLocator.Get<TrackCatalog>().GetTrackId(SelectedTrack.TrackName);
                var gameMode = ServiceLocator.Get<UserConfigSection>().GetConfig().GameMode;
                ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new StartTournamentModeRequest(null, trackId, gameMode));
                PushState<StateNetworkTransfer>();
            }
            else
            {
                StartRace();
            }
        }

        /// <summary>
        /// Returns the first entry matching mode, track id and qualifier flag, or null when none
        /// matches.
        /// </summary>
        private XmlTrackActivatorEntry FindActivatorEntry(GameMode mode, int trackId, bool isQualifier)
        {
            return GetTrackActivations().FirstOrDefault(x => x.RaceClass == (int) mode && x.TrackId == trackId && x.IsQualifier == isQualifier);
        }

        /// <summary>
        /// Does nothing unless a mode button is pending. A tournament race takes the weather and
        /// track from the stored tournament info and then clears it. This screen is set as the
        /// return screen before play continues, and the analytics event is sent afterwards with the
        /// updated config.
        /// </summary>
        private void StartRace()
        {
            if (m_SelectedButton == null)
                return;

            var userConfig = ServiceLocator.Get<UserConfigSection>().GetConfig();
           
            if (m_SelectedButton == ButtonTraining)
            {
                userConfig.RaceType = (int) RaceType.TRAINING;
            }
            else if (m_SelectedButton == ButtonQualification)
            {
                userConfig.RaceType = (int) RaceType.QUALIFYING;
            }
            else if (m_SelectedButton == ButtonTournament)
            {
                userConfig.RaceType = (int) RaceType.TOURNAMENT;
                userConfig.Weather = m_TournamentInfo.Weather;
                userConfig.TrackName = ServiceLocator.Get<TrackCatalog>().GetTrackName(m_TournamentInfo.Laps);
                m_TournamentInfo = null;
            }

            ServiceLocator.Get<LoadingStatus>().ReturnScreen = this;
            ServiceLocator.Get<ModeMenu>().ContinueToPlay();

            SendTrackAnalytics();
        }

        /// <summary>
        /// Clones the hidden CanvasPage template once per page and fills the slots in order across
        /// pages. Page count is tracks divided by slots per page, rounded up when there is a
        /// remainder. For example, 10 tracks with 4 slots gives 2.5, so 3 pages, and the last two
        /// slots stay hidden.
        /// </summary>
        private void BuildTrackPages()
        {
            var tracks = ServiceLocator.Get<TrackCatalog>().Edition.GetTracks();
            int trackId = 0;

            m_TracksPerPage = CanvasPage.GetAllControlsByType<Canvas>().Count(c => c.GetId().Equals("CanvasTrack"));

            float carouselSlots = (float) tracks.Count / (float) m_TracksPerPage;
            int pageCount = tracks.Count / m_TracksPerPage;

            if (m_TracksPerPage > 1 && carouselSlots - pageCount > 0f)
            {
                // meaning we need one more slot
                pageCount += 1;
            }

            TrackPages = new List<TrackPage>();

            CanvasPage.isVisible = false;

            for (int j = 0; j < pageCount; j++)
            {
                var page = new TrackPage();
                var canvas = (Canvas) CanvasPage.Clone(true);
                
                CanvasSwipeContent.AddChild(canvas);

                canvas.isVisible = true;
                canvas.SetId("Content" + j);

                page.Canvas = canvas;

                var listTrackCanvases = canvas.GetAllControlsByType<Canvas>().Where(c => c.GetId().Equals("CanvasTrack")).ToList();

                for (int k = 0; k < listTrackCanvases.Count; k++)
                {
                    Canvas canvasSlot = listTrackCanvases[k];

                    XmlAppTrack xmlTrack;
                    if (trackId < tracks.Count)
                        xmlTrack = tracks[trackId];
                    else
                        xmlTrack = null;

                    trackId++;

                    if (xmlTrack == null)
                    {
                        canvasSlot.isVisible = false;
                        continue;
                    }

                    var imageTrack = canvasSlot.GetControlById<Image>("ImageTrack");

                    if (imageTrack != null)
                    {
                        imageTrack.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/Map" + xmlTrack.Name + GetTrackImageExtension()) as UnityEngine.Texture2D);
                    }

                    var trackName = Localization.Get(xmlTrack.Name);

                    var labelName = canvasSlot.GetControlById<Label>("LabelName");
                    // The plain name label starts hidden; SetStateOpen shows it, and
                    // SetStateLocked shows the locked-name label instead.
                    labelName.isVisible = false;
                    var labelNameLocked = canvasSlot.GetControlById<Label>("LabelNameLocked");
                    var labelActivationDate = canvasSlot.GetControlById<Label>("LabelActivationDate");

                    labelName.SetText(trackName);
                    labelNameLocked.SetText(trackName);
                    labelActivationDate.SetText(string.Empty);

                    var labelProgress = canvasSlot.GetControlById<Label>("LabelProgress");

                    var trackItem = new TrackItem();

                    trackItem.TrackName = xmlTrack.Name;
                    trackItem.TrackId = xmlTrack.Id;
                    trackItem.IsPremium = xmlTrack.IsPremium;
                    trackItem.IsBonus = xmlTrack.IsBonus;

                    trackItem.Canvas = canvasSlot;
                    trackItem.Canvas.isVisible = true;
                    trackItem.ImageLocked = canvasSlot.GetControlById<Image>("ImageLocked");
                    trackItem.LabelActivationDate = labelActivationDate;
                    trackItem.LabelName = labelName;
                    trackItem.LabelNameLocked = labelNameLocked;
                    trackItem.LabelProgress = labelProgress;
                    trackItem.RadioButton = canvasSlot.GetAllControlsByType<RadioButton>().FirstOrDefault();

                    if (trackItem.RadioButton != null)
                    {
                        // trackItem is declared inside the loop, so each radio button's handler
                        // selects its own slot.
                        trackItem.RadioButton.OnClick = (button) => SelectTrack(trackItem);
                    }

                    OnTrackActivated(trackItem);

                    page.Tracks.Add(trackItem);
                }

                TrackPages.Add(page);
            }
        }

        /// <summary>
        /// Sets HasRaceAccess even though the track ends up open. A track that UpdateTrackState has
        /// already marked Unlocked is opened instead. The image shows MapPremium for premium tracks
        /// and MapLocked otherwise, and bonus tracks replace the activation date with the
        /// "BonusTrack" text.
        /// </summary>
        private void SetStateLocked(TrackItem track)
        {
            track.HasRaceAccess = true;

            if (track.LockState == TrackLockState.Unlocked)
            {
                SetStateOpen(track);
                return;
            }

            if (IsTrackLocked(track) && track.UnlockActivator != null)
            {
                var localStartDateTime = track.UnlockActivator.LocalStartDate;
                track.LabelActivationDate.SetText(FormatDate(localStartDateTime));
            }

            if (track.IsBonus)
            {
                track.LabelActivationDate.SetText(Localization.Get("BonusTrack"));
            }

            track.ImageLocked.isVisible = true;
            track.ImageLocked.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/" + (!IsTrackLocked(track) ? "MapPremium.png" : "MapLocked.png")) as UnityEngine.Texture2D);

            track.LabelNameLocked.isVisible = true;
            track.LabelName.isVisible = false;
        }

        /// <summary>
        /// Selects each track with that name, snapping the carousel to its page, so with duplicate
        /// names the last match stays selected.
        /// </summary>
        private void SelectTrackByName(string name)
        {
            foreach (var page in TrackPages)
            {
                foreach (var track in page.Tracks.Where(tc => tc.TrackName.Equals(name)))
                {
                    SelectedTrack = track;
                    m_TrackSwipe.SnapToContent(page.Canvas);
                    if (SelectedTrack.RadioButton != null)
                        SelectedTrack.RadioButton.SetEnabled(true);
                    RefreshTournamentPanel();
                }
            }
        }

        /// <summary>
        /// Snaps to the page containing the given item and selects it; a null or unknown item
        /// matches no page and changes nothing.
        /// </summary>
        private void SelectTrackItem(TrackItem track)
        {
            foreach (var page in TrackPages)
            {
                if (!page.Tracks.Contains(track))
                    continue;

                m_TrackSwipe.SnapToContent(page.Canvas);
                SelectedTrack = track;
                if (SelectedTrack.RadioButton != null) SelectedTrack.RadioButton.SetEnabled(true);

                RefreshTournamentPanel();
            }
        }

        /// <summary>
        /// Drops fractional seconds and splits the rest into hours, minutes and seconds. For
        /// example, 3725.9 s becomes 3725, which gives 1 h, 2 min and 5 s and displays as
        /// "1:02:05". Hours are not padded or wrapped at 24.
        /// </summary>
        private string FormatTimeSpan(TimeSpan ts)
        {
            var totalSeconds = (int) ts.TotalSeconds;
            var minutes = totalSeconds / 60;
            var hours = minutes / 60;
            minutes = minutes - hours * 60;
            totalSeconds = totalSeconds - (hours * 3600 + minutes * 60);
            return hours + ":" + minutes.ToString("00") + ":" + totalSeconds.ToString("00");
        }

        /// <summary>
        /// Sends a "loadtrack" event with the track, weather, game mode, race type and tournament
        /// id as stored in the user config at race start.
        /// </summary>
        private void SendTrackAnalytics()
        {
            var userConfig = ServiceLocator.Get<UserConfigSection>().GetConfig();
            string action = "loadtrack";

            var dict = new Dictionary<string, string>();
            dict.Add("track", userConfig.TrackName);
            dict.Add("weather", ((Weather) userConfig.Weather).ToString());
            dict.Add("mode", userConfig.GameMode.ToString());
            dict.Add("racetype", ((RaceType) userConfig.RaceType).ToString());
            dict.Add("tournament", string.Empty + userConfig.TournamentId);

            ServiceLocator.TrackEvent(action, dict);
        }

        /// <summary>
        /// Hiding the lock image is what UpdateTrackState later reads as Unlocked.
        /// </summary>
        private void SetStateOpen(TrackItem track)
        {
            track.ImageLocked.isVisible = false;
            track.LabelNameLocked.isVisible = false;
            track.LabelName.isVisible = true;
            track.LabelActivationDate.isVisible = false;
        }

        /// <summary>
        /// The default profile clears progress and qualification. Otherwise, for a track with a
        /// tournament, progress is looked up by the activator Id, and when the store has no
        /// progress the previous value is kept. Tracks without a tournament activator are left
        /// unchanged.
        /// </summary>
        private void UpdateTournamentProgress(TrackItem track)
        {
            var isDefaultProfile = m_ProfileManager.GetCurrentProfile().IsDefaultProfile;

            if (isDefaultProfile)
            {
                track.TournamentProgress = null;
                track.IsQualified = false;
                return;
            }

            if (track.TournamentActivator != null)
            {
                var progress = ServiceLocator.Get<ProgressStore>().GetProgress();

                if (progress != null)
                    progress.TryGetValue(track.TournamentActivator.Id, out track.TournamentProgress);

                track.IsQualified = track.TournamentProgress != null && track.TournamentProgress.IsQualified;
            }
        }

        /// <summary>
        /// Tournament state follows the clock: before the start it is NOTSTARTED, inside the window
        /// ISRUNNING, and after the end or with no activator ISOVER. A qualified running track
        /// writes its remaining time into the shared info text. A non-premium locked track whose
        /// unlock date has passed is opened. The panel is redrawn only when the lock or tournament
        /// state changed.
        /// </summary>
        private void UpdateTrackState(TrackItem track)
        {
            if (track == null || !TracksLoaded) 
                return;

            var tournamentState = StartTournamentModeRequest.TournamentState.ISOVER;
            var lockState = track.ImageLocked.isVisible ? TrackLockState.Locked : TrackLockState.Unlocked;

            if (track.TournamentActivator != null)
            {
                var tournamentLocalStartDt = track.TournamentActivator.LocalStartDate;
                var tournamentLocalEndDt = track.TournamentActivator.LocalEndDate;

                if (DateTime.Now < tournamentLocalStartDt)
                {
                    tournamentState = StartTournamentModeRequest.TournamentState.NOTSTARTED;
                }
                else if (DateTime.Now >= tournamentLocalStartDt && DateTime.Now < tournamentLocalEndDt)
                {
                    tournamentState = StartTournamentModeRequest.TournamentState.ISRUNNING;

                    if (track.IsQualified)
                    {
                        var remainingTime = track.TournamentActivator.LocalEndDate - DateTime.Now;

                        if (remainingTime.TotalSeconds >= 0 && TextTournamentInfo != null)
                        {
                            var messageRemainingTime = Localization.Get(TextTournamentInfo.GetQualifiedId() + ".Running");
                            messageRemainingTime = messageRemainingTime.Replace("%time%", FormatTimeSpan(remainingTime));
                            TextTournamentInfo.SetText(messageRemainingTime);
                        }
                    }
                }
            }

            if (track.UnlockActivator != null && IsTrackLocked(track))
            {
                var trackLocalDateTime = track.UnlockActivator.LocalStartDate;

                if (lockState == TrackLockState.Locked && DateTime.Now > trackLocalDateTime)
                {
                    lockState = TrackLockState.Unlocked;
                    SetStateOpen(track);
                }
            }
               
            var wasModified = false;
            wasModified |= tournamentState != track.TournamentStateValue;
            wasModified |= lockState != track.LockState;

            track.LockState = lockState;
            track.TournamentStateValue = tournamentState;

            if (wasModified)
                RefreshTournamentPanel();
        }

        /// <summary>
        /// The three mode buttons save the profile first and then call SelectMode with the clicked
        /// button.
        /// </summary>
        private void OnTrainingClicked(Button button)
        {
            SaveProfile(() => SelectMode(button), true);
        }

        private void OnQualificationClicked(Button button)
        {
            SaveProfile(() => SelectMode(button), true);
        }

        private void OnTournamentClicked(Button button)
        {
            SaveProfile(() => SelectMode(button), true);
        }

        private void OnWeatherClicked(Button button)
        {
            CycleWeather();
        }

        private void OnBackClicked(Button button)
        {
            OnBackRequested();
        }

        /// <summary>
        /// Settings and credits run their click handling through DeferredExecutor rather than
        /// inside the click callback.
        /// </summary>
        private void OnSettingsClicked(Button button)
        {
            DeferredExecutor.Run(this, () => HandleButtonClick(button));
        }

        private void OnCreditsClicked(Button button)
        {
            DeferredExecutor.Run(this, () => HandleButtonClick(button));
        }

        /// <summary>
        /// Clears the pending mode so nothing resumes after this signup, and saves with false where
        /// the mode buttons pass true.
        /// </summary>
        private void OnLoginClicked(Button button)
        {
            m_SelectedButton = null;
            SaveProfile(ShowSignup, false);
        }

        private void OnEditClicked(Button button)
        {
            // The edit, logout and Facebook buttons toggle the user menu and pass a callback that
            // saves the profile and then pushes the matching screen.
            UserMenu.ToggleScreen(this, SaveAndShowLogin);
        }

        private void OnLogoutClicked(Button button)
        {
            UserMenu.ToggleScreen(this, SaveAndShowProfileDelete);
        }

        private void OnAvatarClicked(Button button)
        {
            HandleButtonClick(button);
        }

        private void OnFbConnectClicked(Button button)
        {
            UserMenu.ToggleScreen(this, SaveAndShowFacebookConnect);
        }

        private void OnFbInviteClicked(Button button)
        {
            UserMenu.ToggleScreen(this, SaveAndShowFacebookInvite);
        }

        private void OnAchievementsClicked(Button button)
        {
            HandleButtonClick(button);
        }

        private void ShowCredits()
        {
            ChangeState<CreditsMenu>();
        }

        private void ShowModeSelection()
        {
            ChangeState<ModeSelectionScreen>();
        }

        private void ShowSignup()
        {
            PushState<SignupMenuState>();
        }

        private void SaveAndShowLogin()
        {
            SaveProfile(ShowLogin, false);
        }

        private void SaveAndShowProfileDelete()
        {
            SaveProfile(ShowProfileDelete, false);
        }

        private void SaveAndShowFacebookConnect()
        {
            SaveProfile(ShowFacebookConnect, false);
        }

        private void SaveAndShowFacebookInvite()
        {
            SaveProfile(ShowFacebookInvite, false);
        }

        private void ShowLogin()
        {
            PushState<LoginScreen>();
        }

        private void ShowProfileDelete()
        {
            PushState<ProfileDeleteScreen>();
        }

        private void ShowFacebookConnect()
        {
            PushState<FacebookConnectScreen>();
        }

        private void ShowFacebookInvite()
        {
            PushState<FacebookInviteScreen>();
        }

        #endregion
    }
}
