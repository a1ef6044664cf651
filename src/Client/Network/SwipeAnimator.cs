/*
 * Runs a paged carousel. The children of the content canvas whose ids start with Content or
 * CanvasContent are equal-sized items along one axis, and a release snaps the content so one
 * item's anchor (start, center or end, per SnapAlignment) lines up with the viewport's. Dragging
 * moves the content canvas directly. EndDrag turns release speed into a number of items to move,
 * SnapByStep picks the target item, and SnapTo records it and enters the Snapping phase that
 * AnimateSnap eases toward. Optional more/less buttons and a dot indicator follow the current
 * index, and each dispatch hides off-view items and fades visible ones by distance from the
 * viewport anchor.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Magic.Gui.Unity.Controls;
using App.Globals;
namespace Client.Network
{
    public class SwipeAnimator : SwipeBase
    {
        public enum SnapAlignment
        {
            Center = 0,
            Start = 1,
            End = 2,
        }

        /// <summary>
        /// Pixels a drag must exceed along the axis before content follows it and before a release
        /// may move by whole steps.
        /// </summary>
        protected const int MoveThreshold = 10;
        private Button lessButton;
        private Button moreButton;
        /// <summary>
        /// Receives the item under a tap, possibly null, and the press point.
        /// </summary>
        public System.Action<Control, Vector2> Released;
        /// <summary>
        /// Receives the new and the previous index after each swiped snap.
        /// </summary>
        public System.Action<int, int> IndexChanged;
        /// <summary>
        /// When true, a tap on an item other than the current one snaps to it instead of firing
        /// Released.
        /// </summary>
        public bool AutoSnap;
        private Canvas content;
        /// <summary>
        /// Set by UpdateVisibility: false when any item is hidden.
        /// </summary>
        private bool allContentVisible;
        protected float contentSize;
        private Image dotsImage;
        private Image selectedDotImage;
        /// <summary>
        /// Items in child order; indexes into this list are what currentIndex, IndexChanged and the
        /// dots use.
        /// </summary>
        private List<Control> contents;
        private Control snapTarget;
        /// <summary>
        /// Fraction of a pixel carried between snap frames, since AnimateSnap moves the content by
        /// whole pixels only.
        /// </summary>
        private float snapRemainder;
        protected SnapAlignment alignment;
        public bool ScrollEnabled = true;
        /// <summary>
        /// -1 until the first snap, so SnapNext first goes to index 0.
        /// </summary>
        private int currentIndex = -1;
        /// <summary>
        /// Fraction of the remaining snap distance covered per second; also divides the release
        /// speed in ComputeSnapSteps.
        /// </summary>
        private float snapSpeed = 4.0f;
        public SwipeAnimator(Canvas root, SwipeBase.SwipeAxis swipeAxis = SwipeAxis.Horizontal, SnapAlignment snapAlignment = SnapAlignment.Center) : base(root, swipeAxis)
        {
            alignment = snapAlignment;
            contentSize = 0f;
            AutoSnap = true;
            viewport = root.GetControlById<Canvas>("CanvasViewport");
            content = root.GetControlById<Canvas>("CanvasSwipeContent");
            if (viewport == null)
            {
                Global.LogErrorMessage("SwipeAnimator: CanvasViewport not found.", null);
            }

            if (content == null)
            {
                Global.LogErrorMessage("SwipeAnimator: CanvasSwipeContent not found.", null);
            }

            selectedDotImage = root.GetControlById<Image>("ImageDotSelected");
            if (selectedDotImage != null)
            {
                selectedDotImage.isVisible = false;
            }

            contents = new List<Control>();
            // Items are gathered once here; RefreshContents repeats this after the children
            // change.
            foreach (Control child in content.GetChildren())
            {
                if (child.GetId().StartsWith("Content") || child.GetId().StartsWith("CanvasContent"))
                {
                    contents.Add(child);
                }
            }

            dotsImage = root.GetControlById<Image>("ImageDots");
            moreButton = root.GetControlById<Button>("ButtonSwipeMore");
            if (moreButton != null)
            {
                moreButton.OnClick = OnMoreClicked;
            }

            lessButton = root.GetControlById<Button>("ButtonSwipeLess");
            if (lessButton != null)
            {
                lessButton.OnClick = OnLessClicked;
            }
        }

        public bool IsAllContentVisible()
        {
            return allContentVisible;
        }

        public override void Activate()
        {
            base.Activate();
            var itemSize = 0f;
            if (contents.Count > 0)
            {
                itemSize = base.GetAxisSize(contents[0]);
            }

            // contentSize assumes every item is as large as the first: five 200-pixel items give
            // 1000, and the content is then shifted by 300 along the axis.
            contentSize = itemSize * contents.Count;
            if (axis == SwipeAxis.Horizontal)
            {
                content.SetX(content.GetBounds().x + contentSize * 0.3f);
            }
            else
            {
                content.SetY(content.GetBounds().y + contentSize * 0.3f);
            }
        }

        protected override void MoveHorizontal(float deltaTime)
        {
            base.MoveHorizontal(deltaTime);
            var step = currentState.delta.x - previousState.delta.x;
            if (step != 0f)
            {
                currentState.direction = step > 0f ? SwipeDirection.Negative : SwipeDirection.Positive;
            }

            // lastSpeed is pixels per second for this frame. Resetting elapsed and
            // previousPosition on every move frame means that, at release, ComputeSnapSteps sees
            // only the last frame's movement and time.
            currentState.lastSpeed = step / deltaTime;
            currentState.elapsed = 0f;
            currentState.previousPosition = currentState.currentPosition;
            if (currentState.hasDirectionLocked || Mathf.Abs(currentState.delta.x) > MoveThreshold)
            {
                if (!currentState.hasDirectionLocked)
                {
                    // The direction at the moment of locking is kept for the rest of the drag. It
                    // sets the sign of the 10-pixel offset, which keeps the content from jumping
                    // by the threshold when it starts to follow.
                    currentState.lockedDirection = currentState.direction;
                    currentState.hasDirectionLocked = true;
                }

                var offset = MoveThreshold * (int) currentState.lockedDirection;
                var newPos = contentOrigin.x + currentState.delta.x + offset;
                if (contents.Count > 0)
                {
                    var viewportPos = GetAnchorPosition(viewport);
                    var last = contents[contents.Count - 1];
                    var firstPos = base.GetAxisPosition(contents[0]);
                    var lastEnd = base.GetAxisPosition(last) + base.GetAxisSize(last);
                    // Content follows only while the viewport anchor lies between the first item's
                    // start and the last item's end. Once a drag carries it past either end, the
                    // content stops following until a snap brings it back.
                    if (firstPos <= viewportPos && lastEnd >= viewportPos)
                    {
                        Global.LogCategory(LogCat.GUI, "newPos: " + newPos + " contentPos: " + contentOrigin.x + " mSwipe.Moved: " + currentState.delta.x);
                        content.SetX(newPos);
                    }
                }
            }
        }

        protected override void MoveVertical(float deltaTime)
        {
            base.MoveVertical(deltaTime);
            var step = currentState.delta.y - previousState.delta.y;
            if (step != 0f)
            {
                currentState.direction = step > 0f ? SwipeDirection.Negative : SwipeDirection.Positive;
            }

            currentState.lastSpeed = step / deltaTime;
            currentState.elapsed = 0f;
            currentState.previousPosition = currentState.currentPosition;
            if (currentState.hasDirectionLocked || Mathf.Abs(currentState.delta.y) > MoveThreshold)
            {
                if (!currentState.hasDirectionLocked)
                {
                    currentState.lockedDirection = currentState.direction;
                    currentState.hasDirectionLocked = true;
                }

                var offset = MoveThreshold * (int) currentState.lockedDirection;
                // Vertical drags are negated on touch platforms, matching the y flip in
                // FindContentAt, and have no end limit.
                var sign = IsTouchPlatform ? -1 : 1;
                var newPos = contentOrigin.y + (currentState.delta.y + offset) * sign;
                content.SetY(newPos);
            }
        }

        protected override void EndDrag(float deltaTime)
        {
            base.EndDrag(deltaTime);
            currentState.hasDirectionLocked = false;
            currentState.elapsed += deltaTime;
            var steps = ComputeSnapSteps();
            SnapByStep(steps);
            // Cleared after snapping because SnapByStep and SnapTo still read the press position.
            currentState.startPosition = Vector2.zero;
        }

        protected override void AnimateSnap(float deltaTime)
        {
            base.AnimateSnap(deltaTime);
            var viewportPos = GetAnchorPosition(viewport);
            var targetPos = GetAnchorPosition(snapTarget);
            var distance = viewportPos - targetPos;
            // Within half a pixel the phase ends, though this frame still applies its step.
            if (Mathf.Abs(distance) <= 0.5f)
            {
                currentState.phase = SwipePhase.None;
            }

            // Eases out: each frame covers snapSpeed * deltaTime of the remaining distance and
            // keeps the fraction for later. A distance of 100 at deltaTime 0.016 gives 6.4, so 6
            // pixels move now and 0.4 carries over. A positive distance means the target anchor is
            // before the viewport anchor, so the content moves forward.
            var snapStep = distance * deltaTime * snapSpeed;
            snapRemainder = snapRemainder + snapStep;
            Global.LogCategory(LogCat.GUI, "distance: " + distance + " currentsnap: " + snapStep + " mSnapAddition: " + snapRemainder);
            var pixels = 0;
            if (Mathf.Abs(snapRemainder) > 1f)
            {
                pixels = (int) (snapRemainder);
                snapRemainder = snapRemainder - pixels;
            }

            if (axis == SwipeAxis.Horizontal)
            {
                content.SetX(content.GetBounds().x + pixels);
            }
            else
            {
                content.SetY(content.GetBounds().y + pixels);
            }
        }

        protected override void BeginDrag(float deltaTime)
        {
            base.BeginDrag(deltaTime);
            snapRemainder = 0f;
            contentOrigin = new Vector2(content.GetBounds().x, content.GetBounds().y);
        }

        public override void DispatchPhase(float deltaTime)
        {
            // Visibility and fading update even on calls where the base returns early for a zero
            // deltaTime.
            base.DispatchPhase(deltaTime);
            UpdateVisibility();
        }

        protected virtual int ComputeSnapSteps()
        {
            var posDiff = currentState.currentPosition - currentState.previousPosition;
            var speed = GetAxisComponent(posDiff) / currentState.elapsed;
            Global.LogCategory(LogCat.GUI, "posdiff: " + posDiff + " time: " + currentState.elapsed + " speed: " + speed
                 + " movedSpeed: " + currentState.lastSpeed);
            // The faster of the release-frame speed and the last move-frame speed wins. Its sign
            // is kept in positive and the value is made non-positive, so distance = -|speed| /
            // snapSpeed; the alignment addition then biases the rounding.
            speed = Mathf.Abs(speed) < Mathf.Abs(currentState.lastSpeed) ? currentState.lastSpeed : speed;
            var positive = speed > 0f;
            speed *= speed > 0f ? -1 : 1;
            var distance = speed / snapSpeed;
            var itemSize = contentSize / contents.Count;
            var addition = itemSize * 0.5f;
            if (alignment == SnapAlignment.Start)
            {
                addition = 0f;
            }
            else if (alignment == SnapAlignment.End)
            {
                addition = itemSize;
            }

            // Example with Center alignment and 200-pixel items: a rightward release at 1200
            // pixels per second gives (-300 + 100) / 200 = -1. That is negated for the positive
            // speed to 1, then negated again (mouse, or horizontal touch) to -1, one item back.
            // Below 800 pixels per second the result rounds to 0.
            var steps = (distance + addition) / itemSize;
            var objectDiff = Mathf.RoundToInt(steps);
            objectDiff *= positive ? -1 : 1;
            Global.LogCategory(LogCat.GUI, "distance: " + distance + " single content size: " + itemSize + " addition: " + addition +
                 " objectDiff: " + objectDiff);
            if (!IsTouchPlatform || axis != SwipeAxis.Vertical)
            {
                objectDiff *= -1;
            }

            return objectDiff;
        }

        /// <summary>
        /// Returns the control's start, end or center along the axis, according to the alignment.
        /// </summary>
        protected float GetAnchorPosition(Control control)
        {
            float position = base.GetAxisPosition(control);
            var size = base.GetAxisSize(control);
            if (alignment == SnapAlignment.Start)
            {
                return position;
            }

            if (alignment == SnapAlignment.End)
            {
                return position + size;
            }

            return position + size * 0.5f;
        }

        protected virtual Control FindNearestContent(bool positive, out int index)
        {
            // Uses the viewport center whatever the alignment, moved by 30% of the first item's
            // size against the drag. With center 500 and 200-pixel items, a positive drag probes
            // 440 and a negative one 560.
            var center = base.GetAxisPosition(viewport) + base.GetAxisSize(viewport) * 0.5f;
            var bias = base.GetAxisSize(contents[0]) * 0.3f;
            center = center + bias * (positive ? -1 : 1);
            float bestDistance = -1;
            Control best = null;
            var bestIndex = -1;
            for (var i = 0; i < contents.Count; i++)
            {
                var candidate = contents[i];
                var candidateCenter = base.GetAxisPosition(candidate) + base.GetAxisSize(candidate) * 0.5f;
                float distance = Mathf.Abs(center - candidateCenter);
                // The first item seeds the search, and only a strictly smaller distance replaces
                // it, so ties keep the lower index.
                if (bestDistance < 0f)
                {
                    bestDistance = distance;
                    best = candidate;
                    bestIndex = i;

                }
                else if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = candidate;
                    bestIndex = i;
                }
            }

            index = bestIndex;
            return best;
        }

        protected virtual void SnapByStep(int steps)
        {
            if (steps != 0)
            {
                // A drag of 10 pixels or less never moves by steps, whatever the speed; it falls
                // through to the nearest-item or tap handling.
                if (Math.Abs(GetAxisComponent(currentState.delta)) <= MoveThreshold)
                {
                    steps = 0;
                }
                else
                {
                    // Steps are relative to currentIndex and clamped to the list: from index 3 of
                    // five items, +5 lands on 4.
                    var index = currentIndex + steps;
                    index = index >= 0 ? index : 0;
                    index = index < contents.Count ? index : contents.Count - 1;
                    SnapTo(contents[index], index, true);
                }
            }

            if (steps == 0)
            {
                if (GetAxisComponent(currentState.delta) != 0f)
                {
                    var positive = GetAxisComponent(currentState.delta) > 0f;
                    Control nearest = FindNearestContent(positive, out var nearestIndex);
                    var swiped = true;
                    // A small drag that ends on the item already targeted counts as a tap, so
                    // SnapTo reports Released rather than IndexChanged.
                    if (nearest == snapTarget && Math.Abs(GetAxisComponent(currentState.delta)) <= MoveThreshold)
                    {
                        swiped = false;
                    }

                    SnapTo(nearest, nearestIndex, swiped);
                }
                else
                {
                    // With no movement, the item under the press becomes the target, and the snap
                    // counts as a swipe only if it differs from the current target.
                    var startPosition = currentState.startPosition;
                    Control touched = FindContentAt(ref startPosition);
                    var touchedIndex = 0;
                    bool swiped;
                    if (touched != null)
                    {
                        swiped = snapTarget != touched;
                        for (var i = 0; i < contents.Count; i++)
                        {
                            if (contents[i] == touched)
                            {
                                touchedIndex = i;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Nothing pressed and nothing targeted yet: no snap happens.
                        if (snapTarget == null)
                        {
                            return;
                        }

                        touched = snapTarget;
                        touchedIndex = currentIndex;
                        swiped = true;
                    }

                    SnapTo(touched, touchedIndex, swiped);
                }
            }
        }

        public void SnapToContent(Control target)
        {
            if (target == null)
            {
                return;
            }

            // The loop has no break, so if the same control appears twice the last index wins.
            for (var i = 0; i < contents.Count; i++)
            {
                if (contents[i] == target)
                {
                    SnapToIndex(i);
                }
            }
        }

        public bool SnapToIndex(int index)
        {
            if (index < 0 || index >= contents.Count)
            {
                return false;
            }

            var target = contents[index];
            SnapTo(target, index);
            return true;
        }

        public void SnapNext()
        {
            if (SnapToIndex(currentIndex + 1))
            {
                // Requesting a reset makes the next Update clear the press state and skip that
                // frame's input. The Snapping phase set by SnapTo carries on afterwards.
                ResetRequested = true;
            }
        }

        public void SnapPrevious()
        {
            if (SnapToIndex(currentIndex - 1))
            {
                ResetRequested = true;
            }
        }

        public void RefreshContents()
        {
            // Only the list is rebuilt; contentSize and currentIndex keep their values.
            contents = new List<Control>();
            foreach (Control child in content.GetChildren())
            {
                if (child.GetId().StartsWith("Content") || child.GetId().StartsWith("CanvasContent"))
                {
                    contents.Add(child);
                }
            }
        }

        public void RemoveContent(Control removed)
        {
            var removedIndex = contents.FindIndex(c => c.Equals(removed));
            if (removedIndex < 0)
            {
                return;
            }

            // In vertical mode the items after the removed one move up by its height; horizontal
            // items keep their positions.
            for (var i = removedIndex + 1; i < contents.Count; i++)
            {
                var following = contents[i];
                if (axis == SwipeAxis.Vertical)
                {
                    following.SetY(following.GetBounds().y - removed.GetBounds().height);
                }
            }

            contents.Remove(removed);
            // The control is dropped from the list, from the viewport's child list and from its
            // parent. contentSize is then recomputed from the first remaining item, or set to 0
            // when none remain, while currentIndex is not adjusted.
            viewport.GetChildren().Remove(removed);
            removed.RemoveFromParent();
            var itemSize = 0f;
            if (contents.Count > 0)
            {
                itemSize = base.GetAxisSize(contents[0]);
            }

            contentSize = itemSize * contents.Count;
            Global.LogCategory(LogCat.GUI, "new content size: " + contentSize);
        }

        private Control FindContentAt(ref Vector2 point)
        {
            // The point is taken by reference and flipped against the screen height on touch
            // platforms, so callers that pass it on afterwards pass the flipped value.
            if (IsTouchPlatform)
            {
                point.y = Screen.height - point.y;
            }

            var hitPoint = point;
            return contents.FirstOrDefault(c => c.GetBounds().Contains(hitPoint));
        }

        private void SetAlpha(Control parent, float alpha)
        {
            // Sets alpha on every descendant, recursing into nested canvases; the parent control
            // itself keeps its tint.
            foreach (Control child in parent.GetChildren())
            {
                if (child is Canvas)
                {
                    SetAlpha(child, alpha);
                }

                child.tintColor.a = alpha;
            }
        }

        private void UpdateVisibility()
        {
            var viewStart = base.GetAxisPosition(viewport);
            var viewEnd = viewStart + base.GetAxisSize(viewport);
            var viewAnchor = GetAnchorPosition(viewport);
            allContentVisible = true;
            foreach (Control item in contents)
            {
                var itemStart = base.GetAxisPosition(item);
                var itemEnd = itemStart + base.GetAxisSize(item);
                var itemAnchor = GetAnchorPosition(item);
                // Items wholly outside the viewport span are hidden, and any hidden item clears
                // allContentVisible.
                if (itemEnd < viewStart || itemStart > viewEnd)
                {
                    item.isVisible = false;
                    allContentVisible = false;
                }
                else
                {
                    item.isVisible = true;
                    if (ScaleOnDrag)
                    {
                        // Alpha falls linearly with distance from the viewport anchor, reaching 0
                        // half an item width beyond the viewport edge. For a viewport from 0 to
                        // 600 (center 300) and a 200-wide item centered at 500, range = 600 + 100
                        // - 300 = 400, ratio 0.5, alpha 0.5. The width is used on both axes.
                        var after = itemAnchor - viewAnchor > 0f;
                        if (after)
                        {
                            var fadeEnd = viewEnd + item.GetBounds().width * 0.5f;
                            var range = fadeEnd - viewAnchor;
                            var ratio = (itemAnchor - viewAnchor) / range;
                            SetAlpha(item, 1f - ratio);
                        }
                        else
                        {
                            var fadeStart = viewStart - item.GetBounds().width * 0.5f;
                            var range = viewAnchor - fadeStart;
                            var ratio = (viewAnchor - itemAnchor) / range;
                            SetAlpha(item, 1f - ratio);
                        }
                    }
                }
            }
        }

        private void SnapTo(Control target, int index, bool swiped = true)
        {
            Global.LogCategory(LogCat.GUI, "snap to: " + target.GetId() + " swipe: " + swiped);
            // Sets the target and the Snapping phase that AnimateSnap acts on.
            snapTarget = target;
            currentState.phase = SwipePhase.Snapping;
            var previousIndex = currentIndex;
            currentIndex = index;
            if (lessButton != null)
            {
                lessButton.SetEnabled(currentIndex > 0);
            }

            if (moreButton != null)
            {
                moreButton.SetEnabled(currentIndex < contents.Count - 1);
            }

            if (selectedDotImage != null)
            {
                selectedDotImage.isVisible = true;
                var dotBounds = selectedDotImage.GetBounds();
                var dotWidth = dotBounds.width;
                // The selected dot sits one dot width per index right of the dots strip's left
                // edge.
                selectedDotImage.SetX(dotsImage.GetBounds().x + dotWidth * currentIndex);
            }

            // For a tap, the control under the press is looked up again. With AutoSnap, a tap on
            // an item other than the current one redirects to a swiped snap to that item and skips
            // Released. Otherwise Released gets the touched control, which may be null, and the
            // press point, with y flipped on touch.
            if (!swiped)
            {
                var startPosition = currentState.startPosition;
                var touched = FindContentAt(ref startPosition);
                if (touched != null)
                {
                    if (AutoSnap && touched != contents[currentIndex])
                    {
                        SnapToContent(touched);
                        return;
                    }
                }

                Released?.Invoke(touched, startPosition);
            }
            else
            {
                // Fires even when the index did not change.
                IndexChanged?.Invoke(currentIndex, previousIndex);
            }
        }

        private void OnMoreClicked(Button button)
        {
            SnapNext();
        }

        private void OnLessClicked(Button button)
        {
            SnapPrevious();
        }
    }
}
