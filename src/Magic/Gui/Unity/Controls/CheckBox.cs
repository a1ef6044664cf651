using LightmapTransfer;
using Magic.Gui.Unity.Reader;
using System;
using System.Xml;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>
    /// CheckBox controls have two state (on/off).
    /// </summary>
    public class CheckBox : TextControl
    {
        public Action<CheckBox> Changed;

        private bool mSelected;
        protected GUIStyle CheckStyle;


        /// <summary>
        /// Private, so XML-built instances come only through Create.
        /// </summary>
        private CheckBox(ServiceLocator parser, XmlNode content)
            : base(parser, content, "toggle")
        {

            // An absent attribute leaves the box unselected.
            GuiReader.TryGetBool(content, "selected", out mSelected, false);

            string lUp, lOver, lDown;

            GuiReader.TryGetAttribute(content, "upIcon", out lUp, string.Empty);
            GuiReader.TryGetAttribute(content, "overIcon", out lOver, string.Empty);
            GuiReader.TryGetAttribute(content, "downIcon", out lDown, string.Empty);

            Texture2D pTexUp = GuiHelper.CreateImage(GetState(), lUp, true);
            // A missing icon attribute, or an image that fails to load, keeps the background
            // already on the style.
            style.normal.background = pTexUp ?? style.normal.background;

            style.hover.background =
                GuiHelper.CreateImage(GetState(), lOver, true) ?? style.hover.background;

            style.active.background =
                GuiHelper.CreateImage(GetState(), lDown, true) ?? style.active.background;

            // The same locals are reused for the three selected-state icons, which fill the on*
            // states.
            GuiReader.TryGetAttribute(content, "selectedUpIcon", out lUp, string.Empty);
            GuiReader.TryGetAttribute(content, "selectedOverIcon", out lOver, string.Empty);
            GuiReader.TryGetAttribute(content, "selectedDownIcon", out lDown, string.Empty);

            style.onNormal.background =
                GuiHelper.CreateImage(GetState(), lUp, true) ?? style.onNormal.background;

            style.onHover.background =
                GuiHelper.CreateImage(GetState(), lOver, true) ?? style.onHover.background;

            style.onActive.background =
                GuiHelper.CreateImage(GetState(), lDown, true) ?? style.onActive.background;

            string lOverColor, lDownColor;
            string lSelectedColor, lSelectedOverColor, lSelectedDownColor;

            GuiReader.TryGetAttribute(content, "colorOver", out lOverColor, string.Empty);
            GuiReader.TryGetAttribute(content, "colorDown", out lDownColor, string.Empty);

            GuiReader.TryGetAttribute(content, "colorSel", out lSelectedColor, string.Empty);
            GuiReader.TryGetAttribute(content, "colorSelOver", out lSelectedOverColor, string.Empty);
            GuiReader.TryGetAttribute(content, "colorSelDown", out lSelectedDownColor, string.Empty);

            // Every color left empty falls back to the normal text color.
            style.hover.textColor = GuiHelper.GetColor(lOverColor, style.normal.textColor);
            style.active.textColor = GuiHelper.GetColor(lDownColor, style.normal.textColor);

            style.onNormal.textColor = GuiHelper.GetColor(lSelectedColor, style.normal.textColor);
            style.onHover.textColor = GuiHelper.GetColor(lSelectedOverColor, style.normal.textColor);
            style.onActive.textColor = GuiHelper.GetColor(lSelectedDownColor, style.normal.textColor);

            // Needs a normal background after the fallbacks above; its size sets the border and
            // pushes the text 5 pixels past the icon, e.g. a 16 pixel icon gives a left padding of
            // 21.
            style.border.left = style.normal.background.width;
            style.border.top = style.normal.background.height;

            style.padding.left = style.normal.background.width + 5;
            style.padding.right = style.padding.bottom = style.padding.top = 0;

            style.overflow.left = 0;
            style.alignment = TextAnchor.MiddleLeft;

            // GUIStyle copies its source, so this snapshot must be rebuilt after later style
            // changes, as OnPositionChanged does.
            CheckStyle = new GUIStyle(style);
            CheckStyle.normal = style.onNormal;

            FillMissingAnchors(57.0f, 22.0f);
        }

        /// <summary>
        /// Initializes a new instance of the CheckBox class.
        /// </summary>
        public CheckBox(CheckBox checkbox)
            : base(checkbox)
        {
        }

        public bool CanDrawDebugBox
        {
            get { return mSelected; }
        }

        public bool RefreshTooltip
        {
            set { mSelected = value; }
        }

        public override void DrawDebugOutline()
        {
            base.DrawDebugOutline();

            // An occluded box is drawn as a label in its current look and takes no input.
            if (isOccluded)
            {
                GUI.enabled = true;
                GUI.Label(bounds, GetText(), mSelected ? CheckStyle : style);
                return;
            }

            // Update control
            bool lSelected = GUI.Toggle(bounds, CanDrawDebugBox, new GUIContent(GetText(), tooltipText), style);

            // GUI.Toggle above returns the new state, which is acted on only when no other control
            // has already handled the click.
            if (!ServiceLocator.IsClickHandled())
            {
                bool lHasSelectedChanged = CanDrawDebugBox != lSelected;
                // A pending action while the pointer is over the box also counts, so the event is
                // queued again in its place.
                bool lWaitMouseUp = ActionQueue.PendingAction != null && IsMouseOver();
                if (lHasSelectedChanged || lWaitMouseUp)
                {
                    RefreshTooltip = lSelected;
                    if (Changed != null)
                    {
                        // Changed runs later from the queue, outside the GUI pass, and replaces
                        // any action already pending.
                        ActionQueue.PendingAction = this.RaiseChanged;
                    }
                }
            }
        }

        protected override void OnPositionChanged(int screenWidth, int screenHeight, bool force)
        {
            base.OnPositionChanged(screenWidth, screenHeight, force);

            // Negative overflow shrinks the background area to the icon and centers it vertically,
            // e.g. bounds of 100 by 30 with a 16 by 16 icon give right -84 and top and bottom -7.
            style.overflow.right = -(int)(bounds.width - style.normal.background.width);
            style.overflow.bottom =
                style.overflow.top = -(int)((bounds.height - style.normal.background.height) / 2.0f);

            CheckStyle = new GUIStyle(style);
            CheckStyle.normal = style.onNormal;
        }

        public static Control Create(ServiceLocator parser, XmlNode content)
        {
            // A null node or any other element name yields null instead of a control.
            return (content == null || content.Name != "mx:CheckBox") ? null : new CheckBox(parser, content);
        }

        private void RaiseChanged()
        {
            Changed(this);
        }
    }
}
