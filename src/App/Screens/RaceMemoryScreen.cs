/*
 * Adds a controls entry to the memory screen and its own back navigation between the repair,
 * credits and shop sub-screens. ShowSubScreen records the sub-screen being replaced so that back
 * can return to it.
 */
namespace App.Screens
{
    using AmbientAudio;
    using App.Achievements;
    using Configuration;
    using LightmapTransfer;
    using System;

    public class RaceMemoryScreen : MemoryScreen
    {
        public Magic.Gui.Unity.Controls.Canvas CanvasContent;
        public Magic.Gui.Unity.Controls.Button ButtonControls;
        private ServiceLocator previousState;

        protected override void OnMenuButtonClicked(Magic.Gui.Unity.Controls.Button n)
        {
            base.OnMenuButtonClicked(n);
            if (n == this.ButtonControls)
            {
                this.ShowSubScreen(ServiceLocator.Get<ControlsState>());
            }
        }

        protected override void ShowSubScreen(ServiceLocator n)
        {
            this.previousState = this.currentSubScreen;
            base.ShowSubScreen(n);
        }

        protected override void OnBackRequested()
        {
            // Back from buying credits returns to repair. Back from the shop goes to repair if a
            // full repair is affordable, and otherwise to the screen shown before the shop.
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
                this.ShowSubScreen(this.previousState);
            }
            else
            {
                base.OnBackRequested();
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            RaceTrackController g = ServiceLocator.Get<RaceTrackController>();
            this.ButtonControls.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnControlsClicked);
            // Controls can be opened only when the race track has a camera.
            this.ButtonControls.SetEnabled(g.Camera() != null);
        }

        private void OnControlsClicked(Magic.Gui.Unity.Controls.Button n)
        {
            // The menu click is deferred through DeferredExecutor rather than handled inside the
            // button callback.
            DeferredExecutor.Run(this, () => this.OnMenuButtonClicked(n));
        }
    }
}
