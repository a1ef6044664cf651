/*
 * Controls settings screen that lays out one swipeable page per control scheme. For the
 * accelerometer scheme it also shows a camera-tilt toggle and a sensitivity slider. OnEnter loads
 * the GUI, builds the pages by cloning a template canvas and wires the swipe animator;
 * LayoutChanged then positions the pages and snaps to the input's current scheme. Swiping changes
 * selectedScheme, which sets the tilt fade target, the slider value and the hint animation that
 * OnUpdate advances. OnExit asks the input to save, reports a successful save to the RaceHud and
 * with a ControlsTransition broadcast, then drops the page list.
 */
using AmbientAudio;
using App.Controls;
using App.Flow;
using App.Globals;
using AssetStreaming;
using Client.Network;
using Configuration;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System;
using System.Collections.Generic;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Screens
{
    public class ControlsState : ServiceLocator
    {
        public Canvas CanvasCamTilt;

        public Canvas CanvasContent;

        public Canvas CanvasSensitivity;

        public Canvas CanvasSwipe;

        public Canvas CanvasSwipeContent;
        /// <summary>
        /// A struct copy of the list entry for the page on screen; assigning its fields does not
        /// change the entry in the list.
        /// </summary>
        public ControlsState.SchemeEntry selectedScheme;
        public Slider SliderSensitivity;

        public ToggleController camTiltControl;
        /// <summary>
        /// Tilt state flipped by the toggle; it is read from the input on entry.
        /// </summary>
        private bool camTiltEnabled;
        private bool hintReversed;
        /// <summary>
        /// Current opacity of the tilt and sensitivity controls. It is eased toward camTiltTarget,
        /// which is 1 for the accelerometer scheme and 0 otherwise.
        /// </summary>
        private float camTiltAlpha;
        private float camTiltTarget;
        private RaceTrackController race;
        private XmlDictionary<string> controlsConfig;
        private float hintPhase;
        private bool animateHint;
        private SwipeAnimator swipe;
        private List<ControlsState.SchemeEntry> schemes;
        private float lastTime;
        /// <summary>
        /// True only if the profile held an online-saved flag set to true on entry; only then is
        /// the flag rewritten on exit.
        /// </summary>
        private bool onlineSaved;
        private ControlSchemeInput input;
        private const float MaxHintAngle = 20f;
        private const float HintPeriod = 0.8f;
        private const float CamTiltFadeTime = 0.3f;

        public bool IsCamTiltEnabled()
        {
            return this.camTiltEnabled;
        }

        public List<ControlsState.SchemeEntry> GetSchemes()
        {
            return this.schemes;
        }

        public override void OnExit()
        {
            if (race.Camera() != null)
            {
                bool saved = this.input.SaveSettings();
                if (saved)
                {
                    Get<AmbientAudio.RaceHud>().OnRaceEvent(this.input.GetCurrentScheme());
                    GameMessage.Broadcast(new ControlsState.ControlsTransition(), true);
                }
                if (this.onlineSaved)
                {
                    // The flag is stored as the inverse of the save result, so a successful save
                    // sets it false.
                    this.controlsConfig.OnlineSaved = (OptionalValue<bool>)(!saved);
                }
            }
            // The pages are rebuilt on every entry, so the list is emptied and dropped here.
            this.schemes.Clear();
            this.schemes = null;
            base.OnExit();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            this.race = Get<RaceTrackController>();
            // The scheme list, the current index and the tilt setting all come from this input.
            this.input = this.race.Camera() as ControlSchemeInput;

            this.controlsConfig = Get<ProfileManager>().GetCurrentProfile().Controls;
            this.onlineSaved = (this.controlsConfig.OnlineSaved.HasValue() && this.controlsConfig.OnlineSaved.GetValue());

            this.SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateGameRaceControls", null));

            // Layout waits for the LayoutChanged callback because page widths are only known once
            // the screen has been laid out.
            this.GetScreenState().LayoutChanged = new Action(RefreshSchemeLayout);
            this.camTiltControl = new ToggleController(this.CanvasCamTilt, new Action(OnCamTiltClicked));
            // The tilt and sensitivity controls start hidden and transparent until a scheme is
            // known to be the accelerometer.
            this.CanvasSensitivity.isVisible = (this.CanvasCamTilt.isVisible = false);
            this.camTiltAlpha = 0f;
            this.camTiltTarget = 0f;
            // Must come after LoadGui, since it clones the CanvasControl template from the loaded
            // screen. It must also come before the swipe animator that scrolls the new pages is
            // created.
            BuildSchemePages();
            this.swipe = new SwipeAnimator(this.CanvasSwipe, SwipeBase.SwipeAxis.Horizontal, SwipeAnimator.SnapAlignment.Center);
            this.swipe.IndexChanged = new Action<int, int>(OnSchemeChanged);
            this.swipe.Released = new Action<Control, Vector2>(OnSwipeReleased);

            this.hintReversed = false;
            this.hintPhase = 0.5f;
            this.lastTime = -1f;
            this.camTiltEnabled = this.input.GetCameraTilt();
            this.camTiltControl.SetHighlighted(this.camTiltEnabled);
            this.SliderSensitivity.ValueChanged = new Action<Slider>(OnSensitivityChanged);
        }

        protected void RefreshSchemeLayout()
        {
            // Falls back to the first page when no entry matches the input's current index.
            ControlsState.SchemeEntry current = this.GetSchemes()[0];
            for (int i = 0; i < this.GetSchemes().Count; i++)
            {
                ControlsState.SchemeEntry entry = this.GetSchemes()[i];
                // Pages sit side by side, each starting at i times its own width. Example: three
                // 320-wide pages start at 0, 320 and 640.
                entry.Canvas.SetX((float)i * entry.Canvas.GetBounds().width);
                if (i == this.input.GetCurrentIndex())
                {
                    current = this.GetSchemes()[i];
                }
            }
            this.swipe.Activate();
            bool flag = current.Scheme is AccelerometerControl;
            this.CanvasSensitivity.isVisible = (this.CanvasCamTilt.isVisible = flag);
            // The alpha is set directly rather than faded, so the tilt controls appear at once
            // after layout.
            this.camTiltAlpha = ((!flag) ? 0 : 1);

            this.swipe.SnapToContent(current.Canvas);
            this.UpdateSelectedScheme();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // The swipe only reacts while the content is visible and no transition is running.
            if (this.swipe != null && this.CanvasContent != null && this.CanvasContent.isVisible && !IsTransitioning())
            {
                this.swipe.Update();
            }
            // -1 marks the first update, making its elapsed time zero.
            if (this.lastTime < 0f)
            {
                this.lastTime = Global.PrimaryMetric;
            }
            float times = Global.PrimaryMetric - this.lastTime;
            this.lastTime = Global.PrimaryMetric;
            this.AnimateHint(times);
            this.AnimateCamTilt(times);
        }

        private void AnimateHint(float elapsed)
        {
            if (this.animateHint)
            {
                if (this.hintPhase == 1f || this.hintPhase == -1f)
                {
                    this.hintReversed = !this.hintReversed;
                }
                float value = this.hintPhase + elapsed / HintPeriod * ((!this.hintReversed) ? 1 : -1);
                this.hintPhase = Mathf.Clamp(value, -1f, 1f);
                this.selectedScheme.Image.SetRotationAngle(this.hintPhase * MaxHintAngle, true);
            }
        }

        private void AnimateCamTilt(float elapsed)
        {
            bool flag = this.camTiltTarget != this.camTiltAlpha;
            if (flag)
            {
                // Alpha moves toward the target at 1/CamTiltFadeTime per unit of elapsed metric.
                // Example: alpha 0, target 1 and elapsed 0.1 give 0.333. Three more such steps
                // clamp it to 1; once it equals the target, updates stop.
                int num = (this.camTiltTarget <= this.camTiltAlpha) ? -1 : 1;
                float value = this.camTiltAlpha + elapsed / CamTiltFadeTime * (float)num;
                this.camTiltAlpha = Mathf.Clamp(value, 0f, 1f);
                this.camTiltControl.SetOpacity(this.camTiltAlpha);
                this.SetAlphaRecursive(this.CanvasSensitivity, this.camTiltAlpha);
            }
        }

        private void ToggleCamTilt()
        {
            // The toggle has no effect unless the selected scheme is the accelerometer.
            if (this.selectedScheme.Scheme is AccelerometerControl)
            {
                this.camTiltEnabled = !this.camTiltEnabled;
                this.UpdateSelectedScheme();
            }
        }

        private void OnSwipeReleased(Control control, Vector2 moved)
        {
            if (control != null)
            {
                // A StateHolder, with no CurrentState set, is broadcast only when the release
                // lands on a control.
                StateHolder holder = new StateHolder();
                GameMessage.Broadcast(holder, true);
            }
        }

        private void OnSchemeChanged(int index, int previousIndex)
        {
            this.selectedScheme = this.GetSchemes()[index];
            // selectedScheme is refreshed even for the same index, but the dependent UI is updated
            // only on a real change.
            if (index == previousIndex)
            {
                return;
            }
            this.UpdateSelectedScheme();
        }

        private void ApplySensitivity()
        {
            if (this.selectedScheme.Scheme is AccelerometerControl)
            {
                (this.selectedScheme.Scheme as AccelerometerControl).SetSensitivity(this.SliderSensitivity.Value);
            }
        }

        private void BuildSchemePages()
        {
            this.schemes = new List<ControlsState.SchemeEntry>();
            ScreenState parent = this.GetScreenState();
            Canvas byId = parent.GetControlById<Canvas>("CanvasControl");
            // The template stays hidden; only its clones are shown.
            byId.isVisible = false;
            using (var enumerator = this.input.GetSchemes().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    PedalControl current = enumerator.Current;
                    Canvas ctrl = (Canvas)byId.Clone(true);
                    this.CanvasSwipeContent.AddChild(ctrl);

                    ctrl.isVisible = true;
                    ctrl.SetId("Content" + current.Name);

                    Image imageControls = ctrl.GetControlById<Image>("ImageControls");
                    imageControls.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/Scheme_" + current.Name + ".png") as Texture2D);

                    ControlsState.SchemeEntry scheme = default(ControlsState.SchemeEntry);
                    // The entry keeps the result of Clone rather than the input's own scheme
                    // object, and ApplySensitivity writes to that stored object.
                    scheme.Scheme = (PedalControl)current.Clone();
                    scheme.SchemeName = current.Name;
                    scheme.Canvas = ctrl;
                    scheme.Canvas.isVisible = true;
                    scheme.Image = imageControls;
                    this.GetSchemes().Add(scheme);
                }
            }
        }

        private void SetAlphaRecursive(Control control, float value)
        {
            control.tintColor.a = value;
            // Zero alpha also hides the control, and the recursion applies both to every child.
            control.isVisible = value > 0f;
            using (var enumerator = control.GetChildren().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Control child = enumerator.Current;
                    SetAlphaRecursive(child, value);
                }
            }
        }

        private void UpdateSelectedScheme()
        {
            PedalControl scheme = this.selectedScheme.Scheme;
            this.camTiltTarget = ((!(scheme is AccelerometerControl)) ? 0 : 1);
            if (scheme is AccelerometerControl)
            {
                // The slider is loaded from the scheme's own sensitivity so it matches that scheme
                // after each swipe.
                this.SliderSensitivity.Value = (scheme as AccelerometerControl).GetSensitivity();
                this.animateHint = true;
            }
            else
            {
                this.animateHint = false;
                // Non-accelerometer images are reset to upright because they do not animate.
                this.selectedScheme.Image.SetRotationAngle(0f, true);
            }
        }

        private void OnCamTiltClicked()
        {
            this.ToggleCamTilt();
        }

        private void OnSensitivityChanged(Slider slider)
        {
            this.ApplySensitivity();
        }

        public struct SchemeEntry
        {
            public Canvas Canvas;
            public string SchemeName;
            public Image Image;
            public int Index;
            public PedalControl Scheme;
        }

        /// <summary>
        /// Empty marker that OnExit broadcasts after a successful save.
        /// </summary>
        public class ControlsTransition
        {
        }
    }
}
