/*
 * Menu for a disqualified race that adds controls and repair entries to DisqualifiedScreen. It
 * uses the same sub-screen and back-navigation scheme as RaceFinishedState. ShowSubScreen records
 * the screen being left as returnState. OnBackRequested returns from buy credits to repair, and
 * from the shop to repair when a full repair is affordable; otherwise the shop returns to the
 * recorded screen or closes. Unlike RaceFinishedState, the health header starts on its Health
 * page, and only the repair button switches it to Wait.
 */
using AmbientAudio;
using App.Achievements;
using Geometry;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using System;

namespace App.Screens
{
    public class RepairMenuState : DisqualifiedScreen
    {
        public Button ButtonControls;

        public Button ButtonRepair;

        private ServiceLocator returnState;

        protected override void ShowSubScreen(ServiceLocator next)
        {
            returnState = currentSubScreen;
            base.ShowSubScreen(next);
        }

        protected override void OnBackRequested()
        {
            if (currentSubScreen is BuyCreditsState)
            {
                ShowSubScreen(Get<RaceRepairState>());
            }
            else if (currentSubScreen is ShopState)
            {
                // An affordable full repair overrides the recorded screen and leads back to
                // repair.
                if (Get<SkiEconomy>().CanRepairFully())
                {
                    returnState = Get<RaceRepairState>();
                }
                if (returnState != null)
                {
                    ShowSubScreen(returnState);
                }
                else
                {
                    CloseSubScreen();
                }
            }
            else
            {
                base.OnBackRequested();
            }
        }

        protected override void OnButtonClicked(Button button)
        {
            base.OnButtonClicked(button);
            if (button == this.ButtonControls)
            {
                ShowSubScreen(Get<ControlsState>());
            }
            else if (button == this.ButtonRepair)
            {
                Get<HealthDisplayState>().ShowPage(HealthDisplayState.DisplayPage.Wait);
                ShowSubScreen(Get<RaceRepairState>());
            }
        }

        public override void OnEnter()
        {
            // Set before base.OnEnter so the value is already in place while the base enters.
            delay = 2f;
            base.OnEnter();
            RaceTrackController race = Get<RaceTrackController>();
            XmlGameEdition edition = (XmlGameEdition)Get<TrackCatalog>().Edition;
            this.ButtonControls.OnClick = new Action<Button>(this.ButtonControls_Clicked);
            this.ButtonRepair.OnClick = new Action<Button>(this.ButtonRepair_Clicked);
            this.ButtonRepair.isVisible = edition.InAppBilling;
            this.ButtonControls.SetEnabled(race.Camera() != null);
            // Pushed last, after the buttons are wired, and set to its Health page.
            this.PushState<HealthDisplayState>().ShowPage(HealthDisplayState.DisplayPage.Health);
        }

        public override void HandleEvent(object value, ref bool handled)
        {
            base.HandleEvent(value, ref handled);
            if (value is ShopState.OpenRequest)
            {
                ShopState.OpenRequest request = value as ShopState.OpenRequest;
                // Shop open requests broadcast by sub-screens, such as BuyCreditsState naming
                // itself, reopen the shop here with that return screen.
                OpenRaceWithState(request.ReturnState, false);
            }
        }

        public override void HandleBackPressed(ref bool cancel)
        {
            // Default back handling is always cancelled; back goes only through this screen's own
            // sub-screen logic.
            cancel = true;

            OnBackRequested();
        }

        public void OpenRaceSetup()
        {
            ShowSubScreen(Get<BuyCreditsState>());
        }

        public void OpenRaceWithState(ServiceLocator continuer, bool receptive)
        {
            Get<ShopState>().CloseCallback = new Action(OnShopClosed);
            Get<ShopState>().ShowUnownedFirst = receptive;
            ShowSubScreen(Get<ShopState>());
            // Set after ShowSubScreen, which would otherwise leave returnState as the screen being
            // left.
            returnState = continuer;
        }

        private void OnShopClosed()
        {
            OnBackRequested();
        }

        private void ButtonControls_Clicked(Button button)
        {
            ControlsClickContext context = new ControlsClickContext();
            context.Button = button;
            context.Menu = this;
            // Deferred like RaceFinishedState's controls button; the context carries the button
            // and the menu to OnButtonClicked.
            DeferredExecutor.Run(this, new Action(context.Invoke));
        }

        private void ButtonRepair_Clicked(Button button)
        {
            this.OnButtonClicked(button);
        }

        private sealed class ControlsClickContext
        {
            internal Button Button;
            internal RepairMenuState Menu;

            internal void Invoke()
            {
                this.Menu.OnButtonClicked(this.Button);
            }
        }
    }
}
