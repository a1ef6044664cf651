/*
 * Shows the locally stored training ghost for the current track, weather and game mode after a
 * race. The player can replay the ghost, delete it or toggle whether ghosts are shown. OnEnter
 * looks the ghost up in the offline profile and enables the replay and delete buttons and the
 * show-ghost toggle only when ghost data exists. Deleting removes the ghost from the profile and
 * disables those controls again. Replaying reads the stored data afresh, wraps it as a ghost URL
 * and restarts the track with it, and the toggle value is written back to the user config on exit.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
namespace App.Screens
{
    using App.Controls;
    using AmbientAudio;
    using App.Globals;
    using App.Requests;
    using App.Flow;
    using Client.Network;
    using Configuration;
    using LightmapTransfer;
    using System;
    public class GhostTrainingState : RaceFinishedDialog
    {
        public Button ButtonDelete;
        public Button ButtonReplayOwnGhost;
        public Canvas CanvasShowGhost;
        private ToggleController showGhostToggle;
        /// <summary>
        /// Set in OnEnter; OnExit skips saving while this is still null.
        /// </summary>
        protected XmlGameUserConfig userConfig;
        protected XmlGameOfflineProfile offlineProfile;
        protected RaceTrackController raceTrack;
        protected bool showGhost;
        public override void OnExit()
        {
            if (this.userConfig != null)
            {
                this.userConfig.ShowGhost = this.showGhost;
                ServiceLocator.Get<UserConfigSection>().Save();
            }
            base.OnExit();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            this.raceTrack = ServiceLocator.Get<RaceTrackController>();
            this.SetScreenState(GuiReader.LoadGui(this, "StateGameRaceGhostTraining", null));
            this.userConfig = (XmlGameUserConfig) ServiceLocator.Get<UserConfigSection>().GetConfig();
            this.showGhostToggle = new ToggleController(this.CanvasShowGhost, new Action(this.OnShowGhostToggled));
            this.ButtonReplayOwnGhost.OnClick = new Action<Button>(this.OnReplayClicked);
            this.ButtonDelete.OnClick = new Action<Button>(this.OnDeleteClicked);
            this.showGhost = this.userConfig.ShowGhost;
            this.showGhostToggle.SetHighlighted(this.showGhost);
            string trackName = this.raceTrack.TrackName;
            Magic.Game.Common.User.Weather weather = this.raceTrack.Weather;
            Magic.Game.Common.User.GameMode mode = this.raceTrack.GameMode;
            string data = string.Empty;
            // The profile is kept for DeleteGhost and ReplayOwnGhost, which query it with the same
            // track, weather and mode key.
            this.offlineProfile = (XmlGameOfflineProfile) ServiceLocator.Get<OfflineProfileService>().GetPlayerProfile();
            XmlGameOfflineProfile.GhostDataPair trainingGhost = this.offlineProfile.GetTrainingGhost(trackName, weather, mode);
            if (trainingGhost != null)
            {
                data = trainingGhost.Data;
            }
            // A missing ghost and a ghost with empty data are treated alike: every ghost control
            // is disabled.
            this.ButtonReplayOwnGhost.SetEnabled(!string.IsNullOrEmpty(data));
            this.ButtonDelete.SetEnabled(!string.IsNullOrEmpty(data));
            this.showGhostToggle.Visible = !string.IsNullOrEmpty(data);
            this.CanvasShowGhost.SetEnabled(!string.IsNullOrEmpty(data));
        }

        private void DeleteGhost()
        {
            string trackName = this.raceTrack.TrackName;
            Magic.Game.Common.User.Weather weather = this.raceTrack.Weather;
            Magic.Game.Common.User.GameMode mode = this.raceTrack.GameMode;
            // After removal the controls are disabled right away, matching the state OnEnter
            // produces when no ghost exists.
            this.offlineProfile.RemoveTrainingGhost(trackName, weather, mode);
            this.ButtonReplayOwnGhost.SetEnabled(false);
            this.ButtonDelete.SetEnabled(false);
            this.showGhostToggle.Visible = false;
            this.CanvasShowGhost.SetEnabled(false);
        }

        private void ReplayOwnGhost()
        {
            string trackName = this.raceTrack.TrackName;
            Magic.Game.Common.User.Weather weather = this.raceTrack.Weather;
            Magic.Game.Common.User.GameMode mode = this.raceTrack.GameMode;
            // The ghost is read from the profile at click time. When no ghost is stored, an empty
            // string is handed to StartReplay.
            string data = string.Empty;
            XmlGameOfflineProfile.GhostDataPair trainingGhost = this.offlineProfile.GetTrainingGhost(trackName, weather, mode);
            if (trainingGhost != null)
            {
                data = trainingGhost.Data;
            }
            // The stored data is used directly as the URL that StartReplay parses.
            GetGhostCommand.GhostInfo gk = new GetGhostCommand.GhostInfo {
                Url = data
            };
            this.StartReplay(gk);
        }

        private void ToggleShowGhost()
        {
            this.showGhost = !this.showGhost;
        }

        private void StartReplay(GetGhostCommand.GhostInfo n)
        {
            ReplayStartState s = ServiceLocator.Get<ReplayStartState>();
            // Follows the same flow as GhostRaceState. The data is parsed into the replay state's
            // ReplaySource, then the track's states are closed and the replay state is attached.
            // If parsing fails, the invalid-ghost error is shown instead.
            if (RaceGameData.TryParse(n.Url, out s.ReplaySource))
            {
                s.IsRestart = true;
                this.raceTrack.CloseStates();
                ((GameMessage) this.raceTrack).AddChild(s);
            }
            else
            {
                this.PushState<ErrorState>().Text.SetText(Localization.Get("StateGameRaceGhost.InvalidGhost"));
            }
        }

        private void OnShowGhostToggled()
        {
            this.ToggleShowGhost();
        }

        private void OnReplayClicked(Button n)
        {
            this.ReplayOwnGhost();
        }

        private void OnDeleteClicked(Button n)
        {
            this.DeleteGhost();
        }
    }
}
