/*
 * Main menu screen that adds a shop entry, game-mode buttons, a wallet panel and a scrollable news
 * feed to the base menu. OnLateEnable wires the buttons and shows or hides the wallet and shop
 * according to the edition's billing flag. If the edition has a news feed, it starts the feed load
 * with GetPendingItems as the completion handler. GetPendingItems builds the news text and a tap
 * rectangle per item, then creates the swipe that OnUpdate drives and that OnNewsTapped uses to
 * open links. OnExit drops the swipe, billing manager and wallet panel, and each user null-checks
 * them.
 */
namespace App.Screens
{
	using App.Achievements;
	using App.Commands;
	using App.Controls;
	using App.Flow;
	using App.Globals;
	using Client.Network;
	using Geometry;
	using LightmapTransfer;
	using Magic.Gui.Unity.Controls;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using Canvas = Magic.Gui.Unity.Controls.Canvas;
	
	public class MainMenuScreen : global::App.Achievements.MainMenuScreen
	{
		public Button ButtonModeDefault;
		
		public Button ButtonModeRowdy;
		
		public Button ButtonShop;
		
		public Button ButtonWallet;
		
		public Canvas CanvasNewsText;
		
		public Canvas CanvasNoWallet;
		
		public Canvas CanvasWallet;
		
		public Label LabelUsernameWallet;
		
		public Text TextNews;
		
		private XmlGameEdition edition;
		
		private InAppManager inAppManager;
		
		private CoinStatusPanel coinStatusPanel;
		
		private InertialSwipe newsSwipe;
		
		private List<LayoutInfo> newsLinks = new List<LayoutInfo>();
		
		protected override void NavigateFromButton(Button button)
		{
			base.NavigateFromButton(button);

			// The shop replaces the menu content as a sub-screen, so Back is shown and Exit
			// hidden.
			if (button == this.ButtonShop)
			{
				this.ButtonBack.isVisible = true;
				this.ButtonExit.isVisible = false;
				this.CanvasContent.isVisible = false;

				this.ShowSubScreen(ServiceLocator.Get<ShopState>());
			}
		}
		
		protected override void ShowContent()
		{
			base.ShowContent();
			this.ActivateNewsSwipe();
		}
		
		public override void OnExit()
		{
			// Cleared before base.OnExit; OnUpdate, HandleEvent and ActivateNewsSwipe test these
			// for null, so they stop doing anything after exit.
			this.newsSwipe = null;
			this.inAppManager = null;
			this.coinStatusPanel = null;
			
			base.OnExit();
		}
		
		public override void HandleEvent(object message, ref bool handled)
		{
			base.HandleEvent(message, ref handled);

			if (this.coinStatusPanel != null)
			{
				// Every event reaching this screen is forwarded to the wallet panel when one
				// exists.
				this.coinStatusPanel.OnWalletEvent(message);
			}
		}
		
