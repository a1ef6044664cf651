/*
 * Shows an image of the active control scheme before a race and, for the accelerometer scheme,
 * rocks it back and forth. OnEnter picks the texture by scheme name. It hides the canvas when
 * hints are off in the user config or there is no camera input. OnUpdate moves a phase within [-1,
 * 1] by the change in Global.PrimaryMetric and turns that phase into a rotation.
 */
using AmbientAudio;
using App.Controls;
using App.Flow;
using App.Globals;
using AssetStreaming;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Screens
{
    public class ControlHintState : ServiceLocator
    {
        public Canvas CanvasControls;
        public Image ImageControls;

        private const float MaxHintAngle = 20f;
        private const float HintPeriod = 0.8f;
        /// <summary>
        /// The rotation is this phase times MaxHintAngle, so the image swings between -20 and 20
        /// degrees and starts at 10.
        /// </summary>
        private float hintPhase;
        private bool hintReversed;
        private bool animateHint;
        /// <summary>
        /// -1 marks that no update has run yet, so the first update measures zero elapsed.
        /// </summary>
        private float lastTime;

        public override void OnEnter()
        {
            base.OnEnter();
            this.hintReversed = false;
            hintPhase = 0.5f;
            lastTime = -1f;

            this.SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateGameRaceControlHint", null));

            RaceTrackController race = Get<RaceTrackController>();
            XmlGameUserConfig config = (XmlGameUserConfig)Get<UserConfigSection>().GetConfig();
            if (config.ShowControlHint && race.Camera() != null)
            {
                PedalControl relation = (race.Camera() as ControlSchemeInput).GetCurrentScheme();
                Texture2D texture = AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/Scheme_" + relation.Name + ".png") as Texture2D;
                ImageControls.SetTexture(texture);
                if (relation is AccelerometerControl)
                {
                    animateHint = true;
                }
                else
                {
                    animateHint = false;
                    ImageControls.SetRotationAngle(0f, true);
                }
            }
            else
            {
                CanvasControls.isVisible = false;
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (lastTime < 0f)
            {
                lastTime = Global.PrimaryMetric;
            }
            float times = Global.PrimaryMetric - lastTime;
            lastTime = Global.PrimaryMetric;
            if (animateHint)
            {
                // The direction flips only after the clamp has pinned the phase to an end.
                // Example: phase 0.9 plus 0.16 / 0.8 gives 1.1, which clamps to 1; the next update
                // then reverses and moves down. A full sweep from -1 to 1 takes 1.6 units of the
                // metric.
                if (hintPhase == 1f || hintPhase == -1f)
                {
                    hintReversed = !hintReversed;
                }
                float value = hintPhase + times / HintPeriod * ((!hintReversed) ? 1 : -1);
                hintPhase = Mathf.Clamp(value, -1f, 1f);
                ImageControls.SetRotationAngle(hintPhase * MaxHintAngle, true);
            }
        }
    }
}
