namespace App.Screens
{
    using AmbientAudio;
    using App.Achievements;
    using App.Controls;
    using App.Globals;
    using App.Replay;
    using Configuration;
    using Geometry;
    using LightmapTransfer;
    using UnityEngine;

    public class RaceGameplayState : RaceReporter
    {
        private bool restartKeyHeld;
        private RaceHud hud;
        private CheckHealthState checkHealth;
        private HealthDisplayState healthDisplay;

        protected override void OnRaceCompleted()
        {
            base.OnRaceCompleted();
            XmlGameEdition freeEdition = (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;
            if (freeEdition.InAppBilling)
            {
                if ((this.on != null) && (this.on.World() != null))
                {
                    RaceGameData raceData = this.on.World().b().Context;
                    int num = raceData.GetTotalDistance() * 0x3e8;
                    ServiceLocator.Get<SkiEconomy>().AddGiftProgress(num);
                }
                else
                {
                    Global.LogWarning("2", null);
                }
            }
        }

        protected override float GetStartDelay()
        {
            return 0f;
        }

        protected override void ShowPitMenu()
        {
            if (base.A((GameMessage x) => x is ControlHintState))
            {
                this.RemoveChild(ServiceLocator.Get<ControlHintState>());
            }
            base.ShowPitMenu();
        }

        public override void HandleMessage(GameMessage n)
        {
            base.HandleMessage(n);
            if ((n is MemoryScreen) || (n is ControlHintState))
            {
                this.F(true);
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            this.hud = ServiceLocator.Get<global::AmbientAudio.RaceHud>() as RaceHud;
            this.healthDisplay = ServiceLocator.Get<HealthDisplayState>();
            this.checkHealth = ServiceLocator.Get<CheckHealthState>();
            ControlSchemeInput z = this.on.Camera() as ControlSchemeInput;
            if (((z != null) && z.GetCameraTilt()) && (z.ResetSent() is AccelerometerControl))
            {
                MobileTiltCam componentInChildren = this.on.World().NH.GetComponentInChildren<MobileTiltCam>();
                if ((componentInChildren != null) && !this.on.IsActiveState())
                {
                    componentInChildren.Enabled = true;
                }
            }
            if (!this.on.IsActiveState())
            {
                this.PushState<ControlHintState>();
            }
            if (this.on.IsActiveState())
            {
                this.op = 1;
                RaceHud raceHud = ServiceLocator.Get<global::AmbientAudio.RaceHud>() as RaceHud;
                raceHud.GetReplayPlayer().TextSpeed.text = oQ[op] + "x";
            }
            this.PushState<CheckHealthState>();
        }

        public override void HandleEvent(object n, ref bool s)
        {
            base.HandleEvent(n, ref s);
            if ((n is ControlsState.ControlsTransition) && (this.on.Camera() != null))
            {
                ControlSchemeInput z = this.on.Camera() as ControlSchemeInput;
                MobileTiltCam componentInChildren = this.on.World().NH.GetComponentInChildren<MobileTiltCam>();
                if ((componentInChildren != null) && !this.on.IsActiveState())
                {
                    bool flag = (z.ResetSent() is AccelerometerControl) && z.GetCameraTilt();
                    componentInChildren.Enabled = flag;
                }
            }
            else if (n is ShopState.axc)
            {
                ShopState.axc ec = n as ShopState.axc;
                this.ChangeState<RaceStartState>();
                ServiceLocator.Get<RaceStartState>().OpenRaceWithState(ec.p, false);
            }
        }

        public override void ShowPauseMenu()
        {
            if (base.A((GameMessage x) => x is ControlHintState))
            {
                this.RemoveChild(ServiceLocator.Get<ControlHintState>());
            }
            base.ShowPauseMenu();
        }

        public override void OnUpdate()
        {
            if (this.checkHealth.IsActive())
            {
                return;
            }
            if (Application.isEditor)
            {
                if (!this.on.IsActiveState() && Input.GetKeyDown(KeyCode.R) && !this.restartKeyHeld)
                {
                    this.restartKeyHeld = true;
                    this.aa();
                    return;
                }
                this.restartKeyHeld = false;
            }
            if ((this.on != null) && !this.on.IsPausedState() && (this.oM != null))
            {
                if (!this.healthDisplay.IsActive())
                {
                    this.AddChild(this.healthDisplay);
                }
                switch (((SkierBase) this.oM).GetStatus())
                {
                    case SkierBase.SkierStatus.CRASHING:
                    case SkierBase.SkierStatus.BEFORE_START:
                        this.healthDisplay.ShowPage(HealthDisplayState.DisplayPage.Health);
                        break;

                    default:
                        this.healthDisplay.ShowPage(HealthDisplayState.DisplayPage.Wallet);
                        break;
                }
            }
            switch (this.hud.GetTouchAction())
            {
                case RaceHud.HudTouchAction.Pit:
                    this.ShowPitMenu();
                    break;

                case RaceHud.HudTouchAction.Camera:
                {
                    bool flag = !this.oK.FirstPerson;
                    this.on.World().A(!flag ? RaceCameraController.CameraRole.Chase : RaceCameraController.CameraRole.FirstPerson);
                    this.oK.FirstPerson = flag;
                    break;
                }
                case RaceHud.HudTouchAction.Restart:
                    this.D(true);
                    break;

                case RaceHud.HudTouchAction.Finish:
                    this.D(false);
                    break;
            }
            base.OnUpdate();
        }
    }
}
