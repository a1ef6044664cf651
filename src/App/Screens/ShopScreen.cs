/*
 * Track selection screen extended with premium track purchases paid in the "c" consumable, plus
 * wallet and shop access. Buying runs from BuyTrack, which checks ownership and balance and then
 * opens a confirmation state. HandleMessage completes the purchase when that state is confirmed,
 * or reopens the shop after a not-enough-credits error. RefreshTournamentPanel shows the buy panel
 * and price for the selected track from the economy service that OnLateEnable stores. The wallet
 * panel receives every event and is updated each frame when billing is enabled.
 */
namespace App.Screens
{
	using App.Achievements;
	using App.Commands;
	using App.Controls;
	using App.Flow;
	using App.Globals;
	using Configuration;
	using Geometry;
	using LightmapTransfer;
	using Magic.Gui.Unity.Controls;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Canvas = Magic.Gui.Unity.Controls.Canvas;
	
	public class ShopScreen : TrackSelectionMenu
	{
		public Button ButtonBuy;
		
		public Button ButtonShop;
		
		public Button ButtonWallet;
		
		public Canvas CanvasBuy;
		
		public Canvas CanvasNoWallet;
		
		public Canvas CanvasWallet;
		
		public Label LabelTrackCoins;
		
		public Label LabelUsernameWallet;
		
		public Text TextMode;
		
		private SkiEconomy economy;
		
		private XmlGameEdition edition;
		
		private bool openShopAfterError;
		
		private CoinStatusPanel coinStatusPanel;
		
		protected override void OnPageSwiped(int dotsPage, int dotsCount)
		{
			// The first track of the swiped page becomes the selection, but the panel is not
			// refreshed when dotsPage equals dotsCount.
			this.SelectedTrack = this.TrackPages[dotsPage].Tracks[0];
			if (dotsPage == dotsCount)
			{
				return;
			}
			this.RefreshTournamentPanel();
		}
		
		protected override void HandleButtonClick(Button sender)
		{
			base.HandleButtonClick(sender);
			if (sender == this.ButtonShop)
			{
				this.CanvasContent.isVisible = false;

				this.ShowSubScreen(ServiceLocator.Get<ShopState>());
			}
		}
		
		protected override List<string> GetScreenTags()
		{
			List<string> anims = base.GetScreenTags();
			// "dots7" is used only when the edition has exactly 7 tracks; every other count uses
			// "dots10".
			string dotAnim = this.edition.GetTracks().Count != 7 ? "dots10" : "dots7";
			anims.Add(dotAnim);
			return anims;
		}
		
		protected override string GetTrackImageExtension()
		{
			return ".png";
		}
		
		protected override void OpenMainMenu()
		{
			SaveProfile(new Action(this.ShowMainMenu), true);
		}
		
		public override void HandleMessage(GameMessage command)
		{
			base.HandleMessage(command);
			if (command is ShopConfirmState)
			{
				ShopConfirmState submitPurchaseCommand = command as ShopConfirmState;
				if (submitPurchaseCommand.IsConfirmed)
				{
					this.CompletePurchase();
				}
			}
			else if (command is ErrorState && this.openShopAfterError)
			{
				this.openShopAfterError = false;
				this.HandleButtonClick(this.ButtonShop);
			}
		}
		
		public override void HandleEvent(object s, ref bool handled)
		{
			base.HandleEvent(s, ref handled);
			if (this.coinStatusPanel != null)
			{
				this.coinStatusPanel.OnWalletEvent(s);
			}
			// Product label events refresh the panel so the shown price is current.
			if (s is InAppManager.ProductLabelHolder)
			{
				this.RefreshTournamentPanel();
			}
		}
		
