/*
 * Abstract base for text-drawing controls. The constructor reads font, alignment, color and
 * per-language size attributes from the node into a named GUIStyle, and the class holds the
 * control's text. Font size follows the active language: baseFontSize keeps the node's size,
 * fontSizesByLanguage holds the overrides, and AdjustFontSize chooses between them at construction
 * and again when a locale message reaches HandleInput. When scaleFont is set, ScaleFontToBounds
 * rescales style.fontSize on each position change but leaves the fontSize field untouched.
 * Subclasses draw with style and read and write the text through GetText and StoreText.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using App.Globals;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    public abstract class TextControl : Control
    {
        protected string fontFamily;
        protected int fontSize;
        protected string fontWeightName;
        protected string fontStyleName;

        /// <summary>
        /// Holds the node's original fontSize, so AdjustFontSize can fall back to it when the
        /// current language has no override. SetFontSize does not change it.
        /// </summary>
        private int baseFontSize;
        /// <summary>
        /// Maps a two-letter language code to a font size, parsed from the fontSizeLang attribute.
        /// </summary>
        protected Dictionary<string, int> fontSizesByLanguage;

        protected float leftInset;
        protected float rightInset;
        protected bool scaleFont = false;

        protected GUIStyle style;

        private string text = null;

        protected TextControl(ServiceLocator locator, XmlNode node, string styleName) : base(locator, node)
        {
            // With a null node nothing is read and style stays null, so no method that touches
            // style may be called on such an instance.
            if (node == null) return;

            style = GuiHelper.FindStyle(styleName);

            string color, align;
            GuiReader.TryGetAttribute(node, "textAlign", out align, "left");
            string alignV;
            GuiReader.TryGetAttribute(node, "textAlignV", out alignV, "top");
            GuiReader.TryGetAttribute(node, "fontFamily", out fontFamily, "Ubuntu");
            GuiReader.TryGetInt(node, "fontSize", out fontSize, 10);
            string fontSizeLang;
            GuiReader.TryGetAttribute(node, "fontSizeLang", out fontSizeLang, string.Empty);
            GuiReader.TryGetAttribute(node, "fontWeight", out fontWeightName, "normal");
            GuiReader.TryGetAttribute(node, "fontStyle", out fontStyleName, "normal");
            GuiReader.TryGetAttribute(node, "color", out color, "#000000");
            GuiReader.TryGetBool(node, "scaleFont", out scaleFont, false);

            baseFontSize = fontSize;
            fontSizesByLanguage = new Dictionary<string, int>();
            // For example, "en:12,de:10" yields {en:12, de:10}. Each code must appear only once,
            // because Dictionary.Add throws on a repeated key.
            var langRegex = Regex.Matches(fontSizeLang, @"(\w{2}):([-?\d]*)").Cast<Match>();
            foreach (GroupCollection groups in langRegex.Select(k => k.Groups))
            {
                fontSizesByLanguage.Add(groups[1].Value, Global.ParseIntOrDefault(groups[2].Value, fontSize, 10));
            }

            // Runs before style.fontSize is assigned below, so a language override takes
            // precedence over the node's fontSize at construction.
            AdjustFontSize();

            // A textAlign other than left or center maps to the right-hand anchor. A textAlignV
            // other than top, middle or bottom keeps whatever alignment the found style already
            // had.
            switch (alignV)
            {
                case "top":
                    style.alignment = (align == "left" ? TextAnchor.UpperLeft :
                        (align == "center" ? TextAnchor.UpperCenter : TextAnchor.UpperRight));
                    break;
                case "middle":
                    style.alignment = (align == "left" ? TextAnchor.MiddleLeft :
                        (align == "center" ? TextAnchor.MiddleCenter : TextAnchor.MiddleRight));
                    break;
                case "bottom":
                    style.alignment = (align == "left" ? TextAnchor.LowerLeft :
                        (align == "center" ? TextAnchor.LowerCenter : TextAnchor.LowerRight));
                    break;
            }

            if (!string.IsNullOrEmpty(fontFamily))
            {
                // A font found for this weight and style already carries them, so fontStyle is
                // reset to Normal. Otherwise the family's plain font is used, and weight and style
                // are applied through fontStyle instead.
                style.font = GuiHelper.GetFont(GetState(), fontFamily, fontWeightName, fontStyleName);
                if (style.font != null)
                {
                    style.fontStyle = FontStyle.Normal;
                }
                else
                {
                    style.font = GuiHelper.GetFont(GetState(), fontFamily);
                    if (style.font == null)
                    {
                        Global.LogErrorCategory(LogCat.GUI, string.Format("Failed to get font '{0}' for label '{1}'", fontFamily, GetId()), null);
                    }
                    style.fontStyle = GuiHelper.GetFontStyle(fontWeightName, fontStyleName);
                }
            }
            style.fontSize = fontSize;
            SetTextColor(GuiHelper.GetColor(color));
            // Word wrap is off by default; Text turns it on after this constructor has run.
            style.wordWrap = false;

            // For debug display only: prefills the text from the text attribute, or from label
            // when text is empty.
            if (Global.ShowGuiDebugText)
            {
                string initText;
                GuiReader.TryGetAttribute(node, "text", out initText, string.Empty);
                if (string.IsNullOrEmpty(initText))
                {
                    GuiReader.TryGetAttribute(node, "label", out initText, string.Empty);
                }
                if (!string.IsNullOrEmpty(initText))
                {
                    StoreText(initText);
                }
            }
        }

        protected TextControl(TextControl c) : base(c)
        {
        }

        public void SetFontSize(int iFontSize)
        {
            // AdjustFontSize overwrites this value with the language or base size the next time
            // the locale changes.
            fontSize = iFontSize;
            style.fontSize = fontSize;
        }

        public int GetFontSize()
        {
            return fontSize;
        }

        public string GetText()
        {
            return text;
        }

        protected void StoreText(string sText)
        {
            text = sText;
        }

        /// <summary>
        /// A locale message reapplies the per-language size and then rescales, because a new base
        /// size changes the scaled result.
        /// </summary>
        protected override void HandleInput(object obj, ref bool stop)
        {
            base.HandleInput(obj, ref stop);
            if (obj is CultureMap.LocaleHelper)
            {
                AdjustFontSize();
                style.fontSize = fontSize;
                ScaleFontToBounds();
            }
        }

        protected override void OnPositionChanged(int numberOfParents, int numberOfSiblings, bool isChild = false)
        {
            ScaleFontToBounds();
            base.OnPositionChanged(numberOfParents, numberOfSiblings, isChild);
        }

        public override void RefreshTooltip(bool clipped)
        {
            base.RefreshTooltip(clipped);
            if (clipped || string.IsNullOrEmpty(GetText()))
            {
                // Clipped or empty text is replaced by the localized string for the qualified id,
                // then by the one for the plain id, and is kept as it is when neither exists.
                StoreText(Localization.GetOrDefault(base.GetQualifiedId(), null) ?? Localization.GetOrDefault(GetId(), null) ?? GetText());
            }
        }

        public void ScaleFontToBounds()
        {
            // Needs a previous layout to compare against. The new size is floor(fontSize × current
            // width ÷ last width); for example, 12 × 300 ÷ 200 gives 18. Only style.fontSize
            // changes, so the fontSize field stays the unscaled reference for the next pass.
            if (scaleFont && !isFirstLayout)
            {
                var newFontSize = (int)Mathf.Floor(fontSize * GetBounds().width / GetLastBounds().width);
                style.fontSize = newFontSize;

                // A content width wider than the padded bounds shrinks the size further by that
                // ratio. GetContentOffset returns zero here and in Text, so this step only has an
                // effect in a subclass that returns a positive x.
                var paddedTextSize = GetContentOffset().x;
                var paddedRectWidth = GetBounds().width - leftInset - rightInset;
                if (paddedTextSize > paddedRectWidth)
                {
                    style.fontSize = (int)Mathf.Floor(newFontSize * paddedRectWidth / paddedTextSize);
                }
            }
        }

        public Color GetTextColor()
        {
            return style.normal.textColor;
        }

        public virtual Vector2 GetContentOffset()
        {
            return Vector2.zero;
        }

        public void SetTextColor(Color newColor)
        {
            // The same color is used for normal, hover and active, so the text keeps its color
            // when hovered or pressed.
            style.normal.textColor = style.hover.textColor = style.active.textColor = newColor;
        }

        public void SetFontStyle(FontStyle fontStyle)
        {
            // The weight and style names are updated from the enum through GuiHelper. Both
            // branches set fontStyle; only the scaleFont branch also rescales.
            GuiHelper.GetFontStyle(fontStyle, out fontWeightName, out fontStyleName);
            if (scaleFont)
            {
                style.fontStyle = fontStyle;
                ScaleFontToBounds();
            }
            else
            {
                style.fontStyle = fontStyle;
            }
        }

        public virtual void SetText(string text)
        {
            StoreText(text);
        }

        private void AdjustFontSize()
        {
            // The language is read on every call, so a language switch takes effect the next time
            // this runs.
            string currentLang = Localization.Get("language");
            if (fontSizesByLanguage.ContainsKey(currentLang))
            {
                fontSize = fontSizesByLanguage[currentLang];
            }
            else
            {
                fontSize = baseFontSize;
            }
        }
    }
}
