/*
 * Shared engine for axis-locked swipe controls. Once Activate has run, each Update polls mouse or
 * touch input into currentState, setting its phase to Began, Moved or Released. DispatchPhase then
 * calls one overridable hook for that phase: OnIdle, BeginDrag, TrackDrag, EndDrag or AnimateSnap.
 * Subclasses move the phase on to None or Snapping themselves, and they read previousState, a copy
 * of currentState taken after every dispatch, to get per-frame changes. Frame time comes from
 * differences of Global.PrimaryMetric, and the axis helpers return x/width or y/height so subclass
 * code can stay axis-neutral.
 */
using UnityEngine;
using Magic.Gui.Unity.Controls;
using App.Globals;
using LightmapTransfer;

namespace Client.Network
{
    public class SwipeBase
    {
        public enum SwipePhase
        {
            None = 0,
            Began,
            Moved,
            Released,
            Snapping
        }
        public enum SwipeAxis
        {
            Horizontal,
            Vertical
        }
        /// <summary>
        /// Values are used as signs through an int cast. The Second members share the values -1 and
        /// 1 with Negative and Positive, so they are the same values under other names.
        /// </summary>
        protected enum SwipeDirection
        {
            Negative = -1,
            Positive = 1,
            NegativeSecond = -1,
            PositiveSecond = 1
        }
        protected class SwipeState
        {
            public Vector2 currentPosition = Vector2.zero;

            public int touchId = -1;

            public bool isTracking;

            public float lastSpeed;

            public Vector2 delta = Vector2.zero;

            public Vector2 startPosition = Vector2.zero;

            public Vector2 previousPosition = Vector2.zero;

            public bool hasDirectionLocked;

            public SwipeDirection lockedDirection;

            public SwipeDirection direction;

            public SwipePhase phase;

            public float elapsed;

            /// <summary>
            /// Copies every field, so previousState is an independent snapshot.
            /// </summary>
            public void CopyFrom(SwipeState other)
            {
                currentPosition = other.currentPosition;
                direction = other.direction;
                touchId = other.touchId;
                isTracking = other.isTracking;
                lastSpeed = other.lastSpeed;
                delta = other.delta;
                startPosition = other.startPosition;
                phase = other.phase;
                previousPosition = other.previousPosition;
                elapsed = other.elapsed;
                hasDirectionLocked = other.hasDirectionLocked;
                lockedDirection = other.lockedDirection;
            }
        }

        public bool ScaleOnDrag;

        /// <summary>
        /// When set, the next Update clears the tracking fields and does nothing else that frame;
        /// the phase is left as it is.
        /// </summary>
        protected bool ResetRequested;

        /// <summary>
        /// Defaults to the root canvas, and subclasses may point it elsewhere. Its bounds become
        /// the drag area in Activate.
        /// </summary>
        protected Canvas viewport;

        protected Vector2 contentOrigin;

        /// <summary>
        /// Only presses that start inside this rectangle begin a swipe.
        /// </summary>
        protected Rect dragArea;

        protected bool IsTouchPlatform;

        protected bool active;

        protected SwipeAxis axis;

        protected Canvas rootCanvas;

        protected SwipeState currentState;

        protected SwipeState previousState;

        /// <summary>
        /// Negative until the first Update, which then sees a zero deltaTime.
        /// </summary>
        protected float lastTime;

        public SwipeBase(Canvas root, SwipeAxis swipeAxis = SwipeAxis.Horizontal)
        {
            axis = swipeAxis;
            rootCanvas = root;
            viewport = rootCanvas;
            lastTime = -1f;
            ResetRequested = false;
            currentState = new SwipeState();
            previousState = new SwipeState();
            ScaleOnDrag = true;
            IsTouchPlatform = Application.platform == RuntimePlatform.IPhonePlayer ||
                  Application.platform == RuntimePlatform.Android;
        }

        public SwipePhase CurrentPhase()
        {
            return currentState == null ? SwipePhase.None : currentState.phase;
        }

        protected float GetAxisPosition(Control control)
        {
            if (axis == SwipeAxis.Horizontal)
            {
                var bounds = control.GetBounds();
                return bounds.x;
            }

            return control.GetBounds().y;
        }

        protected float GetAxisSize(Control control)
        {
            if (axis == SwipeAxis.Horizontal)
            {
                var bounds = control.GetBounds();
                return bounds.width;
            }

            return control.GetBounds().height;
        }

        protected float GetAxisComponent(Vector2 vector)
        {
            return axis == SwipeAxis.Horizontal ? vector.x : vector.y;
        }

        public virtual void Activate()
        {
            // Until this runs, Update returns at once.
            active = true;
            dragArea = viewport.GetBounds();
        }

        protected virtual void MoveHorizontal(float deltaTime)
        {
        }

        protected virtual void MoveVertical(float deltaTime)
        {
        }

