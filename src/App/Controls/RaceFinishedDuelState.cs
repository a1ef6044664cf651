/*
 * Drives the results screen after a duel race. It runs from the finished-race HUD, through the
 * duel result panel and the ranking lists, to the exits to replay, duel menu or start menu.
 * OnEnter reads the race controller, loads the GUI with one variant tag, wires the buttons and
 * moves the race camera under an "EndCamera" object. For public duels it also turns GlobalRankings
 * and LocalRankings into ranking pages. OnUpdate polls every frame, and once the five-second timer
 * runs out or B is pressed again, TryContinue walks a fixed chain of checks and prompts before
 * ShowResults. The social ranking page is fetched lazily through a FacebookRankingState whose
 * reply arrives in HandleMessage, and OnExit undoes the stack push, camera move and ad visibility.
 */
namespace App.Controls
{
	using AmbientAudio;
	using AssetStreaming;
	using App.Globals;
	using App.Requests;
	using App.Flow;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using App.Achievements;
	using App.Replay;
	using Configuration;
	using LightmapTransfer;
	using Geometry;
	using App.Commands;
	using App.Registration;
	using Magic.Gui.Unity.Controls;
	using Magic.Gui.Unity.Reader;
	using Magic.Game.Common;
	using Magic.Game.Common.Profile;
	using Magic.Game.Common.User;
	using UE = UnityEngine;
	
	public class RaceFinishedDuelState : MenuScreen
	{
		/// <summary>
		/// These values match the 0.5f fade length in UpdateNameFade and the 3f cycle in OnUpdate,
		/// which use the literals directly.
		/// </summary>
		private const float FadeDuration = 0.5f;
		private const float FadeInterval = 3f;
		/// <summary>
		/// Page indices into rankingPages; SwitchRanking and HandleMessage use the literals 0, 1
		/// and 2 directly, with 2 as the social list.
		/// </summary>
		private const int RankingFriends = 2;
		private const int RankingInternational = 0;
		private const int RankingCountry = 1;
		
		/// <summary>
		/// One ranking list plus the row to highlight; SelectedIndex -1 highlights none, and a null
		/// Players list marks a page not yet fetched, which SwitchRanking checks.
		/// </summary>
		private class RankingPage
		{
			public List<GetRankingCommand.RankingEntry> Players;
			public int SelectedIndex;
			
			public RankingPage()
			{
				this.Players = null;
				this.SelectedIndex = -1;
			}
			
			public RankingPage(List<GetRankingCommand.RankingEntry> players, int selectedIndex)
			{
				this.Players = players;
				this.SelectedIndex = selectedIndex;
			}
		}
		
		public Magic.Gui.Unity.Controls.Button ButtonBack;
		public Magic.Gui.Unity.Controls.Button ButtonHome;
		
		[Platform(new MagicPlatform[]
		{
		})]
		public Magic.Gui.Unity.Controls.Button ButtonNewDuel;
		
		[Platform(new MagicPlatform[]
		{
		})]
		public Magic.Gui.Unity.Controls.Button ButtonNextDuel;
		
