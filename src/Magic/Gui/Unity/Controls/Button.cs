/*
 * A clickable text control built from an XML node. The constructor reads sound, repeat, font,
 * skin, color, shadow and padding attributes into the inherited style and into an optional
 * separate disabled style. Each draw pass picks one of three paths: a disabled box, a plain label
 * when occluded, or a live IMGUI button. A press is not handled during drawing; it sets a pending
 * action that later calls OnClick, and plays the named click sound if that object has an audio
 * clip. The text shadow is drawn by repeating the label at eight one-pixel offsets and then
 * drawing it again in its normal color.
 */
using System;
using System.Xml;
using App.Globals;
using LightmapTransfer;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Object = UnityEngine.Object;


namespace Magic.Gui.Unity.Controls
{
    public class Button : TextControl
    {
        /// <summary>
        /// Name of a scene GameObject whose audio clip is played on a press; empty means no sound.
        /// </summary>
        protected string ClickSound;
        /// <summary>
        /// When set, the button uses GUI.RepeatButton, which reports true on every frame while held
        /// rather than once per click.
        /// </summary>
        protected bool AutoRepeat;
        /// <summary>
        /// Called later through ClickedHook from the action queue; while it is null, presses queue
        /// nothing.
        /// </summary>
        public Action<Button> OnClick;
        /// <summary>
        /// Set only when a textBorderColor attribute is present; DrawTextShadow returns at once
        /// without it.
        /// </summary>
        protected bool HasShadow;
        public float Scale = 1;
        public bool Interactive = true;
        /// <summary>
        /// Rebuilt from the passed base style on every DrawTextShadow call.
        /// </summary>
        protected GUIStyle ShadowStyle;
        protected Color ShadowColor;
        /// <summary>
        /// Null unless a disabled skin image loaded; while it is null, Draw2 draws the normal
        /// button even when the control is disabled.
        /// </summary>
        protected GUIStyle DisabledStyle;

        /// <summary>
        /// With a null node only the base constructor runs, so every attribute-driven setting below
        /// keeps its default.
        /// </summary>
        protected Button(ServiceLocator owner, XmlNode xmlNode)
            : base(owner, xmlNode, "button") {
            if (xmlNode == null)
                return;
            GuiReader.TryGetBool(xmlNode, "autoRepeat", out AutoRepeat, false);
            GuiReader.TryGetAttribute(xmlNode, "clickSound", out ClickSound, string.Empty);
            string alignment;
            GuiReader.TryGetAttribute(xmlNode, "textAlign", out alignment, "center");

            GuiReader.TryGetAttribute(xmlNode, "fontWeight", out fontWeightName, "bold");
            GuiReader.TryGetAttribute(xmlNode, "fontStyle", out fontStyleName, "normal");
            GuiReader.TryGetAttribute(xmlNode, "fontFamily", out fontFamily, "Ubuntu");

            // Any textAlign value other than left or center maps to right, so "right" and
            // "justify" both give MiddleRight.
            style.alignment = alignment == "left" ? TextAnchor.MiddleLeft :
                alignment == "center" ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
            style.fontStyle = FontStyle.Normal;
            string skinUp;
            GuiReader.TryGetAttribute(xmlNode, "upSkin", out skinUp, string.Empty);
            string skinOver;
            GuiReader.TryGetAttribute(xmlNode, "overSkin", out skinOver, string.Empty);
            string skinDown;
            GuiReader.TryGetAttribute(xmlNode, "downSkin", out skinDown, string.Empty);
            string skinDisabled;
            GuiReader.TryGetAttribute(xmlNode, "disabledSkin", out skinDisabled, string.Empty);

            string overStateTextColor;
            GuiReader.TryGetAttribute(xmlNode, "textRollOverColor", out overStateTextColor, string.Empty);
            string downStateTextColor;
            GuiReader.TryGetAttribute(xmlNode, "textSelectedColor", out downStateTextColor, string.Empty);
            string disabledStateTextColor;
            GuiReader.TryGetAttribute(xmlNode, "disabledColor", out disabledStateTextColor, string.Empty);

            // shadow
            string textBorderColor;
            GuiReader.TryGetAttribute(xmlNode, "textBorderColor", out textBorderColor, string.Empty);


            // Passed only to the up-skin load and then to CopyRectOffsetValues for the style
            // border, so border offsets come from the up skin alone.
            var uniqueAttributeValues = new System.Collections.Generic.Dictionary<string, string>();
            var upImage = GuiHelper.CreateImage(GetState(), skinUp, uniqueAttributeValues, true);
            var overImage = GuiHelper.CreateImage(GetState(), skinOver, true);
            var downImage = GuiHelper.CreateImage(GetState(), skinDown, true);
            var disabledImage = GuiHelper.CreateImage(GetState(), skinDisabled, true);

            // Each state falls back to the up image and then to its existing background, so with
            // only upSkin set, all three states show the same texture.
            style.normal.background = upImage ?? style.normal.background;
            style.hover.background = overImage ?? upImage ?? style.hover.background;
            style.active.background = downImage ?? upImage ?? style.active.background;

            GuiHelper.CopyRectOffsetValues(uniqueAttributeValues, upImage, style.border);
            // A missing rollover or selected color reuses the normal text color, so hover and
            // press leave the text color unchanged.
            style.hover.textColor = string.IsNullOrEmpty(overStateTextColor) ? style.normal.textColor :
                GuiHelper.GetColor(overStateTextColor);
            style.active.textColor = string.IsNullOrEmpty(downStateTextColor) ? style.normal.textColor :
                GuiHelper.GetColor(downStateTextColor);

            if (!string.IsNullOrEmpty(textBorderColor)) {
                HasShadow = true;
                ShadowColor = GuiHelper.GetColor(textBorderColor);
            }
            // Padding attributes override the inherited insets only when present; an absent one
            // leaves leftInset or rightInset as it was.
            float? paddingLeftTemp, paddingRightTemp;
            GuiReader.TryGetNullableFloat(xmlNode, "paddingLeft", out paddingLeftTemp, null);
            GuiReader.TryGetNullableFloat(xmlNode, "paddingRight", out paddingRightTemp, null);
            leftInset = paddingLeftTemp.HasValue ?
                paddingLeftTemp.Value : leftInset;
            rightInset = paddingRightTemp.HasValue ?
                paddingRightTemp.Value : rightInset;
            style.padding.left = -4;
            style.padding.bottom = style.padding.top = style.padding.right = 0;
            // The disabled style copies the normal style as it stands here, including alignment
            // and padding; only its normal and hover states get the disabled image, and its text
            // color changes only if disabledColor is set.
            if (disabledImage != null) {
                DisabledStyle = new GUIStyle(style);
                DisabledStyle.normal.background = DisabledStyle.hover.background = disabledImage;
                if (!string.IsNullOrEmpty(disabledStateTextColor)) {
                    var color = GuiHelper.GetColor(disabledStateTextColor);
                    DisabledStyle.hover.textColor = DisabledStyle.normal.textColor = color;
                }
            }
            // Runs after all attributes are read; 65 and 22 are the fallback values passed to
            // FillMissingAnchors.
            FillMissingAnchors(65f, 22f);
        }