		protected override void OnLateEnable()
		{
			this.edition = (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;
			// Reset on every enable so an error left over from an earlier visit does not reopen
			// the shop.
			this.openShopAfterError = false;
			base.OnLateEnable();
			
			this.economy = ServiceLocator.Get<SkiEconomy>();
			
			this.CanvasWallet.isVisible = this.edition.InAppBilling;
			this.CanvasNoWallet.isVisible = !this.CanvasWallet.isVisible;
			this.ButtonShop.OnClick = new Action<Button>(this.OnShopClicked);
			this.ButtonShop.isVisible = this.edition.InAppBilling;
			this.ButtonBuy.OnClick = new Action<Button>(this.OnBuyClicked);
			this.ButtonWallet.OnClick = new Action<Button>(this.OnWalletClicked);

			// The localization key is the text's qualified id plus "." plus the game mode; a
			// missing key leaves the text empty.
			this.TextMode.SetText(Localization.GetOrDefault(this.TextMode.GetQualifiedId() + "." + this.UserConfig.GameMode, string.Empty));

			if (this.edition.InAppBilling)
			{
				this.coinStatusPanel = new CoinStatusPanel(CanvasWallet);
			}
		}
		
		protected override bool IsTrackLocked(TrackSelectionMenu.TrackItem skin)
		{
			// For premium tracks the result is true exactly when the inventory holds a positive
			// amount under the track's name; other tracks use the base rule.
			if (skin.IsPremium)
			{
				Inventory iab = ServiceLocator.Get<Game>().IabManager.GetInventory();
				bool isSkinPurchased = iab.GetConsumables().GetAmount(skin.TrackName) > 0;
				return skin.IsPremium && isSkinPurchased;
			}
			return base.IsTrackLocked(skin);
		}
		
		protected override void RefreshTournamentPanel()
		{
			if (this.SelectedTrack == null)
			{
				return;
			}

			base.RefreshTournamentPanel();
			
			// The buy panel is visible whenever IsTrackLocked returns false for the selection.
			this.CanvasBuy.isVisible = !this.IsTrackLocked(this.SelectedTrack);
			if (this.CanvasBuy.isVisible)
			{
				int silverAmount = this.economy.GetItemCredits(this.SelectedTrack.TrackName, string.Empty, 0, true);
				this.LabelTrackCoins.SetText(this.economy.QueryName(silverAmount, false));

				string v3 = Localization.Get(this.TextPremium.GetQualifiedId());
				// Example: a price of 300 replaces "%c%" in the localized text with "300".
				v3 = v3.Replace("%c%", silverAmount.ToString());
				this.TextPremium.SetText(v3);
			}
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();

			if (this.coinStatusPanel != null)
			{
				this.coinStatusPanel.Update(Time.deltaTime);
			}
		}
		
		protected override void RefreshProfileView()
		{
			base.RefreshProfileView();
			this.LabelUsernameWallet.SetText(this.LabelUsername.GetText());
		}

		private void CompletePurchase()
		{
			Inventory iab = ServiceLocator.Get<Game>().IabManager.GetInventory();
			
			int silverAmount = this.economy.GetItemCredits(this.SelectedTrack.TrackName, string.Empty, 0, true);
			// Grants one unit named after the track in exchange for its price in "c"; on failure
			// nothing is shown and the panel is left as it was.
			bool s = iab.GrantConsumable("c", silverAmount, this.SelectedTrack.TrackName, 1, true);
			
			if (s)
			{
				PushState<ActiveResultDialog>().Text.SetText(Localization.Get("StateGameShop.Purchased"));
				// Refreshing re-runs IsTrackLocked, so the buy panel updates to reflect the new
				// inventory.
				RefreshTournamentPanel();
			}
		}
		
		private void BuyTrack()
		{
			Inventory iab = ServiceLocator.Get<Game>().IabManager.GetInventory();
			// Non-premium and already-owned tracks return silently.
			if (!this.SelectedTrack.IsPremium)
			{
				return;
			}
			
			bool isAssetOwned = iab.GetConsumables().GetAmount(this.SelectedTrack.TrackName) > 0;
			if (isAssetOwned)
			{
				return;
			}
			int price = this.economy.GetItemCredits(this.SelectedTrack.TrackName, string.Empty, 0, true);
			// Example: a price of 500 with a balance of 300 shows the error and arms
			// openShopAfterError.
			if (price > iab.GetConsumables().GetAmount("c"))
			{
				openShopAfterError = true;
				PushState<ErrorState>().Text.SetText(Localization.Get("StateGameShop.NotEnoughCredits"));
				return;
			}
			
			var id = ServiceLocator.Get<global::AssetStreaming.AppConfig>().Loader.ProductIdentifier;
			var productItems = global::Configuration.AppConfig.GetSection<XmlInAppBilling>().GetItemsForApplication(id);
			// Looks up the purchasable item whose Id equals the track name among this product's
			// items; with no match, no confirmation is opened.
			var item = productItems.Find(this.MatchesSelectedTrack);
			if (item != null)
			{
				ServiceLocator.Get<ShopConfirmState>().Item = item;
				PushState<ShopConfirmState>();
			}
		}

		private void OpenWallet()
		{
			InAppManager.InventoryState type = ServiceLocator.Get<InAppManager>().GetState();
			// An empty inventory leads to the shop instead of the wallet.
			if (type == InAppManager.InventoryState.Empty)
			{
				HandleButtonClick(this.ButtonShop);
			}
			else
			{
				PushState<MobileWalletState>();
			}
		}
		
		private void ShowMainMenu()
		{
			this.ChangeState<global::App.Achievements.MainMenuScreen>();
		}
		
		private void OnShopClicked(Button sender)
		{
			HandleButtonClick(sender);
		}
		
		private void OnBuyClicked(Button sender)
		{
			BuyTrack();
		}

		private void OnWalletClicked(Button sender)
		{
			OpenWallet();
		}
		
		private bool MatchesSelectedTrack(XmlInAppItem item)
		{
			return item.Id == this.SelectedTrack.TrackName;
		}
	}
}