		[Platform(new MagicPlatform[]
		{
		})]
		public Magic.Gui.Unity.Controls.Button ButtonNextReplay;
		public Magic.Gui.Unity.Controls.Canvas CanvasRankingRoot;
		public Magic.Gui.Unity.Controls.Button ButtonRanking;
		public Magic.Gui.Unity.Controls.Button ButtonReplay;
		public Magic.Gui.Unity.Controls.Button ButtonSettings;
		public Magic.Gui.Unity.Controls.Button ButtonWebRanking;
		public Magic.Gui.Unity.Controls.Canvas CanvasContent;
		public Magic.Gui.Unity.Controls.Canvas CanvasDuelResult;
		public Magic.Gui.Unity.Controls.Canvas CanvasRank;
		public Magic.Gui.Unity.Controls.Canvas CanvasRanking;
		public Magic.Gui.Unity.Controls.Canvas CanvasRankingSwitch;
		/// <summary>
		/// Set by RaceFinishedRouter from a friend duel response before the state change; OnEnter
		/// treats a non-null value in a non-public race as a friend duel, and OnExit clears it.
		/// </summary>
		public SendFriendDuelRequest.FriendDuelResponse FriendDuelData;
		public Magic.Gui.Unity.Controls.Image ImageFb;
		public Magic.Gui.Unity.Controls.Image ImageRanking;
		public Magic.Gui.Unity.Controls.Label LabelRankTitle;
		public Magic.Gui.Unity.Controls.Label LabelRankTitleSub;
		public Magic.Gui.Unity.Controls.Label LabelP1;
		public Magic.Gui.Unity.Controls.Label LabelP2;
		public Magic.Gui.Unity.Controls.Label LabelWinsP1;
		public Magic.Gui.Unity.Controls.Label LabelWinsP2;
		public Magic.Gui.Unity.Controls.Image ImageDuel;
		/// <summary>
		/// Filled by the router from the duel ranking request; OnEnter turns LocalRankings into
		/// page 0 and GlobalRankings into page 1.
		/// </summary>
		public List<GetRankingCommand.RankingEntry> GlobalRankings;
		public List<GetRankingCommand.RankingEntry> LocalRankings;
		public List<int> RankingIndices;
		/// <summary>
		/// Cloned row canvases that ShowRankingPage creates for entries 1 onward, since entry 0
		/// lives in CanvasRank itself; SwitchRanking detaches them before drawing a new page.
		/// </summary>
		private List<Magic.Gui.Unity.Controls.Canvas> rankRows;
		private AdMobPluginManager adManager;
		private UE.Transform cameraTransform;
		/// <summary>
		/// Set by LayoutPages so that the next OnUpdate with a loaded ad shifts CanvasContent down
		/// by the ad height, once.
		/// </summary>
		private bool adOffsetPending;
		/// <summary>
		/// Latch that lets a B press skip the timer only after B has been seen released, so a
		/// button still held from the race does not skip the screen.
		/// </summary>
		private bool inputReleased;
		private XmlAppEdition edition;
		/// <summary>
		/// Suppresses the name cross-fade for the first cycle after switching to the social page.
		/// </summary>
		private bool holdNameFade;
		private RaceGameData opponentData;
		private RaceHud hud;
		private bool isFriendDuel;
		private bool isPublicDuel;
		private RaceGameData playerData;
		private bool menuBarVisible;
		private string playerName;
		/// <summary>
		/// Seconds before TryContinue starts being polled every frame; OnExit resets it to 5.
		/// </summary>
		private float autoContinueTimer;
		private UE.Transform cameraParent;
		private RaceTrackController race;
		private int rankingIndex;
		/// <summary>
		/// Index 0 holds LocalRankings and 1 GlobalRankings; index 2, the social list, exists only
		/// when the profile is linked to the social network.
		/// </summary>
		private List<RankingPage> rankingPages;
		/// <summary>
		/// Direction of the name cross-fade: true fades the social name in over the plain name.
		/// </summary>
		private bool fadeToSocialName;
		/// <summary>
		/// Seconds into the current fade cycle; -1 turns fading off on non-social pages.
		/// </summary>
		private float fadeTimer;
		/// <summary>
		/// One-shot prompt texts consumed by TryShowPostPrompts; null means nothing is left to
		/// show.
		/// </summary>
		private string postMessage;
		private string sentMessage;
		
		public RaceFinishedDuelState()
		{
			this.rankRows = new List<Magic.Gui.Unity.Controls.Canvas>();
			this.autoContinueTimer = 5f;
		}
		
		protected override void ShowSubScreen(ServiceLocator m)
		{
			base.ShowSubScreen(m);
			
			// Opening a sub-screen swaps Home for Back, so that Back closes it through
			// OnBackRequested.
			if (currentSubScreen != null)
			{
				ButtonHome.isVisible = false;
				ButtonBack.isVisible = true;
			}
		}
		
		protected override void OnBackRequested()
		{
			// Back first closes an open sub-screen and restores the content canvas, which stays
			// hidden while the race is still active; with nothing to close, it saves the profile
			// and leaves for the start menu from the save callback.
			if (this.CloseSubScreen())
			{
				if (this.CanvasContent != null && !Get<RaceTrackController>().IsActiveState())
				{
					this.CanvasContent.isVisible = true;
				}
				
				ButtonHome.isVisible = true;
				ButtonBack.isVisible = false;
			}
			else
			{
				this.SaveProfile(new Action(this.ExitToStartMenu), true);
			}
		}
		
		protected override void LayoutPages()
		{
			base.LayoutPages();
			this.adOffsetPending = true;
		}
		
		public override void HandleMessage(GameMessage m)
		{
			base.HandleMessage(m);
			
			// The FacebookRankingState reply fills the social page: entries with a positive Id are
			// renumbered to their 1-based position, the player's row is found by name (the last
			// match wins), and the list is trimmed to the space the ad leaves.
			if (m is FacebookRankingState)
			{
				FacebookRankingState n = m as FacebookRankingState;
				
				if (n.Entries != null)
				{
					int o = 0;
					
					for (int p = 0; p < n.Entries.Count; p++)
					{
						if (n.Entries[p].Id > 0)
						{
							n.Entries[p].Id = p + 1;
						}
						
						if (n.Entries[p].Name.Equals(this.playerName))
						{
							o = p;
						}
					}
					
					// Seven rows fit when an ad is loaded, nine otherwise.
					int q = !this.adManager.IsLoaded() ? 9 : 7;
					
					// Example: 12 entries, the player at index 10 and a loaded ad keep entries 0
					// to 6, overwrite entry 6 with the player's row and give SelectedIndex 6. A
					// player already inside the kept range stays in place, and if no name matched,
					// FindIndex yields -1 and no row is highlighted.
					if (n.Entries.Count > q)
					{
						GetRankingCommand.RankingEntry r = n.Entries[o];
						n.Entries = n.Entries.GetRange(0, q);
						
						if (o >= q)
						{
							n.Entries[n.Entries.Count - 1] = r;
						}
						
						o = n.Entries.FindIndex(new Predicate<GetRankingCommand.RankingEntry>(this.IsPlayerEntry));
					}
					
					this.rankingPages[2].Players = n.Entries;
					this.rankingPages[2].SelectedIndex = o;
				}
				
				// An empty result falls back to page 0 instead of leaving the social page blank.
				if (n.HasResults())
				{
					this.SwitchRanking(2);
				}
				else
				{
					this.SwitchRanking(0);
				}
			}
		}
		
