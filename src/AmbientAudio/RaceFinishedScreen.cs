/*
 * Runs the screen shown after a race ends. OnEnter loads the GUI, wires the buttons, moves the
 * race camera under an "EndCamera" object when one exists, and fills a ranking table. In training
 * that table compares the current run with BestResult; otherwise it shows online, friend and
 * optional Facebook ranking pages, which the ranking button cycles through. Update holds the menu
 * back until a countdown ends or a fresh press arrives, ties the ad banner to IsPaused, and
 * cross-fades name labels on the Facebook page. Queued messages appear as popups one at a time
 * before the content, and OnExit resets the per-visit fields and gives the camera back its old
 * parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Achievements;
using App.Controls;
using App.Flow;
using App.Globals;
using App.Registration;
using App.Requests;
using AssetStreaming;
using Configuration;
using Geometry;
using LightmapTransfer;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Button=Magic.Gui.Unity.Controls.Button;
using Canvas=Magic.Gui.Unity.Controls.Canvas;
using Image=Magic.Gui.Unity.Controls.Image;
using Label=Magic.Gui.Unity.Controls.Label;
using RankingEntry=App.Requests.GetRankingCommand.RankingEntry;
using ProfileManager=App.Flow.ProfileManager;

namespace AmbientAudio
{
    public class RaceFinishedScreen : MenuScreen
    {
        /// <summary>
        /// Texts shown one per TryShowPendingMessage call, oldest first. They are skipped on online
        /// tracks and cleared on exit.
        /// </summary>
        public List<string> PendingMessages = new List<string>();
        /// <summary>
        /// Source list for ranking page 1.
        /// </summary>
        public List<RankingEntry> FriendRanking;
        public List<int> PlayerIds;
        
        /// <summary>
        /// Source list for ranking page 0. UpdateProgress also searches it for the player's own
        /// row.
        /// </summary>
        public List<RankingEntry> OnlineRanking;
        /// <summary>
        /// Progress ids that UpdateProgress marks unlocked when the player appears in the online
        /// ranking of a non-tournament race.
        /// </summary>
        public List<int> TrackIds = new List<int>();
        
        /// <summary>
        /// Shown before any other pending message, then emptied.
        /// </summary>
        public string BonusCode;
        /// <summary>
        /// Shown after all other messages, as a Facebook post dialog when that is possible. If it
        /// is set while PendingMessages is empty, OnEnter also notifies the rate dialog controller.
        /// </summary>
        public string PostMessage;

        public Button ButtonBack;
        public Button ButtonRanking;
        public Button ButtonReplay;
        public Button ButtonRestart;
        public Button ButtonSettings;
        public Button ButtonWebRanking;

        public Canvas CanvasContent;
        public Canvas CanvasRank;
        public Canvas CanvasRanking;
        public Canvas CanvasRankingSwitch;

        /// <summary>
        /// Previous best training run. Null makes the current run count as the new best.
        /// </summary>
        public RaceGameData BestResult;

        public Image ImageFb;

        public Image ImageRanking;

        public Label LabelRankTitle;
        public Label LabelRankTitleSub;
        /// <summary>
        /// Seconds before the menu may appear. Update counts it down and a fresh press sets it to
        /// zero; it is reset to 5 on exit.
        /// </summary>
        private float showDelay = 5f;

        private AdMobPluginManager adMob;
        private bool isNewBest;
        private Transform cameraTransform;
        /// <summary>
        /// Set after layout so that Update shifts the content down by the banner height once the ad
        /// has loaded.
        /// </summary>
        private bool needsAdOffset;
        /// <summary>
        /// A press only skips the delay once the input has been seen released, so an input still
        /// held when the screen opens does not skip it.
        /// </summary>
        private bool inputReleased;
        private XmlAppEdition edition;
        /// <summary>
        /// While true, Update does not touch the name labels. It is set when the Facebook page
        /// opens and cleared after the first 3-second interval, so plain names stay up that long.
        /// </summary>
        private bool holdNames;
        private RaceHud hud;
        private bool isOnlineTrack;
        private bool isTournament;
        private bool isTraining;
        private bool menuBarVisible;
        private string playerName;
        private Transform cameraParent;
        /// <summary>
        /// 0 selects the online page, 1 the friends page and 2 the Facebook page.
        /// </summary>
        private int rankingPageIndex;
        private List<RankingPage> rankingPages;
        /// <summary>
        /// Clones of CanvasRank for entries after the first. CanvasRank itself shows entry 0.
        /// </summary>
        private List<Canvas> rankRows = new List<Canvas>();
        /// <summary>
        /// Update shows the ad banner exactly while this is true.
        /// </summary>
        protected bool IsPaused;
        /// <summary>
        /// Direction of the name cross-fade: true fades the social name in, false fades it out.
        /// </summary>
        private bool showSocialName;
        /// <summary>
        /// A negative value disables name fading. Otherwise it holds the seconds since the last
        /// fade-direction change.
        /// </summary>
        private float fadeTimer;

        private const float FadeDuration = 0.5f;
        /// <summary>
        /// Positions of the three ranking pages in rankingPages.
        /// </summary>
        private const int FacebookPage = 2;
        private const int OnlinePage = 0;
        private const int FriendPage = 1;
        private const float SwitchInterval = 3f;
        /// <summary>
        /// Built on first use and shared by all instances.
        /// </summary>
        private static Predicate<GameMessage> popupMessagePredicate;

        /// <summary>
        /// Opening a sub-screen clears IsPaused, so Update hides the ad banner while the sub-screen
        /// is up.
        /// </summary>
        protected override void ShowSubScreen(ServiceLocator state)
        {
            base.ShowSubScreen(state);
            this.IsPaused = false;
        }

        /// <summary>
        /// If a sub-screen was open, closing it is the whole action and the content is shown again,
        /// except while the race track is in its active state. With no sub-screen, the profile is
        /// saved and the player returns to the race start menu.
        /// </summary>
        protected override void OnBackRequested()
        {
            if (this.CloseSubScreen())
            {
                if (this.CanvasContent != null && !ServiceLocator.Get<RaceTrackController>().IsActiveState())
                {
                    this.CanvasContent.isVisible = true;
                }
            }
            else
            {
                base.SaveProfile(new Action(this.ReturnToStart), true);
            }
        }

        /// <summary>
        /// Every new layout needs the banner offset applied again, so the flag makes the next
        /// Update do it once.
        /// </summary>
        protected override void LayoutPages()
        {
            base.LayoutPages();
            this.needsAdOffset = true;
        }

        /// <summary>
        /// Receives Facebook ranking results, trims them to fit, stores them in page 2 and picks
        /// the page to show.
        /// </summary>
        public override void HandleMessage(GameMessage message)
        {
            base.HandleMessage(message);
            if (message is FacebookRankingState)
            {
                FacebookRankingState rankingMessage = message as FacebookRankingState;
                if (rankingMessage.Entries != null)
                {
                    // Stays 0 if the player's name is not found.
                    int num = 0;
                    for (int i = 0; i < rankingMessage.Entries.Count; i++)
                    {
                        // Positive ids are renumbered to position + 1 so they read as ranks. Ids
                        // of 0 or less are kept and FillRankRow shows them as "--".
                        if (rankingMessage.Entries[i].Id > 0)
                        {
                            rankingMessage.Entries[i].Id = i + 1;
                        }
                        // If the name appears more than once, the last match wins.
                        if (rankingMessage.Entries[i].Name.Equals(this.playerName))
                        {
                            num = i;
                        }
                    }
                    // Fewer rows fit while a banner is loaded: 7 with an ad, 9 without.
                    int num2 = (!this.adMob.IsLoaded()) ? 9 : 7;
                    // Example: 12 entries with the player at index 10 and a limit of 7. Entries
                    // 0..6 are kept, row 6 is replaced by the player's entry, and FindIndex then
                    // returns 6 so that row is highlighted.
                    if (rankingMessage.Entries.Count > num2)
                    {
                        RankingEntry item = rankingMessage.Entries[num];
                        rankingMessage.Entries = rankingMessage.Entries.GetRange(0, num2);
                        if (num >= num2)
                        {
                            rankingMessage.Entries[rankingMessage.Entries.Count - 1] = item;
                        }
                        num = rankingMessage.Entries.FindIndex(new Predicate<RankingEntry>(this.IsPlayerEntry));
                    }
                    // Once Entries is non-null, SwitchRankingPage draws this page instead of
                    // requesting it again.
                    this.rankingPages[2].Entries = rankingMessage.Entries;
                    this.rankingPages[2].SelectedIndex = num;
                }
                // Without results the view falls back to the online page.
                if (rankingMessage.HasResults())
                {
                    this.SwitchRankingPage(2);
                }
                else
                {
                    this.SwitchRankingPage(0);
                }
            }
        }

        /// <summary>
        /// Pops the screen from the menu stack and resets the per-visit state, so the next OnEnter
        /// starts fresh. It also hides the ad and undoes the camera move made in OnEnter.
        /// </summary>
        public override void OnExit()
        {
            ServiceLocator.Get<MenuStack>().Pop(this);
            base.OnExit();
            this.PendingMessages.Clear();
            this.BonusCode = string.Empty;
            this.showDelay = 5f;
            this.inputReleased = false;
            this.rankRows.Clear();
            this.BestResult = null;
            this.PostMessage = null;
            this.needsAdOffset = false;
            this.IsPaused = false;
            ServiceLocator.Get<AdMobPluginManager>().SetVisible(false);
            // The camera is moved back only if OnEnter reparented it.
            if (this.cameraTransform != null && this.cameraParent != null)
            {
                this.cameraTransform.parent = this.cameraParent;
            }
            this.cameraTransform = null;
            this.cameraParent = null;
        }

        /// <summary>
        /// Caches services, pushes the HUD in its finished state, loads the GUI and builds the
        /// result view. The control fields are used only after LoadGui and SetScreenState.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            this.adMob = ServiceLocator.Get<AdMobPluginManager>();
            var raceTrack = ServiceLocator.Get<RaceTrackController>();
            this.edition = ServiceLocator.Get<TrackCatalog>().Edition;
            ServiceLocator.Get<MenuStack>().Push(this);
            this.hud = ServiceLocator.Get<RaceHud>();
            this.PushState<RaceHud>().SetState(RaceHud.HudState.FINISHED);
            this.SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateGameRaceFinished", null));
            InitMenuBar();
            isTournament = (raceTrack.GetRaceType() == RaceType.TOURNAMENT);
            isTraining = (raceTrack.GetRaceType() == RaceType.TRAINING);

            // Restart and Replay both save the profile first; the state change happens inside the
            // save callback.
            ButtonRestart.OnClick = delegate {
                this.SaveProfile(delegate {
                    this.OpenNextScreen();
                }, true);
            };
            ButtonReplay.OnClick = delegate {
                this.SaveProfile(delegate {
                    this.LeaveScreen(true);
                    }, true);
            };
            ButtonBack.OnClick = delegate {
                this.OnBackRequested();
            };
            ButtonRanking.OnClick = delegate {
                this.SwitchRankingPage();
            };
            // The settings action is run through DeferredExecutor instead of directly inside the
            // click handler.
            ButtonSettings.OnClick = delegate(Button button) {
                DeferredExecutor.Run(this, delegate { this.HandleButton(button); });
            };
            // Only non-duel races read the selected track's IsBonus flag; duel races count as not
            // online.
            this.isOnlineTrack = false;
            if (raceTrack.IsDuelRace() == false)
            {
                TrackSelectionMenu trackMenu = ServiceLocator.Get<TrackSelectionMenu>();
                this.isOnlineTrack = trackMenu.SelectedTrack.IsBonus;
            }
            // The button shows outside training whenever a template exists. If GetTrackRankingId
            // yields an empty id, the placeholders are left unfilled and no click handler is
            // assigned here.
            string webRankingUrl = Localization.GetOrDefault("EditionRankingUrl", string.Empty);
            ButtonWebRanking.isVisible = !this.isTraining && !string.IsNullOrEmpty(webRankingUrl);
            if (!string.IsNullOrEmpty(webRankingUrl))
            {
                string nickname = ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.Nickname;
                string trackId = this.GetTrackRankingId();
                if (trackId != string.Empty)
                {
                    webRankingUrl = webRankingUrl.Replace("%nick%", nickname);
                    webRankingUrl = webRankingUrl.Replace("%id%", trackId);
                    webRankingUrl = webRankingUrl.Replace("%lang%", ServiceLocator.Get<UserConfigSection>().GetConfig().Language);
                    ButtonWebRanking.OnClick = delegate {
                        this.PushState<WebViewPluginManager>().Invoke("Open", webRankingUrl);
                    };
                }
            }
            // The menu bar starts hidden and UpdateMenuVisibility reveals it after the delay.
            // menuBarVisible tracks it so Update can toggle the HUD panels.
            this.CanvasMenuBar.isVisible = false;
            this.menuBarVisible = false;
            // Ranking rows are matched to the player by this name, not by id.
            this.playerName = raceTrack.World().CameraTargetSkier.Context.Entry.EntryName;
            // Fading stays off until the Facebook page is shown.
            this.fadeTimer = -1f;

            // The camera is paused, placed under EndCamera with an identity local transform so it
            // takes that object's pose exactly, and its old parent is kept for OnExit.
            GameObject gameObject = GameObject.Find("EndCamera");
            if (gameObject != null)
            {
                raceTrack.World().BeginFinish();
                raceTrack.World().CameraObject.GetComponent<TargetCameraBase>().Pause = true;
                this.cameraTransform = raceTrack.World().CameraObject.transform;
                this.cameraParent = this.cameraTransform.parent;
                this.cameraTransform.parent = gameObject.transform;
                this.cameraTransform.localPosition = Vector3.zero;
                this.cameraTransform.localRotation = Quaternion.identity;
                this.cameraTransform.localScale = Vector3.one;
            }
            // Content stays hidden until UpdateMenuVisibility shows it.
            this.CanvasContent.isVisible = false;
            ServiceLocator.Get<AdSlotRegistry>().CollectSlots();
            // In the active state no ranking is built and the subtitle is not set.
            // UpdateMenuVisibility then shows only the menu bar.
            if (raceTrack.IsActiveState())
            {
                return;
            }
            if (this.isTraining)
            {
                this.LabelRankTitle.SetText(Localization.Get("Training"));
                this.CanvasRankingSwitch.isVisible = false;
                RaceGameData result = raceTrack.World().FocusSkier.Context;
                this.isNewBest = (this.BestResult == null);
                if (this.BestResult != null)
                {
                    // In time attack a larger total counts as better; in other modes a smaller one
                    // does. Example: 61000 against a best of 62500 is a new best outside time
                    // attack.
                    if (raceTrack.GameMode == GameMode.MINIMODE_TIMEATTACK)
                    {
                        this.isNewBest = (result.GetTotalTime() > this.BestResult.GetTotalTime());
                    }
                    else
                    {
                        this.isNewBest = (result.GetTotalTime() < this.BestResult.GetTotalTime());
                    }
                }
                // The rate dialog hears about a best time only when an existing best is beaten,
                // not on a first run.
                if (this.BestResult != null && this.isNewBest)
                {
                    ServiceLocator.Get<RateDialogController>().OnBestTimeRecorded();
                }
                // Id is the rank shown in the row: 1 if this run is the new best, 2 otherwise.
                // Time -1 hides the percent label. Country and Level carry the edition id and
                // version that GetFlagTexture uses for the flag.
                RankingEntry item = new RankingEntry {
                    Name = result.Entry.EntryName,
                    Country = result.Entry.EntryId,
                    Level = result.Entry.EntryVersion,
                    Score = result.GetTotalTime(),
                    Id = (!this.isNewBest) ? 2 : 1,
                    Time = -1f
                };
                List<RankingEntry> list = new List<RankingEntry> {
                    item
                };
                // Row order: new best gives [current, best] with row 0 selected; otherwise [best,
                // current] with row 1 selected; with no BestResult it is just [current].
                var best = new RankingEntry();
                int selectedIndex = 0;
                if (this.BestResult != null)
                {
                    best.Name = this.BestResult.Entry.EntryName;
                    best.Country = this.BestResult.Entry.EntryId;
                    best.Level = this.BestResult.Entry.EntryVersion;
                    best.Score = this.BestResult.GetTotalTime();
                    best.Id = (!this.isNewBest) ? 1 : 2;
                    best.Time = -1f;
                    if (this.isNewBest)
                    {
                        list.Add(best);
                    }
                    else
                    {
                        list.Insert(0, best);
                        selectedIndex++;
                    }
                }
                ShowRankingPage(new RankingPage(list, selectedIndex));
                // One ghost is kept per track, weather and game mode. It is replaced using the
                // same better-time rule as above and saved at once.
                XmlGameOfflineProfile offlineGhosts = (XmlGameOfflineProfile)ServiceLocator.Get<OfflineProfileService>().GetPlayerProfile();
                XmlGameOfflineProfile.GhostDataPair storedGhost = offlineGhosts.GetTrainingGhost(raceTrack.TrackName, raceTrack.Weather, raceTrack.GameMode);
                bool isBetter = storedGhost == null;
                if (storedGhost != null)
                {
                    if (raceTrack.GameMode == GameMode.MINIMODE_TIMEATTACK)
                    {
                        isBetter = (result.GetTotalTime() > storedGhost.Time);
                    }
                    else
                    {
                        isBetter = (result.GetTotalTime() < storedGhost.Time);
                    }
                }
                if (isBetter)
                {
                    XmlGameOfflineProfile.GhostDataPair newGhost = new XmlGameOfflineProfile.GhostDataPair {
                        Data = result.Serialize(),
                        Track = raceTrack.TrackName,
                        Weather = raceTrack.Weather,
                        GameMode = raceTrack.GameMode,
                        Time = result.GetTotalTime()
                    };
                    offlineGhosts.SetTrainingGhost(newGhost);
                    ServiceLocator.Get<OfflineProfileService>().Save();
                }
            }
            else
            {
                // Outside training the rate dialog is notified when a post message is waiting and
                // no other messages are queued.
                if (this.PendingMessages.Count == 0 && !string.IsNullOrEmpty(this.PostMessage))
                {
                    ServiceLocator.Get<RateDialogController>().OnBestTimeRecorded();
                }
                // Page 0 is the online ranking and page 1 the friends ranking, each selecting the
                // player's row or -1.
                this.rankingPages = new List<RankingPage>
                {
                    new RankingPage(this.OnlineRanking, this.FindPlayerIndex(this.OnlineRanking)),
                    new RankingPage(this.FriendRanking, this.FindPlayerIndex(this.FriendRanking))
                };
                Magic.Game.Common.Profile.XmlProfile profile = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();
                // The Facebook page starts with Entries null and is only fetched the first time it
                // is switched to.
                if (this.edition.IsFacebookEnabled() && profile.Player.SocialNetworkType == 2 && !string.IsNullOrEmpty(profile.Player.SocialId))
                {
                    this.rankingPages.Add(new RankingPage());
                }
                this.SwitchRankingPage(0);
                // Online tracks and non-default modes are titled Online; other races are titled
                // Tournament or Qualification by race type.
                if (this.isOnlineTrack || raceTrack.GameMode != GameMode.DEFAULT)
                {
                    this.LabelRankTitle.SetText(Localization.Get("Online"));
                }
                else
                {
                    this.LabelRankTitle.SetText((!this.isTournament) ? Localization.Get("Qualification") : Localization.Get("Tournament"));
                }
                this.UpdateProgress();
            }
            this.LabelRankTitleSub.SetText(Localization.Get(raceTrack.TrackName));
        }

        /// <summary>
        /// Back is handled only once the menu bar is showing; before that, consume is left
        /// unchanged.
        /// </summary>
        public override void HandleBackPressed(ref bool consume)
        {
            if (!this.CanvasMenuBar.isVisible)
            {
                return;
            }
            consume = true;
            this.OnBackRequested();
        }

        /// <summary>
        /// When a sub-screen actually closes, IsPaused is set so Update shows the ad again.
        /// </summary>
        protected override bool CloseSubScreen()
        {
            if (base.CloseSubScreen())
            {
                this.IsPaused = true;
                return true;
            }
            return false;
        }

        public override void Update()
        {
            base.Update();
            // Keeps retrying each frame until an ad is loaded with a positive ScreenHeight, then
            // shifts the content once.
            if (this.needsAdOffset)
            {
                if (this.adMob != null && this.adMob.IsLoaded() && this.GetScreenState() != null)
                {
                    if (this.adMob.ScreenHeight > 0)
                    {
                        this.CanvasContent.SetY(this.CanvasContent.GetBounds().y + this.adMob.ScreenHeight);
                        this.needsAdOffset = false;
                    }
                }
            }
            // Applies IsPaused to the banner only when its current visibility differs.
            if (this.adMob != null && this.adMob.IsShowing() != this.IsPaused)
            {
                this.adMob.SetVisible(this.IsPaused);
            }
            if (!Input2.B())
            {
                this.inputReleased = true;
            }
            else if (this.inputReleased)
            {
                this.showDelay = 0f;
            }
            // Once the delay reaches zero, UpdateMenuVisibility runs every frame.
            if (this.showDelay > 0f)
            {
                this.showDelay -= Time.deltaTime;
            }
            else
            {
                this.UpdateMenuVisibility();
            }
            // Every 3 seconds the fade direction is chosen from whether LabelName is fully opaque,
            // and the timer restarts so each fade lasts 0.5 seconds. Example: at 3 s LabelName has
            // alpha 1, so the social name fades in over the next 0.5 s.
            if (this.fadeTimer >= 0f)
            {
                this.fadeTimer += Time.deltaTime;
                if (this.fadeTimer >= 3f)
                {
                    this.holdNames = false;
                    this.fadeTimer = 0f;
                    this.showSocialName = (this.CanvasRank.GetControlById<Label>("LabelName").GetTextColor().a == 1f);
                }
                if (!this.holdNames)
                {
                    using (var enumerator = this.rankRows.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            Canvas row = enumerator.Current;
                            this.UpdateNameFade(row);
                        }
                    }
                    this.UpdateNameFade(this.CanvasRank);
                }
            }
            else
            {
                this.showSocialName = true;
            }
            // The HUD panels are hidden whenever the menu bar is visible; a change is detected
            // against the cached flag.
            if (this.CanvasMenuBar != null && this.menuBarVisible != this.CanvasMenuBar.isVisible)
            {
                this.menuBarVisible = this.CanvasMenuBar.isVisible;
                this.hud.SetPanelsVisible(!this.menuBarVisible);
            }
        }

        /// <summary>
        /// Hides the content before opening the settings sub-screen. OnBackRequested shows it again
        /// after the sub-screen closes.
        /// </summary>
        protected virtual void HandleButton(Button button)
        {
            if (this.CanvasContent != null)
            {
                this.CanvasContent.isVisible = false;
            }
            if (button == this.ButtonSettings)
            {
                this.ShowSubScreen(ServiceLocator.Get<PlainAvatarOptions>());
            }
        }

        /// <summary>
        /// Closes any sub-screen before switching to the restart state.
        /// </summary>
        protected void OpenNextScreen()
        {
            this.CloseSubScreen();
            this.ChangeState<RaceRestartState>();
        }

        /// <summary>
        /// Returns the first row whose name equals the player's name, or -1, which leaves every row
        /// unhighlighted.
        /// </summary>
        private int FindPlayerIndex(List<RankingEntry> entries)
        {
            int result = -1;
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].Name == this.playerName)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Cross-fades the two name labels of one row over 0.5 seconds; LabelName gets the
        /// complementary alpha. Example: fadeTimer 0.25 with showSocialName true gives both labels
        /// alpha 0.5. Rows missing either label are skipped.
        /// </summary>
        private void UpdateNameFade(Canvas row)
        {
            var labelSocialname = row.GetControlById<Label>("LabelSocialname");
            var labelName = row.GetControlById<Label>("LabelName");
            if (labelSocialname == null || labelName == null)
            {
                return;
            }
            Color socialColor = labelSocialname.GetTextColor();
            socialColor.a = Mathf.Clamp01((!this.showSocialName) ? (1f - this.fadeTimer / 0.5f) : (this.fadeTimer / 0.5f));
            labelSocialname.SetTextColor(socialColor);
            labelSocialname.isVisible = true;
            Color nameColor = labelName.GetTextColor();
            nameColor.a = 1f - socialColor.a;
            labelName.SetTextColor(nameColor);
        }

        /// <summary>
        /// CanvasRank is both row 0 and the template. Each further entry gets a clone stacked one
        /// row height lower. Callers must remove old clones from the parent first, because this
        /// method only forgets them. A null page or null Entries leaves the table untouched.
        /// </summary>
        private void ShowRankingPage(RankingPage page)
        {
            if (page == null || page.Entries == null)
            {
                return;
            }
            this.rankRows.Clear();
            int count = page.Entries.Count;
            this.CanvasRank.isVisible = (count > 0);
            float? top = this.CanvasRank.GetTop();
            for (int i = 1; i < count; i++)
            {
                var canvas = this.CanvasRank.Clone(true) as Canvas;
                if (canvas != null)
                {
                    top = top + this.CanvasRank.GetHeight();
                    canvas.SetTop(top);
                    canvas.SetEnabled(i < count);
                    if (canvas.IsEffectivelyEnabled())
                    {
                        this.FillRankRow(canvas, page.Entries[i], i, page.SelectedIndex == i);
                    }
                    this.CanvasRank.GetParent().AddChild(canvas);
                    this.rankRows.Add(canvas);
                }
            }
            // The template row is filled after the clones are made; every clone was already filled
            // with its own entry.
            if (count > 0)
            {
                this.FillRankRow(this.CanvasRank, page.Entries[0], 0, page.SelectedIndex == 0);
            }
        }

        /// <summary>
        /// Fills one row's background highlight, rank, flag, names, percent and time from an entry.
        /// </summary>
        private void FillRankRow(Control row, RankingEntry entry, int index, bool highlight)
        {
            Image imageBg = row.GetControlById<Image>("ImageBg");
            Image imageBgHl = row.GetControlById<Image>("ImageBgHl");
            if (imageBg != null && imageBgHl != null)
            {
                // In training only the current run's row can be highlighted: row 0 when it is a
                // new best, row 1 otherwise.
                if (this.isTraining)
                {
                    highlight &= ((!this.isNewBest) ? (index == 1) : (index == 0));
                }
                imageBg.isVisible = !highlight;
                imageBgHl.isVisible = highlight;
            }
            Label label;
            label = row.GetControlById<Label>("LabelRank");
            if (label != null)
            {
                if (entry.Id > 0)
                {
                    label.SetText(entry.Id.ToString());
                }
                else
                {
                    label.SetText("--");
                }
            }
            Image imageFlag = row.GetControlById<Image>("ImageFlag");
            if (imageFlag != null)
            {
                imageFlag.SetTexture(this.GetFlagTexture(entry));
            }
            label = row.GetControlById<Label>("LabelName");
            if (label != null)
            {
                // LabelName is reset to full alpha and the social name hidden, so each redraw
                // starts with plain names.
                Color nameColor = label.GetTextColor();
                nameColor.a = 1f;
                label.SetTextColor(nameColor);
                label.SetText(Localization.GetOrDefault(entry.Name, entry.Name));
            }
            label = row.GetControlById<Label>("LabelSocialname");
            if (label != null)
            {
                label.SetText(entry.Message);
                label.isVisible = false;
            }
            label = row.GetControlById<Label>("LabelPercent");
            // The percent label is left unchanged when Time is negative, as it is for training
            // rows.
            if (label != null && entry.Time >= 0f)
            {
                label.SetText(entry.Time + "%");
            }
            label = row.GetControlById<Label>("LabelResult");
            if (label != null)
            {
                // Score is in milliseconds: 83456 shows as "1:23.456". Zero or negative shows the
                // placeholder.
                if (entry.Score > 0)
                {
                    label.SetText(this.FormatTime(entry.Score / 1000f));
                }
                else
                {
                    label.SetText("-:--.---");
                }
            }
        }

        /// <summary>
        /// Tournaments use CarIndex. Other races look up the decoded track-activation entry that
        /// matches PlayerIndex, weather and game mode and return its Id, or an empty string if none
        /// matches.
        /// </summary>
        private string GetTrackRankingId()
        {
            RaceTrackController raceGame = ServiceLocator.Get<RaceTrackController>();
            if (raceGame.GetRaceType() == RaceType.TOURNAMENT)
            {
                return raceGame.CarIndex.ToString();
            }
            XmlTrackActivatorEntry[] tracks = ServiceLocator.Get<UserConfigSection>().GetConfig().TrackActivation.GetDecoded().Tracks;
            XmlTrackActivatorEntry xmlEntry = tracks.FirstOrDefault(entry => entry.TrackId == raceGame.PlayerIndex && entry.WeatherId == (int)raceGame.Weather && entry.RaceClass == (int)raceGame.GameMode);
            return (xmlEntry == null) ? string.Empty : xmlEntry.Id.ToString();
        }

        /// <summary>
        /// On the friends page every row gets ImageRanking.GetBottom(). Otherwise the edition comes
        /// from the entry's Country and the location from its Level, and an unknown edition falls
        /// back to the international flag.
        /// </summary>
        private Texture2D GetFlagTexture(RankingEntry entry)
        {
            if (this.rankingPageIndex == 1)
            {
                return this.ImageRanking.GetBottom();
            }
            XmlAppEdition entryEdition = Configuration.AppConfig.GetSection<XmlAppSectionEditions>().GetEdition(entry.Country);
            int locationId = entry.Level;
            if (entryEdition != null)
            {
                return this.GetEditionFlag(entryEdition, locationId);
            }
            return AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/FlagINT.png") as Texture2D;
        }

        /// <summary>
        /// Editions with locations use the flag of the given location; others use their single
        /// Flag. An empty code becomes "INT", and the result loads as "Gui/Textures/Flag" + code +
        /// ".png".
        /// </summary>
        private Texture2D GetEditionFlag(XmlAppEdition appEdition, int locationId)
        {
            string text = string.Empty;
            if (appEdition != null)
            {
                if (appEdition.Locations.Length > 0)
                {
                    text = appEdition.GetLocationFlag(locationId);
                }
                else
                {
                    text = appEdition.Flag;
                }
            }
            return AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/Flag" + ((text.Length <= 0) ? "INT" : text) + ".png") as Texture2D;
        }

        /// <summary>
        /// Replay hands the focus skier's run data and the ghosts' player rank to the replay state
        /// before switching; otherwise the player returns to the race start menu.
        /// </summary>
        private void LeaveScreen(bool replay)
        {
            this.CloseSubScreen();
            if (replay)
            {
                RaceTrackController raceGame = ServiceLocator.Get<RaceTrackController>();
                ReplayStartState replayState = ServiceLocator.Get<ReplayStartState>();
                replayState.ReplaySource = raceGame.World().FocusSkier.Context;
                replayState.ReplayData = raceGame.Ghosts.PlayerRank;
                this.ChangeState<ReplayStartState>();
            }
            else
            {
                this.ChangeState<RaceStartMenuState>();
            }
        }

        /// <summary>
        /// An index of -1 moves to the next page and wraps: with three pages, 2 goes to 0.
        /// </summary>
        private void SwitchRankingPage(int index = -1)
        {
            if (index < 0)
            {
                this.rankingPageIndex = (this.rankingPageIndex + 1) % this.rankingPages.Count;
            }
            else
            {
                this.rankingPageIndex = index;
            }
            // Facebook data not loaded yet: the index is already 2, the fetch state is pushed, and
            // the table is redrawn later when HandleMessage calls back with 2.
            if (this.rankingPageIndex == 2 && this.rankingPages.Count >= 2 && this.rankingPages[2].Entries == null)
            {
                this.PushState<FacebookRankingState>();
                return;
            }
            // Pages 0 and 1 show a flag icon and switch fading off. Page 2 shows the Facebook icon
            // and starts fading with names held.
            switch (this.rankingPageIndex)
            {
                case 0:
                    this.ImageRanking.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/FlagINT.png") as Texture2D);
                    this.ImageRanking.isVisible = true;
                    this.ImageFb.isVisible = false;
                    this.fadeTimer = -1f;
                    break;
                case 1:
                {
                    int location = ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.Location;
                    this.ImageRanking.SetTexture(this.GetEditionFlag(ServiceLocator.Get<TrackCatalog>().Edition, location));
                    this.ImageRanking.isVisible = true;
                    this.ImageFb.isVisible = false;
                    this.fadeTimer = -1f;
                    break;
                }
                case 2:
                    this.ImageFb.isVisible = true;
                    this.ImageRanking.isVisible = false;
                    this.fadeTimer = 0f;
                    this.holdNames = true;
                    break;
            }
            // Old clones are taken out of the GUI before ShowRankingPage builds the new rows.
            foreach (Canvas current in this.rankRows)
            {
                current.RemoveFromParent();
            }
            this.ShowRankingPage(this.rankingPages[this.rankingPageIndex]);
            // Refreshes the layout directly only when no full layout update is already pending.
            if (!this.GetScreenState().NeedsLayoutUpdate())
            {
                this.CanvasRanking.RefreshLayout();
            }
        }

        /// <summary>
        /// Turns seconds into "m:ss.sss" with unpadded minutes. Example: 83.456 gives 1 minute,
        /// then 23.456 left, so "1:23.456".
        /// </summary>
        private string FormatTime(float time)
        {
            int num = (int)(time / 60);
            time -= num * 60;
            return string.Concat(new object []
            {
                num,
                ':',
                time.ToString("00.000")
            });
        }

        /// <summary>
        /// Does nothing while the content is shown or a sub-screen is open. The first time through
        /// it starts the banner and sets IsPaused so Update keeps it visible.
        /// </summary>
        private void UpdateMenuVisibility()
        {
            if (this.CanvasContent.isVisible || this.currentSubScreen != null)
            {
                return;
            }
            if (!this.adMob.IsShowing())
            {
                this.adMob.SetVisible(true);
                this.adMob.RequestNewAd();
                this.IsPaused = true;
            }
            // Waits while a result dialog or Facebook post popup is an ancestor.
            if (this.HasPopupMessage())
            {
                return;
            }
            if (ServiceLocator.Get<RaceTrackController>().IsActiveState())
            {
                this.CanvasMenuBar.isVisible = true;
            }
            else if (this.isTraining || (!this.isTraining && !this.TryShowPendingMessage()))
            {
                ServiceLocator.Get<RaceHud>().HideAllObjects();
                this.CanvasContent.isVisible = true;
                this.CanvasMenuBar.isVisible = true;
            }
        }

        /// <summary>
        /// Detects the popup types that ShowBonusMessage and the Facebook post path push.
        /// </summary>
        protected virtual bool HasPopupMessage()
        {
            if (RaceFinishedScreen.popupMessagePredicate == null)
            {
                RaceFinishedScreen.popupMessagePredicate = delegate(GameMessage message)
                {
                    return message is ActiveResultDialog || message is FacebookPostState;
                };
            }
            return this.FindAncestor(RaceFinishedScreen.popupMessagePredicate) != null;
        }

        protected virtual void ShowBonusMessage(string text)
        {
            this.PushState<ActiveResultDialog>().Text.SetText(text);
        }

        /// <summary>
        /// Shows one message in priority order: bonus code, then queued messages (not on online
        /// tracks), then the post message. Each branch clears what it showed and returns true;
        /// false means nothing was left to show.
        /// </summary>
        protected virtual bool TryShowPendingMessage()
        {
            if (!string.IsNullOrEmpty(this.BonusCode))
            {
                // The localized template replaces "[bonuscode]" with the code; without a template
                // the raw code is shown.
                string text = Localization.GetOrDefault("LabelBonuscodeMessage", null);
                if (!string.IsNullOrEmpty(text))
                {
                    text = text.Replace("[bonuscode]", this.BonusCode);
                }
                else
                {
                    text = this.BonusCode;
                }
                this.ShowBonusMessage(text);
                this.BonusCode = string.Empty;
                return true;
            }
            if (this.PendingMessages.Count > 0 && !this.isOnlineTrack)
            {
                this.ShowBonusMessage(this.PendingMessages[0]);
                this.PendingMessages.RemoveAt(0);
                return true;
            }
            if (!string.IsNullOrEmpty(this.PostMessage))
            {
                // The post dialog is used only when Facebook is enabled for the edition, the
                // profile's social network type is 2, and the race is not training.
                bool flag = this.edition.IsFacebookEnabled() && ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.SocialNetworkType == 2 && !this.isTraining;
                if (flag)
                {
                    // The confirmation text and post template are chosen by race type. For
                    // non-tournaments the template key ends with the game mode name.
                    string text2 = this.PostMessage + " ";
                    FacebookPostState postState = ServiceLocator.Get<FacebookPostState>();
                    RaceTrackController raceGame = ServiceLocator.Get<RaceTrackController>();
                    if (raceGame.GetRaceType() == RaceType.TOURNAMENT)
                    {
                        text2 += Localization.Get("StateGameRaceFinished.ConfirmBestTimeT");
                        postState.messageTemplate = Localization.Get("StateGameRaceFinished.PostBestTimeT");
                    }
                    else
                    {
                        text2 += Localization.Get("StateGameRaceFinished.ConfirmBestTimeQ");
                        postState.messageTemplate = Localization.Get("StateGameRaceFinished.PostBestTimeQ." + raceGame.GameMode);
                    }
                    string str = Localization.Get(raceGame.TrackName);
                    string str2 = Localization.Get(Enum.GetName(typeof(Weather), raceGame.Weather));
                    // Fills %t% with the track name, %w% with the weather name and %time% with the
                    // final time of the current round, formatted from milliseconds.
                    postState.pendingMessage = text2.Replace("%t%", str);
                    postState.messageTemplate = postState.messageTemplate.Replace("%t%", str);
                    postState.messageTemplate = postState.messageTemplate.Replace("%w%", str2);
                    postState.messageTemplate = postState.messageTemplate.Replace("%time%", this.FormatTime(raceGame.World().FocusSkier.Context.GetCurrentRound().FinalTime / 1000f));
                    this.PushState<FacebookPostState>();
                }
                else
                {
                    this.ShowBonusMessage(this.PostMessage);
                }
                this.PostMessage = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing without progress data or an online ranking. For each online row whose name
        /// matches the focus skier, tournaments store the score and rank under CarIndex, and other
        /// races mark every TrackIds id unlocked, creating missing entries as unlocked and active.
        /// </summary>
        private void UpdateProgress()
        {
            ProgressStore progressStore = ServiceLocator.Get<ProgressStore>();
            Dictionary<int, ProgressValue> dictionary = progressStore.GetProgress();
            if (dictionary == null)
            {
                return;
            }
            RaceTrackController raceGame = ServiceLocator.Get<RaceTrackController>();
            RaceGameData result = raceGame.World().FocusSkier.Context;
            string name = result.Entry.EntryName;
            if (this.OnlineRanking == null)
            {
                return;
            }
            for (int i = 0; i < this.OnlineRanking.Count; i++)
            {
                if (this.OnlineRanking[i].Name.Equals(name))
                {
                    // Both open and closed tournaments take this path, while GetTrackRankingId
                    // checks only TOURNAMENT.
                    if (ServiceLocator.Get<RaceTrackController>().GetRaceType() == RaceType.TOURNAMENT || ServiceLocator.Get<RaceTrackController>().GetRaceType() == RaceType.TOURNAMENT_CLOSED)
                    {
                        int tournamentId = ServiceLocator.Get<RaceTrackController>().CarIndex;
                        ProgressValue value;
                        if (dictionary.TryGetValue(tournamentId, out value))
                        {
                            value.Points = this.OnlineRanking[i].Score;
                            value.Rank = this.OnlineRanking[i].Id;
                        }
                        else
                        {
                            dictionary.Add(tournamentId, new ProgressValue
                            {
                                Id = tournamentId,
                                IsUnlocked = true,
                                IsActive = true,
                                Points = this.OnlineRanking[i].Score,
                                Rank = this.OnlineRanking[i].Id
                            });
                        }
                    }
                    else
                    {
                        using (List<int>.Enumerator enumerator = this.TrackIds.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                int current = enumerator.Current;
                                ProgressValue value2;
                                if (dictionary.TryGetValue(current, out value2))
                                {
                                    value2.IsUnlocked = true;
                                }
                                else
                                {
                                    dictionary.Add(current, new ProgressValue
                                    {
                                        Id = current,
                                        IsUnlocked = true,
                                        IsActive = true
                                    });
                                }
                            }
                        }
                    }
                }
            }
        }

        private void ReturnToStart()
        {
            this.LeaveScreen(false);
        }

        /// <summary>
        /// Used with FindIndex to find the player again after the Facebook list is trimmed.
        /// </summary>
        private bool IsPlayerEntry(RankingEntry entry)
        {
            return entry.Name.Equals(this.playerName);
        }

        /// <summary>
        /// Entries null means the page has not been loaded yet. SelectedIndex -1 highlights no row.
        /// </summary>
        private class RankingPage
        {
            public List<RankingEntry> Entries;

            public int SelectedIndex;

            public RankingPage()
            {
                this.Entries = null;
                this.SelectedIndex = -1;
            }

            public RankingPage(List<RankingEntry> entries, int selectedIndex)
            {
                this.Entries = entries;
                this.SelectedIndex = selectedIndex;
            }
        }
    }
}