		protected override void OnLateEnable()
		{
			this.edition = (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;
			base.OnLateEnable();

			this.inAppManager = ServiceLocator.Get<InAppManager>();

			if (this.CanvasNewsText != null && this.CanvasNewsText.GetParent() != null)
			{
				// The news area stays hidden until GetPendingItems has content and makes it
				// visible again.
				this.CanvasNewsText.GetParent().isVisible = false;
			}
			if (this.edition.NewsFeed)
			{
				this.PushState<LoadingNewsState>();
				LoadingNewsState newsFeed = ServiceLocator.Get<LoadingNewsState>();
				// The handler is attached before Load so the finished feed reaches
				// GetPendingItems.
				newsFeed.loadedHandler = new LoadingNewsState.LoadedHandler(this.GetPendingItems);
				newsFeed.Load(Localization.Get("StateMenuMain.NewsUrl"));
			}

			this.ButtonShop.OnClick = new Action<Button>(this.OnShopClicked);
			this.ButtonShop.isVisible = this.edition.InAppBilling;

			this.ButtonModeDefault.OnClick = new Action<Button>(this.OnModeDefaultClicked);
			this.ButtonModeRowdy.OnClick = new Action<Button>(this.OnModeRowdyClicked);

			this.CanvasWallet.isVisible = this.edition.InAppBilling;
			// Exactly one of the wallet and no-wallet canvases is visible.
			this.CanvasNoWallet.isVisible = !this.CanvasWallet.isVisible;
			this.ButtonWallet.OnClick = new Action<Button>(this.OnWalletClicked);

			if (this.edition.InAppBilling)
			{
				this.coinStatusPanel = new CoinStatusPanel(this.CanvasWallet);
			}
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();

			// The news swipe is driven only while menu content is visible, deferred work is idle,
			// no transition runs and this screen is the top of the menu stack.
			if (this.newsSwipe != null && this.CanvasContent != null && this.CanvasContent.isVisible && DeferredExecutor.IsIdle() && !this.IsTransitioning() && ServiceLocator.Get<MenuStack>().GetMenuStack().LastOrDefault() == this)
			{
				this.newsSwipe.Update();
			}

			if (this.coinStatusPanel != null)
			{
				this.coinStatusPanel.Update(Time.deltaTime);
			}
		}
		
		protected override void RefreshProfileUi()
		{
			base.RefreshProfileUi();
			this.LabelUsernameWallet.SetText(this.LabelUsername.GetText());
		}
		
		protected void ApplyGameMode(Magic.Game.Common.User.GameMode mode)
		{
			// If the config is not an XmlGameUserConfig, the failure is reported and nothing is
			// saved; otherwise the mode is stored and track selection follows once the profile
			// save completes.
			XmlGameUserConfig userConfig = ServiceLocator.Get<UserConfigSection>().GetConfig() as XmlGameUserConfig;
			if (userConfig == null)
			{
				Global.Fail("XmlGameUserConfig is null");
				return;
			}
			userConfig.GameMode = mode;
			ServiceLocator.Get<UserConfigSection>().Save();
			
			this.SaveProfile(new Action(this.ProceedToTrackSelection), true);
		}
		
		/// <summary>
		/// Measures how much the text bounds grow as each title is appended, and uses that growth
		/// as the tap height for that item. Example: if the bounds grow from 100 to 140 for item 0,
		/// its rectangle starts at the bounds' y with height 40. If they then grow to 190 for item
		/// 1, that rectangle starts 40 lower with height 50.
		/// </summary>
		public void GetPendingItems()
		{
			LoadingNewsState feed = ServiceLocator.Get<LoadingNewsState>();

			string newsText = string.Empty;
			Rect curButtonRect = new Rect();
			for (int newsIndex = 0; newsIndex < feed.GetItems().Count; newsIndex++)
			{
				float prevCanvasHeight = TextNews.GetBounds().height;
				if (newsIndex > 0)
				{
					// Each title is followed by a blank line, and every title after the first also
					// gets one extra leading newline.
					newsText += "\n";
				}
				newsText += feed.GetItems()[newsIndex].Title + "\n\n";
				TextNews.SetText(newsText);
				float newCanvasHeight = TextNews.GetBounds().height;

				float deltaHeight = newCanvasHeight - prevCanvasHeight;

				if (newsIndex == 0)
				{
					curButtonRect = TextNews.GetBounds();
				}
				// Each rectangle begins where the previous one ended, since height still holds the
				// previous item's growth at this point.
				curButtonRect.y += newsIndex == 0 ? 0 : curButtonRect.height;
				curButtonRect.height = deltaHeight;

				LayoutInfo info = new LayoutInfo();
				// The item's link is kept in Caption so OnNewsTapped can open it.
				info.Caption = feed.GetItems()[newsIndex].Link;
				info.Bounds = curButtonRect;
				newsLinks.Add(info);
			}
			
			newsSwipe = new InertialSwipe(CanvasNewsText, SwipeBase.SwipeAxis.Vertical);
			newsSwipe.PositionChanged = new Action<UnityEngine.Vector2>(this.OnNewsTapped);
			CanvasNewsText.GetParent().isVisible = true;
			CanvasNewsText.RefreshLayout();
			ActivateNewsSwipe();
		}
		
		private void OnNewsTapped(Vector2 pos)
		{
			// The first rectangle containing the position opens its link in the web view; a
			// position outside every rectangle does nothing.
			for (int newsIndex = 0; newsIndex < newsLinks.Count; newsIndex++)
			{
				if (newsLinks[newsIndex].Bounds.Contains(pos))
				{
					PushState<WebViewPluginManager>().Invoke("Open", new string[]{ newsLinks[newsIndex].Caption });
					return;
				}
			}
		}
		
		private void ProceedToTrackSelection()
		{
			PushState<LoadingStatus>();
			this.GetParentNode().AddChild(ServiceLocator.Get<TrackSelectionMenu>());
		}
		
		private void OpenWallet()
		{
			// An empty inventory sends the player to the shop instead of the wallet.
			InAppManager.InventoryState type = inAppManager.GetState();
			if (type == InAppManager.InventoryState.Empty)
			{
				NavigateFromButton(ButtonShop);
			}
			else
			{
				PushState<MobileWalletState>();
			}
		}
		
		private void ActivateNewsSwipe()
		{
			if (newsSwipe != null)
			{
				newsSwipe.Activate();
			}
		}

		private void OnShopClicked(Button sender)
		{
			NavigateFromButton(sender);
		}

		private void OnModeDefaultClicked(Button sender)
		{
			ApplyGameMode(Magic.Game.Common.User.GameMode.DEFAULT);
		}

		private void OnModeRowdyClicked(Button sender)
		{
			ApplyGameMode(Magic.Game.Common.User.GameMode.MINIMODE_ROWDY);
		}
		
		private void OnWalletClicked(Button sender)
		{
			OpenWallet();
		}
	}
}