		public override void OnExit()
		{
			// Reverses OnEnter by popping the menu stack, cancelling pending Scheduler callbacks
			// such as the panel switch from ShowDuelResult, hiding the ad and resetting the timer
			// and latches for the next entry.
			Get<MenuStack>().Pop(this);
			Scheduler.Cancel();
			this.FriendDuelData = null;
			base.OnExit();
			this.autoContinueTimer = 5f;
			this.inputReleased = false;
			this.rankRows.Clear();
			this.adOffsetPending = false;
			Get<AdMobPluginManager>().SetVisible(false);
			
			// These were saved only when OnEnter found "EndCamera"; otherwise the camera was never
			// moved and is left alone.
			if (this.cameraTransform != null && this.cameraParent != null)
			{
				this.cameraTransform.parent = this.cameraParent;
				this.cameraTransform.localPosition = UE.Vector3.zero;
				this.cameraTransform.localRotation = UE.Quaternion.identity;
				this.cameraTransform.localScale = UE.Vector3.one;
			}
			
			this.cameraTransform = null;
			this.cameraParent = null;
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
			this.adManager = Get<AdMobPluginManager>();
			this.edition = Get<TrackCatalog>().Edition;
			Get<MenuStack>().Push(this);
			this.race = Get<RaceTrackController>();
			this.hud = Get<RaceHud>();
			this.isPublicDuel = this.race.GetRaceType() == RaceType.DUEL_PUBLIC;
			// A friend duel needs the response data the router stores before changing state; a
			// public duel never counts as one.
			this.isFriendDuel = !this.isPublicDuel && this.FriendDuelData != null;
			this.race.Replay.IsWinner = this.isPublicDuel || this.isFriendDuel;
			
			// For friend duels, the IsReady win flag is taken from the server's Finished value and
			// handed to FriendDuelMenu.
			if (this.FriendDuelData != null)
			{
				this.race.Replay.IsReady = this.FriendDuelData.Finished;
				Get<FriendDuelMenu>().ApplyResult(this.race.Replay.IsReady);
			}
			
			this.PushState<RaceHud>().SetState(RaceHud.HudState.FINISHED);
			// flag1 means a non-public race where FriendDuelMenu still has an open duel with the
			// selected friend.
			bool flag1 = !this.isPublicDuel && Get<FriendDuelMenu>().HasOpenDuelWithSelected();
			List<string> list2 = new List<string>();
			// Picks the GUI variant. A non-public race whose replay is finished gets "replay";
			// otherwise a public duel or a race with an open duel gets "next", and anything else
			// gets "new".
			list2.Add(this.isPublicDuel || !this.race.Replay.IsFinished ? (!this.isPublicDuel && !flag1 ? "new" : "next") : "replay");
			List<string> list = list2;
			this.SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateGameRaceFinishedDuel", list));
			this.InitMenuBar();
			
			// The three duel buttons are optional in the loaded GUI and are wired only if present;
			// the buttons wired afterwards are used without null checks.
			if (this.ButtonNextDuel != null)
			{
				this.ButtonNextDuel.OnClick = this.OnNextDuelPressed;
			}
			
			if (this.ButtonNewDuel != null)
			{
				this.ButtonNewDuel.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnNewDuelPressed);
			}
			
			if (this.ButtonNextReplay != null)
			{
				this.ButtonNextReplay.SetEnabled(Get<FriendDuelMenu>().HasReplayForSelected());
				this.ButtonNextReplay.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnNextReplayPressed);
			}
			
