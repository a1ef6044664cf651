/*
 * Displays an ad texture inside a GUI control built from an mxml node, fitted to the control's
 * bounds. The static Create factory checks the node, and the private constructor reads the slot id
 * and alignment attributes and then calls PostConfig. PostConfig looks up the matching AdSlotGui
 * in the AdSlotRegistry and takes the shared material of that slot's renderer. If the registry is
 * not ready yet, DrawDebugOutline retries PostConfig on later draws and refreshes the layout once
 * it succeeds. ComputeBounds shrinks the rect to the texture's aspect ratio, and DrawDebugOutline
 * draws the texture on repaint, reports the visible rect to the slot and can outline it.
 */
using System.Linq;
using System.Xml;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using App.Globals;
using Geometry;
using LightmapTransfer;

/// <summary>
/// An AdImage is responsible for displaying an ad, which it gets from an AdGroup.
/// Mxml Fields:
///     Required: adSlotGuiId - the AdSlotGUi mxml from which to obtain campaign info
///     Optional: maintainAspectRatio "true" or "false"
///               horizontalAlign "left" or "center" or "right"
///               verticalAlign "top" or "middle" or "bottom"
/// </summary>
public class AdImage : Control
{
    /// <summary>
    /// The Adslot gui that this is associated with via adslot gui id in the mxml.
    /// </summary>
    public AdSlotGui AdSlotGui
    {
        get;
        private set;
    }

    /// <summary>
    /// Shared by every AdImage and built lazily in GetDebugBorderStyle; the style's background is
    /// replaced on each call, so it reflects the isActive value of the most recent caller.
    /// </summary>
    private static GUIStyle mDebugBorderStyle;
    private static Texture2D mTexActive;
    private static Texture2D mTexInactive;

    /// <summary>
    /// -1 marks an image that PostConfig only logs about; an image built with the Image-parent
    /// constructor keeps the default 0 and is looked up as MxmlId 0.
    /// </summary>
    private int mAdSlotGuiId;
    private string mHorizontalAlign;
    /// <summary>
    /// PostConfig sets this on every path except its early return while the AdSlotRegistry is not
    /// ready, and that early return is what lets DrawDebugOutline retry.
    /// </summary>
    private bool mInitialized;
    private bool mMaintainAspectRatio;
    /// <summary>
    /// The slot renderer's sharedMaterial; its mainTexture drives both aspect fitting and drawing,
    /// and a null material or texture turns both off.
    /// </summary>
    private Material mMaterial;
    private string mVerticalAlign;

    /// <summary>
    /// Create image from mxml
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="node"></param>
    private AdImage(ServiceLocator parent, XmlNode node)
        : base(parent, node)
    {
        string adSlotGuiIdStr;
        GuiReader.TryGetAttribute(node, "adSlotGuiId", out adSlotGuiIdStr, string.Empty);
        GuiReader.TryGetBool(node, "maintainAspectRatio", out mMaintainAspectRatio, true);
        GuiReader.TryGetAttribute(node, "horizontalAlign", out mHorizontalAlign, "left");
        GuiReader.TryGetAttribute(node, "verticalAlign", out mVerticalAlign, "top");

        // The -1 passed here is the same value PostConfig checks for an unconfigured slot id.
        mAdSlotGuiId = Global.ParseIntOrDefault(adSlotGuiIdStr, -1, 10);

        // If the AdSlotRegistry is not ready at construction, mInitialized stays false and the
        // lookup is repeated from DrawDebugOutline.
        PostConfig();
    }
    
    /// <summary>
    /// Create image from code
    /// </summary>
    /// <param name="parent"></param>
    public AdImage(Image parent)
        : base(parent)
    {
    }

    /// <summary>
    /// The base class lays out the full rect first; when the aspect ratio is kept, only one axis is
    /// then narrowed so the texture fits without stretching, and the other axis keeps its full
    /// size.
    /// </summary>
    protected override void ComputeBounds(float width, float height)
    {
        base.ComputeBounds(width, height);

        //calculate rect differently if aspect ratio is maintained
        if (!mMaintainAspectRatio || mMaterial == null || mMaterial.mainTexture == null)
        {
            return;
        }

        float textureAspect = (float)mMaterial.mainTexture.width / (float)mMaterial.mainTexture.height;

        // Rect wider than the texture: height is kept and width shrinks. Example: bounds 400x100
        // and a 200x100 texture compare 4 against 2, so fittedWidth is 200*100/100 = 200, and
        // center align moves x right by 400/2 - 200/2 = 100.
        if (bounds.width / bounds.height > textureAspect)
        {
            float fittedWidth = mMaterial.mainTexture.width * bounds.height / mMaterial.mainTexture.height;

            //handle align values
            switch (mHorizontalAlign)
            {
                // An align value other than left, center or right matches no case and leaves the
                // bounds unchanged.
                case "left":
                    bounds.width = fittedWidth;
                    break;
                case "center":
                    bounds.x = bounds.x + bounds.width / 2f - fittedWidth / 2f;
                    bounds.width = fittedWidth;
                    break;
                case "right":
                    bounds.x = bounds.x + bounds.width - fittedWidth;
                    bounds.width = fittedWidth;
                    break;
            }
        }
        else if (bounds.width / bounds.height < textureAspect)
        {
            // Rect taller than the texture: width is kept and height shrinks to width * texHeight
            // / texWidth, placed by the vertical align in the same way. Equal aspects match
            // neither branch and keep the base bounds.
            float fittedHeight = mMaterial.mainTexture.height * bounds.width / mMaterial.mainTexture.width;

            switch (mVerticalAlign)
            {
                case "top":
                    bounds.height = fittedHeight;
                    break;
                case "middle":
                    bounds.y = bounds.y + bounds.height / 2f - fittedHeight / 2f;
                    bounds.height = fittedHeight;
                    break;
                case "bottom":
                    bounds.y = bounds.y + bounds.height - fittedHeight;
                    bounds.height = fittedHeight;
                    break;
            }
        }
    }

