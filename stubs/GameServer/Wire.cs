// Stand-in of the game's server: the text forms of the game's protocol (field escapes, lists, entries).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace GameServerStandIn
{
	/// <summary>
	/// The escapes and list notation that the game's ProtocolHandler.Encode/Decode and its parsers use.
	/// </summary>
	public static class Wire
	{
		public static string Encode(string text)
		{
			return (text ?? string.Empty).Replace("\\", "\\92").Replace("=", "\\61").Replace("&", "\\38").Replace("\n", "\\10").Replace(";", "\\59");
		}

		public static string Decode(string text)
		{
			return text.Replace("\\61", "=").Replace("\\38", "&").Replace("\\10", "\n").Replace("\\59", ";").Replace("\\92", "\\");
		}

		/// <summary>"(a,b,c)"</summary>
		public static string Tuple(params object[] items)
		{
			return "(" + string.Join(",", items.Select(Text)) + ")";
		}

		/// <summary>"((..),(..))": a list that the game reads with its ListReader.</summary>
		public static string List(IEnumerable<string> items)
		{
			return "(" + string.Join(",", items) + ")";
		}

		/// <summary>The items of a list without the outer parentheses (queryplayers, getduelranking).</summary>
		public static string Bare(IEnumerable<string> items)
		{
			return string.Join(",", items);
		}

		public static string Text(object value)
		{
			if (value is float || value is double)
			{
				return Convert.ToDouble(value).ToString("0.000", CultureInfo.InvariantCulture);
			}

			if (value is bool)
			{
				return (bool)value ? "1" : "0";
			}

			return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
		}

		public static string Base64(string text)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
		}

		public static string FromBase64(string text)
		{
			try
			{
				return Encoding.UTF8.GetString(Convert.FromBase64String(text ?? string.Empty));
			}
			catch (FormatException)
			{
				return null;
			}
		}

		public static long UnixMs(DateTime time)
		{
			return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}

		public static DateTime FromUnixMs(long ms)
		{
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(ms);
		}

		/// <summary>
		/// Splits a list in the game's notation into its top-level items: "(a,(b,c))" gives "a" and "(b,c)".
		/// </summary>
		public static List<string> Items(string text)
		{
			var items = new List<string>();
			text = (text ?? string.Empty).Trim();
			if (text.Length >= 2 && text[0] == '(' && ClosingParenthesis(text) == text.Length - 1)
			{
				text = text.Substring(1, text.Length - 2);
			}

			int depth = 0;
			int start = 0;
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '(')
				{
					depth++;
				}
				else if (text[i] == ')')
				{
					depth--;
				}
				else if (text[i] == ',' && depth == 0)
				{
					items.Add(text.Substring(start, i - start));
					start = i + 1;
				}
			}

			if (text.Length > 0)
			{
				items.Add(text.Substring(start));
			}

			return items;
		}

		private static int ClosingParenthesis(string text)
		{
			int depth = 0;
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '(')
				{
					depth++;
				}
				else if (text[i] == ')' && --depth == 0)
				{
					return i;
				}
			}

			return -1;
		}
	}
}
