/*
 * Gate before a race that checks ski health and either lets the flow continue or asks the player
 * to repair. OnEnter calls NextState at once when the economy is off, when the race is active, or
 * when health is at or above the threshold and a crash is affordable. Otherwise ShowScreen pushes
 * this screen onto MenuStack, and OnExit pops it. A repair goes through ShopConfirmState, whose
 * confirmed reply in HandleMessage repairs, writes the repair into the session settings and
 * continues. Without enough funds for a full repair, the player is sent to the start menu and the
 * buy-credits screen.
 */
using AmbientAudio;
using App.Achievements;
using App.Controls;
using App.Globals;
using Configuration;
using Geometry;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System;

namespace App.Screens
{
    public class CheckHealthState : ProfileSaver
    {
        public Button ButtonBack;

        public Button ButtonOkay;

        public Button ButtonShop;

        public Button ButtonRepair;

        public Label LabelPrice;

        public Text Text;

        public Text TextDontRepair;

        /// <summary>
        /// True shows the low-health text plus the Okay button to continue without repairing. False
        /// shows the no-health text and hides Okay.
        /// </summary>
        private bool isLowHealth;

        protected bool CheckResult;

        private SkiEconomy economy;

        /// <summary>
        /// Cached so the static shop handler delegate is created once and reused by every instance.
        /// </summary>
        private static Action<Button> shopClickHandler;

        protected void CloseScreen()
        {
            // Only a ServiceLocator parent can change state; with any other parent the call does
            // nothing.
            if (GetParentNode() is ServiceLocator)
            {
                (GetParentNode() as ServiceLocator).ChangeState<RaceStartMenuState>();
            }
        }

        public override void HandleMessage(GameMessage message)
        {
            base.HandleMessage(message);
            if (message is ShopConfirmState)
            {
                var continuer = message as ShopConfirmState;
                if (continuer.IsConfirmed)
                {
                    this.economy.Repair();
                    // Settings are rewritten only while the economy is enabled; NextState runs
                    // after any confirmed repair either way.
                    if (this.economy.IsEnabled())
                    {
                        SkiSettings sponsorRepair = Get<RaceTrackController>().GetSessionSettings();
                        // The friction cost is stored in the settings' Revision before the
                        // settings are applied back to the controller.
                        sponsorRepair.Revision = Get<SkiEconomy>().GetFrictionCost();
                        Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "1" + sponsorRepair.Revision, null);
                        Get<RaceTrackController>().ApplySettings(sponsorRepair);
                    }
                    this.NextState();
                }
            }
        }

        public override void OnExit()
        {
            Get<MenuStack>().Pop(this);
            base.OnExit();
        }

        public override void OnEnter()
        {
            base.OnEnter();

            this.isLowHealth = true;
            this.CheckResult = true;

            this.economy = Get<SkiEconomy>();

            if (!this.economy.IsEnabled() || Get<RaceTrackController>().IsActiveState())
            {
                this.NextState();
                return;
            }

            int healthRequired = this.economy.GetHealthThreshold();

            int currentHealth = this.economy.GetCurrentHealth();

            // Example: with threshold 30, health 20 and a crash affordable, the low-health page
            // shows. With health 40 the screen is skipped. If a crash is unaffordable, the
            // no-health page shows whatever the health.
            if (!this.economy.CanAffordCrash())
            {
                this.isLowHealth = false;
            }
            else if (currentHealth < healthRequired)
            {
                this.isLowHealth = true;
            }
            else
            {
                this.NextState();
                return;
            }
            ShowScreen();
        }

        private void StartRepair()
        {
            // A full repair goes through confirmation; otherwise this screen closes and the
            // buy-credits screen opens instead.
            if (this.economy.CanRepairFully())
            {
                Get<ShopConfirmState>().Item = SkiEconomy.RepairItem;
                PushState<ShopConfirmState>();
            }
            else
            {
                this.CloseScreen();
                Get<RaceStartState>().OpenBuyCredits();
            }
        }

        private void ShowScreen()
        {
            Get<MenuStack>().Push(this);

            SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateGameRaceCheckHealth", null));

            // The health display is pushed as a child state and set to its Wait page beneath this
            // screen.
            PushState<HealthDisplayState>().ShowPage(HealthDisplayState.DisplayPage.Wait);

            if (this.isLowHealth)
            {
                this.Text.SetText(Localization.Get(this.Text.GetQualifiedId() + ".LowHealth"));
            }
            else
            {
                this.Text.SetText(Localization.Get(this.Text.GetQualifiedId() + ".NoHealth"));
            }

            this.LabelPrice.SetText(this.economy.QueryName(this.economy.GetRepairCost(), false));
            this.ButtonBack.OnClick = ButtonBack_Clicked;
            this.ButtonOkay.OnClick = ButtonOkay_Clicked;

            this.ButtonOkay.isVisible = this.isLowHealth;
            this.TextDontRepair.isVisible = this.isLowHealth;

            this.ButtonRepair.OnClick = ButtonRepair_Clicked;

            this.ButtonShop.OnClick = (CheckHealthState.shopClickHandler ?? (CheckHealthState.shopClickHandler = ButtonShop_Clicked));
        }

        private void ButtonBack_Clicked(Button button)
        {
            CloseScreen();
        }

        private void ButtonOkay_Clicked(Button button)
        {
            NextState();
        }

        private void ButtonRepair_Clicked(Button button)
        {
            StartRepair();
        }

        /// <summary>
        /// Broadcasts an open request with no ReturnState, unlike BuyCreditsState, which names
        /// itself.
        /// </summary>
        private static void ButtonShop_Clicked(Button button)
        {
            GameMessage.Broadcast(new ShopState.OpenRequest(), true);
        }
    }
}
