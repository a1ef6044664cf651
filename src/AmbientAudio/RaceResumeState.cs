/*
 * Shows a three-second countdown before a paused race continues. OnEnter registers with the menu
 * stack, loads the resume GUI, schedules ResumeRace after CountdownSeconds, and sets a repeating
 * tick that updates the label. OnExit pops the menu and cancels all scheduled calls. The back
 * button or back key leaves for MemoryScreen instead of resuming.
 */
using App.Achievements;
using Geometry;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace AmbientAudio
{
    public class RaceResumeState : ProfileSaver
    {
        private const int CountdownSeconds = 3;

        public Button ButtonBack;
        public Canvas CanvasResume;

        public Label LabelResumeCountdown;

        public RaceResumeState()
        {
        }

        public override void OnExit()
        {
            ServiceLocator.Get<MenuStack>().Pop(this);

            // Cancels the pending resume and countdown when the state is left early, for example
            // by going back.
            Scheduler.CancelAll();
            
            base.OnExit();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            
            ServiceLocator.Get<MenuStack>().Push(this);
            
            SetScreenState(GuiReader.LoadGui(this, "StateGameRaceResume", null));

            ButtonBack.OnClick = OnBackClicked;

            Scheduler.Schedule(ResumeRace, CountdownSeconds);
            Scheduler.Repeat(delegate(int tick) { UpdateCountdown(tick); }, 0, 1, CountdownSeconds);
        }

        public override void HandleBackPressed(ref bool handled)
        {
            handled = true;

            ChangeState<MemoryScreen>();
        }

        private void ResumeRace()
        {
            // The race is unpaused before the state advances.
            ServiceLocator.Get<RaceTrackController>().OnPausedChanged(false);

            NextState();
        }

        private void UpdateCountdown(int tick)
        {
            // Shows the seconds left, so tick 1 displays "2".
            LabelResumeCountdown.SetText((CountdownSeconds - tick).ToString());
        }

        private void OnBackClicked(Button button)
        {
            ChangeState<MemoryScreen>();
        }
    }
}
