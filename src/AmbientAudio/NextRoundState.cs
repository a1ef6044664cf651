/*
 * Draws a centered 200x50 "Next Round" button on each GUI pass. Pressing it moves the race track
 * on to its next lap and then switches to the RaceReporter state.
 */
using LightmapTransfer;
using Magic.Game.Common.User;

namespace AmbientAudio
{
	public class NextRoundState : ServiceLocator
	{
        public NextRoundState()
        {
        }

        public void OnGUI()
        {
        	int width = 200;
            int height = 50;

            // The button is centered by offsetting half the leftover space. For example, on a
            // 1920x1080 screen the rect starts at (860, 515).
            if (UnityEngine.GUI.Button(new UnityEngine.Rect((UnityEngine.Screen.width - width) / 2f, (UnityEngine.Screen.height - height) / 2f, width, height), "Next Round"))
            {
                StartNextRound();
            }
        }

        private void StartNextRound()
        {
            RaceTrackController mTrack = ServiceLocator.Get<RaceTrackController>();
            mTrack.NextLap();

            ChangeState<RaceReporter>();
        }
	}
}