			this.ButtonReplay.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnReplayPressed);
			this.ButtonBack.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnBackPressed);
			this.ButtonRanking.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnRankingPressed);
			this.ButtonSettings.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnSettingsPressed);
			this.ButtonHome.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnHomePressed);
			this.ButtonBack.isVisible = false;
			this.ButtonHome.isVisible = true;
			this.CanvasDuelResult.isVisible = false;
			this.CanvasRankingRoot.isVisible = false;
			
			if (this.isPublicDuel)
			{
				// The URL template's %nick%, %id% and %lang% are filled from the profile nickname,
				// the track id and the configured language; without a template or with an empty
				// track id, the web button gets no handler.
				string url = Localization.GetOrDefault("EditionRankingUrl", string.Empty);
				
				if (!string.IsNullOrEmpty(url))
				{
					string playerName = Get<ProfileManager>().GetCurrentProfile().Player.Nickname;
					string trackId = this.GetTrackId();
					
					if (trackId != string.Empty)
					{
						url = url.Replace("%nick%", playerName);
						url = url.Replace("%id%", trackId);
						url = url.Replace("%lang%", Get<UserConfigSection>().GetConfig().Language);
						this.ButtonWebRanking.OnClick = delegate(Magic.Gui.Unity.Controls.Button b)
						{
							this.PushState<WebViewPluginManager>().Invoke("Open", new string[]
							{
								url
							});
						};
					}
				}
			}
			else
			{
				// Rankings exist only for public duels, so both ranking buttons are hidden for the
				// other race types.
				this.ButtonWebRanking.isVisible = false;
				this.ButtonRanking.isVisible = false;
			}
			
			this.CanvasMenuBar.isVisible = false;
			this.menuBarVisible = false;
			// FindPlayerIndex and IsPlayerEntry match ranking entries against this camera-target
			// entry name.
			this.playerName = this.race.World().CameraTargetSkier.Context.Entry.EntryName;
			// -1 keeps the name fade off until SwitchRanking picks the social page.
			this.fadeTimer = -1f;
			UE.GameObject gameObject = UE.GameObject.Find("EndCamera");
			
			// When the scene has an "EndCamera", the race camera is paused and reparented under it
			// at zero offset, and its old parent is kept for OnExit.
			if (gameObject != null)
			{
				this.race.World().BeginFinish();
				this.race.World().CameraObject.GetComponent<TargetCameraBase>().Pause = true;
				this.cameraTransform = this.race.World().CameraObject.transform;
				this.cameraParent = this.cameraTransform.parent;
				this.cameraTransform.parent = gameObject.transform;
				this.cameraTransform.localPosition = UE.Vector3.zero;
				this.cameraTransform.localRotation = UE.Quaternion.identity;
				this.cameraTransform.localScale = UE.Vector3.one;
			}
			
			// Hidden content lets TryContinue proceed; it becomes visible again when
			// ShowDuelResult runs or a sub-screen closes.
			this.CanvasContent.isVisible = false;
			Get<AdSlotRegistry>().CollectSlots();
			
			// While the race controller is still active the method stops here, so skier data,
			// ranking pages and prompt texts stay unset and TryContinue only shows the menu bar.
			if (this.race.IsActiveState())
			{
				return;
			}
			
			this.playerData = this.race.World().FocusSkier.Context;
			// The opponent is the first skier other than the focus skier; if there is none,
			// opponentData keeps its previous value.
			SkierPhysicsController cc = global::System.Linq.Enumerable.FirstOrDefault<SkierPhysicsController>(this.race.World().Skiers, new Func<SkierPhysicsController, bool>(this.IsOpponent));
			
			if (cc != null)
			{
				this.opponentData = cc.Context;
			}
			
			if (this.isPublicDuel)
			{
				this.rankingPages = new List<RankingPage>();
				this.rankingPages.Add(new RankingPage(this.LocalRankings, this.FindPlayerIndex(this.LocalRankings)));
				this.rankingPages.Add(new RankingPage(this.GlobalRankings, this.FindPlayerIndex(this.GlobalRankings)));
				Magic.Game.Common.Profile.XmlProfile xmlProfile = Get<ProfileManager>().GetCurrentProfile();
				
				// The social page is added only for a Facebook-enabled edition and a profile with
				// social network type 2 and a social id; its list stays null until fetched.
				if (this.edition.IsFacebookEnabled() && xmlProfile.Player.SocialNetworkType == 2 && !string.IsNullOrEmpty(xmlProfile.Player.SocialId))
				{
					this.rankingPages.Add(new RankingPage());
				}
				
				// Drawing page 0 first also sets the INT flag icon and turns fading off.
				this.SwitchRanking(0);
				this.LabelRankTitle.SetText(Localization.Get("Duel"));
				this.LabelRankTitleSub.SetText(Localization.Get(this.race.TrackName));
			}
			
			// Public duels get the "sent" notice; friend duels get the post prompt only when
			// IsReady is set.
			this.sentMessage = !this.isFriendDuel ? Localization.Get("StateGameRaceFinishedDuel.Sent") : null;
			this.postMessage = !this.isFriendDuel || !this.race.Replay.IsReady ? null : Localization.Get("StateGameRaceFinishedDuel.PostFriendDuel");
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			
			if (this.adOffsetPending && this.adManager != null && this.adManager.IsLoaded() && this.GetScreenState() != null && this.adManager.ScreenHeight > 0)
			{
				// Example: a content top of 40 and an ad height of 100 move the canvas to 140; the
				// flag is then cleared, so the shift happens once per layout.
				this.CanvasContent.SetTop(this.CanvasContent.GetBounds().y + this.adManager.ScreenHeight);
				this.adOffsetPending = false;
			}
			
			// A fresh B press, after B was seen released, zeroes the timer and continues at once.
			if (!Input2.B())
			{
				this.inputReleased = true;
			}
			else if (this.inputReleased)
			{
				this.autoContinueTimer = 0f;
			}
			
			// Once the timer reaches zero, TryContinue runs every frame and advances one step of
			// its chain per call.
			if (this.autoContinueTimer > 0f)
			{
				this.autoContinueTimer -= UE.Time.deltaTime;
			}
			else
			{
				this.TryContinue();
			}
			
			if (this.fadeTimer >= 0f)
			{
				this.fadeTimer += UE.Time.deltaTime;
				
				// Every three seconds the cycle restarts, and the direction flips by checking
				// whether CanvasRank's plain name is fully opaque: an opaque name fades to the
				// social name next, a transparent one fades back.
				if (this.fadeTimer >= 3f)
				{
					this.holdNameFade = false;
					this.fadeTimer = 0f;
					this.fadeToSocialName = this.CanvasRank.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelName").GetTextColor().a == 1f;
				}
				
				if (!this.holdNameFade)
				{
					foreach (Magic.Gui.Unity.Controls.Canvas canvas in this.rankRows)
					{
						this.UpdateNameFade(canvas);
					}
					
					this.UpdateNameFade(this.CanvasRank);
				}
			}
			else
			{
				this.fadeToSocialName = true;
			}
			
			// HUD panels stay hidden exactly while the menu bar shows; the last seen visibility is
			// tracked so SetPanelsVisible runs only on a change.
			if (this.CanvasMenuBar != null && this.menuBarVisible != this.CanvasMenuBar.isVisible)
			{
				this.menuBarVisible = this.CanvasMenuBar.isVisible;
				this.hud.SetPanelsVisible(!this.menuBarVisible);
			}
		}
		
		protected virtual void OnButtonPressed(Magic.Gui.Unity.Controls.Button m)
		{
			// Any button routed here hides the content canvas; only Settings opens a sub-screen,
			// the avatar options.
			if (this.CanvasContent != null)
			{
				this.CanvasContent.isVisible = false;
			}
			
			if (m == this.ButtonSettings)
			{
				this.ShowSubScreen(Get<PlainAvatarOptions>());
			}
		}
		
		protected void OpenModeMenu(bool m)
		{
			// Returns to the duel menu with the current race type. The argument becomes
			// DuelMenu.IsReady, true from the duel buttons and false from Home, and loading is
			// awaited only when no loading status is already active.
			Get<DuelMenu>().SelectedRaceType = Get<RaceTrackController>().GetRaceType();
			Get<DuelMenu>().IsReady = m;
			Get<ModeGameMenu>().SetActiveScreen(Get<DuelMenu>());
			
			if (!Get<LoadingStatus>().IsActive())
			{
				Get<App.Registration.LoadingState>().WaitUntilReady();
			}
		}
		
		protected void OpenRaceHub()
		{
			this.CloseSubScreen();
			this.ChangeState<RaceRestartState>();
		}
		
		protected virtual bool HasBlockingPopup()
		{
			// A result dialog or post prompt among the children, or a visible duel result panel,
			// holds TryContinue back.
			return this.FindChild(new Predicate<GameMessage>(IsBlockingPopup)) != null || this.CanvasDuelResult.isVisible;
		}
		
		protected virtual void ShowMessage(string m)
		{
			this.PushState<ActiveResultDialog>().Text.SetText(m);
		}
		
		private void ShowDuelResult()
		{
			RaceTrackController cg = Get<RaceTrackController>();
			this.CanvasDuelResult.isVisible = true;
			this.CanvasContent.isVisible = true;
			this.CanvasRankingRoot.isVisible = false;
			// The background takes the P1Wins texture when IsReady is set and P2Wins otherwise.
			this.ImageDuel.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/BackgroundDuel" + (!this.race.Replay.IsReady ? "P2Wins.png" : "P1Wins.png")) as UE.Texture2D);
			this.LabelP1.SetText(cg.Replay.PlayerItem.Name);
			this.LabelP2.SetText(cg.Replay.OpponentItem.Name);
			
			// For friend duels one is added to the player's wins when IsReady is set, otherwise to
			// the losses; with Wins 2 and Losses 3, IsReady shows 3 and 3, and without it 2 and 4.
			if (cg.GetRaceType() == RaceType.DUEL_FRIEND && this.FriendDuelData != null)
			{
				DuelBase duel = cg.Replay;
				
				if (this.race.Replay.IsReady)
				{
					this.LabelWinsP1.SetText(string.Empty + (duel.Wins + 1));
					this.LabelWinsP2.SetText(string.Empty + duel.Losses);
				}
				else
				{
					this.LabelWinsP1.SetText(string.Empty + duel.Wins);
					this.LabelWinsP2.SetText(string.Empty + (duel.Losses + 1));
				}
			}
			else if (this.race.Replay.IsReady)
			{
				this.LabelWinsP1.SetText((cg.Replay.PlayerItem.Points + 1).ToString());
				this.LabelWinsP2.SetText(cg.Replay.OpponentItem.Points.ToString());
			}
			else
			{
				this.LabelWinsP1.SetText(cg.Replay.PlayerItem.Points.ToString());
				this.LabelWinsP2.SetText(cg.Replay.OpponentItem.Points.ToString());
			}
			
			if (this.isPublicDuel)
			{
				// For public duels the result panel gives way to the ranking panel after five
				// seconds; OnExit cancels this if the screen is left first.
				Scheduler.Schedule(delegate
				{
					this.CanvasDuelResult.isVisible = false;
					this.CanvasRankingRoot.isVisible = true;
				}, 5.0);
			}
		}
		
		protected virtual bool TryShowPostPrompts()
		{
			// Shows at most one prompt per call and returns true when it does, which stops
			// TryContinue for that frame; public duels never prompt.
			RaceTrackController cg = Get<RaceTrackController>();
			
			if (cg.GetRaceType() == RaceType.DUEL_PUBLIC)
			{
				return false;
			}
			
			if (!string.IsNullOrEmpty(this.postMessage))
			{
				string item = this.postMessage;
				// The post text is cleared before the network check, so without a linked Facebook
				// profile it is dropped rather than retried.
				this.postMessage = null;
				bool flag1 = this.edition.IsFacebookEnabled() && Get<ProfileManager>().GetCurrentProfile().Player.SocialNetworkType == 2;
				
				if (flag1)
				{
					FacebookPostState postState = Get<FacebookPostState>();
					// Difference of total times: 61.20 for the opponent and 59.75 for the player
					// give "1.45" for %t%, while %p% becomes the opponent's name.
					float winPoints = this.opponentData.GetTotalTime() - this.playerData.GetTotalTime();
					postState.pendingMessage = Localization.Get("StateGameRaceFinishedDuel.ConfirmFbPost");
					postState.messageTemplate = item;
					postState.messageTemplate = postState.messageTemplate.Replace("%p%", cg.Replay.OpponentItem.Name);
					postState.messageTemplate = postState.messageTemplate.Replace("%t%", winPoints.ToString("0.00"));
					this.PushState<FacebookPostState>();
					return true;
				}
			}
			
			if (!string.IsNullOrEmpty(this.sentMessage))
			{
				// The sent notice names the opponent in %p% and is then cleared, so the next call
				// moves on.
				this.sentMessage = this.sentMessage.Replace("%p%", this.race.Replay.OpponentItem.Name);
				this.ShowMessage(this.sentMessage);
				this.sentMessage = null;
				return true;
			}
			
			return false;
		}
		
		private int FindPlayerIndex(List<GetRankingCommand.RankingEntry> m)
		{
			// Returns the first entry whose name equals the player's, or -1 when none does.
			int num = -1;
			
			for (int i = 0; i < m.Count; i++)
			{
				if (m[i].Name == this.playerName)
				{
					num = i;
					break;
				}
			}
			
			return num;
		}
		
		private void UpdateNameFade(Magic.Gui.Unity.Controls.Canvas m)
		{
			Magic.Gui.Unity.Controls.Label controlById = m.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelSocialname");
			Magic.Gui.Unity.Controls.Label controlById2 = m.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelName");
			
			// Cross-fades one row's name labels. The social name's alpha follows fadeTimer over
			// 0.5 seconds (at 0.1 s it is 0.2 when fading in, 0.8 when fading out), and the plain
			// name gets the complementary alpha; rows lacking either label are skipped.
			if (controlById != null && controlById2 != null)
			{
				UE.Color color = controlById.GetTextColor();
				color.a = UE.Mathf.Clamp01(!this.fadeToSocialName ? 1f - this.fadeTimer / 0.5f : this.fadeTimer / 0.5f);
				controlById.SetTextColor(color);
				controlById.isVisible = true;
				UE.Color color2 = controlById2.GetTextColor();
				color2.a = 1f - color.a;
				controlById2.SetTextColor(color2);
			}
		}
		
		private void ShowRankingPage(RankingPage m)
		{
			// A page with no list draws nothing.
			if (m == null || m.Players == null)
			{
				return;
			}
			
			this.rankRows.Clear();
			int count = m.Players.Count;
			// An empty list hides the row template entirely.
			this.CanvasRank.isVisible = count > 0;
			float? top = this.CanvasRank.GetTop();
			
			// CanvasRank is both the first row and the template: rows 1 onward are clones stacked
			// below it by its height, so a top of 100 and a height of 40 put rows 1 and 2 at 140
			// and 180.
			for (int i = 1; i < count; i++)
			{
				Magic.Gui.Unity.Controls.Canvas canvas = this.CanvasRank.Clone(true) as Magic.Gui.Unity.Controls.Canvas;
				
				if (canvas != null)
				{
					top = top + this.CanvasRank.GetHeight();
					canvas.SetTop(top);
					canvas.SetEnabled(i < count);
					
					if (canvas.IsEffectivelyEnabled())
					{
						this.FillRankRow(canvas, m.Players[i], m.SelectedIndex == i);
					}
					
					this.CanvasRank.GetParent().AddChild(canvas);
					this.rankRows.Add(canvas);
				}
			}
			
			// CanvasRank gets entry 0 only after all clones have been taken from it and filled.
			if (count > 0)
			{
				this.FillRankRow(this.CanvasRank, m.Players[0], m.SelectedIndex == 0);
			}
		}
		
		private void FillRankRow(Magic.Gui.Unity.Controls.Control m, GetRankingCommand.RankingEntry n, bool o)
		{
			Magic.Gui.Unity.Controls.Image controlById = m.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageBg");
			Magic.Gui.Unity.Controls.Image controlById2 = m.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageBgHl");
			
			// o selects the highlighted background; rows missing either image keep their
			// backgrounds.
			if (controlById != null && controlById2 != null)
			{
				controlById.isVisible = !o;
				controlById2.isVisible = o;
			}
			
			Magic.Gui.Unity.Controls.Label controlById3 = m.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelRank");
			
			if (controlById3 != null)
			{
				// Non-positive ids show "--".
				if (n.Id > 0)
				{
					controlById3.SetText(n.Id.ToString());
				}
				else
				{
					controlById3.SetText("--");
				}
			}
			
			Magic.Gui.Unity.Controls.Image controlById4 = m.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageFlag");
			
			if (controlById4 != null)
			{
				controlById4.SetTexture(this.GetFlag(n));
			}
			
			controlById3 = m.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelName");
			
			if (controlById3 != null)
			{
				// The plain name is reset to full opacity and the social name hidden, so a fresh
				// row starts on the plain name until UpdateNameFade shows the social label again.
				UE.Color color = controlById3.GetTextColor();
				color.a = 1f;
				controlById3.SetTextColor(color);
				controlById3.SetText(Localization.GetOrDefault(n.Name, n.Name));
			}
			
			controlById3 = m.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelSocialname");
			
			if (controlById3 != null)
			{
				controlById3.SetText(n.Message);
				controlById3.isVisible = false;
			}
			
			controlById3 = m.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelPercent");
			
			// Percent is written only for a non-negative Time; otherwise the label keeps its
			// previous text.
			if (controlById3 != null && n.Time >= 0f)
			{
				controlById3.SetText(string.Empty + n.Time + "%");
			}
			
			controlById3 = m.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelResult");
			
			if (controlById3 != null)
			{
				// Non-positive points show as "0".
				if (n.Points > 0)
				{
					controlById3.SetText(n.Points.ToString());
				}
				else
				{
					controlById3.SetText("0");
				}
			}
		}
		
		private string GetTrackId()
		{
			// Tournament races use CarIndex. Other races look up the decoded track activation
			// entry matching PlayerIndex, weather and game mode and return its Id, or an empty
			// string when none matches, which leaves the web ranking button unwired.
			RaceTrackController cg = Get<RaceTrackController>();
			
			if (cg.GetRaceType() == RaceType.TOURNAMENT)
			{
				return cg.CarIndex.ToString();
			}
			
			XmlTrackActivatorEntry[] tracks = Get<UserConfigSection>().GetConfig().TrackActivation.GetDecoded().Tracks;
			XmlTrackActivatorEntry xmlTrackActivatorEntry = global::System.Linq.Enumerable.FirstOrDefault<XmlTrackActivatorEntry>(tracks, (XmlTrackActivatorEntry m) => m.TrackId == cg.PlayerIndex && (int)m.WeatherId == (int)cg.Weather && (int)m.RaceClass == (int)cg.GameMode);
			return (xmlTrackActivatorEntry != null) ? xmlTrackActivatorEntry.Id.ToString() : string.Empty;
		}
		
		private UE.Texture2D GetFlag(GetRankingCommand.RankingEntry m)
		{
			// On page 1 every row takes its texture from ImageRanking.GetBottom() instead of the
			// entry; otherwise the entry's Country selects an edition and its Level the location,
			// with the INT flag when no edition matches.
			if (this.rankingIndex == 1)
			{
				return this.ImageRanking.GetBottom();
			}
			
			XmlAppEdition edition = Configuration.AppConfig.GetSection<XmlAppSectionEditions>().GetEdition(m.Country);
			int locationId = m.Level;
			return (edition == null) ? (AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/FlagINT.png") as UE.Texture2D) : this.GetEditionFlag(edition, locationId);
		}
		
		private UE.Texture2D GetEditionFlag(XmlAppEdition edition, int locationId)
		{
			string text = string.Empty;
			
			// Editions with locations use the location's flag, others their own; an empty code
			// falls back to "INT", giving "Gui/Textures/FlagINT.png".
			if (edition != null)
			{
				if (edition.Locations.Length > 0)
				{
					text = edition.GetLocationFlag(locationId);
				}
				else
				{
					text = edition.Flag;
				}
			}
			
			return AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/Flag" + ((text.Length <= 0) ? "INT" : text) + ".png") as UE.Texture2D;
		}
		
		private void ExitToNextState(bool m)
		{
			// Any open sub-screen closes first; true starts a replay of the focus skier with the
			// ghost PlayerRank data, false goes to the race start menu.
			this.CloseSubScreen();
			
			if (m)
			{
				RaceTrackController cg = Get<RaceTrackController>();
				ReplayStartState ct = Get<ReplayStartState>();
				ct.ReplaySource = cg.World().FocusSkier.Context;
				ct.ReplayData = cg.Ghosts.PlayerRank;
				this.ChangeState<ReplayStartState>();
			}
			else
			{
				this.ChangeState<RaceStartMenuState>();
			}
		}
		
		private void SwitchRanking(int o = -1)
		{
			// A negative o cycles to the next page, so index 2 of 3 pages wraps to 0.
			if (o < 0)
			{
				this.rankingIndex = (this.rankingIndex + 1) % this.rankingPages.Count;
			}
			else
			{
				this.rankingIndex = o;
			}
			
			// An unfetched social page pushes a FacebookRankingState and returns; its reply
			// reaches HandleMessage, which calls back here with 2 or 0.
			if (this.rankingIndex == 2 && this.rankingPages.Count >= 2 && this.rankingPages[2].Players == null)
			{
				this.PushState<FacebookRankingState>();
				return;
			}
			
			switch (this.rankingIndex)
			{
			case 0:
				this.ImageRanking.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/FlagINT.png") as UE.Texture2D);
				this.ImageRanking.isVisible = true;
				this.ImageFb.isVisible = false;
				this.fadeTimer = -1f;
				break;
			
			case 1:
			{
				int location = Get<ProfileManager>().GetCurrentProfile().Player.Location;
				this.ImageRanking.SetTexture(this.GetEditionFlag(Get<TrackCatalog>().Edition, location));
				this.ImageRanking.isVisible = true;
				this.ImageFb.isVisible = false;
				this.fadeTimer = -1f;
				break;
			}
			
			case 2:
				this.ImageFb.isVisible = true;
				this.ImageRanking.isVisible = false;
				// The social page starts the fade cycle on hold, so names stay still for the first
				// three seconds.
				this.fadeTimer = 0f;
				this.holdNameFade = true;
				break;
			}
			
			// Old clones are detached before ShowRankingPage clears the list and builds new ones.
			foreach (Magic.Gui.Unity.Controls.Canvas canvas in this.rankRows)
			{
				canvas.RemoveFromParent();
			}
			
			this.ShowRankingPage(this.rankingPages[this.rankingIndex]);
			
			// The layout is refreshed here only when no layout update is already pending.
			if (!((Magic.Gui.Unity.Controls.Control)this.GetScreenState()).NeedsLayoutUpdate())
			{
				this.CanvasRanking.RefreshLayout();
			}
		}
		
		private void TryContinue()
		{
			// Any step can end the chain for this frame, and OnUpdate repeats the call until the
			// blocking condition clears; visible content or an open sub-screen stops it outright.
			if (this.CanvasContent.isVisible || this.currentSubScreen != null)
			{
				return;
			}
			
			// The ad is turned on and a new one requested before popups are checked, so this
			// happens even while a popup blocks.
			if (!this.adManager.IsShowing())
			{
				this.adManager.SetVisible(true);
				this.adManager.RequestNewAd();
			}
			
			if (this.HasBlockingPopup())
			{
				return;
			}
			
			if (Get<RaceTrackController>().IsActiveState())
			{
				// While the race is still active, the menu bar is all that is shown.
				this.CanvasMenuBar.isVisible = true;
				return;
			}
			
			if (this.TryShowPostPrompts())
			{
				return;
			}
			
			// A visible menu bar means the results were already shown, so ShowResults runs once.
			if (this.CanvasMenuBar.isVisible)
			{
				return;
			}
			
			this.ShowResults();
		}
		
		private void ShowResults()
		{
			Get<RaceHud>().HideAllObjects();
			
			if (this.isPublicDuel || this.isFriendDuel)
			{
				this.ShowDuelResult();
			}
			
			this.CanvasMenuBar.isVisible = true;
		}
		
		private void ExitToStartMenu()
		{
			this.ExitToNextState(false);
		}
		
		private void OnNextDuelPressed(Magic.Gui.Unity.Controls.Button button)
		{
			this.OpenModeMenu(true);
		}
		
		private void OnNewDuelPressed(Magic.Gui.Unity.Controls.Button button)
		{
			this.OpenModeMenu(true);
		}
		
		private void OnNextReplayPressed(Magic.Gui.Unity.Controls.Button button)
		{
			this.OpenModeMenu(true);
		}
		
		private void OnReplayPressed(Magic.Gui.Unity.Controls.Button button)
		{
			// The profile is saved first, and the replay starts from the save callback.
			this.SaveProfile(() => this.ExitToNextState(true), true);
		}
		
		private void OnBackPressed(Magic.Gui.Unity.Controls.Button button)
		{
			this.OnBackRequested();
		}
		
		private void OnRankingPressed(Magic.Gui.Unity.Controls.Button button)
		{
			this.SwitchRanking(-1);
		}
		
		private void OnSettingsPressed(Magic.Gui.Unity.Controls.Button button)
		{
			// Settings handling runs through DeferredExecutor instead of inside the click
			// callback.
			DeferredExecutor.Run(this, () => this.OnButtonPressed(button));
		}
		
		private void OnHomePressed(Magic.Gui.Unity.Controls.Button button)
		{
			this.OpenModeMenu(false);
		}
		
		private bool IsOpponent(SkierPhysicsController skier)
		{
			// Used with FirstOrDefault to pick the opponent.
			return skier != this.race.World().FocusSkier;
		}
		
		private bool IsPlayerEntry(GetRankingCommand.RankingEntry m)
		{
			return m.Name.Equals(this.playerName);
		}
		
		private static bool IsBlockingPopup(GameMessage m)
		{
			// Popups that make HasBlockingPopup true.
			return m is ActiveResultDialog || m is FacebookPostState;
		}
	}
}
