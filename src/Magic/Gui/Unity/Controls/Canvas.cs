/*
 * A container control read from mx:Canvas or mx:Application nodes. It can scroll its children,
 * keep its aspect ratio, grow to fit its children, route Escape to an exit button, focus a
 * starting button and drive a camera viewport. The constructor sets up scrolling from the scroll
 * policies and skin styles. After each layout, OnPositionChanged rescales the scrollbars,
 * recomputes scroll extents from the visible child tree and resolves the exit and focus buttons by
 * id. DrawDebugOutline opens a GUI scroll view only when children overflow the bounds and pushes
 * the scroll position into every descendant's screenOffset; AfterDraw closes that view under the
 * same condition.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using App.Globals;
using LightmapTransfer;
using Magic.Gui.Unity.Reader;
using UnityEngine;


namespace Magic.Gui.Unity.Controls
{
    public class Canvas : Control
    {
        /// <summary>
        /// When set, ShouldSkipLayout returns true, and after each position change the bounds are
        /// grown to enclose the children.
        /// </summary>
        public bool AutoExpand = false;
        /// <summary>
        /// Only "height", "width" and "both" change anything in ComputeBounds; empty turns aspect
        /// correction off.
        /// </summary>
        private string maintainAspectRatio;
        /// <summary>
        /// allows child controls to scroll off canvas
        /// </summary>
        public bool Scrolling = false;
        /// <summary>
        /// True when either scroll policy is "swipe": scrolling is on, the bar styles lose their
        /// fixed sizes, and the position is reset to zero on each draw.
        /// </summary>
        private bool swipe = false;
        private Button _buttonEsc;
        /// <summary>
        /// Resolved once into _buttonEsc on a position change and then cleared.
        /// </summary>
        private string _exitButtonId;
        private Camera _camera;
        private bool _isFullyScrollable = false;
        /// <summary>
        /// Id of a control to focus on the first layout; cleared if it is not found, so the topmost
        /// focusable button is used instead.
        /// </summary>
        private string _focusFirstButtonTemp;
        public Vector2 ScrollPosition = Vector2.zero;
        /// <summary>
        /// -1 means no skin height was read; otherwise it is the unscaled height that
        /// OnPositionChanged scales.
        /// </summary>
        private int _scrollBarHeight = -1;
        private GUIStyle _scrollbar;
        private GUIStyle _scrollbarV;
        private GUIStyle _scrollbarHThumb;
        private int _scrollBarWidth = -1;
        private GUIStyle _scrollbarVThumb;
        /// <summary>
        /// Bounding rectangle of the visible content, in the same coordinates as bounds; OffsetX
        /// and OffsetY move it along with the canvas.
        /// </summary>
        private Rect _scrollExtents;


        protected Canvas(ServiceLocator owner, XmlNode xmlNode)
            : base(owner, xmlNode) {
            if (xmlNode == null) return;
            string hscroll, vscroll;
            GuiReader.TryGetAttribute(xmlNode, "horizontalScrollPolicy", out hscroll, "off");
            GuiReader.TryGetAttribute(xmlNode, "verticalScrollPolicy", out vscroll, "off");
            GuiReader.TryGetAttribute(xmlNode, "exitState", out _exitButtonId, string.Empty);
            GuiReader.TryGetAttribute(xmlNode, "focus", out _focusFirstButtonTemp, string.Empty);
            GuiReader.TryGetAttribute(xmlNode, "maintainAspectRatio", out maintainAspectRatio, string.Empty);
            string cameraTemp;
            GuiReader.TryGetAttribute(xmlNode, "camera", out cameraTemp, string.Empty);
            GuiReader.TryGetBool(xmlNode, "autoExpand", out AutoExpand, false);
            // Only "on" and "swipe" enable scrolling; "off" or any other value leaves it off.
            swipe = hscroll == "swipe" || vscroll == "swipe";
            Scrolling = hscroll == "on" || vscroll == "on" || swipe;
            _scrollbar = GuiHelper.FindStyle("horizontalscrollbar");
            _scrollbarV = GuiHelper.FindStyle("verticalscrollbar");
            _scrollbarVThumb = GuiHelper.FindStyle("verticalscrollbarthumb");
            _scrollbarHThumb = GuiHelper.FindStyle("horizontalscrollbarthumb");
            if (swipe) {                
                _scrollbar.fixedWidth = _scrollbar.fixedHeight = _scrollbarV.fixedWidth = _scrollbarV.fixedHeight = 0;
            }
            if (Scrolling) {
                var uniqueAttributeValues = new Dictionary<string, string>();
                // The thumb skins come from the style named by the horizontal attribute; the
                // dictionary gathers border values for CopyRectOffsetValues.
                Texture2D image = GetImage(xmlNode, "horizontalScrollBarStyleName", "thumbUpSkin", uniqueAttributeValues);
                Texture2D imageOver = GetImage(xmlNode, "horizontalScrollBarStyleName", "thumbOverSkin", uniqueAttributeValues);
                Texture2D imageDown = GetImage(xmlNode, "horizontalScrollBarStyleName", "thumbDownSkin", uniqueAttributeValues);
                if (image != null || imageOver != null || imageDown != null) {
                    _scrollbarHThumb.normal.background = image ?? _scrollbarHThumb.normal.background;
                    _scrollbarHThumb.hover.background = imageOver ?? image ?? _scrollbarHThumb.hover.background;
                    _scrollbarHThumb.active.background = imageDown ?? image ?? _scrollbarHThumb.active.background;
                    GuiHelper.CopyRectOffsetValues(uniqueAttributeValues, image, _scrollbarHThumb.border);
                    // The thumb texture's height becomes the bar's base height, and the track
                    // image can only raise it; for example, a 12-pixel thumb and a 16-pixel track
                    // give 16.
                    _scrollBarHeight = _scrollbarHThumb.normal.background.height;
                    _scrollbarHThumb.padding.left = _scrollbarHThumb.padding.right = _scrollbarHThumb.padding.top =
                        _scrollbarHThumb.padding.bottom = _scrollbarHThumb.overflow.left = _scrollbarHThumb.overflow.right =
                            _scrollbarHThumb.overflow.top = _scrollbarHThumb.overflow.bottom = 0;
                }
                image = GetImage(xmlNode, "horizontalScrollBarStyleName", "trackSkin", uniqueAttributeValues);
                if (image != null) {
                    _scrollbar.normal.background = image;
                    GuiHelper.CopyRectOffsetValues(uniqueAttributeValues, image, _scrollbar.border);
                    _scrollBarHeight = Math.Max(image.height, _scrollBarHeight);
                }
                
                // Cleared so vertical border values don't mix with the horizontal ones.
                uniqueAttributeValues.Clear();
                image = GetImage(xmlNode, "verticalScrollBarStyleName", "thumbUpSkin", uniqueAttributeValues);
                imageOver = GetImage(xmlNode, "verticalScrollBarStyleName", "thumbOverSkin", uniqueAttributeValues);
                imageDown = GetImage(xmlNode, "verticalScrollBarStyleName", "thumbDownSkin", uniqueAttributeValues);
                if (image != null || imageOver != null || imageDown != null) {
                    _scrollbarVThumb.normal.background = image ?? _scrollbarVThumb.normal.background;
                    _scrollbarVThumb.hover.background = imageOver ?? image ?? _scrollbarVThumb.hover.background;
                    _scrollbarVThumb.active.background = imageDown ?? image ?? _scrollbarVThumb.active.background;
                    GuiHelper.CopyRectOffsetValues(uniqueAttributeValues, image, _scrollbarVThumb.border);
                    _scrollBarWidth = _scrollbarVThumb.normal.background.width;
                    _scrollbarVThumb.padding.left = _scrollbarVThumb.padding.right = _scrollbarVThumb.padding.top =
                        _scrollbarVThumb.padding.bottom = _scrollbarVThumb.overflow.left = _scrollbarVThumb.overflow.right =
                            _scrollbarVThumb.overflow.top = _scrollbarVThumb.overflow.bottom = 0;
                }
                uniqueAttributeValues.Clear();
                image = GetImage(xmlNode, "verticalScrollBarStyleName", "trackSkin", uniqueAttributeValues);
                if (image != null) {
                    _scrollbarV.normal.background = image;
                    GuiHelper.CopyRectOffsetValues(uniqueAttributeValues, image, _scrollbarV.border);
                    _scrollBarWidth = Math.Max(image.width, _scrollBarWidth);
                }
            } // end of scrolling
            // Looked up by GameObject name once, at construction; a missing object or missing
            // Camera component is logged, not thrown.
            if (!string.IsNullOrEmpty(cameraTemp)) {
                var camera = GameObject.Find(cameraTemp);
                if (camera != null) { _camera = camera.GetComponent<Camera>(); }
                if (_camera == null) {
                    Global.LogErrorCategory(LogCat.GUI, "Failed to get camera '" + cameraTemp + "' for canvas '" + GetId() + "'", null);
                }
            }
        }


        public Canvas(Canvas control) : base(control) { }


        public Rect GetScrollExtents() {
            return _scrollExtents;
        }


        /// <summary>
        /// Shifting the canvas shifts the cached extents by the same delta, so they stay aligned
        /// with bounds without a rescan.
        /// </summary>
        public override void OffsetX(float deltaX) {
            base.OffsetX(deltaX);
            _scrollExtents.x += deltaX;
        }


        public override void OffsetY(float deltaY) {
            base.OffsetY(deltaY);
            _scrollExtents.y += deltaY;
        }


        /// <summary>
        /// An auto-expanding canvas reports that layout should be skipped; its size comes from its
        /// children in OnPositionChanged.
        /// </summary>
        protected override bool ShouldSkipLayout() {
            return AutoExpand;
        }


        /// <summary>
        /// After the base computes bounds, one dimension is corrected to keep the ratio of the
        /// previous bounds. Nothing is corrected on the first layout or when maintainAspectRatio is
        /// empty.
        /// </summary>
        protected override void ComputeBounds(float width, float height) {
            base.ComputeBounds(width, height);
            if (string.IsNullOrEmpty(maintainAspectRatio)) return;
            if (isFirstLayout) return;
            var ownRatio = GetLastBounds().width / GetLastBounds().height;
            var aspectRatio = GetParent().GetBounds().width / GetParent().GetBounds().height;
            // && binds tighter than ||, so "both" corrects width only when the parent is
            // relatively wider. Example: previous bounds 400x200 (ratio 2) and a new height of 300
            // give width 600; if horizontally centered with x 0 and width 800, x becomes 0 + 400 -
            // 300 = 100.
            if (maintainAspectRatio == "height" || maintainAspectRatio == "both" && aspectRatio > ownRatio) {
                var newWidth = GetLastBounds().width / GetLastBounds().height * GetBounds().height;
                if (GetHorizontalCenter().HasValue) {
                    bounds.x = bounds.x + bounds.width / 2 - newWidth / 2;
                } else if (GetRight().HasValue) {
                    bounds.x = bounds.x + bounds.width - newWidth;
                }
                bounds.width = newWidth;
            } else if (maintainAspectRatio == "width" || maintainAspectRatio == "both" && aspectRatio < ownRatio) {
                var newHeight = GetLastBounds().height / GetLastBounds().width * GetBounds().width;
                if (GetVerticalCenter().HasValue) {
                    bounds.y = bounds.y + bounds.height / 2 - newHeight / 2;
                } else if (base.GetBottom().HasValue) {
                    bounds.y = bounds.y + bounds.height - newHeight;
                }
                bounds.height = newHeight;
            }
        }


        /// <summary>
        /// Escape is consumed only when no controls are locked and the exit button exists, is
        /// enabled, is visible, has a handler and is not transitioning; OnClick is then called
        /// directly, not queued as a mouse press would be.
        /// </summary>
        protected override void HandleInput(object input, ref bool termed) {
            if (input is EscapeKeyCommand && GetState().lockedControls.Count < 1
                && _buttonEsc != null && _buttonEsc.IsEffectivelyEnabled() && _buttonEsc.IsVisibleInHierarchy() && _buttonEsc.OnClick != null
                && !_buttonEsc.GetState().IsTransitioning()) {
                termed = true;
                _buttonEsc.OnClick(_buttonEsc);
            }
        }


        /// <summary>
        /// The skin's thumb styles are swapped in only around BeginScrollView and restored right
        /// after, so other controls keep the default thumbs.
        /// </summary>
        public override void DrawDebugOutline() {
            base.DrawDebugOutline();
            if (_isFullyScrollable) {
                var thumbStyleH = GUI.skin.horizontalScrollbarThumb;
                var thumbStyleV = GUI.skin.verticalScrollbarThumb;
                GUI.skin.horizontalScrollbarThumb = _scrollbarHThumb ?? thumbStyleH;
                GUI.skin.verticalScrollbarThumb = _scrollbarVThumb ?? thumbStyleV;
                if (swipe) {
                    GUI.skin.horizontalScrollbarThumb.fixedWidth = GUI.skin.horizontalScrollbarThumb.fixedHeight =
                        GUI.skin.verticalScrollbarThumb.fixedWidth = GUI.skin.verticalScrollbarThumb.fixedHeight = 0;
                }
                var scPos = GUI.BeginScrollView(bounds, ScrollPosition, _scrollExtents, _scrollbar, _scrollbarV);
                // While the state is transitioning, the position returned by the scroll view is
                // ignored and ScrollPosition keeps its value.
                if (!GetState().IsTransitioning()) {
                    if (swipe) {
                        ScrollPosition = new Vector2(0, 0);
                    } else {
                        ScrollPosition = scPos;
                    }
                }
                GUI.skin.horizontalScrollbarThumb = thumbStyleH;
                GUI.skin.verticalScrollbarThumb = thumbStyleV;
            }
            // Runs even when the content does not overflow, but screenOffset is written only when
            // it does.
            RecurseLayout(this);
        }


        protected override void AfterDraw() {
            base.AfterDraw();
            if (_isFullyScrollable) {
                GUI.EndScrollView();
            }
        }


        protected override void OnPositionChanged(int pixelsWide, int pixelsHigh, bool layout) {
            // Scrollbar sizes scale with the canvas; for example, base height 16 with a bounds
            // height of 300, after 200 last time, gives fixedHeight 24.
            if (!isFirstLayout) {
                if (_scrollBarHeight != -1) {
                    if (_scrollbarHThumb != null) {
                        _scrollbarHThumb.fixedHeight = _scrollBarHeight * GetBounds().height / GetLastBounds().height;
                    }
                    if (_scrollbar != null) {
                        _scrollbar.fixedHeight = _scrollBarHeight * GetBounds().height / GetLastBounds().height;
                    }
                }
                if (_scrollBarWidth != -1) {
                    if (_scrollbarVThumb != null) {
                        _scrollbarVThumb.fixedWidth = _scrollBarWidth * GetBounds().width / GetLastBounds().width;
                    }
                    if (_scrollbarV != null) {
                        _scrollbarV.fixedWidth = _scrollBarWidth * GetBounds().width / GetLastBounds().width;
                    }
                }
            }
            // Read before the base call so that the focus step below uses the value from before
            // this layout.
            var over = isFirstLayout;
            base.OnPositionChanged(pixelsWide, pixelsHigh, layout);
            // Gathers the extents of this canvas and all visible descendants, far edges included,
            // and passes how far each corner lies outside the bounds; for example, bounds with x
            // 10 and width 100 and a child reaching x 150 give a bottom-right x difference of 40.
            if (AutoExpand) {
                var tl = new Vector2(float.MaxValue, float.MaxValue);
                var br = new Vector2(float.MinValue, float.MinValue);
                DetermineExtents(this, ref tl, ref br, false);
                var tlDiff = tl - new Vector2(bounds.x, bounds.y);
                var brDiff = br - new Vector2(bounds.x + bounds.width, bounds.y + bounds.height);
                ExpandBounds(tlDiff, brDiff, true, string.Empty);
            }
            // Recomputed after any expansion so the extents reflect the final bounds.
            UpdateScrollExtents();
            // Looked up from the root by id; the id is cleared whether or not it was found, so the
            // lookup and the error log happen only once.
            if (_buttonEsc == null && !string.IsNullOrEmpty(_exitButtonId)) {
                _buttonEsc = GetRoot().GetControlById<Button>(_exitButtonId);
                if (_buttonEsc == null) {
                    Global.LogErrorCategory(LogCat.GUI, string.Format("Failed to set '{0}' as button esc for canvas '{1}'", _exitButtonId, GetId()), null);
                }
                _exitButtonId = string.Empty;
            }

            if (over) {
                Control topButton = null;
                if (!string.IsNullOrEmpty(_focusFirstButtonTemp)) {
                    topButton = GetRoot().GetControlById<Control>(_focusFirstButtonTemp);
                    if (topButton == null) {
                        _focusFirstButtonTemp = string.Empty;
                    }
                }
                // With no id, or an id that was not found, the focusable button with the smallest
                // y wins; a tie keeps the first one found.
                if (string.IsNullOrEmpty(_focusFirstButtonTemp)) {
                    var topmostY = float.MaxValue;
                    foreach (var button in GetAllControlsByType<Button>()) {
                        if (!button.IsFocusable() || button.GetBounds().y >= topmostY) continue;
                        topButton = button;
                        topmostY = button.GetBounds().y;
                    }


                }
                if (topButton != null && topButton.IsFocusable()) {
                    topButton.SetFocus(true);
                }
            }

            // Converts bounds from GUI pixels (origin top-left) to a normalized viewport rect
            // (origin bottom-left); on a 1000x500 screen, bounds (100, 50, 400, 200) give (0.1,
            // 0.5, 0.4, 0.4).
            if (_camera != null) {
                _camera.orthographic = true;
                _camera.rect = new Rect(bounds.x / Screen.width, 1 - (bounds.y + bounds.height) / Screen.height,
                    bounds.width / Screen.width, bounds.height / Screen.height);
            }
        }


        public override string ToString() {
            return base.ToString() + " scrolling " + Scrolling.ToString().ToLower() + (_exitButtonId.Length != 0 ? " exit " + _exitButtonId : string.Empty)
                + " maintainAR " + maintainAspectRatio.ToLower();
        }


        /// <summary>
        /// Both mx:Canvas and mx:Application nodes build a canvas; any other name, or a null node,
        /// returns null.
        /// </summary>
        public static Control Create(ServiceLocator owner, XmlNode node) {

            if (node == null || !(node.Name == "mx:Canvas" || node.Name == "mx:Application"))
                return null;

            return new Canvas(owner, node);
        }


        /// <summary>
        /// Sets the scroll so the bottom of the content lines up with the canvas bottom; for
        /// example, bounds y 0 and height 300 with content from y 0 to 800 give 500.
        /// </summary>
        public void ScrollToBottom() {
            if (!_isFullyScrollable) return;
            var max = new Vector2(float.MinValue, float.MinValue);
            var min = new Vector2(float.MaxValue, float.MaxValue);
            DetermineExtents(this, ref min, ref max, true);
            ScrollPosition.y = GetBounds().y - min.y + (max.y - min.y) - GetBounds().height;
        }


        /// <summary>
        /// Returns to the resting position that UpdateScrollExtents uses.
        /// </summary>
        public void ScrollToTop() {
            if (!_isFullyScrollable) return;
            var max = new Vector2(float.MinValue, float.MinValue);
            var min = new Vector2(float.MaxValue, float.MaxValue);
            DetermineExtents(this, ref min, ref max, true);
            ScrollPosition.y = GetBounds().y - min.y;
        }


        public void UpdateScrollExtents() {
            UpdateScrollExtents(null);
        }


        /// <summary>
        /// Content counts as overflowing when any visible descendant reaches past an edge of the
        /// bounds. The position is then reset to scrollTo, or to the resting offset of bounds minus
        /// min, and the extents are rebuilt. For example, bounds (0, 0, 300, 200) with a child
        /// spanning y 0 to 500 and width 300 give position (0, 0) and extents (0, 0, 300, 500).
        /// Without overflow, the old position and extents are left unchanged.
        /// </summary>
        public void UpdateScrollExtents(Vector2? scrollTo) {
            if (!Scrolling) return;
            var max = new Vector2(float.MinValue, float.MinValue);
            var min = new Vector2(float.MaxValue, float.MaxValue);
            DetermineExtents(this, ref min, ref max, true);
            _isFullyScrollable = GetBounds().x > min.x || GetBounds().y > min.y || (GetBounds().x + GetBounds().width < max.x)
                || GetBounds().y + GetBounds().height < max.y;
            if (_isFullyScrollable) {
                ScrollPosition = scrollTo ?? new Vector2(GetBounds().x - min.x, GetBounds().y - min.y);
                _scrollExtents = new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
            }
        }


        /// <summary>
        /// Walks every descendant depth first; offsets are written only while the content
        /// overflows.
        /// </summary>
        private void RecurseLayout(Control control) {
            foreach (var childControl in control.GetChildren()) {
                if (_isFullyScrollable) {
                    childControl.screenOffset = ScrollPosition;
                }
                RecurseLayout(childControl);
            }
        }


        /// <summary>
        /// Folds the bounds of a control and its visible descendants into min and max; an invisible
        /// control ends the walk for its whole subtree. ignoreControlMax affects only the control
        /// passed in, because children are always visited with false.
        /// </summary>
        private static void DetermineExtents(Control control, ref Vector2 min, ref Vector2 max, bool ignoreControlMax) {
            if (!control.isVisible) return;
            min.x = Mathf.Min(control.GetBounds().x, min.x);
            min.y = Mathf.Min(control.GetBounds().y, min.y);
            if (!ignoreControlMax) {
                max.x = Mathf.Max(control.GetBounds().x + control.GetBounds().width, max.x);
                max.y = Mathf.Max(control.GetBounds().y + control.GetBounds().height, max.y);
            }
            foreach (Control childControl in control.GetChildren()) {
                DetermineExtents(childControl, ref min, ref max, false);
            }
        }


        /// <summary>
        /// Two-step lookup: the node attribute names a style, and that style's property names the
        /// image file. Returns null when TryGetAttribute reports no value.
        /// </summary>
        private Texture2D GetImage(XmlNode node, string styleNameKey, string styleTypeKey, Dictionary<string, string> uniqueAttributeValues) {
            string styleName;
            if (GuiReader.TryGetAttribute(node, styleNameKey, out styleName, string.Empty)) {
                string styleFile;
                GuiReader.GetStyleProperty(styleName, styleTypeKey, out styleFile);
                return GuiHelper.CreateImage(GetState(), styleFile, uniqueAttributeValues, true);
            }
            return null;
        }
    }
}