        /// <summary>
        /// Copy constructor; it copies none of Button's own fields itself, so those keep their
        /// initializers (Scale 1, Interactive true, the rest default).
        /// </summary>
        public Button(Button control) : base(control) { }


        /// <summary>
        /// Measures the current text in this style with GUIStyle.CalcSize.
        /// </summary>
        public override Vector2 GetContentOffset()
        {
            return style.CalcSize(new GUIContent(GetText()));
        }

        /// <summary>
        /// Draws the base outline, then the button itself through Draw2.
        /// </summary>
        public override void DrawDebugOutline()
        {
            base.DrawDebugOutline();
            Draw2();
        }


        /// <summary>
        /// After a position change on non-mobile targets, the disabled style's font size follows
        /// the normal style's.
        /// </summary>
        protected override void OnPositionChanged(int pixelsWide, int pixelsHigh, bool layout) {
            base.OnPositionChanged(pixelsWide, pixelsHigh, layout);
            if (DisabledStyle != null) {
                if (Global.TargetPlatform != MagicPlatform.MOBILE) {
                    DisabledStyle.fontSize = style.fontSize;
                } else {
                    DisabledStyle.font = DisabledStyle.font;
                }
            }
        }


        public override string ToString()
        {
            return base.ToString() + (AutoRepeat ? " autorepeat " : string.Empty);
        }




        /// <summary>
        /// Returns null for a null node or any element other than mx:Button.
        /// </summary>
        public static Control Create(ServiceLocator owner, XmlNode node)
        {
            return (node == null || node.Name != "mx:Button") ? null : new Button(owner, node);
        }

