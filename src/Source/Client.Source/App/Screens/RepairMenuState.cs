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

        protected override void OnOpen(ServiceLocator next)
        {
            returnState = previous;
            base.OnOpen(next);
        }

        protected override void HandleBack()
        {
            if (previous is BuyCreditsState)
            {
                OnOpen(GetState<RepairState>());
            }
            else if (previous is ShopState)
            {
                if (GetState<SkiEconomy>().CanRepairFully())
                {
                    returnState = GetState<RepairState>();
                }
                if (returnState != null)
                {
                    OnOpen(returnState);
                }
                else
                {
                    CanDismiss();
                }
            }
            else
            {
                base.HandleBack();
            }
        }

        protected override void OnButtonClicked(Button button)
        {
            base.OnButtonClicked(button);
            if (button == this.ButtonControls)
            {
                OnOpen(GetState<ControlsState>());
            }
            else if (button == this.ButtonRepair)
            {
                GetState<HealthDisplayState>().ShowPage(HealthDisplayState.DisplayPage.Wait);
                OnOpen(GetState<RepairState>());
            }
        }

        public override void OnShow()
        {
            delay = 2f;
            base.OnShow();
            RaceTrackController race = GetState<RaceTrackController>();
            XmlGameEdition edition = (XmlGameEdition)GetState<TrackCatalog>().CurrentEdition;
            this.ButtonControls.OnClick = new Action<Button>(this.ButtonControls_Clicked);
            this.ButtonRepair.OnClick = new Action<Button>(this.ButtonRepair_Clicked);
            this.ButtonRepair.isVisible = edition.InAppBilling;
            this.ButtonControls.SetEnabled(race.Camera() != null);
            this.OpenState<HealthDisplayState>().ShowPage(HealthDisplayState.DisplayPage.Health);
        }

        public override void OnMessage(object value, ref bool handled)
        {
            base.OnMessage(value, ref handled);
            if (value is ShopState.OpenRequest)
            {
                ShopState.OpenRequest request = value as ShopState.OpenRequest;
                OpenRaceWithState(request.ReturnState, false);
            }
        }

        public override void OnBackRequested(ref bool cancel)
        {
            cancel = true;

            HandleBack();
        }

        public void OpenRaceSetup()
        {
            OnOpen(GetState<BuyCreditsState>());
        }

        public void OpenRaceWithState(ServiceLocator continuer, bool receptive)
        {
            GetState<ShopState>().CloseCallback = new Action(OnShopClosed);
            GetState<ShopState>().ShowUnownedFirst = receptive;
            OnOpen(GetState<ShopState>());
            returnState = continuer;
        }

        private void OnShopClosed()
        {
            HandleBack();
        }

        private void ButtonControls_Clicked(Button button)
        {
            ControlsClickContext context = new ControlsClickContext();
            context.Button = button;
            context.Menu = this;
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
