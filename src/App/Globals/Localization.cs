using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ProtoBuf;
using UnityEngine;

namespace App.Globals
{
	/// <summary>
	/// The game's texts: the string tables (a StringTableList in Resources/Strings/stringtables), of which those
	/// whose attributes match the current variables (language, edition, platform, package) make up the active texts.
	/// </summary>
	public static class Localization
	{
		/// <summary>
		/// The resource that holds the serialized string tables.
		/// </summary>
		public const string TablesResource = "Strings/stringtables";

		private static StringTableList tables = new StringTableList();

		private static readonly Dictionary<string, string> variables = new Dictionary<string, string>();

		private static readonly Dictionary<string, string> texts = new Dictionary<string, string>();

		/// <summary>
		/// Reads the string tables from the resources and builds the active texts.
		/// </summary>
		public static void Unserialize()
		{
			TextAsset asset = Resources.Load(TablesResource) as TextAsset;
			if (asset == null)
			{
				Global.LogErrorMessage("Localization: string tables '" + TablesResource + "' not found", null);
				return;
			}
			using (MemoryStream stream = new MemoryStream(asset.bytes))
			{
				Unserialize(stream);
			}
		}

		/// <summary>
		/// Reads serialized string tables and builds the active texts.
		/// </summary>
		public static void Unserialize(Stream stream)
		{
			tables = Serializer.Deserialize<StringTableList>(stream) ?? new StringTableList();
			Reload();
		}

		/// <summary>
		/// Sets a variable that string tables are chosen by.
		/// </summary>
		public static void SetVariable(string name, string value)
		{
			variables[name] = value;
		}

		public static void ClearVariables()
		{
			variables.Clear();
		}

		/// <summary>
		/// Builds the active texts anew from the tables that match the variables; later tables override earlier ones.
		/// </summary>
		public static void Reload()
		{
			texts.Clear();
			foreach (StringTable table in tables.stringTables)
			{
				if (!table.attributes.IsCompatible(variables))
				{
					continue;
				}
				foreach (KeyValuePair<string, string> entry in table.values)
				{
					texts[entry.Key] = entry.Value;
				}
			}
		}

		/// <summary>
		/// Returns the text of a key; a missing key is logged and comes back as the key itself.
		/// </summary>
		public static string Get(string key)
		{
			string text = GetOrDefault(key, null);
			if (text == null)
			{
				Global.LogCategoryMessage(LogCat.GUI, "Localization: no text for '" + key + "'", null);
				return key;
			}
			return text;
		}

		/// <summary>
		/// Returns the text of a key, or the fallback where there is none.
		/// </summary>
		public static string GetOrDefault(string key, string fallback)
		{
			string text;
			if (key != null && texts.TryGetValue(key, out text))
			{
				return text;
			}
			return fallback;
		}

		/// <summary>
		/// Returns the active texts whose keys match a regular expression, in key order.
		/// </summary>
		public static List<KeyValuePair<string, string>> FindEntries(string pattern)
		{
			Regex regex = new Regex(pattern);
			List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();
			foreach (KeyValuePair<string, string> entry in texts)
			{
				if (regex.IsMatch(entry.Key))
				{
					entries.Add(entry);
				}
			}
			entries.Sort((x, y) => string.CompareOrdinal(x.Key, y.Key));
			return entries;
		}
	}
}