    /// <summary>
    /// Acts as the draw routine: besides the base outline it finishes deferred setup, draws the ad
    /// texture and, when the slot asks for it, a debug border.
    /// </summary>
    public override void DrawDebugOutline()
    {
        base.DrawDebugOutline();

        if (!mInitialized)
        {
            // The constructor's PostConfig returns early while the AdSlotRegistry is not ready;
            // once a retry here succeeds, the layout is recomputed so ComputeBounds can use the
            // newly found material.
            PostConfig();

            if (mInitialized)
            {
                RefreshLayout();
            }
        }

        if (this.AdSlotGui == null || this.AdSlotGui.AdGroup == null)
        {
            return;
        }

        // A removable group with BannerId 0 draws nothing at all, neither the texture nor the
        // debug border.
        if (this.AdSlotGui.AdGroup.Removeable)
        {
            if (this.AdSlotGui.AdGroup.BannerId == 0)
            {
                return;
            }
        }

        // Texture drawing and visible-rect tracking happen only on the Repaint event, so layout
        // and input passes do not report the rect.
        if (UnityEngine.Event.current.type.Equals(EventType.Repaint))
        {
            if (mMaterial != null && mMaterial.mainTexture != null)
            {
                this.AdSlotGui.TrackVisibleRect( this.bounds );
                Graphics.DrawTexture(bounds, mMaterial.mainTexture, mMaterial);
            }
        }

        // Unlike the texture, the debug box is issued on every event type that reaches this point;
        // red marks an active slot, blue an inactive one.
        if (!this.AdSlotGui.SkipThisAd && this.AdSlotGui.DebugDrawAdRects)
        {
            GUI.Box(bounds, string.Empty, AdImage.GetDebugBorderStyle(this.AdSlotGui.IsActive));
        }
    }

    public override string ToString()
    {
        // The text shows -1 when there is no slot or no group.
        int adGroupId = ((this.AdSlotGui != null) && (this.AdSlotGui.AdGroup != null)) ? this.AdSlotGui.AdGroup.Id : -1;
        return base.ToString() + " adGroupId " + adGroupId +
            " maintainAspectRatio " + mMaintainAspectRatio.ToString().ToLower() +
            " hAlign " + mHorizontalAlign +
            " vAlign " + mVerticalAlign;
    }

    /// <summary>
    /// Create AdImage from mxml
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="node"></param>
    /// <returns></returns>
    public static Control Create(ServiceLocator parent, XmlNode node)
    {
        //don't allow an image to be created if it doesn't have a adSlotGuiId
        bool invalid = ((node == null) || (node.Name != "mx:Image") || (node.Attributes == null) || (node.Attributes["adSlotGuiId"] == null));
        // Returning null means no AdImage is built for this node: it must be an mx:Image element
        // carrying an adSlotGuiId attribute.
        if (invalid)
        {
            return null;
        }
        return new AdImage(parent, node);
    }

    /// <summary>
    /// Helper function for drawing a debug border
    /// </summary>
    /// <returns></returns>
    private static GUIStyle GetDebugBorderStyle(bool isActive)
    {
        // The style and both border textures are created on first use and then reused by all
        // instances.
        if (mDebugBorderStyle == null)
        {
            mDebugBorderStyle = new GUIStyle();
            mDebugBorderStyle.border.right = mDebugBorderStyle.border.left = mDebugBorderStyle.border.bottom = mDebugBorderStyle.border.top = 1;
        }

        if (mTexActive == null)
        {
            mTexActive = GuiHelper.CreateTexture(Color.red);
        }

        if (mTexInactive == null)
        {
            mTexInactive = GuiHelper.CreateTexture(Color.blue);
        }

        mDebugBorderStyle.normal.background = ((isActive) ? mTexActive : mTexInactive);

        return mDebugBorderStyle;
    }

    private void PostConfig()
    {
        // An id of -1 is logged as not configured and still marks the image initialized, so it is
        // not retried; the same holds when no slot matches the id.
        if (mAdSlotGuiId != -1)
        {
            AdSlotRegistry asys = ServiceLocator.Get<AdSlotRegistry>();
            if (!asys.IsReady()) return;

            // Primary slots are searched first, and secondary slots only when no primary AdSlotGui
            // has this MxmlId; entries that are not AdSlotGui are skipped.
            this.AdSlotGui = asys.PrimarySlots.OfType<AdSlotGui>().Where(asg => asg.MxmlId == mAdSlotGuiId).FirstOrDefault() ?? asys.SecondarySlots.OfType<AdSlotGui>().Where(asg => asg.MxmlId == mAdSlotGuiId).FirstOrDefault();

            if (this.AdSlotGui != null)
            {
                if (this.AdSlotGui.gameObject.renderer != null)
                {
                    // use sharedMaterial, renderer.material would create a new unique material
                    mMaterial = this.AdSlotGui.gameObject.renderer.sharedMaterial;
                }
            }
            else
            {
                Global.LogErrorCategory(LogCat.GUI, this.GetId() + ": failed to get AdSlot with mxmlId " + mAdSlotGuiId, null);
            }
        }
        else
        {
            Global.LogErrorCategory(LogCat.GUI, this.GetId() + " not configured", null);
        }

        if (mMaterial != null && mMaterial.mainTexture != null)
        {
            // Anchors are filled from the texture's pixel size, so this happens only when a
            // material with a main texture was found.
            FillMissingAnchors(mMaterial.mainTexture.width, mMaterial.mainTexture.height);
        }

        mInitialized = true;
    }
}
