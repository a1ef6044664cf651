/*
 * Drives the live race screen: keeps the health display in step with the skier's status, reacts to
 * HUD touches and adds gift progress when a race ends in the in-app billing edition. OnEnter
 * caches the HUD and health states and sets up the tilt camera and control hint for a race that is
 * not in its active state. It then pushes the health check on every entry, and while that check is
 * active OnUpdate does nothing at all. The pit and pause menus first remove the control hint, and
 * a message from a memory screen or control hint sets the race running again.
 */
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
            // Gift progress is added only when the edition uses in-app billing; other editions
            // skip this step.
            XmlGameEdition freeEdition = (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;
            if (freeEdition.InAppBilling)
            {
                if ((this.Race != null) && (this.Race.World() != null))
                {
                    RaceGameData raceData = this.Race.World().FocusSkier.Context;
                    // The focus skier's total distance is multiplied by 1000 before being added,
                    // so a distance of 3 adds 3000.
                    int num = raceData.GetTotalDistance() * 0x3e8;
                    ServiceLocator.Get<SkiEconomy>().AddGiftProgress(num);
                }
                else
                {
                    // Reached when the race or its world is missing at completion, so no distance
                    // can be read.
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
            // A control hint that is still showing is removed before the pit menu opens;
            // ShowPauseMenu does the same.
            if (base.FindChild((GameMessage x) => x is ControlHintState))
            {
                this.RemoveChild(ServiceLocator.Get<ControlHintState>());
            }
            base.ShowPitMenu();
        }

        public override void HandleMessage(GameMessage n)
        {
            base.HandleMessage(n);
            // A message coming from a memory screen or control hint child sets the race running
            // again.
            if ((n is MemoryScreen) || (n is ControlHintState))
            {
                this.SetRunning(true);
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            this.hud = ServiceLocator.Get<global::AmbientAudio.RaceHud>() as RaceHud;
            this.healthDisplay = ServiceLocator.Get<HealthDisplayState>();
            this.checkHealth = ServiceLocator.Get<CheckHealthState>();
            ControlSchemeInput z = this.Race.Camera() as ControlSchemeInput;
            // The tilt camera is switched on only for the accelerometer scheme with camera tilt
            // enabled, and only while the race is not in its active state.
            if (((z != null) && z.GetCameraTilt()) && (z.GetCurrentScheme() is AccelerometerControl))
            {
                MobileTiltCam componentInChildren = this.Race.World().CameraObject.GetComponentInChildren<MobileTiltCam>();
                if ((componentInChildren != null) && !this.Race.IsActiveState())
                {
                    componentInChildren.Enabled = true;
                }
            }
            if (!this.Race.IsActiveState())
            {
                this.PushState<ControlHintState>();
            }
            // In the active state, the replay speed starts at index 1 and the HUD label shows that
            // entry followed by "x".
            if (this.Race.IsActiveState())
            {
                this.ReplaySpeedIndex = 1;
                RaceHud raceHud = ServiceLocator.Get<global::AmbientAudio.RaceHud>() as RaceHud;
                raceHud.GetReplayPlayer().TextSpeed.text = ReplaySpeeds[ReplaySpeedIndex] + "x";
            }
            // Pushed on every entry. Until this state is no longer active, OnUpdate returns before
            // doing anything, including base.OnUpdate.
            this.PushState<CheckHealthState>();
        }

        public override void HandleEvent(object n, ref bool s)
        {
            base.HandleEvent(n, ref s);
            // After a controls transition, the tilt camera is enabled or disabled again to match
            // the current scheme and tilt setting.
            if ((n is ControlsState.ControlsTransition) && (this.Race.Camera() != null))
            {
                ControlSchemeInput z = this.Race.Camera() as ControlSchemeInput;
                MobileTiltCam componentInChildren = this.Race.World().CameraObject.GetComponentInChildren<MobileTiltCam>();
                if ((componentInChildren != null) && !this.Race.IsActiveState())
                {
                    bool flag = (z.GetCurrentScheme() is AccelerometerControl) && z.GetCameraTilt();
                    componentInChildren.Enabled = flag;
                }
            }
            else if (n is ShopState.OpenRequest)
            {
                ShopState.OpenRequest ec = n as ShopState.OpenRequest;
                // A shop request switches to the start state and opens the shop there, passing on
                // the state to return to.
                this.ChangeState<RaceStartState>();
                ServiceLocator.Get<RaceStartState>().OpenRaceWithState(ec.ReturnState, false);
            }
        }

        public override void ShowPauseMenu()
        {
            if (base.FindChild((GameMessage x) => x is ControlHintState))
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
                // Restart on R works in the editor only. The flag is set when a restart fires and
                // cleared on the next update that does not trigger one.
                if (!this.Race.IsActiveState() && Input.GetKeyDown(KeyCode.R) && !this.restartKeyHeld)
                {
                    this.restartKeyHeld = true;
                    this.RestartRace();
                    return;
                }
                this.restartKeyHeld = false;
            }
            if ((this.Race != null) && !this.Race.IsPausedState() && (this.Skier != null))
            {
                // The health display is re-added whenever it is not active. It shows health while
                // crashing or before the start, and the wallet otherwise.
                if (!this.healthDisplay.IsActive())
                {
                    this.AddChild(this.healthDisplay);
                }
                switch (((SkierBase) this.Skier).GetStatus())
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
                    // flag is the new first-person setting: true picks the FirstPerson camera role
                    // and false picks FollowGame. The choice is stored in Config.
                    bool flag = !this.Config.FirstPerson;
                    this.Race.World().TrySetCameraMode(!flag ? RaceCameraController.CameraRole.FollowGame : RaceCameraController.CameraRole.FirstPerson);
                    this.Config.FirstPerson = flag;
                    break;
                }
                // Restart and Finish touches change the replay speed, passing true for Restart and
                // false for Finish.
                case RaceHud.HudTouchAction.Restart:
                    this.ChangeReplaySpeed(true);
                    break;

                case RaceHud.HudTouchAction.Finish:
                    this.ChangeReplaySpeed(false);
                    break;
            }
            base.OnUpdate();
        }
    }
}
