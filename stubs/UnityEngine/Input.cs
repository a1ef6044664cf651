// Stand-in of the Unity engine: Input (keys, mouse, touches, acceleration) as fed by EngineHost, KeyCode, Touch.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Clear = 12,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Space = 32,
		Exclaim = 33,
		DoubleQuote = 34,
		Hash = 35,
		Dollar = 36,
		Ampersand = 38,
		Quote = 39,
		LeftParen = 40,
		RightParen = 41,
		Asterisk = 42,
		Plus = 43,
		Comma = 44,
		Minus = 45,
		Period = 46,
		Slash = 47,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		Colon = 58,
		Semicolon = 59,
		Less = 60,
		Equals = 61,
		Greater = 62,
		Question = 63,
		At = 64,
		LeftBracket = 91,
		Backslash = 92,
		RightBracket = 93,
		Caret = 94,
		Underscore = 95,
		BackQuote = 96,
		A = 97,
		B = 98,
		C = 99,
		D = 100,
		E = 101,
		F = 102,
		G = 103,
		H = 104,
		I = 105,
		J = 106,
		K = 107,
		L = 108,
		M = 109,
		N = 110,
		O = 111,
		P = 112,
		Q = 113,
		R = 114,
		S = 115,
		T = 116,
		U = 117,
		V = 118,
		W = 119,
		X = 120,
		Y = 121,
		Z = 122,
		Delete = 127,
		Keypad0 = 256,
		Keypad1 = 257,
		Keypad2 = 258,
		Keypad3 = 259,
		Keypad4 = 260,
		Keypad5 = 261,
		Keypad6 = 262,
		Keypad7 = 263,
		Keypad8 = 264,
		Keypad9 = 265,
		KeypadPeriod = 266,
		KeypadDivide = 267,
		KeypadMultiply = 268,
		KeypadMinus = 269,
		KeypadPlus = 270,
		KeypadEnter = 271,
		KeypadEquals = 272,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Insert = 277,
		Home = 278,
		End = 279,
		PageUp = 280,
		PageDown = 281,
		F1 = 282,
		F2 = 283,
		F3 = 284,
		F4 = 285,
		F5 = 286,
		F6 = 287,
		F7 = 288,
		F8 = 289,
		F9 = 290,
		F10 = 291,
		F11 = 292,
		F12 = 293,
		F13 = 294,
		F14 = 295,
		F15 = 296,
		Numlock = 300,
		CapsLock = 301,
		ScrollLock = 302,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		RightApple = 309,
		LeftApple = 310,
		LeftWindows = 311,
		RightWindows = 312,
		AltGr = 313,
		Help = 315,
		Print = 316,
		SysReq = 317,
		Break = 318,
		Menu = 319,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325,
		Mouse3 = 326,
		Mouse4 = 327,
		Mouse5 = 328,
		Mouse6 = 329
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public partial struct Touch
	{
		public int fingerId { get; internal set; }
		public Vector2 position { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	public sealed partial class Input
	{
		private sealed class Slot
		{
			public Vector2? MouseDown;
			public Vector2? MouseUp;
			public readonly List<KeyCode> KeysDown = new List<KeyCode>();
			public readonly List<KeyCode> KeysUp = new List<KeyCode>();
			public string Text;
		}

		private static readonly List<Slot> s_Slots = new List<Slot>();
		private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		private static readonly bool[] s_MouseHeld = new bool[3];
		private static readonly bool[] s_MouseDown = new bool[3];
		private static readonly bool[] s_MouseUp = new bool[3];
		private static Vector3 s_MousePosition;
		private static Vector3 s_LastMousePosition;
		private static Touch[] s_Touches = new Touch[0];
		private static string s_InputString = "";
		internal static Vector3 s_Acceleration = new Vector3(0f, 0f, -1f);

		internal static void Reset()
		{
			s_Slots.Clear();
			s_Held.Clear();
			s_Down.Clear();
			s_Up.Clear();
			Array.Clear(s_MouseHeld, 0, 3);
			Array.Clear(s_MouseDown, 0, 3);
			Array.Clear(s_MouseUp, 0, 3);
			s_MousePosition = Vector3.zero;
			s_LastMousePosition = Vector3.zero;
			s_Touches = new Touch[0];
			s_InputString = "";
			s_Acceleration = new Vector3(0f, 0f, -1f);
		}

		private static Slot SlotAt(int index)
		{
			while (s_Slots.Count <= index)
				s_Slots.Add(new Slot());
			return s_Slots[index];
		}

		internal static void FeedClick(Vector2 guiPosition)
		{
			int i = 0;
			while (SlotAt(i).MouseDown.HasValue || SlotAt(i).MouseUp.HasValue || SlotAt(i + 1).MouseDown.HasValue || SlotAt(i + 1).MouseUp.HasValue)
				i++;
			SlotAt(i).MouseDown = guiPosition;
			SlotAt(i + 1).MouseUp = guiPosition;
		}

		internal static void FeedKey(KeyCode key)
		{
			int i = 0;
			while (SlotAt(i).KeysDown.Contains(key) || SlotAt(i).KeysUp.Contains(key) || SlotAt(i + 1).KeysDown.Contains(key) || SlotAt(i + 1).KeysUp.Contains(key))
				i++;
			SlotAt(i).KeysDown.Add(key);
			SlotAt(i + 1).KeysUp.Add(key);
		}

		internal static void FeedText(string text)
		{
			int i = 0;
			while (SlotAt(i).Text != null)
				i++;
			SlotAt(i).Text = text;
		}

		private static Vector3 FromGui(Vector2 p) { return new Vector3(p.x, Screen.height - p.y, 0f); }

		/// <summary>Applies the input fed for this frame and returns the GUI events it makes.</summary>
		internal static List<Event> BeginFrame()
		{
			Slot slot = s_Slots.Count > 0 ? s_Slots[0] : new Slot();
			if (s_Slots.Count > 0)
				s_Slots.RemoveAt(0);
			s_LastMousePosition = s_MousePosition;
			Array.Clear(s_MouseDown, 0, 3);
			Array.Clear(s_MouseUp, 0, 3);
			s_Down.Clear();
			s_Up.Clear();
			List<Event> events = new List<Event>();
			List<Touch> touches = new List<Touch>();
			bool mobile = Application.isMobilePlatform;
			bool wasHeld = s_MouseHeld[0];

			if (slot.MouseDown.HasValue)
			{
				s_MousePosition = FromGui(slot.MouseDown.Value);
				s_MouseDown[0] = true;
				s_MouseHeld[0] = true;
				events.Add(new Event { type = EventType.MouseDown, button = 0, clickCount = 1, screenMousePosition = slot.MouseDown.Value });
				if (mobile)
					touches.Add(new Touch { fingerId = 0, position = s_MousePosition, phase = TouchPhase.Began });
			}
			else if (slot.MouseUp.HasValue)
			{
				s_MousePosition = FromGui(slot.MouseUp.Value);
			}
			else if (wasHeld && mobile)
			{
				touches.Add(new Touch { fingerId = 0, position = s_MousePosition, phase = TouchPhase.Stationary });
			}

			foreach (KeyCode k in slot.KeysDown)
			{
				s_Down.Add(k);
				s_Held.Add(k);
				events.Add(new Event { type = EventType.KeyDown, keyCode = k, character = k == KeyCode.Return ? '\n' : '\0', screenMousePosition = GuiMouse() });
			}
			s_InputString = slot.Text ?? "";
			foreach (char c in s_InputString)
			{
				KeyCode code = c == '\b' ? KeyCode.Backspace : (c == '\n' || c == '\r') ? KeyCode.Return : KeyCode.None;
				events.Add(new Event { type = EventType.KeyDown, character = code == KeyCode.None ? c : '\0', keyCode = code, screenMousePosition = GuiMouse() });
			}

			if (slot.MouseUp.HasValue && s_MouseHeld[0])
			{
				s_MouseUp[0] = true;
				s_MouseHeld[0] = false;
				events.Add(new Event { type = EventType.MouseUp, button = 0, clickCount = 1, screenMousePosition = slot.MouseUp.Value });
				if (mobile)
					touches.Add(new Touch { fingerId = 0, position = s_MousePosition, phase = TouchPhase.Ended });
			}
			foreach (KeyCode k in slot.KeysUp)
			{
				if (!s_Held.Remove(k))
					continue;
				s_Up.Add(k);
				events.Add(new Event { type = EventType.KeyUp, keyCode = k, screenMousePosition = GuiMouse() });
			}
			s_Touches = touches.ToArray();
			return events;
		}

		internal static Vector2 GuiMouse() { return new Vector2(s_MousePosition.x, Screen.height - s_MousePosition.y); }

		private static KeyCode KeyFromName(string name)
		{
			if (name == null)
				throw new ArgumentException("Input Key named:  is unknown");
			string n = name.Trim().ToLowerInvariant();
			switch (n)
			{
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
				case "enter": return KeyCode.KeypadEnter;
				case "return": return KeyCode.Return;
				case "escape": return KeyCode.Escape;
				case "space": return KeyCode.Space;
				case "backspace": return KeyCode.Backspace;
				case "tab": return KeyCode.Tab;
				case "delete": return KeyCode.Delete;
				case "left shift": return KeyCode.LeftShift;
				case "right shift": return KeyCode.RightShift;
				case "left ctrl": return KeyCode.LeftControl;
				case "right ctrl": return KeyCode.RightControl;
				case "left alt": return KeyCode.LeftAlt;
				case "right alt": return KeyCode.RightAlt;
				case "[+]": return KeyCode.KeypadPlus;
				case "[-]": return KeyCode.KeypadMinus;
				case "+": return KeyCode.Plus;
				case "-": return KeyCode.Minus;
				case "mouse 0": return KeyCode.Mouse0;
				case "mouse 1": return KeyCode.Mouse1;
				case "mouse 2": return KeyCode.Mouse2;
			}
			if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z')
				return (KeyCode)n[0];
			if (n.Length == 1 && n[0] >= '0' && n[0] <= '9')
				return (KeyCode)n[0];
			if (n.Length == 3 && n[0] == '[' && n[2] == ']' && n[1] >= '0' && n[1] <= '9')
				return KeyCode.Keypad0 + (n[1] - '0');
			if (n.Length >= 2 && n[0] == 'f')
			{
				int f;
				if (int.TryParse(n.Substring(1), out f) && f >= 1 && f <= 15)
					return KeyCode.F1 + (f - 1);
			}
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		public static bool GetKey(KeyCode key)
		{
			if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2)
				return s_MouseHeld[key - KeyCode.Mouse0];
			return s_Held.Contains(key) || s_Down.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2)
				return s_MouseDown[key - KeyCode.Mouse0];
			return s_Down.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2)
				return s_MouseUp[key - KeyCode.Mouse0];
			return s_Up.Contains(key);
		}

		public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }

		/// <summary>Unsmoothed: the arrow keys (or WASD) give -1, 0 or 1; the mouse axes its move since the last frame.</summary>
		public static float GetAxis(string axisName)
		{
			switch (axisName)
			{
				case "Horizontal":
					return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
				case "Vertical":
					return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
				case "Mouse X":
					return (s_MousePosition.x - s_LastMousePosition.x) * 0.1f;
				case "Mouse Y":
					return (s_MousePosition.y - s_LastMousePosition.y) * 0.1f;
				case "Mouse ScrollWheel":
					return 0f;
			}
			throw new ArgumentException("Input Axis " + axisName + " is not setup.\n To change the input settings use: Edit -> Project Settings -> Input");
		}

		public static bool GetMouseButton(int button) { return button >= 0 && button < 3 && s_MouseHeld[button]; }
		public static bool GetMouseButtonDown(int button) { return button >= 0 && button < 3 && s_MouseDown[button]; }
		public static bool GetMouseButtonUp(int button) { return button >= 0 && button < 3 && s_MouseUp[button]; }

		/// <summary>Bottom-left origin, as the engine gives it.</summary>
		public static Vector3 mousePosition { get { return s_MousePosition; } }

		public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
		public static int touchCount { get { return s_Touches.Length; } }

		public static Touch GetTouch(int index)
		{
			if (index < 0 || index >= s_Touches.Length)
				throw new ArgumentException("Index out of bounds.");
			return s_Touches[index];
		}

		public static Vector3 acceleration { get { return s_Acceleration; } }
		public static string inputString { get { return s_InputString; } }
	}
}
