/*
 * Scrolls the root canvas by dragging along one axis, then lets the content glide on with linearly
 * decaying speed after release, and reports a tap position when a press ends without a locked
 * drag. It plugs into SwipeBase's per-frame phase dispatch. BeginDrag records the scroll origin,
 * and MoveHorizontal or MoveVertical move the scroll position once the drag passes a 10-pixel
 * threshold, keeping the latest per-frame movement as velocity. EndDrag then chooses tap, stop or
 * glide, and AnimateSnap runs the glide. On desktop the mouse wheel starts a fixed-speed glide by
 * calling EndDrag directly, and the idle flag decides whether a release counts as a tap.
 */
using System;
using UnityEngine;
using Magic.Gui.Unity.Controls;

namespace Client.Network
{
    public class InertialSwipe : SwipeBase
    {
        private const float Damping = 0.95f;

        private const float MinSpeed = 1f;

        private const float DragThreshold = 10f;

        /// <summary>
        /// Scales the glide countdown: inertiaTime starts at this value and loses deltaTime / 0.8
        /// each frame, so a glide lasts about 0.64 seconds.
        /// </summary>
        private const float InertiaDuration = 0.8f;

        /// <summary>
        /// Set on every idle frame and cleared on every glide frame. A release while it is false,
        /// meaning a press that interrupted a glide, stops the glide instead of counting as a tap.
        /// </summary>
        private bool idle;

        /// <summary>
        /// Scroll movement per frame in pixels, not per second. During a drag it holds the last
        /// nonzero position change; during a glide it holds the decayed speed.
        /// </summary>
        private float velocity;

        private float inertiaTime;

        private float releaseVelocity;

        public Action<Vector2> PositionChanged;

        public InertialSwipe(Canvas root, SwipeAxis swipeAxis = SwipeAxis.Horizontal) : base(root, swipeAxis)
        {
        }

        public override void Activate()
        {
            base.Activate();
            // The drag area starts as the viewport bounds, which here is the root canvas. Its
            // cross-axis size is then widened to the scroll extents when those are positive, so
            // presses anywhere across the scrolled content count.
            dragArea = viewport.GetBounds();
            if (axis == SwipeAxis.Horizontal)
            {
                var rootBounds = rootCanvas.GetScrollExtents();
                if (rootBounds.height > 0f)
                {
                    dragArea.height = rootCanvas.GetScrollExtents().height;
                    return;
                }
            }
            else
            {
                var rootBounds = rootCanvas.GetScrollExtents();
                if (rootBounds.width > 0f)
                {
                    dragArea.width = rootCanvas.GetScrollExtents().width;
                }
            }
        }

        protected override void MoveHorizontal(float deltaTime)
        {
            base.MoveHorizontal(deltaTime);
            var step = currentState.delta.x - previousState.delta.x;
            if (step != 0f)
            {
                currentState.direction = (step > 0f) ? SwipeDirection.Negative : SwipeDirection.Positive;
            }

            var moved = currentState.currentPosition.x - previousState.currentPosition.x;
            if (moved != 0f)
            {
                velocity = moved;
            }

            // Until the drag moves more than DragThreshold or locks, the scroll stays put. On
            // locking, delta is shifted by 10 pixels against the latest step so scrolling starts
            // near zero: a 25-pixel drag right (step positive, direction -1) scrolls by 15. The
            // adjusted delta is copied into previousState, so the next step is measured from it.
            if (currentState.hasDirectionLocked || Mathf.Abs(currentState.delta.x) > DragThreshold)
            {
                currentState.delta.x = currentState.delta.x + DragThreshold * (int) currentState.direction;
                currentState.hasDirectionLocked = true;
                var newPos = contentOrigin.x + currentState.delta.x;
                rootCanvas.ScrollPosition.x = newPos;
            }
        }

        protected override void MoveVertical(float deltaTime)
        {
            base.MoveVertical(deltaTime);
            var step = currentState.delta.y - previousState.delta.y;
            if (step != 0f)
            {
                currentState.direction = (step > 0f) ? SwipeDirection.Negative : SwipeDirection.Positive;
            }

            var moved = currentState.currentPosition.y - previousState.currentPosition.y;
            if (moved != 0f)
            {
                velocity = moved;
            }

            if (currentState.hasDirectionLocked || Mathf.Abs(currentState.delta.y) > DragThreshold)
            {
                currentState.delta.y = currentState.delta.y + DragThreshold * (int) currentState.direction;
                currentState.hasDirectionLocked = true;
                var newPos = contentOrigin.y + currentState.delta.y;
                rootCanvas.ScrollPosition.y = newPos;
            }
        }