        /// <summary>
        /// Copies baseStyle with all backgrounds cleared, draws the text in ShadowColor at each of
        /// the eight pixels around bounds, then draws it once more at bounds in the base normal
        /// text color on top.
        /// </summary>
        protected void DrawTextShadow(GUIStyle baseStyle)
        {
            if (!HasShadow)
            {
                return;
            }
            ShadowStyle = new GUIStyle(baseStyle);
           
            ShadowStyle.normal.textColor = ShadowColor;
            ShadowStyle.normal.background = ShadowStyle.hover.background =
                    ShadowStyle.active.background = null;

            string text = GetText();
            // Index i pairs offsetX[i] with offsetY[i]; for example, i = 1 gives (-1, -1), one
            // pixel left and one up.
            float[] offsetX = { -1, -1, 0, 1, 1, 1, 0, -1 };
            float[] offsetY = { 0, -1, -1, -1, 0, 1, 1, 1 };
            for (int i = 0; i < offsetX.Length; i++)
            {
                var shadowRect = new Rect(bounds.x + offsetX[i], bounds.y + offsetY[i], bounds.width, bounds.height);
                GUI.Label(shadowRect, text, ShadowStyle);
            }
            // The final pass reuses the background-less shadow style, so it overlays the text
            // without redrawing the button skin.
            ShadowStyle.normal.textColor = baseStyle.normal.textColor;
            GUI.Label(new Rect(bounds), text, ShadowStyle);
        }

        /// <summary>
        /// A disabled, transitioning or input-blocked button with a disabled style is drawn as an
        /// inert box; without a disabled style it falls through to the paths below.
        /// </summary>
        protected virtual void Draw2()
        {
            if (!this.IsEffectivelyEnabled() || GetState().IsTransitioning() || ServiceLocator.IsInputBlocked())
            {
                if (DisabledStyle != null)
                {
                    GUI.enabled = true;
                    GUI.Box(bounds, GetText(), DisabledStyle);
                    return;
                }
                
            }
            // An occluded button is drawn as a label, so it stays visible but never reports a
            // press.
            if (isOccluded)
            {
                GUI.enabled = true;
                GUI.Label(bounds, GetText(), style);
                DrawTextShadow(style);
                return;
            }
            // GUI.enabled is only narrowed here, never widened, so an enclosing disabled scope
            // still applies.
            GUI.enabled = GUI.enabled && !ServiceLocator.IsInputBlocked();
            // Names the next IMGUI control with this control's id, so focus can address it by that
            // name.
            GUI.SetNextControlName(GetId());
            bool buttonPress = ((!AutoRepeat) ?
                GUI.Button(bounds, new GUIContent(GetText(), tooltipText), base.ApplyFocusStyle(style))
                : GUI.RepeatButton(bounds, new GUIContent(GetText(), tooltipText), base.ApplyFocusStyle(style)));
                
            DrawTextShadow(style);
            // A press is dropped when ServiceLocator reports the click as already handled.
            if (buttonPress && !ServiceLocator.IsClickHandled())
            {
                QueueClick();
                if (!string.IsNullOrEmpty(ClickSound))
                {
                    // The sound object is looked up by name on every press and plays only if it
                    // has an audio source with a clip.
                    GameObject audio = GameObject.Find(ClickSound);
                    if (audio != null && audio.audio != null && audio.audio.clip != null)
                    {
                        audio.audio.PlayOneShot(audio.audio.clip);
                    }
                }
            }
        }

        /// <summary>
        /// Defers the click by assigning ClickedHook to ActionQueue.PendingAction instead of
        /// calling OnClick while drawing.
        /// </summary>
        public void QueueClick()
        {
            if (OnClick != null)
            {
                ActionQueue.PendingAction = ClickedHook;
            }
        }

        /// <summary>
        /// Builds four paths from baseName; for example, "ok" and "png" give Textures/ok.png,
        /// Textures/okOver.png, Textures/okDown.png and Textures/okDisabled.png. It applies them
        /// with the same fallbacks as the constructor, and a disabled image creates DisabledStyle
        /// from the current style if none exists yet.
        /// </summary>
        public virtual void SetSkins(string baseName, string extension)
        {
            const string skin = "Textures/";
            string up = skin + baseName + "." + extension;
            string over = skin + baseName + "Over." + extension;
            string down = skin + baseName + "Down." + extension;
            string dis = skin + baseName + "Disabled." + extension;
            Texture2D imageUp = GuiHelper.CreateImage(GetState(), up, true);
            Texture2D imageOver = GuiHelper.CreateImage(GetState(), over, true);
            Texture2D imageDown = GuiHelper.CreateImage(GetState(), down, true);
            Texture2D imageDisabled = GuiHelper.CreateImage(GetState(), dis, false);
            style.normal.background = imageUp ?? style.normal.background;
            style.hover.background = imageOver ?? imageUp ?? style.hover.background;
            style.active.background = imageDown ?? imageUp ?? style.active.background;
            if (imageDisabled != null)
            {
                if (DisabledStyle == null)
                {
                    DisabledStyle = new GUIStyle(style);
                }
                DisabledStyle.normal.background = imageDisabled;
                DisabledStyle.hover.background = imageDisabled;
            }
        }
        /// <summary>
        /// Target of the queued action; it passes this button to OnClick.
        /// </summary>
        private void ClickedHook()
        {
            OnClick(this);
        }
    }

}
