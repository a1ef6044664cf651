/*
 * Header panel for race menus that switches between a health bar, a coin status panel and a wallet
 * page with a camera button. It runs only with in-app billing; without it, it passes straight to
 * NextState. Parent screens choose the page through ShowPage. MenuStack visibility events switch
 * it to Wallet and later restore the previous page, and every event is also forwarded to the coin
 * panel. The health bar is sized on layout and recoloured on each update while the Health page is
 * shown.
 */
using AmbientAudio;
using App.Achievements;
using App.Commands;
using App.Globals;
using Configuration;
using Geometry;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Screens
{
    public class HealthDisplayState : ServiceLocator
    {
        public Button ButtonWallet;

        public Canvas CanvasHealth;

        public Canvas CanvasWallet;

        public Image ImageFill;

        public Image ImageTreshold;

        /// <summary>
        /// These labels are hidden and serve only as colour sources for the bar.
        /// </summary>
        public Label LabelColor0;

        public Label LabelColor10;

        public Label LabelColor100;

        /// <summary>
        /// Full fill width captured at layout, so later fill widths scale against the unshrunk bar.
        /// </summary>
        private float barWidth;

        private DisplayPage currentPage;

        private DisplayPage previousPage;

        private SkiEconomy economy;
        private InAppManager inAppManager;
        private CoinStatusPanel coinPanel;
        private RaceHud raceHud;

        public override void OnEnter()
        {
            base.OnEnter();
            XmlGameEdition edition = (XmlGameEdition)Get<TrackCatalog>().Edition;
            if (!edition.InAppBilling)
            {
                NextState();
                return;
            }
            this.SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateGameRaceDisplay", null));
            this.GetScreenState().LayoutChanged = new Action(this.LayoutHealthBar);
            this.ButtonWallet.OnClick = new Action<Button>(this.ButtonWallet_Clicked);
            this.coinPanel = new CoinStatusPanel(this.CanvasWallet);
            this.raceHud = (Get<AmbientAudio.RaceHud>() as RaceHud);
            this.economy = Get<SkiEconomy>();
            this.inAppManager = Get<InAppManager>();
            this.LabelColor0.isVisible = (this.LabelColor10.isVisible = (this.LabelColor100.isVisible = false));
            // currentPage is first set to a different page so that ShowPage(Wallet) is not skipped
            // by its same-page check and does apply visibility.
            this.currentPage = HealthDisplayState.DisplayPage.Health;
            this.ShowPage(HealthDisplayState.DisplayPage.Wallet);
        }

        public override void HandleEvent(object value, ref bool handled)
        {
            base.HandleEvent(value, ref handled);
            if (value is MenuStack.MenuVisibilityArgs)
            {
                MenuStack.MenuVisibilityArgs args = value as MenuStack.MenuVisibilityArgs;
                if (!args.Visible)
                {
                    // Remembers the page so it can be restored when the menu becomes visible
                    // again.
                    this.previousPage = this.currentPage;
                    this.ShowPage(HealthDisplayState.DisplayPage.Wallet);
                }
                else
                {
                    this.ShowPage(this.previousPage);
                }
            }
            // coinPanel stays null when OnEnter returned early for lack of billing.
            if (coinPanel != null)
            {
                this.coinPanel.OnWalletEvent(value);
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (this.currentPage == HealthDisplayState.DisplayPage.Health)
            {
                this.UpdateHealthBar();
                return;
            }
            // The coin panel is animated only on the Wait page, which is where ShowPage makes it
            // visible.
            if (this.currentPage == HealthDisplayState.DisplayPage.Wait && this.coinPanel != null && this.coinPanel.IsVisible())
            {
                this.coinPanel.Update(Time.deltaTime);
                return;
            }
        }

        protected void LayoutHealthBar()
        {
            this.barWidth = this.ImageFill.GetBounds().width;
            // Example: threshold 25, max 100 and a 200-wide fill put the marker 50 units right of
            // the fill's left edge.
            float num = (float)this.economy.GetHealthThreshold() / (float)this.economy.GetMaxHealth();
            this.ImageTreshold.SetX(this.ImageFill.GetBounds().x + this.ImageFill.GetBounds().width * num);
            this.UpdateHealthBar();
        }

        public void ShowPage(DisplayPage value)
        {
            // Calls are ignored while inactive and when the page is already current.
            if (!IsActive())
            {
                return;
            }
            if (this.currentPage == value)
            {
                return;
            }
            this.currentPage = value;
            this.CanvasHealth.isVisible = (this.currentPage == HealthDisplayState.DisplayPage.Health);
            this.coinPanel.SetVisible((this.currentPage == HealthDisplayState.DisplayPage.Wait));
            if (this.raceHud != null && this.raceHud.GetCameraButton() != null)
            {
                // The camera button shows only on the Wallet page, and only while the
                // race-finished screen is not active.
                this.raceHud.GetCameraButton().Visible = (this.currentPage == HealthDisplayState.DisplayPage.Wallet && !Get<RaceFinishedScreen>().IsActive());
            }
        }

        private void OpenWallet()
        {
            InAppManager.InventoryState inventoryState = this.inAppManager.GetState();
            // With an empty inventory the shop opens instead of the wallet.
            if (inventoryState == InAppManager.InventoryState.Empty)
            {
                GameMessage.Broadcast(new ShopState.OpenRequest(), true);
            }
            else
            {
                PushState<MobileWalletState>();
            }
        }

        private void UpdateHealthBar()
        {
            int value = this.economy.GetCurrentHealth();
            int healthRequired = this.economy.GetHealthThreshold();
            int healthMax = this.economy.GetMaxHealth();
            float value2 = (float)value / (float)healthMax;
            this.ImageFill.SetWidthValue(this.barWidth * value2);
            // Up to the threshold the colour blends from LabelColor0 to LabelColor10 by health
            // divided by threshold; above it, LabelColor100 is used. Example: health 10 and
            // threshold 20 give t = 0.5, halfway between the two colours.
            if (value <= healthRequired)
            {
                float t = (float)value / (float)healthRequired;
                this.ImageFill.tintColor = Color.Lerp(this.LabelColor0.GetTextColor(), this.LabelColor10.GetTextColor(), t);
                return;
            }
            this.ImageFill.tintColor = this.LabelColor100.GetTextColor();
        }

        public override void HandleBackPressed(ref bool cancel)
        {
            // Back presses are handed to a ServiceLocator parent; with no such parent nothing
            // happens.
            if (GetParentNode() != null && GetParentNode() is ServiceLocator)
            {
                (GetParentNode() as ServiceLocator).HandleBackPressed(ref cancel);
            }
        }

        private void ButtonWallet_Clicked(Button button)
        {
            OpenWallet();
        }

        public enum DisplayPage
        {
            Health,
            Wait,
            Wallet
        }
    }
}