        protected virtual void TrackDrag(float deltaTime)
        {
            currentState.elapsed += deltaTime;
            if (axis == SwipeAxis.Horizontal)
            {
                MoveHorizontal(deltaTime);
            }
            else
            {
                MoveVertical(deltaTime);
            }
        }

        protected virtual void OnIdle(float deltaTime)
        {
        }

        protected virtual void EndDrag(float deltaTime)
        {
        }

        protected virtual void AnimateSnap(float deltaTime)
        {
        }

        protected virtual void BeginDrag(float deltaTime)
        {
        }

        public virtual void Update()
        {
            if (!active)
            {
                return;
            }

            if (lastTime < 0f)
            {
                lastTime = Global.PrimaryMetric;
            }

            float deltaTime = Global.PrimaryMetric - lastTime;
            lastTime = Global.PrimaryMetric;
            if (ResetRequested)
            {
                // Clears the press state without running input or dispatch this frame.
                ResetRequested = false;
                currentState.isTracking = false;
                currentState.startPosition = Vector2.zero;
                currentState.delta = Vector2.zero;
                currentState.elapsed = 0f;
                currentState.direction = default(SwipeDirection);
                currentState.touchId = -1;
                return;
            }

            if (IsTouchPlatform)
            {
                UpdateTouchInput();
            }
            else
            {
                UpdateMouseInput();
            }

            DispatchPhase(deltaTime);
        }

        public virtual void DispatchPhase(float deltaTime)
        {
            // A zero deltaTime, as on the first active frame, skips both the hook and the snapshot
            // into previousState.
            if (deltaTime == 0f)
            {
                return;
            }

            if (currentState.phase == SwipePhase.None)
            {
                OnIdle(deltaTime);
            }
            else if (currentState.phase == SwipePhase.Began)
            {
                BeginDrag(deltaTime);
            }
            else if (currentState.phase == SwipePhase.Moved)
            {
                TrackDrag(deltaTime);
            }
            else if (currentState.phase == SwipePhase.Released)
            {
                EndDrag(deltaTime);
            }
            else if (currentState.phase == SwipePhase.Snapping)
            {
                AnimateSnap(deltaTime);
            }

            // The snapshot is taken after the hook, so it includes any changes the hook made, such
            // as an adjusted delta.
            previousState.CopyFrom(currentState);
        }

        private void UpdateMouseInput()
        {
            // Release is checked first, then a new press inside the drag area, then ongoing
            // tracking. A held button therefore yields Began for one frame and Moved on every
            // later frame, with delta measured from the press point.
            if (currentState.isTracking && Input.GetMouseButtonUp(0))
            {
                currentState.phase = SwipePhase.Released;
                currentState.currentPosition = Control.GetCursorPosition();
                currentState.isTracking = false;
            }
            else if (Input.GetMouseButtonDown(0) && dragArea.Contains(Control.GetCursorPosition()))
            {
                currentState.phase = SwipePhase.Began;
                currentState.currentPosition = Control.GetCursorPosition();
                currentState.startPosition = currentState.currentPosition;
                currentState.previousPosition = currentState.currentPosition;
                currentState.isTracking = true;
            }
            else if (currentState.isTracking)
            {
                currentState.phase = SwipePhase.Moved;
                currentState.currentPosition = Control.GetCursorPosition();
                currentState.delta = currentState.currentPosition - currentState.startPosition;
            }
        }

        private void UpdateTouchInput()
        {
            foreach (Touch touch in ActionQueue.GetTouches())
            {
                var position = touch.position;
                var fingerId = touch.fingerId;
                // An end or cancel of the tracked finger releases the swipe only if it was in
                // Began or Moved; ends of other fingers are ignored.
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    if (fingerId == currentState.touchId)
                    {
                        if (currentState.phase == SwipePhase.Moved || currentState.phase == SwipePhase.Began)
                        {
                            currentState.phase = SwipePhase.Released;
                            currentState.currentPosition = position;
                            currentState.touchId = -1;
                        }
                    }

                    continue;
                }

                // && binds tighter than ||, so a touch starts tracking when it begins while the
                // cursor position is inside the drag area, and is followed whenever its finger is
                // the tracked one. A later Began for another finger inside the area takes over
                // tracking.
                if (touch.phase == TouchPhase.Began && dragArea.Contains(Control.GetCursorPosition()) || fingerId == currentState.touchId)
                {
                    currentState.touchId = fingerId;
                    if (touch.phase == TouchPhase.Began)
                    {
                        currentState.phase = SwipePhase.Began;
                        currentState.currentPosition = position;
                        currentState.startPosition = position;
                        currentState.previousPosition = position;
                    }
                    else if (currentState.phase == SwipePhase.Began || currentState.phase == SwipePhase.Moved)
                    {
                        currentState.phase = SwipePhase.Moved;
                        currentState.delta = position - currentState.startPosition;
                        currentState.currentPosition = position;
                    }
                }
            }
        }
    }
}
