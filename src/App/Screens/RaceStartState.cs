/*
 * Extends the race start menu with controls and repair sub-screens and routes shop visits so that
 * back returns to the screen that opened the shop. ShowSubScreen records the sub-screen being
 * replaced in previousState, which OnBackRequested and OpenRaceWithState rely on.
 */
using Magic.Gui.Unity.Controls;
namespace App.Screens
{
    using AmbientAudio;
    using App.Achievements;
    using Configuration;
    using Geometry;
    using LightmapTransfer;

    public class RaceStartState : RaceStartMenuState
    {
        public Button ButtonControls;
        public Button ButtonRepair;
        private ServiceLocator previousState;

        protected override void ShowSubScreen(ServiceLocator n)
        {
            this.previousState = this.currentSubScreen;
            base.ShowSubScreen(n);
        }

        protected override void OnBackRequested()
        {
            if (this.currentSubScreen is BuyCreditsState)
            {
                this.ShowSubScreen(ServiceLocator.Get<RaceRepairState>());
            }
            else if (this.currentSubScreen is ShopState)
            {
                if (ServiceLocator.Get<SkiEconomy>().CanRepairFully())
                {
                    this.previousState = ServiceLocator.Get<RaceRepairState>();
                }
                // With no recorded screen, back from the shop closes the sub-screen instead.
                if (this.previousState != null)
                {
                    this.ShowSubScreen(this.previousState);
                }
                else
                {
                    this.CloseSubScreen();
                }
            }
            else
            {
                base.OnBackRequested();
            }
        }

        protected override void OnMenuButtonClicked(Button n)
        {
            base.OnMenuButtonClicked(n);
            if (n == this.ButtonControls)
            {
                this.ShowSubScreen(ServiceLocator.Get<ControlsState>());
            }
            else if (n == this.ButtonRepair)
            {
                this.ShowSubScreen(ServiceLocator.Get<RaceRepairState>());
            }
        }

        protected override bool SetupStartMenu()
        {
            // Nothing is wired if the base setup fails.
            if (!base.SetupStartMenu())
            {
                return false;
            }
            XmlGameEdition freeEdition = (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;
            this.ButtonControls.OnClick = new System.Action<Button>(this.OnMenuButtonClicked);
            this.ButtonRepair.OnClick = new System.Action<Button>(this.OnRepairButtonClicked);
            this.ButtonRepair.isVisible = freeEdition.InAppBilling;
            SkiEconomy economy = ServiceLocator.Get<SkiEconomy>();
            // With in-app billing and health below the threshold, the repair sub-screen opens at
            // once.
            if (freeEdition.InAppBilling && (economy.GetCurrentHealth() < economy.GetHealthThreshold()))
            {
                this.OnMenuButtonClicked(this.ButtonRepair);
            }
            // The health display is pushed on its Wait page after every successful setup.
            this.PushState<HealthDisplayState>().ShowPage(HealthDisplayState.DisplayPage.Wait);
            return true;
        }

        public override void HandleEvent(object n, ref bool s)
        {
            base.HandleEvent(n, ref s);
            if (n is ShopState.OpenRequest)
            {
                ShopState.OpenRequest ec = n as ShopState.OpenRequest;
                this.OpenRaceWithState(ec.ReturnState, false);
            }
        }

        public void OpenBuyCredits()
        {
            this.ShowSubScreen(ServiceLocator.Get<BuyCreditsState>());
        }

        public void OpenRaceWithState(ServiceLocator n, bool s)
        {
            // Closing the shop runs the same back navigation as the back button.
            ServiceLocator.Get<ShopState>().CloseCallback = new System.Action(this.OnShopClosed);
            ServiceLocator.Get<ShopState>().ShowUnownedFirst = s;
            this.ShowSubScreen(ServiceLocator.Get<ShopState>());
            // Assigned after ShowSubScreen, which would otherwise leave the screen shown before
            // the shop here. This ordering makes n the target of back from the shop.
            this.previousState = n;
        }

        private void OnShopClosed()
        {
            this.OnBackRequested();
        }

        private void OnRepairButtonClicked(Button n)
        {
            this.OnMenuButtonClicked(n);
        }
    }
}