        protected override void OnIdle(float deltaTime)
        {
            base.OnIdle(deltaTime);
            idle = true;
        }

        protected override void EndDrag(float deltaTime)
        {
            base.EndDrag(deltaTime);
            inertiaTime = InertiaDuration;
            currentState.elapsed += deltaTime;
            if (idle && !currentState.hasDirectionLocked)
            {
                NotifyTap();
                currentState.phase = SwipePhase.None;
            }
            else
            {
                // Releases at 1 pixel per frame or slower stop at once; faster ones keep that
                // speed as the start of the glide.
                if (Mathf.Abs(velocity) <= 1f)
                {
                    currentState.phase = SwipePhase.None;
                }
                else
                {
                    releaseVelocity = velocity;
                    currentState.phase = SwipePhase.Snapping;
                }
            }

            // Cleared only after NotifyTap, which reads startPosition.
            currentState.startPosition = Vector2.zero;
            currentState.hasDirectionLocked = false;
        }

        protected override void AnimateSnap(float deltaTime)
        {
            base.AnimateSnap(deltaTime);
            idle = false;
            if (axis == SwipeAxis.Horizontal)
            {
                rootCanvas.ScrollPosition.x = rootCanvas.ScrollPosition.x + velocity;
            }
            else
            {
                rootCanvas.ScrollPosition.y = rootCanvas.ScrollPosition.y + velocity;
            }

            // Linear decay: with releaseVelocity 20 at 60 frames per second, inertiaTime drops
            // about 0.021 per frame, so the next frame moves about 15.6 pixels and the glide ends
            // after roughly 38 frames. The frame that ends the glide still applies its movement.
            inertiaTime = inertiaTime - deltaTime / InertiaDuration;
            if (inertiaTime < 0f)
            {
                currentState.phase = SwipePhase.None;
                return;
            }

            velocity = releaseVelocity * inertiaTime;
        }

        protected override void BeginDrag(float deltaTime)
        {
            base.BeginDrag(deltaTime);
            velocity = 0f;
            // Zeroing velocity means a press that lands mid-glide and is released without moving
            // stops the glide.
            contentOrigin = rootCanvas.ScrollPosition;
        }

        public override void DispatchPhase(float deltaTime)
        {
            if (!IsTouchPlatform)
            {
                // A wheel notch becomes a locked release at 20 pixels per frame: up gives -20,
                // down +20, with the sign taken from the enum values. EndDrag then starts the
                // glide, and base.DispatchPhase runs its first frame in the same call.
                if (Input.GetAxis("Mouse ScrollWheel") > 0f)
                {
                    currentState.direction = (axis == SwipeAxis.Horizontal) ? SwipeDirection.Negative : SwipeDirection.NegativeSecond;
                    currentState.hasDirectionLocked = true;
                    var step = DragThreshold * (int) currentState.direction;
                    currentState.delta = new Vector2(step, step);
                    velocity = 20f * (int) currentState.direction;
                    EndDrag(deltaTime);
                }

                if (Input.GetAxis("Mouse ScrollWheel") < 0f)
                {
                    currentState.direction = (axis == SwipeAxis.Horizontal) ? SwipeDirection.Positive : SwipeDirection.PositiveSecond;
                    currentState.hasDirectionLocked = true;
                    var step = DragThreshold * (int) currentState.direction;
                    currentState.delta = new Vector2(step, step);
                    velocity = 20f * (int) currentState.direction;
                    EndDrag(deltaTime);
                }
            }

            base.DispatchPhase(deltaTime);
        }

        private void NotifyTap()
        {
            var tapPosition = currentState.startPosition;
            if (IsTouchPlatform)
            {
                // Touch y is flipped against the screen height, while mouse positions are used as
                // they are. Adding the viewport's scroll position turns the screen point into a
                // content position.
                tapPosition.y = Screen.height - tapPosition.y;
            }

            tapPosition = tapPosition + viewport.ScrollPosition;
            PositionChanged?.Invoke(tapPosition);
        }
    }
}
