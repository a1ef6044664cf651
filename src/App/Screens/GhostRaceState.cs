/*
 * Lets the player choose which ghost to race against after a race, fetches that ghost over the
 * network and restarts the track as a replay. OnEnter works out the starting mode from the race
 * track and the saved user config. The ghost-type button cycles through a fixed mode list and
 * reshapes the text input for modes that need a parameter. The replay button enqueues a
 * GetGhostCommand and pushes the transfer state; when that state reports back through
 * HandleMessage, the returned ghost URL is parsed and handed to the replay start state. OnExit
 * writes the toggle, mode and parameter back to the config and to the race track.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
namespace App.Screens
{
    using AmbientAudio;
    using App.Controls;
    using App.Flow;
    using App.Globals;
    using App.Requests;
    using Client.Network;
    using Configuration;
    using LightmapTransfer;
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    public class GhostRaceState : RaceFinishedHud
    {
        public Button ButtonGhostType;
        public Button ButtonReplay;
        public Canvas CanvasSearch;
        public Canvas CanvasShowGhost;
        public Label LabelGhostTypeValue;
        public TextInput TextInput;
        /// <summary>
        /// Selectable modes in cycling order, filled in OnEnter. ALL is not in the list, so it can
        /// never be chosen here.
        /// </summary>
        protected List<GetGhostCommand.GhostModes> ghostModes;
        private ToggleController showGhostToggle;
        protected RaceTrackController raceTrack;
        protected bool showGhost;
        protected GetGhostCommand.GhostModes ghostMode;
        /// <summary>
        /// Text seen on the last update, so the replay button is re-evaluated only when the input
        /// changes.
        /// </summary>
        protected string lastInput;
        public override void HandleMessage(GameMessage n)
        {
            base.HandleMessage(n);
            // Only a finished transfer is acted on; while IsTransferring is set, the command has
            // no result yet.
            StateNetworkTransfer s = n as StateNetworkTransfer;
            if ((s != null) && !s.IsTransferring)
            {
                GetGhostCommand t = s.FindCommand<GetGhostCommand>();
                if (t != null)
                {
                    this.StartReplay(t.Ghost);
                    return;
                }
            }
        }

        public override void OnExit()
        {
            // The cast yields null for other config types, and then nothing is saved.
            XmlGameUserConfig n = ServiceLocator.Get<UserConfigSection>().GetConfig() as XmlGameUserConfig;
            if (n != null)
            {
                n.ShowGhost = this.showGhost;
                // Mode and parameter are stored only while the search canvas is shown, while the
                // show-ghost flag is saved regardless. A hidden text input stores an empty
                // parameter.
                if (this.CanvasSearch.isVisible)
                {
                    n.GhostMode = this.ghostMode.ToString();
                    n.GhostParam = !this.TextInput.isVisible ? string.Empty : this.TextInput.GetText();
                    // Copying the values onto the race track makes the next OnEnter pick this mode
                    // ahead of the config value.
                    this.raceTrack.GhostMode = this.ghostMode;
                    this.raceTrack.GhostParam = !this.TextInput.isVisible ? string.Empty : this.TextInput.GetText();
                }
                ServiceLocator.Get<UserConfigSection>().Save();
            }
            base.OnExit();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // Sets the start menu's GhostConfigChanged flag on every entry, before any setting has
            // been edited.
            ServiceLocator.Get<RaceStartMenuState>().GhostConfigChanged = true;
            this.raceTrack = ServiceLocator.Get<RaceTrackController>();
            List<GetGhostCommand.GhostModes> list = new List<GetGhostCommand.GhostModes>();
            list.Add(GetGhostCommand.GhostModes.NEXT);
            list.Add(GetGhostCommand.GhostModes.BEST);
            list.Add(GetGhostCommand.GhostModes.OWN);
            list.Add(GetGhostCommand.GhostModes.RANK);
            list.Add(GetGhostCommand.GhostModes.NAME);
            list.Add(GetGhostCommand.GhostModes.TIME);
            this.ghostModes = list;
            this.SetScreenState(GuiReader.LoadGui(this, "StateGameRaceGhost", null));
            this.showGhostToggle = new ToggleController(this.CanvasShowGhost, new Action(this.OnShowGhostToggled));
            this.ButtonGhostType.OnClick = new Action<Button>(this.OnGhostTypeClicked);
            this.ButtonReplay.OnClick = new Action<Button>(this.OnReplayClicked);
            XmlGameUserConfig n = (XmlGameUserConfig) ServiceLocator.Get<UserConfigSection>().GetConfig();
            this.showGhost = n.ShowGhost;
            this.showGhostToggle.SetHighlighted(this.showGhost);
            // The race track's mode wins if it is in the list, which excludes ALL. Otherwise the
            // config string is parsed, and a failed parse or a parsed mode not in the list falls
            // back to NEXT. Example: a track mode of ALL with config "RANK" gives RANK, and config
            // "ALL" gives NEXT.
            if ((this.raceTrack.GhostMode != GetGhostCommand.GhostModes.ALL) && this.ghostModes.Contains(this.raceTrack.GhostMode))
            {
                this.ghostMode = this.raceTrack.GhostMode;
            }
            else
            {
                bool s = Global.TryParseEnum<GetGhostCommand.GhostModes>(n.GhostMode, ref this.ghostMode);
                if (s)
                {
                    s = this.ghostModes.Contains(this.ghostMode);
                }
                if (!s)
                {
                    this.ghostMode = GetGhostCommand.GhostModes.NEXT;
                }
            }
            this.LabelGhostTypeValue.SetText(Localization.Get(this.LabelGhostTypeValue.GetQualifiedId() + "." + this.ghostMode));
            // Restores the saved parameter text; unlike CycleGhostMode, this does not reset the
            // text for the resolved mode.
            this.TextInput.SetText(n.GhostParam);
            // Only NAME, RANK and TIME take a parameter. RANK accepts digits only and TIME allows
            // 3 to 7 characters. The other modes need at least 1 character, with int.MaxValue as
            // the upper limit.
            this.TextInput.isVisible = (((this.ghostMode == GetGhostCommand.GhostModes.NAME) || (this.ghostMode == GetGhostCommand.GhostModes.RANK)) || (this.ghostMode == GetGhostCommand.GhostModes.TIME));
            this.TextInput.constraint = (this.ghostMode != GetGhostCommand.GhostModes.RANK) ? string.Empty : "digits";
            this.TextInput.maxChars = (this.ghostMode != GetGhostCommand.GhostModes.TIME) ? 0x7fffffff : 7;
            this.TextInput.minChars = (this.ghostMode != GetGhostCommand.GhostModes.TIME) ? 1 : 3;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (this.lastInput != this.TextInput.GetText())
            {
                this.lastInput = this.TextInput.GetText();
                // Replay stays enabled whenever the input is hidden, because there is then nothing
                // to validate.
                this.ButtonReplay.SetEnabled(!this.TextInput.isVisible || this.IsInputValid());
            }
        }

        private void CycleGhostMode()
        {
            int count = this.ghostModes.Count;
            // FindIndex gives -1 if the current mode is not listed, so the cycle restarts at the
            // first entry, and reaching Count wraps to 0. Example: TIME sits at index 5, and 5 + 1
            // = 6 equals Count, so the next mode is NEXT.
            int index = this.ghostModes.FindIndex(new Predicate<GetGhostCommand.GhostModes>(this.IsCurrentMode)) + 1;
            index = (index != count) ? index : 0;
            this.ghostMode = this.ghostModes[index];
            this.LabelGhostTypeValue.SetText(Localization.Get(this.LabelGhostTypeValue.GetQualifiedId() + "." + this.ghostMode));
            // Switching mode discards the previous parameter. TIME is seeded with "01:00.0", which
            // passes IsInputValid.
            this.TextInput.SetText((this.ghostMode != GetGhostCommand.GhostModes.TIME) ? string.Empty : "01:00.0");
            this.TextInput.isVisible = (((this.ghostMode == GetGhostCommand.GhostModes.NAME) || (this.ghostMode == GetGhostCommand.GhostModes.RANK)) || (this.ghostMode == GetGhostCommand.GhostModes.TIME));
            this.TextInput.constraint = (this.ghostMode != GetGhostCommand.GhostModes.RANK) ? string.Empty : "digits";
            this.TextInput.maxChars = (this.ghostMode != GetGhostCommand.GhostModes.TIME) ? 0x7fffffff : 7;
            this.TextInput.minChars = (this.ghostMode != GetGhostCommand.GhostModes.TIME) ? 1 : 3;
        }

        private void RequestGhost()
        {
            // A CarIndex of -1 selects the constructor that identifies the run by player index,
            // weather and game mode. Any other value sends the car index instead.
            int s = this.raceTrack.CarIndex;
            if (s == -1)
            {
                ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new GetGhostCommand(null, this.ghostMode, this.TextInput.GetText(), this.raceTrack.PlayerIndex, (int) this.raceTrack.Weather, this.raceTrack.GameMode));
            }
            else
            {
                ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new GetGhostCommand(null, this.ghostMode, this.TextInput.GetText(), s, false));
            }
            // The pushed transfer state performs the request and is later passed back to
            // HandleMessage, which starts the replay.
            this.PushState<StateNetworkTransfer>();
        }

        private void ToggleShowGhost()
        {
            this.showGhost = !this.showGhost;
        }

        private void StartReplay(GetGhostCommand.GhostInfo n)
        {
            ReplayStartState s = ServiceLocator.Get<ReplayStartState>();
            // On success, the parsed game data lands directly in the replay state's ReplaySource,
            // and the race track's states are closed before the replay state is attached as its
            // child. A URL that does not parse shows the localized invalid-ghost error instead.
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

        private bool IsInputValid()
        {
            // Besides the per-mode length limits, TIME text must also match up to two digits, a
            // colon, up to two digits, one more character and at most one digit. For example,
            // "1:05.3" passes and "1:05:30" does not.
            return (this.TextInput.HasValidLength() && ((this.ghostMode != GetGhostCommand.GhostModes.TIME) || Regex.IsMatch(this.TextInput.GetText(), "^\\d{0,2}:\\d{0,2}.\\d{0,1}$")));
        }

        private void OnShowGhostToggled()
        {
            this.ToggleShowGhost();
        }

        private void OnGhostTypeClicked(Button n)
        {
            this.CycleGhostMode();
        }

        private void OnReplayClicked(Button n)
        {
            this.RequestGhost();
        }

        private bool IsCurrentMode(GetGhostCommand.GhostModes n)
        {
            // Predicate for FindIndex in CycleGhostMode, comparing each entry against the current
            // mode.
            return n.Equals(this.ghostMode);
        }
    }
}
