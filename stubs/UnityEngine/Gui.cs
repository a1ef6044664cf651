// Stand-in of the Unity engine: the immediate-mode GUI; it draws nothing, records what each call would draw, and its controls answer the input fed by EngineHost.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		ScrollWheel = 6,
		Repaint = 7,
		Layout = 8,
		DragUpdated = 9,
		DragPerform = 10,
		Ignore = 11,
		Used = 12,
		ValidateCommand = 13,
		ExecuteCommand = 14,
		DragExited = 15,
		ContextClick = 16
	}

	public enum FocusType
	{
		Native = 0,
		Keyboard = 1,
		Passive = 2
	}

	public enum ScaleMode
	{
		StretchToFill = 0,
		ScaleAndCrop = 1,
		ScaleToFit = 2
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3
	}

	public sealed partial class Event
	{
		private EventType m_Type;
		internal Vector2 screenMousePosition;

		internal Event() { }

		public static Event current { get; set; }

		public EventType type
		{
			get { return m_Type; }
			set
			{
				m_Type = value;
				if (value != EventType.Used)
					rawType = value;
			}
		}

		internal EventType rawType { get; set; }
		internal int button { get; set; }
		internal int clickCount { get; set; }
		internal char character { get; set; }
		public KeyCode keyCode { get; internal set; }

		internal bool isKey { get { return m_Type == EventType.KeyDown || m_Type == EventType.KeyUp; } }
		internal bool isMouse { get { return m_Type == EventType.MouseDown || m_Type == EventType.MouseUp || m_Type == EventType.MouseMove || m_Type == EventType.MouseDrag; } }

		public void Use() { m_Type = EventType.Used; }

		/// <summary>The event's type, or Ignore for a mouse event while another control holds the mouse.</summary>
		public EventType GetTypeForControl(int controlID)
		{
			if (GUIUtility.hotControl != 0 && GUIUtility.hotControl != controlID && isMouse)
				return EventType.Ignore;
			return m_Type;
		}

		public override string ToString() { return "Event:" + m_Type + (isKey ? " " + keyCode + " '" + character + "'" : ""); }
	}

	public partial class GUIContent
	{
		public GUIContent(string text) : this(text, null, "") { }
		public GUIContent(string text, string tooltip) : this(text, null, tooltip) { }

		internal GUIContent(string text, Texture image, string tooltip)
		{
			this.text = text ?? "";
			this.image = image;
			this.tooltip = tooltip ?? "";
		}

		public string text { get; set; }
		public Texture image { get; set; }
		public string tooltip { get; set; }
	}

	public sealed partial class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; } = Color.black;

		internal GUIStyleState Copy() { return new GUIStyleState { background = background, textColor = textColor }; }
	}

	public partial class Font : Object
	{
		public Font() { name = ""; }

		internal int fontSize { get; set; } = 12;
	}

	public sealed partial class GUIStyle
	{
		public GUIStyle()
		{
			name = "";
			normal = new GUIStyleState();
			hover = new GUIStyleState();
			active = new GUIStyleState();
			focused = new GUIStyleState();
			onNormal = new GUIStyleState();
			onHover = new GUIStyleState();
			onActive = new GUIStyleState();
			border = new RectOffset();
			padding = new RectOffset();
			overflow = new RectOffset();
		}

		public GUIStyle(GUIStyle other)
		{
			if (other == null)
				other = new GUIStyle();
			name = other.name;
			normal = other.normal.Copy();
			hover = other.hover.Copy();
			active = other.active.Copy();
			focused = other.focused.Copy();
			onNormal = other.onNormal.Copy();
			onHover = other.onHover.Copy();
			onActive = other.onActive.Copy();
			border = CopyOffset(other.border);
			padding = CopyOffset(other.padding);
			overflow = CopyOffset(other.overflow);
			font = other.font;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			fixedWidth = other.fixedWidth;
			fixedHeight = other.fixedHeight;
		}

		private static RectOffset CopyOffset(RectOffset o) { return new RectOffset(o.left, o.right, o.top, o.bottom); }

		public string name { get; set; }
		public GUIStyleState normal { get; set; }
		public GUIStyleState hover { get; set; }
		public GUIStyleState active { get; set; }
		public GUIStyleState focused { get; set; }
		public GUIStyleState onNormal { get; set; }
		public GUIStyleState onHover { get; set; }
		public GUIStyleState onActive { get; set; }
		public RectOffset border { get; set; }
		public RectOffset padding { get; set; }
		public RectOffset overflow { get; set; }
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }

		private float Size { get { return fontSize > 0 ? fontSize : (font != null && font.fontSize > 0 ? font.fontSize : 12); } }

		/// <summary>The plain estimate of the stand-in: a character is half the font size wide, a line 1.2 times its height.</summary>
		internal float lineHeight { get { return Mathf.Round(Size * 1.2f); } }

		private float CharWidth { get { return Size * 0.5f; } }

		private static string[] Lines(GUIContent content)
		{
			return (content == null || content.text == null ? "" : content.text).Split('\n');
		}

		public Vector2 CalcSize(GUIContent content)
		{
			string[] lines = Lines(content);
			float w = lines.Max(l => l.Length) * CharWidth;
			float h = (content == null || string.IsNullOrEmpty(content.text)) && content != null && content.image != null ? 0f : lines.Length * lineHeight;
			if (content != null && content.image != null)
			{
				w += content.image.width;
				h = Mathf.Max(h, content.image.height);
			}
			w += padding.horizontal;
			h += padding.vertical;
			return new Vector2(fixedWidth > 0f ? fixedWidth : w, fixedHeight > 0f ? fixedHeight : h);
		}

		public float CalcHeight(GUIContent content, float width)
		{
			if (fixedHeight > 0f)
				return fixedHeight;
			string[] lines = Lines(content);
			int count = 0;
			float inner = width - padding.horizontal;
			int perLine = wordWrap && inner > 0f ? Mathf.Max(1, Mathf.FloorToInt(inner / CharWidth)) : int.MaxValue;
			foreach (string l in lines)
				count += perLine == int.MaxValue ? 1 : Mathf.Max(1, (l.Length + perLine - 1) / perLine);
			float h = count * lineHeight;
			if (content != null && content.image != null)
				h = Mathf.Max(h, content.image.height);
			return h + padding.vertical;
		}

		public override string ToString() { return "GUIStyle '" + name + "'"; }
	}

	public sealed partial class GUISettings
	{
		public Color cursorColor { get; set; } = Color.white;
		public Color selectionColor { get; set; } = new Color(0.239f, 0.502f, 0.875f, 0.65f);
	}

	public sealed partial class GUISkin : ScriptableObject
	{
		public GUISkin()
		{
			name = "";
			box = Named("box");
			button = Named("button");
			toggle = Named("toggle");
			label = Named("label");
			textField = Named("textfield");
			horizontalSlider = Named("horizontalslider");
			horizontalSliderThumb = Named("horizontalsliderthumb");
			horizontalScrollbar = Named("horizontalscrollbar");
			horizontalScrollbarThumb = Named("horizontalscrollbarthumb");
			verticalScrollbar = Named("verticalscrollbar");
			verticalScrollbarThumb = Named("verticalscrollbarthumb");
			scrollView = Named("scrollview");
			label.wordWrap = true;
			button.alignment = TextAnchor.MiddleCenter;
			box.alignment = TextAnchor.UpperCenter;
			settings = new GUISettings();
		}

		private static GUIStyle Named(string name) { return new GUIStyle { name = name }; }

		public Font font { get; set; }
		public GUIStyle box { get; set; }
		public GUIStyle button { get; set; }
		public GUIStyle toggle { get; set; }
		public GUIStyle label { get; set; }
		public GUIStyle textField { get; set; }
		public GUIStyle horizontalSlider { get; set; }
		public GUIStyle horizontalSliderThumb { get; set; }
		public GUIStyle horizontalScrollbar { get; set; }
		public GUIStyle horizontalScrollbarThumb { get; set; }
		public GUIStyle verticalScrollbar { get; set; }
		public GUIStyle verticalScrollbarThumb { get; set; }
		public GUIStyle scrollView { get; set; }
		public GUISettings settings { get; private set; }

		private IEnumerable<GUIStyle> All()
		{
			return new[] { box, button, toggle, label, textField, horizontalSlider, horizontalSliderThumb, horizontalScrollbar, horizontalScrollbarThumb,
				verticalScrollbar, verticalScrollbarThumb, scrollView }.Where(s => s != null);
		}

		public GUIStyle FindStyle(string styleName)
		{
			foreach (GUIStyle s in All())
			{
				if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase))
					return s;
			}
			return null;
		}
	}

	public partial class TextEditor
	{
		public GUIContent content { get; set; } = new GUIContent("");
		internal Rect position { get; set; }
		public int pos { get; set; }
		public int selectPos { get; set; }
		internal int controlID { get; set; }
		internal bool multiline { get; set; }
		internal Vector2 scrollOffset { get; set; }
		internal bool m_HasFocus;

		internal bool hasSelection { get { return pos != selectPos; } }

		internal void ClampPos()
		{
			int n = content.text == null ? 0 : content.text.Length;
			pos = Mathf.Clamp(pos, 0, n);
			selectPos = Mathf.Clamp(selectPos, 0, n);
		}

		public void OnLostFocus()
		{
			m_HasFocus = false;
			scrollOffset = Vector2.zero;
		}

		public void SelectNone() { selectPos = pos; }

		internal bool DeleteSelection()
		{
			ClampPos();
			if (!hasSelection)
				return false;
			int a = Math.Min(pos, selectPos);
			content.text = content.text.Remove(a, Math.Abs(pos - selectPos));
			pos = selectPos = a;
			return true;
		}

		internal void ReplaceSelection(string replace)
		{
			DeleteSelection();
			content.text = content.text.Insert(pos, replace);
			pos += replace.Length;
			selectPos = pos;
		}

		internal void MoveLeft() { if (hasSelection) pos = selectPos = Math.Min(pos, selectPos); else pos = selectPos = Math.Max(0, pos - 1); }
		internal void MoveRight() { if (hasSelection) pos = selectPos = Math.Max(pos, selectPos); else pos = selectPos = Math.Min(content.text.Length, pos + 1); }
		internal void MoveTextStart() { pos = selectPos = 0; }
		internal void MoveTextEnd() { pos = selectPos = content.text.Length; }

		internal bool Backspace()
		{
			if (DeleteSelection())
				return true;
			if (pos == 0)
				return false;
			content.text = content.text.Remove(pos - 1, 1);
			pos = selectPos = pos - 1;
			return true;
		}

		internal bool Delete()
		{
			if (DeleteSelection())
				return true;
			if (pos >= content.text.Length)
				return false;
			content.text = content.text.Remove(pos, 1);
			return true;
		}
	}

	public partial class GUIUtility
	{
		private static readonly Dictionary<long, object> s_StateObjects = new Dictionary<long, object>();
		internal static int s_ControlCounter;
		internal static int s_OwnerId;

		internal static void Reset()
		{
			s_StateObjects.Clear();
			s_ControlCounter = 0;
			s_OwnerId = 0;
			keyboardControl = 0;
			hotControl = 0;
		}

		public static int keyboardControl { get; set; }
		public static int hotControl { get; set; }

		/// <summary>Ids run in call order within one OnGUI, so that a control keeps its id from frame to frame.</summary>
		public static int GetControlID(FocusType focus) { return ((s_OwnerId & 0x7FFF) + 1) * 65536 + (++s_ControlCounter & 0xFFFF); }

		public static object GetStateObject(Type t, int controlID)
		{
			long key = ((long)t.GetHashCode() << 32) ^ (uint)controlID;
			object o;
			if (!s_StateObjects.TryGetValue(key, out o) || o == null || o.GetType() != t)
			{
				o = Activator.CreateInstance(t);
				s_StateObjects[key] = o;
			}
			return o;
		}

		internal static object QueryStateObject(Type t, int controlID)
		{
			object o;
			s_StateObjects.TryGetValue(((long)t.GetHashCode() << 32) ^ (uint)controlID, out o);
			return o;
		}
	}

	public partial class GUI
	{
		internal static readonly List<DrawnItem> s_Drawn = new List<DrawnItem>();
		private static readonly Stack<Vector2> s_Offsets = new Stack<Vector2>();
		private static readonly Dictionary<string, int> s_Names = new Dictionary<string, int>();
		private static Vector2 s_Offset;
		private static GUISkin s_DefaultSkin;
		private static GUISkin s_Skin;
		private static string s_NextName;
		private static MonoBehaviour s_Owner;
		private static Vector2 s_MouseDownPosition = new Vector2(-1f, -1f);
		private static Matrix4x4 s_Matrix = Matrix4x4.identity;

		internal static void Reset()
		{
			s_Drawn.Clear();
			s_Offsets.Clear();
			s_Names.Clear();
			s_Offset = Vector2.zero;
			s_Skin = null;
			s_DefaultSkin = null;
			s_NextName = null;
			s_Owner = null;
			s_MouseDownPosition = new Vector2(-1f, -1f);
			s_Matrix = Matrix4x4.identity;
			ResetGlobalState();
			GUIUtility.Reset();
			Event.current = null;
		}

		private static void ResetGlobalState()
		{
			s_Skin = null;
			color = Color.white;
			backgroundColor = Color.white;
			contentColor = Color.white;
			enabled = true;
			changed = false;
			s_Matrix = Matrix4x4.identity;
			s_Offsets.Clear();
			s_Offset = Vector2.zero;
		}

		internal static void BeginOnGUI(MonoBehaviour owner, Event e)
		{
			s_Owner = owner;
			ResetGlobalState();
			GUIUtility.s_ControlCounter = 0;
			GUIUtility.s_OwnerId = owner.GetInstanceID();
			Event.current = e;
			if (e.type == EventType.MouseDown)
				s_MouseDownPosition = e.screenMousePosition;
		}

		internal static void EndOnGUI()
		{
			s_Owner = null;
			Event.current = null;
		}

		internal static void AfterEvent(Event e)
		{
			if (e.type == EventType.MouseDown)
				GUIUtility.keyboardControl = 0;
			if (e.rawType == EventType.MouseUp)
				GUIUtility.hotControl = 0;
		}

		/// <summary>Records the GUIText and GUITexture elements of active objects, which the engine draws by themselves.</summary>
		internal static void RecordElements()
		{
			foreach (Object o in EngineHost.FindObjects(typeof(GUIElement)))
			{
				GUIElement el = (GUIElement)o;
				if (!el.enabled)
					continue;
				Rect r = el.GetScreenRect();
				Rect topLeft = new Rect(r.x, Screen.height - r.yMax, r.width, r.height);
				GUIText t = el as GUIText;
				if (t != null)
					Record("GUIText", t.text, topLeft, null, false, null);
				GUITexture tex = el as GUITexture;
				if (tex != null)
					Record("GUITexture", "", topLeft, tex.texture, false, null);
			}
		}

		public static GUISkin skin
		{
			get
			{
				if (s_Skin != null)
					return s_Skin;
				if (s_DefaultSkin == null)
					s_DefaultSkin = new GUISkin { name = "GameSkin" };
				return s_DefaultSkin;
			}
			set { s_Skin = value; }
		}

		public static bool enabled { get; set; } = true;
		internal static bool changed { get; set; }
		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;

		public static Matrix4x4 matrix { get { return s_Matrix; } set { s_Matrix = value; } }

		public static int depth
		{
			get { return s_Owner == null ? 0 : s_Owner.m_GuiDepth; }
			set
			{
				if (s_Owner != null)
					s_Owner.m_GuiDepth = value;
			}
		}

		internal static Vector2 ToScreen(Vector2 local)
		{
			Vector3 p = s_Matrix.MultiplyPoint3x4(new Vector3(local.x + s_Offset.x, local.y + s_Offset.y, 0f));
			return new Vector2(p.x, p.y);
		}

		internal static Vector2 ToLocal(Vector2 screen)
		{
			Vector3 p = Matrix4x4.Inverse(s_Matrix).MultiplyPoint3x4(new Vector3(screen.x, screen.y, 0f));
			return new Vector2(p.x - s_Offset.x, p.y - s_Offset.y);
		}

		private static Rect ScreenRect(Rect r)
		{
			Vector2 a = ToScreen(new Vector2(r.xMin, r.yMin));
			Vector2 b = ToScreen(new Vector2(r.xMax, r.yMax));
			return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
		}

		private static bool IsRepaint { get { return Event.current != null && Event.current.type == EventType.Repaint; } }

		internal static void Record(string kind, string text, Rect rect, Texture texture, bool clickable, string value)
		{
			if (Event.current != null && !IsRepaint)
				return;
			s_Drawn.Add(new DrawnItem
			{
				Kind = kind,
				Text = text ?? "",
				Rect = Event.current == null ? rect : ScreenRect(rect),
				Texture = texture == null ? null : texture.name,
				Enabled = enabled,
				Clickable = clickable,
				Value = value
			});
		}

		private static int NewControl(FocusType focus)
		{
			int id = GUIUtility.GetControlID(focus);
			if (s_NextName != null)
			{
				s_Names[s_NextName] = id;
				s_NextName = null;
			}
			return id;
		}

		private static bool MouseIn(Rect r)
		{
			Event e = Event.current;
			return e != null && r.Contains(ToLocal(e.screenMousePosition));
		}

		private static bool PressedIn(Rect r) { return ScreenRect(r).Contains(s_MouseDownPosition); }

		/// <summary>A click: the mouse went down inside the control's rect and came up inside it.</summary>
		private static bool DoClick(int id, Rect position)
		{
			Event e = Event.current;
			if (e == null || !enabled)
				return false;
			switch (e.type)
			{
				case EventType.MouseDown:
					if (MouseIn(position))
					{
						GUIUtility.hotControl = id;
						e.Use();
					}
					break;
				case EventType.MouseUp:
					if (MouseIn(position) && PressedIn(position))
					{
						GUIUtility.hotControl = 0;
						e.Use();
						return true;
					}
					break;
			}
			return false;
		}

		private static string TextOf(GUIContent content) { return content == null ? "" : content.text; }
		private static Texture ImageOf(GUIContent content) { return content == null ? null : content.image; }

		public static void Label(Rect position, string text) { Label(position, new GUIContent(text), skin.label); }
		public static void Label(Rect position, string text, GUIStyle style) { Label(position, new GUIContent(text), style); }

		public static void Label(Rect position, GUIContent content, GUIStyle style)
		{
			Record("Label", TextOf(content), position, ImageOf(content) ?? (style == null ? null : style.normal.background), false, null);
		}

		public static void Box(Rect position, string text) { Box(position, new GUIContent(text), skin.box); }
		public static void Box(Rect position, string text, GUIStyle style) { Box(position, new GUIContent(text), style); }

		internal static void Box(Rect position, GUIContent content, GUIStyle style)
		{
			NewControl(FocusType.Passive);
			Record("Box", TextOf(content), position, ImageOf(content) ?? (style == null ? null : style.normal.background), false, null);
		}

		public static bool Button(Rect position, string text) { return Button(position, new GUIContent(text), skin.button); }

		public static bool Button(Rect position, GUIContent content, GUIStyle style)
		{
			int id = NewControl(FocusType.Passive);
			Record("Button", TextOf(content), position, ImageOf(content) ?? (style == null ? null : style.normal.background), true, null);
			return DoClick(id, position);
		}

		/// <summary>True while the mouse is held down on it (during the frame of the press), and on release inside it.</summary>
		public static bool RepeatButton(Rect position, GUIContent content, GUIStyle style)
		{
			int id = NewControl(FocusType.Passive);
			Record("RepeatButton", TextOf(content), position, ImageOf(content) ?? (style == null ? null : style.normal.background), true, null);
			Event e = Event.current;
			if (e == null || !enabled)
				return false;
			if (e.type == EventType.Repaint)
				return Input.GetMouseButton(0) && MouseIn(position) && PressedIn(position);
			return DoClick(id, position);
		}

		public static bool Toggle(Rect position, bool value, string text) { return Toggle(position, value, new GUIContent(text), skin.toggle); }

		public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
		{
			int id = NewControl(FocusType.Native);
			Texture bg = style == null ? null : (value ? style.onNormal.background : style.normal.background);
			Record("Toggle", TextOf(content), position, ImageOf(content) ?? bg, true, value ? "on" : "off");
			if (DoClick(id, position))
			{
				changed = true;
				return !value;
			}
			return value;
		}

		public static string TextField(Rect position, string text, GUIStyle style) { return DoTextField(position, text, -1, style, "TextField", null); }

		public static string PasswordField(Rect position, string password, char maskChar, GUIStyle style) { return DoTextField(position, password, -1, style, "PasswordField", maskChar); }

		/// <summary>Takes the keyboard focus when clicked; while focused, the keyboard events edit its text at the TextEditor's cursor.</summary>
		private static string DoTextField(Rect position, string text, int maxLength, GUIStyle style, string kind, char? mask)
		{
			text = text ?? "";
			int id = NewControl(FocusType.Keyboard);
			string shown = mask.HasValue ? new string(mask.Value, text.Length) : text;
			Record(kind, shown, position, style == null ? null : style.normal.background, true, null);
			Event e = Event.current;
			if (e == null || !enabled)
				return text;
			TextEditor te = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), id);
			te.controlID = id;
			te.position = position;
			if (te.content.text != text)
			{
				te.content.text = text;
				te.ClampPos();
			}
			switch (e.type)
			{
				case EventType.MouseDown:
					if (MouseIn(position))
					{
						if (GUIUtility.keyboardControl != id)
						{
							GUIUtility.keyboardControl = id;
							te.m_HasFocus = true;
							te.MoveTextEnd();
						}
						GUIUtility.hotControl = id;
						e.Use();
					}
					break;
				case EventType.KeyDown:
					if (GUIUtility.keyboardControl != id)
						break;
					bool edited = false;
					bool handled = true;
					switch (e.keyCode)
					{
						case KeyCode.Backspace:
							edited = te.Backspace();
							break;
						case KeyCode.Delete:
							edited = te.Delete();
							break;
						case KeyCode.LeftArrow:
							te.MoveLeft();
							break;
						case KeyCode.RightArrow:
							te.MoveRight();
							break;
						case KeyCode.Home:
							te.MoveTextStart();
							break;
						case KeyCode.End:
							te.MoveTextEnd();
							break;
						case KeyCode.Return:
						case KeyCode.KeypadEnter:
							if (te.multiline)
							{
								te.ReplaceSelection("\n");
								edited = true;
							}
							else
							{
								handled = false;
							}
							break;
						default:
							char c = e.character;
							if (c == '\0' || char.IsControl(c) || (c == '\n' && !te.multiline))
							{
								handled = false;
								break;
							}
							if (maxLength >= 0 && te.content.text.Length - Math.Abs(te.pos - te.selectPos) >= maxLength)
								break;
							te.ReplaceSelection(c.ToString());
							edited = true;
							break;
					}
					if (handled)
						e.Use();
					if (edited)
					{
						changed = true;
						return te.content.text;
					}
					break;
			}
			return text;
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			return HorizontalSlider(position, value, leftValue, rightValue, skin.horizontalSlider, skin.horizontalSliderThumb);
		}

		/// <summary>A press or drag on it sets the value at the mouse's place between the ends.</summary>
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
		{
			int id = NewControl(FocusType.Native);
			Record("HorizontalSlider", "", position, slider == null ? null : slider.normal.background, true, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			Event e = Event.current;
			if (e == null || !enabled)
				return value;
			bool set = false;
			if (e.type == EventType.MouseDown && MouseIn(position))
			{
				GUIUtility.hotControl = id;
				set = true;
			}
			else if (e.type == EventType.MouseDrag && GUIUtility.hotControl == id)
			{
				set = true;
			}
			else if (e.type == EventType.MouseUp && GUIUtility.hotControl == id)
			{
				GUIUtility.hotControl = 0;
				e.Use();
			}
			if (!set)
				return value;
			float t = position.width > 0f ? Mathf.Clamp01((ToLocal(e.screenMousePosition).x - position.x) / position.width) : 0f;
			e.Use();
			changed = true;
			return leftValue + (rightValue - leftValue) * t;
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
		{
			if (image == null)
				throw new ArgumentNullException("image");
			Record("Texture", "", position, image, false, color.a < 1f ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "alpha {0:0.##}", color.a) : null);
		}

		/// <summary>What is drawn until EndScrollView is placed in the view's space, moved by the scroll position.</summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
		{
			NewControl(FocusType.Passive);
			Record("ScrollView", "", position, null, false, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", scrollPosition.x, scrollPosition.y));
			s_Offsets.Push(s_Offset);
			s_Offset = s_Offset + position.position - scrollPosition - viewRect.position;
			return scrollPosition;
		}

		public static void EndScrollView()
		{
			if (s_Offsets.Count > 0)
				s_Offset = s_Offsets.Pop();
		}

		public static void SetNextControlName(string name) { s_NextName = name; }

		/// <summary>Gives the keyboard focus to the control registered under that name by SetNextControlName.</summary>
		public static void FocusControl(string name)
		{
			int id;
			if (name != null && s_Names.TryGetValue(name, out id))
			{
				GUIUtility.keyboardControl = id;
				TextEditor te = GUIUtility.QueryStateObject(typeof(TextEditor), id) as TextEditor;
				if (te != null)
					te.m_HasFocus = true;
			}
			else
			{
				GUIUtility.keyboardControl = 0;
			}
		}
	}

	public partial class GUIElement : Behaviour
	{
		internal virtual Rect GetScreenRect() { return new Rect(); }
	}

	public sealed partial class GUIText : GUIElement
	{
		public string text { get; set; } = "";
		public int fontSize { get; set; }
		public Material material { get; set; } = new Material(Shader.Find("GUI/Text Shader"));
		public float lineSpacing { get; set; } = 1f;
		internal Vector2 pixelOffset { get; set; }

		/// <summary>Bottom-left origin, from the viewport position of its transform and the plain text size estimate.</summary>
		internal override Rect GetScreenRect()
		{
			GUIStyle s = new GUIStyle { fontSize = fontSize };
			Vector2 size = s.CalcSize(new GUIContent(text));
			Vector3 p = transform.position;
			return new Rect(p.x * Screen.width + pixelOffset.x, p.y * Screen.height + pixelOffset.y - size.y, size.x, size.y);
		}
	}

	public sealed partial class GUITexture : GUIElement
	{
		public Texture texture { get; set; }
		public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset { get; set; }

		/// <summary>Bottom-left origin, from the viewport position and scale of its transform and the pixel inset.</summary>
		internal override Rect GetScreenRect()
		{
			Vector3 p = transform.position;
			Vector3 s = transform.lossyScale;
			float w = s.x * Screen.width + pixelInset.width;
			float h = s.y * Screen.height + pixelInset.height;
			return new Rect(p.x * Screen.width - s.x * Screen.width * 0.5f + pixelInset.x, p.y * Screen.height - s.y * Screen.height * 0.5f + pixelInset.y, w, h);
		}
	}
}
