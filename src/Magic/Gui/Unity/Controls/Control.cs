/*
 * Abstract base for a tree of IMGUI controls read from XML: the constructor turns anchor
 * attributes (left or x, top or y, right, bottom, centers, width, height) into nullable fields,
 * and layout turns them into an absolute bounds rectangle placed inside the parent's. Layout
 * starts at the root through InvokeLayout, then LayoutAt runs ComputeBounds and OnPositionChanged
 * for each control on the way down the tree. Each Draw call first refreshes, at most once per
 * frame, a static list of visible interactive controls and their occlusion flags. It then lays out
 * the tree again when the screen size changed, applies the cached rotation matrix, draws the debug
 * outline and recurses into the children. Focus lives in one static field shared by all controls,
 * and arrow-key commands move it to the best-scoring control in the shared list.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using Magic.Gui.Unity.Reader;
using App.Globals;
using Configuration;
using LightmapTransfer;

namespace Magic.Gui.Unity.Controls {
    public abstract class Control : ScreenState {

        /// <summary>
        /// Shared by every instance: rebuilt by UpdateOcclusion at most once per frame from all
        /// screen states, holding visible interactive controls in traversal order;
        /// FindNearestControl searches it.
        /// </summary>
        private static List<Control> controls = new List<Control>();
        /// <summary>
        /// Frame number of the last rebuild of the shared list; -1 never equals Time.frameCount, so
        /// the first Draw always rebuilds.
        /// </summary>
        private static int controlsUpdateCheckFrame = -1;
        /// <summary>
        /// The one focused control across all trees; written by Focus, and the previous holder is
        /// unfocused when another control gains focus in SetFocus.
        /// </summary>
        private static Control m_FocusedControl;
        /// <summary>
        /// The control's own enabled flag; IsEffectivelyEnabled also requires every ancestor's flag
        /// to be true.
        /// </summary>
        private bool m_BeenEnabled = true;

        public object UserData;
        /// <summary>
        /// Used as GUI.color only while the debug outline is drawn, then the previous color is
        /// restored.
        /// </summary>
        public Color tintColor = Color.white;
        /// <summary>
        /// When true, the width value is a percentage of the parent's width (50 means half) instead
        /// of pixels.
        /// </summary>
        public bool widthIsPercent;
        public bool heightIsPercent;
        /// <summary>
        /// Set by UpdateOcclusion when a later control in the shared list overlaps this one;
        /// occluded controls are skipped by keyboard navigation.
        /// </summary>
        public bool isOccluded;
        /// <summary>
        /// Forces the root to lay out again on the next Draw even if the screen size is unchanged;
        /// ComputeBounds clears it.
        /// </summary>
        public bool needsRelayout;
        public string loadCondition;
        /// <summary>
        /// When true, AddChild copies the flag to the child and warns if the child's id doesn't
        /// start with its type name.
        /// </summary>
        public bool nameCheck;
        /// <summary>
        /// Controls with this off are ignored as occluders in UpdateOcclusion, though they can
        /// still be occluded themselves.
        /// </summary>
        public bool overlapCheck;
        /// <summary>
        /// Subtracted from the bounds origin before the overlap test in Overlaps.
        /// </summary>
        public Vector2 screenOffset;
        /// <summary>
        /// Filled by RefreshTooltip from localization under the key "&lt;root
        /// id&gt;.&lt;id&gt;.TT", empty when no entry exists.
        /// </summary>
        public string tooltipText;

        /// <summary>
        /// Children in drawing and dispatch order; each entry's parent is this control once added
        /// through AddChild.
        /// </summary>
        protected List<Control> children = new List<Control>();
        /// <summary>
        /// Frame of this control's last Draw; UpdateHoverFocus checks it so hover focus is
        /// evaluated at most once per frame.
        /// </summary>
        protected int lastDrawFrame = -1;
        /// <summary>
        /// True until the first OnPositionChanged; while true the scale ratio is 1 and
        /// ResolveConflictingAttributes supplies default left/top values.
        /// </summary>
        protected bool isFirstLayout = true;
        protected bool hasFocus;
        /// <summary>
        /// Absolute rectangle in GUI coordinates produced by ComputeBounds and adjusted by
        /// OnPositionChanged, OffsetX/Y, ExpandBounds and the Set*Value methods.
        /// </summary>
        protected Rect bounds;

        /// <summary>
        /// Anchor values per axis; null means unset. The setters leave at most two non-null anchors
        /// per axis, while the constructor stores whatever the XML gives and
        /// ResolveConflictingAttributes settles horizontal conflicts at layout time.
        /// </summary>
        private float? m_left;
        private float? m_top;
        private float? m_width;
        private float? m_height;
        private float? m_right;
        private float? m_bottom;
        private float? m_horizontalCenter;
        private float? m_verticalCenter;
        private string m_Id;
        /// <summary>
        /// Hash of m_Id; GetControlById and FindById compare this hash rather than the id string.
        /// </summary>
        private int m_hashId;
        /// <summary>
        /// Screen size used by the last layout; NeedsLayoutUpdate compares it with the current one.
        /// </summary>
        private Vector2 m_LastScreenSize;
        private bool m_Navigation;
        /// <summary>
        /// Mouse position seen by the last UpdateHoverFocus; focus is re-evaluated only when this
        /// changes.
        /// </summary>
        private Vector3 m_LastMousePosition;
        /// <summary>
        /// When true, rotation pivots on the center of bounds instead of its top-left corner.
        /// </summary>
        private bool m_centerPivotRotation;
        /// <summary>
        /// Cached product of the parent's matrix and this control's rotation (the GUI scale at the
        /// root); null means Draw rebuilds it before use.
        /// </summary>
        private Matrix4x4? rotationMatrix;
        /// <summary>
        /// Blend between fixed and proportional sizing on relayout: 0 keeps XML sizes, 1 scales
        /// them fully with the parent's size change; see ComputeBounds.
        /// </summary>
        private float scaleFactor;
        private ServiceLocator m_Controller;
        private Control m_Parent;
        /// <summary>
        /// Rotation in degrees; values set through the constructor or SetRotationAngle are folded
        /// into 0..360 for inputs above -3600.
        /// </summary>
        private float mRotation;
        /// <summary>
        /// Bounds captured only at the first layout; children divide their parent's current size by
        /// this to get the scale ratio.
        /// </summary>
        private Rect m_LastBounds;

        protected Control(ServiceLocator controllerRef, XmlNode xmlRef)
        {
            // Without an XML node the constructor stops here, leaving the state, id and every
            // anchor unset.
            if (xmlRef == null) {
                Global.AssertMessage(false, "XmlNode is null");
                return;
            }

            // The state must be set first; SetState rejects a second, different value later.
            SetState(controllerRef);

            string id;
            GuiReader.TryGetAttribute(xmlRef, "id", out id, string.Empty);
            // The id defaults to an empty string, so SetId can always hash it.
            SetId(id);

            // "x" takes precedence; "left" is read only when "x" is absent. "y" and "top" follow
            // the same rule below.
            GuiReader.TryGetNullableFloat(xmlRef, "x", out m_left, null);
            if (m_left == null)
            {
                GuiReader.TryGetNullableFloat(xmlRef, "left", out m_left, null);
            }
            GuiReader.TryGetNullableFloat(xmlRef, "y", out m_top, null);
            if (m_top == null)
            {
                GuiReader.TryGetNullableFloat(xmlRef, "top", out m_top, null);
            }
            // TryGetPercent also reports whether the value was written as a percentage, which
            // ComputeBounds reads through widthIsPercent.
            GuiReader.TryGetPercent(xmlRef, "width", out m_width, out widthIsPercent, null);
            GuiReader.TryGetPercent(xmlRef, "height", out m_height, out heightIsPercent, null);

            GuiReader.TryGetNullableFloat(xmlRef, "right", out m_right, null);
            GuiReader.TryGetNullableFloat(xmlRef, "bottom", out m_bottom, null);
            GuiReader.TryGetNullableFloat(xmlRef, "horizontalCenter", out m_horizontalCenter, null);
            GuiReader.TryGetNullableFloat(xmlRef, "verticalCenter", out m_verticalCenter, null);

            GuiReader.TryGetBool(xmlRef, "enabled", out m_BeenEnabled, true);
            GuiReader.TryGetBool(xmlRef, "visible", out isVisible, true);
            // A missing scale gives 0, so sizes and offsets stay fixed when the parent is resized.
            GuiReader.TryGetFloat(xmlRef, "scale", out scaleFactor, 0f);
            float rotation;
            GuiReader.TryGetFloat(xmlRef, "rotation", out rotation, 0f);
            GuiReader.TryGetBool(xmlRef, "nameCheck", out nameCheck, true);
            GuiReader.TryGetBool(xmlRef, "overlapCheck", out overlapCheck, true);
            GuiReader.TryGetBool(xmlRef, "navigation", out m_Navigation, true);
            GuiReader.TryGetAttribute(xmlRef, "loadCondition", out loadCondition, string.Empty);
            // Folds the angle into 0..360; for example -90 becomes (3510 % 360) = 270.
            SetAngle((rotation + 3600f) % 360f);
        }

        /// <summary>
        /// Copy constructor that Clone calls through reflection; copies each field returned by
        /// Global.GetAllDeclaredFields from the source onto this instance.
        /// </summary>
        protected Control(Control controlRef)
        {
            foreach (System.Reflection.FieldInfo fieldInfo in Global.GetAllDeclaredFields(this.GetType()))
            {
                object val = fieldInfo.GetValue(controlRef);
                // GUIStyle values get a new instance so the copy can change its style without
                // affecting the source; other reference values are assigned as they are.
                if (val != null && val is GUIStyle)
                {
                    fieldInfo.SetValue(this, new GUIStyle((GUIStyle)val));
                }
                else
                {
                    fieldInfo.SetValue(this, fieldInfo.GetValue(controlRef));
                }
            }
            // The copied children list is replaced so the copy starts empty; Clone adds cloned
            // children itself.
            children = new List<Control>();
        }

        public float? GetBottom()
        {
            return m_bottom;
        }

        /// <summary>
        /// Keeps at most two vertical anchors: with height set, bottom+height survive; else with
        /// top set, bottom+top; else bottom+verticalCenter. For example top 10 and height 50, then
        /// SetBottom(20): top is cleared, leaving bottom 20 and height 50. Setting null only clears
        /// bottom.
        /// </summary>
        public void SetBottom(float? value)
        {
            m_bottom = value;
            if (m_bottom != null)
            {
                if (m_height != null)
                {
                    m_verticalCenter = m_top = null;
                }
                else if (m_top != null)
                {
                    m_height = m_verticalCenter = null;
                }
                else if (m_verticalCenter != null)
                {
                    m_height = m_top = null;
                }
            }
        }

        public List<Control> GetChildren()
        {
            return children;
        }

        public bool IsEffectivelyEnabled()
        {
            // Walks up the parent chain, so disabling any ancestor disables the whole subtree.
            return m_BeenEnabled && (GetParent() == null || GetParent().IsEffectivelyEnabled());
        }

        public void SetEnabled(bool enabled)
        {
            m_BeenEnabled = enabled;
        }

        public string GetQualifiedId()
        {
            // Root id and own id joined by a dot; on the root itself the id appears twice.
            // RefreshTooltip builds its localization key from this.
            return GetRoot().m_Id + "." + m_Id;
        }

        public float? GetHeight()
        {
            return m_height;
        }

        /// <summary>
        /// Same pruning as SetBottom, with priority top, then verticalCenter, then bottom as the
        /// partner kept with height.
        /// </summary>
        public void SetHeight(float? value)
        {
            m_height = value;
            if (m_height != null)
            {
                if (m_top != null)
                {
                    m_verticalCenter = m_bottom = null;
                }
                else if (m_verticalCenter != null)
                {
                    m_top = m_bottom = null;
                }
                else if (m_bottom != null)
                {
                    m_verticalCenter = m_top = null;
                }
            }
        }

        public float? GetHorizontalCenter()
        {
            return m_horizontalCenter;
        }

        /// <summary>
        /// Keeps width, else left, else right as the partner of horizontalCenter and clears the
        /// others.
        /// </summary>
        public void SetHorizontalCenter(float? value)
        {
            m_horizontalCenter = value;
            if (m_horizontalCenter != null)
            {
                if (m_width != null)
                {
                    m_left = m_right = null;
                }
                else if (m_left != null)
                {
                    m_width = m_right = null;
                }
                else if (m_right != null)
                {
                    m_left = m_width = null;
                }
            }
        }

        public string GetId()
        {
            return m_Id;
        }

        public void SetId(string name)
        {
            m_Id = name;
            // The name must not be null, since GetHashCode is called on it.
            m_hashId = m_Id.GetHashCode();
        }

        public bool HasFocus()
        {
            return hasFocus;
        }

        /// <summary>
        /// Acts only on a change. Gaining focus unfocuses the previous holder and then records this
        /// control as the shared focused one; losing focus only clears the local flag, leaving the
        /// shared field pointing here.
        /// </summary>
        public void SetFocus(bool inFocus)
        {
            if (hasFocus != inFocus) {
                hasFocus = inFocus;
                if (hasFocus)
                {
                    if (m_FocusedControl != null && m_FocusedControl != this)
                    {
                        m_FocusedControl.Unfocus();
                    }
                    Focus();
                }
            }
        }

        public float? GetLeft()
        {
            return m_left;
        }

        /// <summary>
        /// Keeps width, else horizontalCenter, else right as the partner of left.
        /// </summary>
        public void SetLeft(float? value)
        {
            m_left = value;
            if (m_left != null)
            {
                if (m_width != null)
                {
                    m_horizontalCenter = m_right = null;
                }
                else if (m_horizontalCenter != null)
                {
                    m_width = m_right = null;
                }
                else if (m_right != null)
                {
                    m_horizontalCenter = m_width = null;
                }
            }
        }

        public bool IsNavigableFlag()
        {
            return m_Navigation;
        }

        public Control GetParent()
        {
            return m_Parent;
        }

        /// <summary>
        /// Changed only through OnAddedToParent, RemoveFromParent and Clone, so the parent and the
        /// children list stay consistent.
        /// </summary>
        private void SetParent(Control parent)
        {
            m_Parent = parent;
        }

        public Rect GetBounds()
        {
            return bounds;
        }

        public float? GetRight()
        {
            return m_right;
        }

        /// <summary>
        /// Keeps width, else left, else horizontalCenter as the partner of right.
        /// </summary>
        public void SetRight(float? value)
        {
            m_right = value;
            if (m_right != null)
            {
                if (m_width != null)
                {
                    m_left = m_horizontalCenter = null;
                }
                else if (m_left != null)
                {
                    m_width = m_horizontalCenter = null;
                }
                else if (m_horizontalCenter != null)
                {
                    m_left = m_width = null;
                }
            }
        }

        public Control GetRoot()
        {
            // Recurses up the parent chain; a control without a parent is its own root.
            return GetParent() != null ? GetParent().GetRoot() : this;
        }

        public float GetRotation()
        {
            return mRotation;
        }

        /// <summary>
        /// Stores the angle as given; SetRotationAngle normalizes it and resets the cached
        /// matrices.
        /// </summary>
        private void SetAngle(float value)
        {
            mRotation = value;
        }

        public ServiceLocator GetState()
        {
            return m_Controller;
        }

        public void SetState(ServiceLocator value)
        {
            // The first assignment, or repeating the same state, is accepted; any other value
            // fails.
            if (m_Controller == null || m_Controller == value) {
                m_Controller = value;
            } else {
                Global.Fail("Control.SetState: state already set");
            }
        }

        public float? GetTop()
        {
            return m_top;
        }

        /// <summary>
        /// Keeps height, else verticalCenter, else bottom as the partner of top.
        /// </summary>
        public void SetTop(float? value)
        {
            m_top = value;
            if (m_top != null)
            {
                if (m_height != null)
                {
                    m_verticalCenter = m_bottom = null;
                }
                else if (m_verticalCenter != null)
                {
                    m_height = m_bottom = null;
                }
                else if (m_bottom != null)
                {
                    m_verticalCenter = m_height = null;
                }
            }
        }

        public float? GetVerticalCenter()
        {
            return m_verticalCenter;
        }

        /// <summary>
        /// Keeps height, else top, else bottom as the partner of verticalCenter.
        /// </summary>
        public void SetVerticalCenter(float? value)
        {
            m_verticalCenter = value;
            if (m_verticalCenter != null)
            {
                if (m_height != null)
                {
                    m_top = m_bottom = null;
                }
                else if (m_top != null)
                {
                    m_height = m_bottom = null;
                }
                else if (m_bottom != null)
                {
                    m_top = m_height = null;
                }
            }
        }

        public bool IsVisibleInHierarchy()
        {
            // Hidden if this control or any ancestor has isVisible false.
            bool visibility = isVisible;
            if (GetParent() != null)
            {
                visibility &= GetParent().IsVisibleInHierarchy();
            }
            return visibility;
        }

        public float? GetWidth()
        {
            return m_width;
        }

        /// <summary>
        /// Keeps left, else horizontalCenter, else right as the partner of width.
        /// </summary>
        public void SetWidth(float? value)
        {
            m_width = value;
            if (m_width != null)
            {
                if (m_left != null)
                {
                    m_horizontalCenter = m_right = null;
                }
                else if (m_horizontalCenter != null)
                {
                    m_left = m_right = null;
                }
                else if (m_right != null)
                {
                    m_horizontalCenter = m_left = null;
                }
            }
        }

        public Rect GetLastBounds()
        {
            return m_LastBounds;
        }

        private void SetLastBounds(Rect rect)
        {
            m_LastBounds = rect;
        }

        protected virtual bool CanDrawDebugBox()
        {
            return true;
        }

        /// <summary>
        /// Binds named controls to the state object: for each non-root control with an id, a public
        /// field of the same name on the state's type receives the control, unless that field
        /// already holds a value, which is logged as a duplicate. Then recurses into the children.
        /// </summary>
        public override void PropagateState(ServiceLocator state)
        {
            if (GetState() != state)
            {
                Global.LogErrorMessage(GetState() + " != " + state, null);
            }
            // The root is skipped because it has no parent, so only its descendants are bound.
            if (!string.IsNullOrEmpty(m_Id) && GetParent() != null)
            {
                System.Reflection.FieldInfo fieldInfo = GetState().GetType().GetField(m_Id);
                if (fieldInfo != null)
                {
                    if (fieldInfo.GetValue(GetState()) != null)
                    {
                        Global.LogErrorCategory(LogCat.GUI, GetState().GetType().Name + ": " + m_Id + " specified multiple times!", null);
                    }
                    else
                    {
                        fieldInfo.SetValue(GetState(), this);
                    }
                }
            }
            foreach (Control control in children)
            {
                control.PropagateState(state);
            }
        }

        public string GetControlId()
        {
            return GetId();
        }

        ///------------------------------------------
        ///Methods (public / proctected )
        ///------------------------------------------
        public override void Draw()
        {
            // Runs before the visibility check so the shared list and occlusion flags are
            // refreshed even when this control is hidden; the frame guard inside limits the work
            // to the first control drawn each frame.
            UpdateOcclusion();
            if (!isVisible || Global.HideGui)
            {
                return;
            }
            UpdateHoverFocus();
            // Layout is always redone from the root. Copying this control's flag to the root makes
            // InvokeLayout proceed even when the root's recorded screen size is already current.
            if (needsRelayout || NeedsLayoutUpdate())
            {
                Global.LogCategoryMessage(LogCat.GUI, string.Format("Relayout to {0}x{1}", ActionQueue.GetScreenWidth(), DisplayInfo.GetScreenHeight()), null);
                GetRoot().needsRelayout = needsRelayout;
                GetRoot().InvokeLayout();
            }

            // The matrix is rebuilt lazily after ResetRotationMatrix; parents draw before their
            // children, so a parent's matrix exists when the child multiplies by it.
            if (rotationMatrix == null)
            {
                CalculateRotationMatrix();
            }

            if (rotationMatrix != null)
            {
                GUI.matrix = rotationMatrix.Value;
            }

            // Disables IMGUI input while the state is transitioning or the control is disabled,
            // and switches it back on before the children so each child decides for itself.
            GUI.enabled = !GetState().IsTransitioning() && IsEffectivelyEnabled();

            Color backup_original_color = GUI.color;
            GUI.color = tintColor;
            DrawDebugOutline();
            GUI.color = backup_original_color;
            GUI.enabled = true;

            // Children are drawn after this control's outline, so they appear on top of it.
            foreach (Control control in children)
            {
                control.Draw();
            }
            // Recorded after the children so UpdateHoverFocus skips any further Draw of this
            // control in the same frame.
            lastDrawFrame = Time.frameCount;
            AfterDraw();
        }

        /// <summary>
        /// Depth-first, parent before children; the first handler that sets skipDefaultHandler
        /// stops the walk for the whole tree.
        /// </summary>
        public override void DispatchEvent(object evt, ref bool skipDefaultHandler)
        {
            HandleInput(evt, ref skipDefaultHandler);
            if (skipDefaultHandler)
            {
                return;
            }

            foreach (Control control in children)
            {
                control.DispatchEvent(evt, ref skipDefaultHandler);
                if (skipDefaultHandler)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Lays out the whole tree at the current screen size. Called on a child it logs and
        /// forwards to the root; it returns early when nothing changed.
        /// </summary>
        public override void InvokeLayout()     {
            if (GetParent() != null) {
                Global.LogErrorMessage("InvokeLayout should only be called on Root control", null);
                GetRoot().InvokeLayout();
                return;
            }

            if ( ! needsRelayout && !NeedsLayoutUpdate())
            {
                return;
            }

            // Clears every cached matrix in the tree so Draw rebuilds them from the new bounds.
            ResetRotationMatrix();

            // On the first layout, a root with both width and height is first laid out at that
            // design size, which records first-layout bounds for every control. The screen-size
            // pass below then scales against them: design width 1024, screen 2048 and scale 1 give
            // ratio 2, so a 100-pixel width becomes 200.
            if (isFirstLayout)
            {
                float? vw = GetWidth();
                if (vw != null)
                {
                    float? vh = GetHeight();
                    if (vh != null)
                    {
                        this.LayoutAt((int)GetWidth().Value, (int)GetHeight().Value, false);
                    }
                }
            }

            //We call anyway our own layout
            this.LayoutAt(ActionQueue.GetScreenWidth(), DisplayInfo.GetScreenHeight(), false);
            // Notifies subscribers of LayoutChanged after the full pass, if any are attached.
            if (LayoutChanged != null)
            {
                LayoutChanged();
            }
        }

        /// <summary>
        /// Lists only the anchors that are set, with a "%" mark for percentage sizes, e.g. "Button:
        /// id ButtonOk left 10 width 50% enabled true visible true scale 0".
        /// </summary>
        public override string ToString() {
            return new System.Text.StringBuilder()
                .Append(GetType().Name).Append(':')
                .Append(m_Id != string.Empty ? " id " + m_Id : string.Empty)
                .Append(GetLeft() != null ? " left " + GetLeft() : string.Empty)
                .Append(GetRight() != null ? " right " + GetRight() : string.Empty)
                .Append(GetTop() != null ? " top " + GetTop() : string.Empty)
                .Append(GetBottom() != null ? " bottom " + GetBottom() : string.Empty)
                .Append(GetHorizontalCenter() != null ? " hCenter " + GetHorizontalCenter() : string.Empty)
                .Append(GetVerticalCenter() != null ? " vCenter " + GetVerticalCenter() : string.Empty)
                .Append(GetWidth() != null ? " width " + GetWidth() + (widthIsPercent ? "%" : string.Empty) : string.Empty)
                .Append(GetHeight() != null ? " height " + GetHeight() + (heightIsPercent  ? "%" : string.Empty) : string.Empty)
                .Append(" enabled ").Append(IsEffectivelyEnabled().ToString().ToLower())
                .Append(" visible ").Append(isVisible.ToString().ToLower())
                .Append(" scale ").Append((float)scaleFactor).ToString();
        }

        /// <summary>
        /// Null children are ignored. The child inherits nameCheck before the naming test, so id
        /// "ButtonOk" on a Button passes while "OkButton" logs a warning.
        /// </summary>
        public virtual void AddChild(Control child) {
            if (child == null) return;
            child.nameCheck = nameCheck;
            if (nameCheck &&
                !string.IsNullOrEmpty(child.m_Id) &&
                !child.m_Id.StartsWith(child.GetType().Name)) {
                Global.LogWarning(string.Format("Control with ill named id '{0}' found (type of control is '{1}')", child.m_Id, child.GetType().Name), null);
            }

            // A child that already has a parent is rejected and logged, so a control never sits in
            // two children lists; call RemoveFromParent first.
            if (child.GetParent() != null) {
                Global.LogErrorMessage("new child already has a parent. child: " + child.m_Id + " parent: " + child.GetParent().m_Id + " new parent: " + m_Id, null);
                return;
            }

            children.Add(child);
            // OnAddedToParent sets the parent link and refreshes the tooltip, which depends on the
            // root id.
            child.OnAddedToParent(this);
        }

        /// <summary>
        /// Moves this control and its whole subtree horizontally by x pixels. Only bounds change,
        /// so the next layout pass places them again from their anchors.
        /// </summary>
        public virtual void OffsetX(float x) {
            if (x == 0f)
            {
                return;
            }
            bounds.x+=x;

            // A rotated control's pivot moved with its bounds, so its matrix is rebuilt.
            if (GetRotation() != 0f)
            {
                CalculateRotationMatrix();
            }

            foreach (Control control in GetChildren())
            {
                control.OffsetX(x);
            }
        }

        /// <summary>
        /// Vertical counterpart of OffsetX: moves bounds and the subtree by y and rebuilds matrices
        /// of rotated controls.
        /// </summary>
        public virtual void OffsetY(float y)
        {
            if (y == 0f) {
                return;
            }
            bounds.y+=y;

            if (GetRotation() != 0f)
            {
                CalculateRotationMatrix();
            }
            foreach (Control control in GetChildren())
            {
                control.OffsetY(y);
            }
        }

        /// <summary>
        /// Lower scores are closer. Offsets are fractions of the screen size, and candidates not
        /// lying in the key's direction keep float.MaxValue. Up/down use the squared distance;
        /// left/right use the horizontal gap plus ten times the vertical gap. On a 1000x500 screen
        /// with the reference at (100,100) and a candidate at (300,150): x=0.2, y=0.1, so Right
        /// scores 1.2 and Down scores 0.05.
        /// </summary>
        protected float ComputeNavigationScore(Control refControl, Control comparaisonControl, KeyCode keyDirection)
        {
            if (refControl == null || comparaisonControl == null)
            {
                return 0;
            }
            float controlDist = float.MaxValue;
            float verticalOffset = 10.0f;
            float screenWidth = DisplayInfo.GetScreenWidth();
            float screenHeight = DisplayInfo.GetScreenHeight();
            float xDistance = comparaisonControl.GetBounds().x / screenWidth - refControl.GetBounds().x / screenWidth;
            float yDistance = comparaisonControl.GetBounds().y / screenHeight - refControl.GetBounds().y / screenHeight;
            switch (keyDirection)
            {
                case KeyCode.UpArrow:
                    if (yDistance < 0)
                    {
                        controlDist = xDistance * xDistance + yDistance * yDistance;
                    }
                    break;
                case KeyCode.DownArrow:
                    if (yDistance > 0)
                    {
                        controlDist = xDistance * xDistance + yDistance * yDistance;
                    }
                    break;
                case KeyCode.LeftArrow:
                    if (xDistance < 0)
                    {
                        controlDist = -xDistance + Mathf.Abs(yDistance) * verticalOffset;
                    }
                    break;
                case KeyCode.RightArrow:
                    if (xDistance > 0)
                    {
                        controlDist = xDistance + Mathf.Abs(yDistance) * verticalOffset;
                    }
                    break;
            }
            return controlDist;
        }

        /// <summary>
        /// Only Button, RadioButton, TextInput or Slider instances with navigation enabled can
        /// receive hover or keyboard focus.
        /// </summary>
        public bool IsFocusable()
        {
            return IsInteractiveControl() && IsNavigableFlag();
        }

        /// <summary>
        /// Settles horizontal conflicts in a fixed order: left beats horizontalCenter,
        /// horizontalCenter beats right, left+right beat width, and right is dropped when left or
        /// horizontalCenter is paired with width. Vertical anchors are only given defaults here.
        /// </summary>
        protected virtual void ResolveConflictingAttributes()
        {
            if (m_left != null && m_horizontalCenter != null)
            {
                Global.LogCategoryMessage(LogCat.GUI, "ignoring attribute 'horizontalCenter' as 'left' is set for '" + m_Id + "'", null);
                m_horizontalCenter = null;
            }
            if (m_horizontalCenter != null && m_right != null)
            {
                Global.LogCategoryMessage(LogCat.GUI, "ignoring attribute 'right' as 'horizontalCenter' is set for '" + m_Id + "'", null);
                m_right = null;
            }
            if (m_width != null && m_left != null && m_right != null)
            {
                Global.LogCategoryMessage(LogCat.GUI, "ignoring attribute 'width' as 'left and 'right' are set for '" + m_Id + "'", null);
                m_width = null;
            }
            if (m_right != null)
            {
                if (m_left != null && m_width != null)
                {
                    Global.LogCategoryMessage(LogCat.GUI, "ignoring attribute 'right' as 'left' and 'width' are set for '" + m_Id + "'", null);
                    m_right = null;
                }
                if (m_horizontalCenter != null && m_width != null)
                {
                    Global.LogCategoryMessage(LogCat.GUI, "ignoring attribute 'right' as 'horizontalCenter' and 'width' are set for '" + m_Id + "'", null);
                    m_right = null;
                }
            }
            // On the first layout a missing left becomes 0 unless width is paired with right or
            // horizontalCenter. With only right=10, left becomes 0 and ComputeBounds stretches the
            // control from 0 to 10 pixels short of the parent's right edge; with only width, the
            // control sits at the parent's left edge. Top works the same way.
            if (isFirstLayout)
            {
                if (m_left == null && ((m_width == null || (m_right == null && m_horizontalCenter == null))))
                {
                    m_left = 0;
                }

                if (m_top == null && ((m_height == null || (m_bottom == null && m_verticalCenter == null))))
                {
                    m_top = 0;
                }
            }
        }

        /// <summary>
        /// Creates a copy through the runtime type's constructor that takes a Control;
        /// Activator.CreateInstance with arguments looks only at public constructors, so each
        /// concrete subclass needs a public one.
        /// </summary>
        public Control Clone(bool withChildren)     {
            Control control = Activator.CreateInstance(GetType(), new object[] { this }) as Control;
            if (control != null) {
                // The copied parent link is cleared so the clone is a free root and AddChild will
                // accept it.
                control.SetParent(null);
            }

            // Children are cloned recursively and attached through AddChild, so each cloned
            // subtree gets its own parent links.
            if (withChildren && control != null) {
                foreach (Control childControlRef in children) {
                    control.AddChild(childControlRef.Clone(true));
                }
            }
            return control;
        }

        /// <summary>
        /// Removes this control from its parent's children list and clears the link; a control
        /// without a parent is left unchanged.
        /// </summary>
        public void RemoveFromParent()
        {
            if (GetParent() != null)
            {
                GetParent().GetChildren().Remove(this);
                SetParent(null);
            }
        }

        /// <summary>
        /// Grows bounds so negative pivotTopLeft components extend it left/up and positive
        /// pivotBottomRight components extend its size. With bounds (10,10,50,20), topLeft (-5,0)
        /// and bottomRight (0,8), the result is (5,10,55,28). A control whose id equals fromId
        /// stops the growth.
        /// </summary>
        protected void ExpandBounds(Vector2 pivotTopLeft, Vector2 pivotBottomRight, bool callParent = true, string fromId = "") {
            if (!string.IsNullOrEmpty(fromId) && m_Id.Equals(fromId))
                return;

            Rect newcontrolRect = new Rect(bounds);

            newcontrolRect.x = Mathf.Min(newcontrolRect.x, newcontrolRect.x + pivotTopLeft.x);
            newcontrolRect.y = Mathf.Min(newcontrolRect.y, newcontrolRect.y + pivotTopLeft.y);
            newcontrolRect.width += bounds.x - newcontrolRect.x;
            newcontrolRect.height += bounds.y - newcontrolRect.y;
            newcontrolRect.width = Mathf.Max(newcontrolRect.width, newcontrolRect.width + pivotBottomRight.x);
            newcontrolRect.height = Mathf.Max(newcontrolRect.height, newcontrolRect.height + pivotBottomRight.y);

            if (bounds != newcontrolRect) {
                bounds = newcontrolRect;
                // Growth climbs only while the parent is not the root; after the parent grows, its
                // other children are laid out again with callChildren true, so ShouldSkipLayout
                // can exclude them.
                if (callParent) {
                    if (GetParent() != null) {
                        if (GetParent().GetParent() != null)
                        {
                            GetParent().ExpandBounds(pivotTopLeft, pivotBottomRight, callParent, fromId);
                            foreach (Control control in GetParent().GetChildren())
                            {
                                if (control == this)
                                    continue;
                                control.LayoutAt(ActionQueue.GetScreenWidth(), DisplayInfo.GetScreenHeight(), true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans the shared list for the lowest score from refControl. The focused control and
        /// hidden, disabled, stateless, transitioning, occluded or non-navigable controls are
        /// skipped. Ties keep the earlier entry, and a candidate scoring float.MaxValue never beats
        /// the starting value, so null means no control lies in that direction.
        /// </summary>
        protected Control FindNearestControl(KeyCode keyDirection, Control refControl)
        {
            Control neighborControl = null;
            float controlDistanceRef = float.MaxValue;

            foreach (Control tmControl in controls)// go through our other elements
            {
                // skip unusable controls (non active/visible/disabled)
                if (tmControl == m_FocusedControl || !tmControl.isVisible || !tmControl.IsEffectivelyEnabled() || tmControl.GetState() == null || tmControl.GetState().IsTransitioning() || tmControl.isOccluded || !tmControl.IsNavigableFlag())
                    continue;
                float d = ComputeNavigationScore(refControl, tmControl, keyDirection);
                if (d < controlDistanceRef)
                {
                    controlDistanceRef = d;
                    neighborControl = tmControl;
                }
            }
            return neighborControl;
        }

        /// <summary>
        /// Lays out this control and its subtree at the current screen size without going through
        /// the root.
        /// </summary>
        public void RefreshLayout()
        {
            LayoutAt(ActionQueue.GetScreenWidth(), DisplayInfo.GetScreenHeight(), false);
        }

        ///<summary>
        /// This function will search into our whole sepcified control tree to find if they are control which match the TType mask
        /// then it create a typed list with them.
        /// </summary>
        public LinkedList<TType> GetAllControlsByType<TType>()
            where TType : Control
        {
            // Collects matching controls in depth-first order, parent before children, starting
            // with this control.
            LinkedList<TType> linkedType = new LinkedList<TType>();
            GetAllControlsByType(this, linkedType);
            return linkedType;
        }

        public Vector2 GetCenter()
        {
            return new Vector2(bounds.x + bounds.width * 0.5f,
                bounds.y + bounds.height * 0.5f);
        }

        ///<summary>
        ///this function will search into the whole control tree to find the specifed control type by the m_Id id.
        ///if it fails, then it returns null.
        ///</summary>
        public override TType GetControlById<TType>(string id)
        {
            // Hashes the id and searches this subtree depth-first, this control first. A control
            // with the right id but the wrong type is passed over and the search continues into
            // its children.
            return GetControlById<TType>(id.GetHashCode());
        }

        /// <summary>
        /// Returns a copy of the style. A focused control shows its hover look in the normal state;
        /// an unfocused one shows its normal look even when hovered, so only focus highlights it.
        /// When the style check fails, the original style comes back unchanged.
        /// </summary>
        protected internal GUIStyle ApplyFocusStyle(GUIStyle style) {
            if (!GuiHelper.AssertGUIStyleCat()) {
                return style;
            }
            if (HasFocus())
            {
                GUIStyle focusStyle = new GUIStyle(style);
                focusStyle.normal = focusStyle.hover;
                return focusStyle;
            }
            GUIStyle unfocusedStyle = new GUIStyle(style);
            unfocusedStyle.hover = unfocusedStyle.normal;
            return unfocusedStyle;
        }

        /// <summary>
        /// Reads the first touch on iOS and Android (staying (-1,-1) without one) and the mouse
        /// elsewhere. Then converts to GUI space: x is divided by the GUI scale, matching the
        /// horizontal-only scale matrix at the root, and y is flipped from a bottom-left to a
        /// top-left origin.
        /// </summary>
        public static Vector2 GetCursorPosition(){
            Vector2 pos = new Vector2(-1.0f, -1.0f);
            // Check if we are running on iOS or Android
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) {
                if (ActionQueue.GetTouches().Length > 0) {
                    pos = ActionQueue.GetTouches() [0].position;
                }
            } else {
                pos = ActionQueue.GetMousePosition();
            }
            pos.x = pos.x / ActionQueue.GetGuiScale();
            pos.y = DisplayInfo.GetScreenHeight() - pos.y;
            return pos;
        }

        public Control FindById(string name) {
            // Searches only ancestors, nearest first, and returns the first whose id hash matches;
            // it returns null on the root or when no ancestor matches.
            return GetParent() != null ? GetControlFromParent(name.GetHashCode()) : null;
        }

        /// <summary>
        /// Checks direct children only, not deeper descendants.
        /// </summary>
        public bool HasChild(Control child) {
            foreach (Control control in children) {
                if (control == child) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Axis-aligned rectangle test on both bounds shifted by their screenOffset; rotation is
        /// ignored, and rectangles that only touch at an edge don't count because the comparisons
        /// use &gt;=.
        /// </summary>
        protected bool Overlaps(Control controlOverlapping) {
            Vector2 topLeftPivot = new Vector2(bounds.x, bounds.y) - screenOffset;
            Vector2 overlappingControlTopLeftPivot = new Vector2(controlOverlapping.GetBounds().x, controlOverlapping.GetBounds().y) - controlOverlapping.screenOffset;
            float selfLeft = topLeftPivot.x;
            float selfRight = topLeftPivot.x + bounds.width;
            float selfTop = topLeftPivot.y;
            float selfBottom = topLeftPivot.y + bounds.height;
            float overlappingLeft = overlappingControlTopLeftPivot.x;
            float overlappingRight = overlappingControlTopLeftPivot.x + controlOverlapping.GetBounds().width;
            float overlappingTop = overlappingControlTopLeftPivot.y;
            float overlappingBottom = overlappingControlTopLeftPivot.y + controlOverlapping.GetBounds().height;

            bool notInCollisionBox = selfLeft >= overlappingRight
                || overlappingLeft >= selfRight
                || selfTop >= overlappingBottom
                || overlappingTop >= selfBottom;

            return !notInCollisionBox;
        }

        /// <summary>
        /// With callChildren true, ShouldSkipLayout can veto this control and the flag is passed on
        /// to the children; with false the whole subtree is laid out.
        /// </summary>
        protected void LayoutAt(int vw, int vh, bool callChildren = false) {
            if (callChildren && ShouldSkipLayout())
                return;

            ComputeBounds((float)vw, (float)vh);
            OnPositionChanged(vw, vh, callChildren);
        }

        public bool IsInteractiveControl()     {
            return this is Button || this is RadioButton || this is TextInput || this is Slider;
        }

        protected virtual bool ShouldSkipLayout()
        {
            return false;
        }

        /// <summary>
        /// Turns anchors into bounds. The root fills the viewport. A child uses scale ratio 1 on
        /// its first layout; later the ratio is scaleFactor * parentWidth / parentFirstWidth + (1 -
        /// scaleFactor), so a parent growing from 800 to 1000 with scaleFactor 0.5 gives 1.125,
        /// applied to offsets and sizes alike.
        /// </summary>
        protected virtual void ComputeBounds(float vw, float vh) {
            // Cleared first so the root's relayout request is satisfied once this pass has run.
            needsRelayout = false;
            ResolveConflictingAttributes();

            Control parent = GetParent();
            if (parent == null) // root node
            {
                bounds = new Rect(0, 0, vw, vh);
                return;
            }

            //horizontal
            float scaleRatioWidth = !isFirstLayout ? scaleFactor * parent.GetBounds().width / parent.GetLastBounds().width + (1f - scaleFactor) : 1.0f;

            float ctrlWidth;
            float parentToCtrlLeftOffset;
            float ctrlToParentRightOffset;
            float horizontalShiftOffset;
            if (GetWidth() != null)
            {
                ctrlWidth = GetWidth().Value * scaleRatioWidth;
                if (GetLeft() != null)
                {
                    parentToCtrlLeftOffset = GetLeft().Value * scaleRatioWidth;
                    bounds.x = parent.bounds.x + parentToCtrlLeftOffset;
                    // Percentage widths are clipped so the control ends at the parent's right
                    // edge: parent 400, width 50%, left 300 gives 200, clipped to 100.
                    if (widthIsPercent)
                    {
                        bounds.width = parent.bounds.width * ctrlWidth / 100;
                        if (bounds.width + parentToCtrlLeftOffset > parent.bounds.width)
                        {
                            bounds.width = parent.bounds.width - parentToCtrlLeftOffset;
                        }
                    }
                    else
                    {
                        bounds.width = ctrlWidth;
                    }
                }
                else if (GetRight() != null)
                {
                    ctrlToParentRightOffset = GetRight().Value * scaleRatioWidth;
                    if (widthIsPercent)
                    {
                        bounds.width = parent.bounds.width * ctrlWidth / 100;
                        if (bounds.width + ctrlToParentRightOffset > parent.bounds.width)
                        {
                            bounds.width = parent.bounds.width - ctrlToParentRightOffset;
                        }
                    }
                    else
                    {
                        bounds.width = ctrlWidth;
                    }
                    // Placed from the parent's right edge: parent x 0, width 400, right 20 and
                    // width 100 give x = 280.
                    bounds.x = parent.bounds.x + parent.bounds.width - ctrlToParentRightOffset - bounds.width;
                }
                else if (GetHorizontalCenter() != null)
                {
                    horizontalShiftOffset = GetHorizontalCenter().Value * scaleRatioWidth;
                    bounds.width = widthIsPercent ? (parent.bounds.width * ctrlWidth / 100) : ctrlWidth;
                    // Centered and then shifted: parent x 0, width 400, width 100 and
                    // horizontalCenter 20 give x = 0 + 200 - 50 + 20 = 170.
                    bounds.x = parent.bounds.x + (parent.bounds.width / 2) - (bounds.width / 2) + horizontalShiftOffset;
                    // Only percentage widths are clipped: overflow past the right edge shrinks the
                    // width while x stays put; overflow past the left edge shrinks it and pins x
                    // to the parent's left.
                    if (widthIsPercent)
                    {
                        float testRightLimit = parent.bounds.width / 2f + bounds.width / 2f + horizontalShiftOffset;
                        float testLeftLimit = parent.bounds.width / 2f - bounds.width / 2 + horizontalShiftOffset;
                        if (testRightLimit > parent.bounds.width)
                        {
                            bounds.width -= testRightLimit - parent.bounds.width;
                        }
                        else if (testLeftLimit < 0)
                        {
                            bounds.width += testLeftLimit;
                            bounds.x = parent.bounds.x;
                        }
                    }
                }
                else
                {
                    // The horizontal part of bounds keeps its previous values in this case and in
                    // the final else below.
                    Global.LogErrorCategory(LogCat.GUI, m_Id + ": 'left', 'right' or 'horizontalCenter' has to be set if 'width' is used", null);
                }
            }
            else if (GetRight() != null && GetLeft() != null)
            {
                bounds.x = (parent.bounds.x + this.GetLeft().Value * scaleRatioWidth);
                bounds.width = parent.bounds.width - GetRight().Value * scaleRatioWidth - this.GetLeft().Value * scaleRatioWidth;
            }
            else
            {
                Global.LogErrorCategory(LogCat.GUI, m_Id + ": failed to do horizontal layouting", null);
            }

            //vertical
            float scaleRatioHeight = !isFirstLayout ? scaleFactor * parent.GetBounds().height / parent.GetLastBounds().height + (1f - scaleFactor) : 1f;
            float ownControlHeight;
            float parentToCtrlTopOffset;
            float ctrlToParentBottomOffset;
            float verticalShiftOffset;

            if (GetHeight() != null)
            {
                ownControlHeight = GetHeight().Value * scaleRatioHeight;
                if (GetTop() != null)
                {
                    parentToCtrlTopOffset = GetTop().Value * scaleRatioHeight;
                    bounds.y = parent.bounds.y + parentToCtrlTopOffset;
                    if (heightIsPercent)
                    {
                        bounds.height = parent.bounds.height * ownControlHeight / 100;
                        if (bounds.height + parentToCtrlTopOffset > parent.bounds.height)
                        {
                            bounds.height = parent.bounds.height - parentToCtrlTopOffset;
                        }
                    }
                    else
                    {
                        bounds.height = ownControlHeight;
                    }

                }
                else if (GetBottom() != null)
                {
                    ctrlToParentBottomOffset = GetBottom().Value * scaleRatioHeight;
                    if (heightIsPercent)
                    {
                        bounds.height = parent.bounds.height * ownControlHeight / 100;
                        if (bounds.height + ctrlToParentBottomOffset > parent.bounds.height)
                        {
                            bounds.height = parent.bounds.height - ctrlToParentBottomOffset;
                        }
                    }
                    else
                    {
                        bounds.height = ownControlHeight;
                    }
                    bounds.y = parent.bounds.y + parent.bounds.height - ctrlToParentBottomOffset - bounds.height;
                }
                else if (GetVerticalCenter() != null)
                {
                    verticalShiftOffset = GetVerticalCenter().Value * scaleRatioHeight;
                    bounds.height = heightIsPercent ? (parent.bounds.height * ownControlHeight / 100) : ownControlHeight;
                    bounds.y = parent.bounds.y + (parent.bounds.height / 2) - (bounds.height / 2) + verticalShiftOffset;
                    if (heightIsPercent)
                    {
                        float testRightLimit = parent.bounds.height / 2f + bounds.height / 2f + verticalShiftOffset;
                        float testLeftLimit = parent.bounds.height / 2f - bounds.height / 2 + verticalShiftOffset;
                        if (testRightLimit > parent.bounds.height)
                        {
                            bounds.height -= testRightLimit - parent.bounds.height;
                        }
                        else if (testLeftLimit < 0)
                        {
                            bounds.height += testLeftLimit;
                            bounds.y = parent.bounds.y;
                        }
                    }
                }
                else
                {
                    // The vertical part of bounds keeps its previous values in this case and in
                    // the final else below.
                    Global.LogErrorCategory(LogCat.GUI, m_Id + ": 'top', 'bottom' or 'VerticalCenter' has to be set if 'height' is used", null);
                }
            }
            else if (GetBottom() != null && GetTop() != null)
            {
                bounds.y = parent.bounds.y + this.GetTop().Value * scaleRatioHeight;
                bounds.height = parent.bounds.height - this.GetBottom().Value * scaleRatioHeight - this.GetTop().Value * scaleRatioHeight;
            }
            else
            {
                Global.LogErrorCategory(LogCat.GUI, m_Id + ": failed to do vertical layouting", null);
            }
        }

        public bool ContainsPoint(Vector2 refPoint)
        {
            // Unrotated controls use a plain rectangle test.
            if (GetRotation() == 0)
            {
                return bounds.Contains(refPoint);
            }
            Vector2 pivot = new Vector2(bounds.x, bounds.y);
            // The point is taken relative to the top-left corner, mapped through the inverse of
            // the cached matrix, and moved back before the rectangle test.
            Vector2 localPoint = (Vector2) (Matrix4x4.Inverse(rotationMatrix.GetValueOrDefault()) * (Vector4)(refPoint - pivot)) + pivot;
            return bounds.Contains(localPoint);
        }

        public bool IsMouseOver()
        {
            return ContainsPoint(GetCursorPosition());
        }

        protected virtual void HandleInput(object evt, ref bool skipDefaultHandler) {
            // Only the shared focused control reacts, and only while its state is active and not
            // transitioning.
            if (this != m_FocusedControl || GetState() == null || !GetState().IsActive() || GetState().IsTransitioning()) {
                return;
            }

            // A KeyInput on a focused Button fires its OnClick when the button is enabled and
            // visible in the hierarchy, and claims the event.
            if (evt is KeyInput) {
                if (this is Button) {
                    Button button = m_FocusedControl as Button;

                    if (IsEffectivelyEnabled() && IsVisibleInHierarchy() && button.OnClick != null && !button.GetState().IsTransitioning()) {
                        skipDefaultHandler = true;
                        button.OnClick(button);
                    }
                }
            }
            else if (evt is KeyCommand)
            {
                KeyCommand arrowDownUpEvt = evt as KeyCommand;
                HandleKeyNavigation(arrowDownUpEvt.Key);
                skipDefaultHandler = true;
            }
        }

        /// <summary>
        /// Records this control as the shared focused one and asks IMGUI to focus the control named
        /// with this id.
        /// </summary>
        protected virtual void Focus() {
            m_FocusedControl = this;
            GUI.FocusControl(m_FocusedControl.GetId());
        }

        /// <summary>
        /// Clears only the local flag; the control that is gaining focus has already taken the
        /// shared field or does so right after.
        /// </summary>
        protected virtual void Unfocus() {
            SetFocus(false);
        }

        /// <summary>
        /// Drawn only when the global debug switch is on, and never for the root. GUI.enabled is
        /// forced on so the box isn't greyed out, then restored.
        /// </summary>
        public virtual void DrawDebugOutline() {
            if (Global.ShowGuiDebugBorder && CanDrawDebugBox() && GetParent() != null) {
                bool guiEnabled = GUI.enabled;
                GUI.enabled = true;
                GUI.Box(bounds, string.Empty, GuiHelper.ControlVisibilityStyle());
                GUI.enabled = guiEnabled;
            }
        }

        protected virtual void AfterDraw() { }

        /// <summary>
        /// Starts from the shared focused control, not necessarily this one; nothing changes when
        /// no neighbour lies in that direction.
        /// </summary>
        protected virtual void HandleKeyNavigation(KeyCode arrowKeyCode) {
            Control neighbourControl = FindNearestControl(arrowKeyCode, m_FocusedControl);
            if (neighbourControl != null) {
                neighbourControl.SetFocus(true);
            }
        }

        protected virtual void OnPositionChanged(int vw, int vh, bool callChildren = false)
        {
            // Inside a GridItem the control is aligned within the cell only when the cell is
            // larger. The values "center"/"right" and "middle"/"bottom" are matched exactly;
            // anything else stays at the top-left. A 200-pixel cell with a 120-pixel control and
            // "center" moves x by 40.
            GridItem gridItem = GetParent() as GridItem;
            if (gridItem != null)
            {
                if (GetParent().bounds.width > bounds.width)
                {
                    if (gridItem.HorizontalAlign == "center")
                    {
                        bounds.x += (GetParent().bounds.width - bounds.width) * 0.5f;
                    }
                    else if (gridItem.HorizontalAlign == "right")
                    {
                        bounds.x += GetParent().bounds.width - bounds.width;
                    }
                }
                if (GetParent().bounds.height > bounds.height)
                {
                    if (gridItem.VerticalAlign == "middle")
                    {
                        bounds.y += (GetParent().bounds.height - bounds.height) * 0.5f;
                    }
                    else if (gridItem.VerticalAlign == "bottom")
                    {
                        bounds.y += GetParent().bounds.height - bounds.height;
                    }
                }
            }
            // Recording the screen size makes NeedsLayoutUpdate false until the size changes
            // again.
            m_LastScreenSize.x = vw;
            m_LastScreenSize.y = vh;
            // The first layout fixes the reference bounds used for later scale ratios. Later
            // layouts rebuild the rotation matrix here, before the children, whose matrices
            // multiply by this one.
            if (isFirstLayout)
            {
                isFirstLayout = false;
                SetLastBounds(new Rect(bounds));
            }
            else
            {
                CalculateRotationMatrix();
            }
            foreach (Control control in children)
            {
                control.LayoutAt(vw, vh, callChildren);
            }
        }

        /// <summary>
        /// True when the current screen size differs from the one recorded by the last layout,
        /// which includes a control never laid out.
        /// </summary>
        public override bool NeedsLayoutUpdate()     {
            return (m_LastScreenSize.x != ActionQueue.GetScreenWidth() || m_LastScreenSize.y != DisplayInfo.GetScreenHeight());
        }

        /// <summary>
        /// Supplies a size on an axis that has neither a size nor both edge anchors; the setters
        /// then prune the anchors. With only left=10, calling this with (80,20) gives left 10 and
        /// width 80.
        /// </summary>
        protected void FillMissingAnchors(float width, float height)     {
            if (GetWidth() == null && !(GetLeft() != null && GetRight() != null))
            {
                SetWidth(width);
            }
            if (GetHeight() == null && (GetTop() == null || GetBottom() == null))
            {
                SetHeight(height);
            }
        }

        /// <summary>
        /// Writes the height directly when it differs; with recalc this control and its subtree are
        /// then laid out at the current screen size.
        /// </summary>
        public virtual void SetHeightValue(float height, bool recalc = false)
        {
            if (bounds.height != height)
            {
                bounds.height = height;
                if (recalc)
                {
                    LayoutAt(ActionQueue.GetScreenWidth(), DisplayInfo.GetScreenHeight(), false);
                }
            }
        }

        /// <summary>
        /// Attaches to the parent and refreshes the tooltip, whose key depends on the new root id.
        /// </summary>
        public virtual void OnAddedToParent(Control parent)     {
            SetParent(parent);
            MarkDirty();
            if (GetParent() is GridItem)
            {
                // Children of a GridItem are anchored at the cell's top-left so OnPositionChanged
                // can align them; the setters may clear other anchors on each axis.
                float? Zero = 0;
                SetTop(Zero);
                SetLeft(Zero);
            }
        }

        /// <summary>
        /// Assigns the rectangle and lays out this subtree only when the rectangle actually
        /// changed.
        /// </summary>
        public virtual void SetBounds(Rect controlRect) {
            if (bounds != controlRect) {
                bounds = controlRect;
                LayoutAt(ActionQueue.GetScreenWidth(), DisplayInfo.GetScreenHeight(), false);
            }
        }

        /// <summary>
        /// Normalizes the angle as the constructor does and records the pivot choice; cached
        /// matrices in the subtree are reset only when the angle changes, so the next Draw rebuilds
        /// them.
        /// </summary>
        public void SetRotationAngle(float angle, bool andPivot = false) {
            float rotation = (angle + 3600f) % 360f;
            m_centerPivotRotation = andPivot;
            if (GetRotation() != rotation)
            {
                SetAngle(rotation);
                ResetRotationMatrix();
            }
        }

        /// <summary>
        /// Same as SetHeightValue, but always lays out again when the width changed.
        /// </summary>
        public virtual void SetWidthValue(float width) {
            if (bounds.width != width) {
                bounds.width = width;
                LayoutAt(ActionQueue.GetScreenWidth(), DisplayInfo.GetScreenHeight(), false);
            }
        }

        /// <summary>
        /// Converts an absolute x into a delta and moves the subtree with OffsetX; SetY does the
        /// same vertically.
        /// </summary>
        public virtual void SetX(float x) {
            OffsetX(x - bounds.x);
        }

        public virtual void SetY(float y) {
            OffsetY(y - bounds.y);
        }

        public void MarkDirty() {
            RefreshTooltip(false);
        }

        public virtual void RefreshTooltip(bool skipXmlParsing) {
            // The key is the qualified id plus ".TT"; a missing entry gives an empty tooltip.
            tooltipText = Localization.GetOrDefault(GetQualifiedId() + ".TT", string.Empty);
        }

        /// <summary>
        /// Walks the GameMessage tree; for each node that is a ServiceLocator whose screen state is
        /// a Control, refreshes the tooltips of that control tree, then recurses into the node's
        /// children.
        /// </summary>
        public static void RefreshTooltipsInTree(GameMessage ctrl) {
            ServiceLocator locator = ctrl as ServiceLocator;
            if (locator != null) {
                Control control = locator.GetScreenState() as Control;
                if (control != null) {
                    control.RefreshTooltipsRecursive();
                }
            }

            foreach (GameMessage child in ctrl.Children) {
                RefreshTooltipsInTree(child);
            }
        }

        /// <summary>
        /// Refreshes this control and then each descendant, depth-first.
        /// </summary>
        public void RefreshTooltipsRecursive() {
            RefreshTooltip(true);
            foreach (Control control in GetChildren()) {
                control.RefreshTooltipsRecursive();
            }
        }

        private void UpdateOcclusion() {
            // Runs at most once per frame, whichever control draws first.
            if (Time.frameCount == controlsUpdateCheckFrame) {
                return;
            }

            controlsUpdateCheckFrame = Time.frameCount;
            controls.Clear();
            // Rebuilds the shared list from the root node's descendants, so it spans every screen
            // state, not only this control's tree.
            FindAllControlOnLayout(GameMessage.GetRootNode());
            // A control is occluded when any later entry in the list is visible, has overlapCheck
            // on and overlaps it, so list order decides: with A before B and overlapping, A is
            // occluded and B is not. Hidden, disabled or transitioning controls keep isOccluded
            // false.
            for (int i = 0; i < controls.Count; i++) {
                Control control = controls[i];
                control.isOccluded = false;
                if (control.isVisible && control.IsEffectivelyEnabled() && !control.GetState().IsTransitioning()) {
                    for (int j = i + 1; j < controls.Count; j++) {
                        Control control2 = controls[j];
                        if (!control2.isVisible || !control2.overlapCheck) {
                            continue;
                        }
                        if (control.Overlaps(control2)) {
                            control.isOccluded = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nulls the cache down the subtree so each control rebuilds its matrix on its next Draw.
        /// </summary>
        private void ResetRotationMatrix()     {
            rotationMatrix = null;
            foreach (Control control in children) {
                control.ResetRotationMatrix();
            }
        }

        /// <summary>
        /// Static so the recursion can start from any control; adds matches before visiting
        /// children.
        /// </summary>
        private static void GetAllControlsByType<TType>(Control control, LinkedList<TType> list)
            where TType : Control
        {
            if (control is TType) {
                list.AddLast(control as TType);
            }

            for (int i = 0; i < control.GetChildren().Count; i++) {
                GetAllControlsByType(control.GetChildren()[i], list);
            }
        }

        /// <summary>
        /// Returns this control when both the type and the hash match, otherwise the first match
        /// among the children, depth-first.
        /// </summary>
        private TType GetControlById<TType>(int hashId)
            where TType : Control
        {
            TType control = this as TType;
            if (control != null  && m_hashId == hashId) {
                return control;
            }

            for (int i = 0; i < GetChildren().Count; i++) {
                control = GetChildren()[i].GetControlById<TType>(hashId);
                if (control != null) {
                    return control;
                }
            }
            return null;
        }

        /// <summary>
        /// Climbs until an ancestor's hash matches or the root's missing parent ends the walk with
        /// null.
        /// </summary>
        private Control GetControlFromParent(int hashId) {
            return GetParent() != null && GetParent().m_hashId != hashId
                ? GetParent().GetControlFromParent(hashId)
                : GetParent();
        }

        private void UpdateHoverFocus() {
            if (!GuiHelper.AssertGUIStyleCat()) {
                return;
            }
            // Only focusable controls, at most once per frame, and only after the mouse moved;
            // moving off a focused control therefore clears its flag.
            if (IsFocusable() && Time.frameCount != lastDrawFrame) {
                Vector3 mousePosition = ActionQueue.GetMousePosition();
                bool mouseMoved = mousePosition.x != m_LastMousePosition.x || mousePosition.y != m_LastMousePosition.y || mousePosition.z != m_LastMousePosition.z;
                m_LastMousePosition = new Vector3(mousePosition.x, mousePosition.y, mousePosition.z);
                if (mouseMoved)
                {
                    SetFocus(IsMouseOver());
                }
            }
        }

        /// <summary>
        /// Hidden controls are skipped with their whole subtree; visible interactive descendants
        /// are added in depth-first order, the starting control itself excluded.
        /// </summary>
        private void CollectInteractiveControls(Control parent) {
            foreach (Control child in parent.GetChildren()) {
                if (!child.isVisible)
                    continue;
                if (child.IsInteractiveControl())
                {
                    controls.Add(child);
                }

                CollectInteractiveControls(child);
            }
        }

        /// <summary>
        /// Visits every descendant of the given node, but not the node itself, and collects the
        /// interactive controls of each screen state it finds.
        /// </summary>
        private void FindAllControlOnLayout(GameMessage ctrl) {
            foreach (GameMessage child in ctrl.Children) {
                ServiceLocator childController = child as ServiceLocator;
                if (childController != null) {
                    Control childControl = (Control)childController.GetScreenState();
                    if (childControl != null) {
                        CollectInteractiveControls(childControl);
                    }
                }

                FindAllControlOnLayout(child);
            }
        }

        /// <summary>
        /// Builds translate(pivot) * rotate(z) * translate(-pivot), so the control turns around its
        /// top-left corner or its center. Rotating 90 degrees around (100,50) maps (110,50) to
        /// (100,60), which appears clockwise because GUI y points down.
        /// </summary>
        private void CalculateRotationMatrix() {
            if (GetRotation() == 0)
            {
                rotationMatrix = Matrix4x4.identity;
            }
            else
            {
                Vector3 anglePivot = !m_centerPivotRotation
                    ? new Vector3(bounds.x, bounds.y, 0.0f)
                    : new Vector3(bounds.x + bounds.width / 2, bounds.y + bounds.height / 2, 0.0f);
                rotationMatrix =
                    Matrix4x4.TRS(anglePivot, Quaternion.identity, Vector3.one) *   // Go back to the original position
                    Matrix4x4.TRS (Vector3.zero, Quaternion.AngleAxis (GetRotation(), Vector3.forward), Vector3.one) * // Rotate around the top left point
                    Matrix4x4.TRS (-anglePivot, Quaternion.identity, Vector3.one);  // Put the top left point of the control at zero
            }

            // Children combine with the parent's cached matrix, so the parent must compute its
            // matrix first; a null parent matrix makes the nullable product null.
            if (GetParent() != null)
            {
                rotationMatrix = GetParent().rotationMatrix * rotationMatrix;
            }
            else
            {
                // The root starts from a horizontal-only GUI scale, which GetCursorPosition undoes
                // by dividing x.
                Vector2 guiScale = new Vector2(ActionQueue.GetGuiScale(), 1f);
                Matrix4x4 scaleMatrix = Matrix4x4.identity;
                scaleMatrix.SetTRS(new Vector3(0f, 0f, 0f), Quaternion.identity, new Vector3(guiScale.x, guiScale.y, 1f));
                rotationMatrix = scaleMatrix * rotationMatrix;
            }
        }
    }
}
