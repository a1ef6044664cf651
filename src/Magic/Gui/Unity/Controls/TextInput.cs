/*
 * A text entry control drawn with GUI.TextField or GUI.PasswordField, with optional per-field
 * cursor and selection colors, skins, character constraints and a length cap. Each draw stores the
 * edited text, filters it through OnConstrain and trims it to maxChars. It also records the
 * keyboard control id at the first edit, so that losing focus later raises Submitted once. An
 * enter button named by enterState is resolved on the first position change, and releasing Return
 * while this field holds focus queues that button's click. Focus sets a one-shot flag that makes
 * the next draw take keyboard focus and restore the caret.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using App.Globals;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    public class TextInput : TextControl
    {
        /// <summary>
        /// When true, the field draws with PasswordField and masks each character as '*'.
        /// </summary>
        public bool displayAsPassword;
        /// <summary>
        /// Raised when keyboard focus leaves the field after at least one edit.
        /// </summary>
        public Action<TextInput> Submitted;
        /// <summary>
        /// Taken at construction and used only to read this control's event type when handling the
        /// arrow keys.
        /// </summary>
        private int _controlId;
        /// <summary>
        /// One-shot flag: Focus sets it and the next draw clears it.
        /// </summary>
        private bool _initControl;

        /// <summary>
        /// One of digits, nickname, email or zip; any other value only strips newlines.
        /// </summary>
        public string constraint;

        private Button _buttonEnter;
        public int minChars;
        public int maxChars;
        /// <summary>
        /// Cleared after the first lookup attempt, so the lookup runs only once and ToString omits
        /// the name afterwards.
        /// </summary>
        private string _buttonEnterName;
        private Color? _cursorColor;
        /// <summary>
        /// Keyboard control id captured at the first edit. A non-null value marks an edit in
        /// progress whose focus loss will raise Submitted.
        /// </summary>
        private int? _focusedInputId;
        /// <summary>
        /// The caret and selection end are restored on refocus. Both are set to the text length
        /// after each edit, so refocusing puts the caret at the end with nothing selected.
        /// </summary>
        private int _position;
        private int _selectingTextInstantlyRightIndex;
        private Color? _selectionColor;
        private TextEditor _textEditor;

        private TextInput(ServiceLocator locator, XmlNode node) : base(locator, node, "textfield")
        {
            if (node == null) return;

            _controlId = GUIUtility.GetControlID(FocusType.Keyboard);

            GuiReader.TryGetBool(node, "displayAsPassword", out displayAsPassword, false);
            GuiReader.TryGetAttribute(node, "enterState", out _buttonEnterName, string.Empty);
            GuiReader.TryGetInt(node, "minChars", out minChars, 0);
            // The default of Int32.MaxValue means there is effectively no length cap.
            GuiReader.TryGetInt(node, "maxChars", out maxChars, Int32.MaxValue);
            GuiReader.TryGetAttribute(node, "constrain", out constraint, string.Empty);

            string selectedColor;
            GuiReader.TryGetAttribute(node, "selectedColor", out selectedColor, string.Empty);
            string cursorColor;
            GuiReader.TryGetAttribute(node, "cursorColor", out cursorColor, string.Empty);
            string selectionColor;
            GuiReader.TryGetAttribute(node, "selectionColor", out selectionColor, string.Empty);

            // Centers text vertically: UpperLeft becomes MiddleLeft, UpperCenter becomes
            // MiddleCenter, and every other alignment becomes MiddleRight.
            style.alignment = style.alignment == TextAnchor.UpperLeft ? TextAnchor.MiddleLeft : style.alignment == TextAnchor.UpperCenter ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
            if (!string.IsNullOrEmpty(selectedColor))
            {
                style.onNormal.textColor = style.focused.textColor = style.hover.textColor = GuiHelper.GetColor(selectedColor);
            }
            if (!string.IsNullOrEmpty(cursorColor))
            {
                _cursorColor = GuiHelper.GetColor(cursorColor);
            }
            if (!string.IsNullOrEmpty(selectionColor))
            {
                _selectionColor = GuiHelper.GetColor(selectionColor);
            }

            float? paddingLeft;
            float? paddingRight;
            GuiReader.TryGetNullableFloat(node, "paddingLeft", out paddingLeft, null);
            GuiReader.TryGetNullableFloat(node, "paddingRight", out paddingRight, null);
            // The padding attributes override the style only when present, and fractional values
            // are truncated by the int cast.
            style.padding.left = (int)(paddingLeft == null ? style.padding.left : paddingLeft.Value);
            style.padding.right = (int)(paddingRight == null ? style.padding.right : paddingRight.Value);

            var externalStyles = new System.Collections.Generic.Dictionary<string, string>();
            string borderSkin;
            string focusSkin;
            GuiReader.TryGetAttribute(node, "borderSkin", out borderSkin, string.Empty);
            GuiReader.TryGetAttribute(node, "focusSkin", out focusSkin, string.Empty);
            // Both calls share externalStyles, which CopyRectOffsetValues later reads into
            // style.border. A missing texture keeps the style's existing background.
            var borderTexture = GuiHelper.CreateImage(GetState(), borderSkin, externalStyles, true);
            var focusTexture = GuiHelper.CreateImage(GetState(), focusSkin, externalStyles, true);
            style.normal.background = borderTexture ?? style.normal.background;
            // The focus skin is used for the hover, focused and onNormal states alike.
            style.hover.background = focusTexture ?? style.hover.background;
            style.focused.background = focusTexture ?? style.focused.background;
            style.onNormal.background = focusTexture ?? style.onNormal.background;
            if (borderTexture != null)
            {
                GuiHelper.CopyRectOffsetValues(externalStyles, borderTexture, style.border);
            }

            FillMissingAnchors(160f, 22f);
        }

        public TextInput(TextInput c) : base(c)
        {
        }

        protected override bool CanDrawDebugBox()
        {
            return false;
        }

        /// <summary>
        /// Only sets the flag; the GUI focus itself is requested during the next draw.
        /// </summary>
        protected override void Focus()
        {
            base.Focus();
            _initControl = true;
        }

        protected override void Unfocus()
        {
            base.Unfocus();
            if (_textEditor != null)
            {
                _textEditor.OnLostFocus();
            }
        }

        public override void DrawDebugOutline()
        {
            base.DrawDebugOutline();
            // An occluded field draws its text as a plain label with GUI enabled and is not
            // editable.
            if (isOccluded)
            {
                GUI.enabled = true;
                GUI.Label(bounds, GetText(), style);
                return;
            }
            Color? originalCursorColor = null;
            Color? originalSelectionColor = null;

            // The original colors are read from the app skin, while the overrides go into GUI.skin
            // and are written back after the field is drawn. Both originals are saved together, so
            // setting either color triggers the restore.
            if (_cursorColor.HasValue || _selectionColor.HasValue)
            {
                originalCursorColor = AppRestarter.GetInstance().Skin.settings.cursorColor;
                originalSelectionColor = AppRestarter.GetInstance().Skin.settings.selectionColor;
                GUI.skin.settings.cursorColor = _cursorColor ?? GUI.skin.settings.cursorColor;
                GUI.skin.settings.selectionColor = _selectionColor ?? GUI.skin.settings.selectionColor;
            }

            // Ensures the field is always given a string rather than null.
            if (GetText() == null)
            {
                StoreText(string.Empty);
            }
            // Naming the control lets GUI.FocusControl target it by id below.
            GUI.SetNextControlName(GetId());
            var text = displayAsPassword ? GUI.PasswordField(bounds, GetText(), '*', ApplyFocusStyle(style)) :
                GUI.TextField(bounds, GetText(), ApplyFocusStyle(style));

            // Runs once after Focus: requests GUI focus for this field, fetches the TextEditor for
            // the current keyboard control, clears its selection and restores the saved caret
            // positions.
            if (_initControl)
            {
                _initControl = false;
                GUI.FocusControl(GetId());
                _textEditor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
                _textEditor.SelectNone();
                _textEditor.pos = _position;
                _textEditor.selectPos = _selectingTextInstantlyRightIndex;
            }

            if (text != GetText())
            {
                // The caret is recorded at the unfiltered length, before the constraint and the
                // cap can shorten the text.
                _position = text.Length;
                _selectingTextInstantlyRightIndex = text.Length;
                StoreText(text);
                if (!_focusedInputId.HasValue)
                {
                    _focusedInputId = GUIUtility.keyboardControl;
                }
                OnConstrain();
                // For example, maxChars 5 turns "abcdefg" into "abcde".
                if (GetText() != null && GetText().Length > maxChars)
                {
                    StoreText(GetText().Substring(0, maxChars));
                }
            }
            else if (_focusedInputId.HasValue && (GUIUtility.keyboardControl != _focusedInputId || !_focusedInputId.HasValue))
            {
                _focusedInputId = null;
                if (Submitted != null)
                {
                    Submitted(this);
                }
            }

            // Puts back the skin colors changed above, before any early return below.
            if (originalCursorColor != null && originalSelectionColor != null)
            {
                GUI.skin.settings.cursorColor = originalCursorColor.Value;
                GUI.skin.settings.selectionColor = originalSelectionColor.Value;
            }

            // Requires _focusedInputId to be set, so Return triggers the button only after the
            // field has been edited during this focus. The click is queued on ActionQueue instead
            // of being invoked here.
            if (_buttonEnter != null && _buttonEnter.IsEffectivelyEnabled() && _buttonEnter.isVisible &&
                _buttonEnter.OnClick != null && GUIUtility.keyboardControl == _focusedInputId &&
                _focusedInputId != null && Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.Return)
            {
                ActionQueue.PendingAction = Callback;
            }

            if (HasFocus())
            {
                var e = Event.current;
                // While the field has focus, a released Up or Down key is marked used and passed
                // to HandleKeyNavigation, and this draw ends there.
                if (e != null)
                {
                    var t = e.GetTypeForControl(_controlId);
                    switch (t)
                    {
                        case EventType.KeyUp:
                            switch (e.keyCode)
                            {
                                case KeyCode.UpArrow:
                                case KeyCode.DownArrow:
                                    Event.current.Use();
                                    HandleKeyNavigation(e.keyCode);
                                    return;
                            }
                            break;
                    }
                }
            }
        }

        protected override void OnPositionChanged(int numberOfParents, int numberOfSiblings, bool isChild)
        {
            base.OnPositionChanged(numberOfParents, numberOfSiblings, isChild);
            // The button is looked up from the root by id on the first position change. A failed
            // lookup is logged, and because the name is then cleared, it is not retried.
            if (_buttonEnter == null && !string.IsNullOrEmpty(_buttonEnterName))
            {
                _buttonEnter = GetRoot().GetControlById<Button>(_buttonEnterName);
                if (_buttonEnter == null)
                {
                    Global.LogErrorCategory(LogCat.GUI, string.Format("Failed to set '{0}' as button enter for input '{1}'", _buttonEnterName, GetId()), null);
                }
                _buttonEnterName = string.Empty;
            }
        }

        public override string ToString()
        {
            // For example, appends " password false enter OkButton". The enter part disappears
            // once the button name has been cleared.
            return base.ToString() + " password " + displayAsPassword.ToString().ToLower() + (_buttonEnterName.Length == 0 ? string.Empty : " enter " + _buttonEnterName);
        }

        public static Control Create(ServiceLocator locator, XmlNode node)
        {
            if (node == null || node.Name != "mx:TextInput")
            {
                return null;
            }

            return new TextInput(locator, node);
        }

        /// <summary>
        /// The bounds are inclusive: with minChars 3 and maxChars 10, "ab" fails and "abc" passes.
        /// Null text always fails.
        /// </summary>
        public bool HasValidLength()
        {
            return GetText() != null && GetText().Length >= minChars && GetText().Length <= maxChars;
        }

        public void SetEnterButton(Button button)
        {
            // A null argument is ignored, so this method cannot clear an existing enter button.
            if (button != null)
            {
                _buttonEnter = button;
            }
        }

        private void OnConstrain()
        {
            // Null or empty text is left alone. For example, the digits constraint turns "a1b2"
            // into "12".
            if (!string.IsNullOrEmpty(GetText()))
            {
                if (constraint == "digits")
                {
                    StoreText(Regex.Replace(GetText(), @"\D", string.Empty));
                }
                else if (constraint == "nickname")
                {
                    // The IsMatch test only skips the rewrite when no disallowed character is
                    // present; the result is the same as calling Replace directly.
                    var matchNickname = !Regex.IsMatch(GetText(), @"[^0-9a-zA-Z_]");
                    if (!matchNickname)
                    {
                        StoreText(Regex.Replace(GetText(), @"[^0-9a-zA-Z_]", string.Empty));
                    }
                }
                else if (constraint == "email")
                {
                    var match = !Regex.IsMatch(GetText(), @"[^0-9a-zA-Z_@.\-]");
                    if (!match)
                    {
                        StoreText(Regex.Replace(GetText(), @"[^0-9a-zA-Z_@.\-]", string.Empty));
                    }
                }
                else if (constraint == "zip")
                {
                    var match = !Regex.IsMatch(GetText(), @"[^0-9a-zA-Z \-]");
                    if (!match)
                    {
                        StoreText(Regex.Replace(GetText(), @"[^0-9a-zA-Z \-]", string.Empty));
                    }
                }
                else
                {
                    // Any other constraint value, including none, only strips newlines.
                    StoreText(GetText().Replace("\n", string.Empty));
                }
            }
        }

        private void Callback()
        {
            // Runs from the action queue. The button was checked to be non-null and to have an
            // OnClick handler at the time it was queued.
            _buttonEnter.OnClick(_buttonEnter);
        }
    }
}
