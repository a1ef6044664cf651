namespace Magic.Gui.Unity.Reader
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using App.Globals;
	using AssetStreaming;
	using Client.Network;
	using LightmapTransfer;
	using Magic.Gui.Unity.Controls;
	using UnityEngine;

	/// <summary>
	/// Reads what the layouts name (skins, colours, fonts, styles) into the engine's GUI types.
	/// </summary>
	public static class GuiHelper
	{
		private const string ScaleGridLeft = "scaleGridLeft";
		private const string ScaleGridRight = "scaleGridRight";
		private const string ScaleGridTop = "scaleGridTop";
		private const string ScaleGridBottom = "scaleGridBottom";

		private static Dictionary<string, Font> fontCache = new Dictionary<string, Font>();
		private static GUIStyle controlVisibilityStyle;

		/// <summary>
		/// Loads the texture of a skin. A skin is a path below the GUI folder ("Textures/Button.png") or a Flex embed
		/// ("@Embed(source='Textures/Button.png', scaleGridLeft='4', ...)"), whose other attributes go to uniqueAttributeValues.
		/// </summary>
		public static Texture2D CreateImage(ServiceLocator state, string skin, Dictionary<string, string> uniqueAttributeValues, bool logError)
		{
			if (string.IsNullOrEmpty(skin))
			{
				return null;
			}

			string source = ParseSkin(skin, uniqueAttributeValues);
			if (string.IsNullOrEmpty(source))
			{
				return null;
			}

			foreach (string folder in ServiceLocator.Get<GuiState>().GetFolderNames())
			{
				Texture2D texture = AssetBundleManager.LoadTrackedAsset((AdSlotHost)state, folder + "/" + source) as Texture2D;
				if (texture != null)
				{
					return texture;
				}
			}

			if (logError)
			{
				Global.LogErrorCategory(LogCat.GUI, "GuiHelper: texture '" + source + "' not found", null);
			}
			return null;
		}

		public static Texture2D CreateImage(ServiceLocator state, string skin, bool logError)
		{
			return CreateImage(state, skin, null, logError);
		}

		/// <summary>
		/// Sets the border of a nine-sliced skin from the scale grid that CreateImage read.
		/// </summary>
		public static void CopyRectOffsetValues(Dictionary<string, string> uniqueAttributeValues, Texture2D texture, RectOffset border)
		{
			if (uniqueAttributeValues == null || texture == null || border == null)
			{
				return;
			}

			int value;
			if (TryGetInt(uniqueAttributeValues, ScaleGridLeft, out value))
			{
				border.left = value;
			}
			if (TryGetInt(uniqueAttributeValues, ScaleGridTop, out value))
			{
				border.top = value;
			}
			if (TryGetInt(uniqueAttributeValues, ScaleGridRight, out value))
			{
				border.right = texture.width - value;
			}
			if (TryGetInt(uniqueAttributeValues, ScaleGridBottom, out value))
			{
				border.bottom = texture.height - value;
			}
		}

		/// <summary>
		/// Reads a Flex colour ("#RRGGBB", "0xRRGGBB", or with alpha first: "#AARRGGBB").
		/// </summary>
		public static Color GetColor(string color)
		{
			string hex = color == null ? string.Empty : color.Trim();
			if (hex.StartsWith("#"))
			{
				hex = hex.Substring(1);
			}
			else if (hex.StartsWith("0x") || hex.StartsWith("0X"))
			{
				hex = hex.Substring(2);
			}

			uint value;
			if ((hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
			{
				float alpha = hex.Length == 8 ? ((value >> 24) & 0xFF) / 255f : 1f;
				return new Color(((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f, alpha);
			}

			Global.LogErrorCategory(LogCat.GUI, "GuiHelper: invalid color '" + color + "'", null);
			return Color.white;
		}

		public static Color GetColor(string color, Color defaultColor)
		{
			return string.IsNullOrEmpty(color) ? defaultColor : GetColor(color);
		}

		/// <summary>
		/// A copy of the named style of the current skin, for a control to change; null if the skin has none.
		/// </summary>
		public static GUIStyle FindStyle(string name)
		{
			GUIStyle style = GUI.skin.FindStyle(name);
			if (style == null)
			{
				Global.LogErrorCategory(LogCat.GUI, "GuiHelper: style '" + name + "' not found", null);
				return null;
			}
			return new GUIStyle(style);
		}

		public static Font GetFont(ServiceLocator state, string family, string fontWeight, string fontStyle)
		{
			FontStyle style = GetFontStyle(fontWeight, fontStyle);
			if (style == FontStyle.Normal)
			{
				return GetFont(state, family);
			}
			return GetFont(state, family + "-" + (style == FontStyle.BoldAndItalic ? "BoldItalic" : style.ToString()));
		}

		/// <summary>
		/// Loads the font of that name from the Fonts folder below the GUI folder.
		/// </summary>
		public static Font GetFont(ServiceLocator state, string name)
		{
			Font font;
			if (fontCache.TryGetValue(name, out font) && font != null)
			{
				return font;
			}

			foreach (string folder in ServiceLocator.Get<GuiState>().GetFolderNames())
			{
				font = AssetBundleManager.LoadTrackedAsset((AdSlotHost)state, folder + "/Fonts/" + name) as Font;
				if (font != null)
				{
					fontCache[name] = font;
					return font;
				}
			}
			return null;
		}

		public static FontStyle GetFontStyle(string fontWeight, string fontStyle)
		{
			bool bold = fontWeight == "bold";
			bool italic = fontStyle == "italic";
			return bold ? (italic ? FontStyle.BoldAndItalic : FontStyle.Bold) : (italic ? FontStyle.Italic : FontStyle.Normal);
		}

		public static void GetFontStyle(FontStyle style, out string fontWeight, out string fontStyle)
		{
			fontWeight = style == FontStyle.Bold || style == FontStyle.BoldAndItalic ? "bold" : "normal";
			fontStyle = style == FontStyle.Italic || style == FontStyle.BoldAndItalic ? "italic" : "normal";
		}

		/// <summary>
		/// A one-pixel texture of a colour, to fill a rect.
		/// </summary>
		public static Texture2D CreateTexture(Color color)
		{
			Texture2D texture = new Texture2D(1, 1);
			texture.SetPixels(new Color[] { color });
			texture.Apply(false, false);
			return texture;
		}

		/// <summary>
		/// The control of that id and type in the GUI of a state, or null.
		/// </summary>
		public static T FindControl<T>(string id, ServiceLocator state) where T : Control
		{
			if (state == null || state.GetScreenState() == null)
			{
				return null;
			}
			return state.GetScreenState().GetControlById<T>(id);
		}

		/// <summary>
		/// Whether controls follow the keyboard focus (platforms with a mouse or keys, not the touch screens).
		/// </summary>
		public static bool AssertGUIStyleCat()
		{
			return Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android;
		}

		/// <summary>
		/// The style of the debug outline that shows each control's bounds.
		/// </summary>
		public static GUIStyle ControlVisibilityStyle()
		{
			if (controlVisibilityStyle == null)
			{
				controlVisibilityStyle = new GUIStyle();
				controlVisibilityStyle.normal.background = CreateTexture(new Color(1f, 0f, 0f, 0.25f));
			}
			return controlVisibilityStyle;
		}

		private static string ParseSkin(string skin, Dictionary<string, string> attributes)
		{
			string text = skin.Trim();
			int open = text.IndexOf("Embed(", StringComparison.Ordinal);
			if (open < 0)
			{
				return text;
			}

			int close = text.LastIndexOf(')');
			string inner = text.Substring(open + 6, (close > open ? close : text.Length) - open - 6);
			string source = null;
			foreach (string part in inner.Split(','))
			{
				string[] pair = part.Split(new[] { '=' }, 2);
				string value = pair[pair.Length - 1].Trim().Trim('\'', '"');
				string key = pair.Length == 2 ? pair[0].Trim() : "source";
				if (key == "source")
				{
					source = value;
				}
				else if (attributes != null)
				{
					attributes[key] = value;
				}
			}
			return source;
		}

		private static bool TryGetInt(Dictionary<string, string> values, string key, out int result)
		{
			string text;
			result = 0;
			return values.TryGetValue(key, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
		}
	}
}
