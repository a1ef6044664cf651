/*
 * Adds mouse-wheel paging to the snapping carousel on desktop: each wheel notch moves ScrollStep
 * items back (wheel up) or forward (wheel down) before the usual phase dispatch.
 */
using UnityEngine;
using Magic.Gui.Unity.Controls;

namespace Client.Network
{
    public class WheelSwipeAnimator : SwipeAnimator
    {
        /// <summary>
        /// Number of items one wheel notch moves.
        /// </summary>
        public int ScrollStep = 1;

        public WheelSwipeAnimator(Canvas root, SwipeBase.SwipeAxis swipeAxis = SwipeBase.SwipeAxis.Horizontal, SwipeAnimator.SnapAlignment snapAlignment = SwipeAnimator.SnapAlignment.Center) : base(root, swipeAxis, snapAlignment)
        {
        }

        protected override int ComputeSnapSteps()
        {
            return base.ComputeSnapSteps();
        }

        public override void DispatchPhase(float deltaTime)
        {
            if (!IsTouchPlatform)
            {
                if (Input.GetAxis("Mouse ScrollWheel") > 0f)
                {
                    // A delta of 11 exceeds MoveThreshold (10), so SnapByStep keeps the step
                    // instead of treating it as a tap.
                    currentState.delta = new Vector2(11f, 11f);
                    SnapByStep(-ScrollStep);
                }

                if (Input.GetAxis("Mouse ScrollWheel") < 0f)
                {
                    currentState.delta = new Vector2(11f, 11f);
                    SnapByStep(ScrollStep);
                }
            }

            base.DispatchPhase(deltaTime);
        }
    }
}
