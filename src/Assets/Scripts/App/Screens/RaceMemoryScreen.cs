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
                this.OnPreviousStateSet(ServiceLocator.Get<ControlsState>());
            }
        }

        protected override void OnPreviousStateSet(ServiceLocator n)
        {
            this.previousState = this.PreviousState;
            base.OnPreviousStateSet(n);
        }

        protected override void RequestBack()
        {
            if (this.PreviousState is BuyCreditsState)
            {
                this.OnPreviousStateSet(ServiceLocator.Get<RaceRepairState>());
            }
            else if (this.PreviousState is ShopState)
            {
                if (ServiceLocator.Get<SkiEconomy>().CanRepairFully())
                {
                    this.previousState = ServiceLocator.Get<RaceRepairState>();
                }
                this.OnPreviousStateSet(this.previousState);
            }
            else
            {
                base.RequestBack();
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            RaceTrackController g = ServiceLocator.Get<RaceTrackController>();
            this.ButtonControls.OnClick = new Action<Magic.Gui.Unity.Controls.Button>(this.OnControlsClicked);
            this.ButtonControls.SetEnabled(g.Camera() != null);
        }

        private void OnControlsClicked(Magic.Gui.Unity.Controls.Button n)
        {
            DeferredExecutor.Run(this, () => this.OnMenuButtonClicked(n));
        }
    }
}
