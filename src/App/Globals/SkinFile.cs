/*
 * Loads a key=value text asset from Strings/gamebase and answers string lookups by key. Load
 * builds the path from the name, fetches the TextAsset through the asset bundle manager and parses
 * it line by line into a dictionary; it returns null when the asset cannot be loaded. StringTable
 * is a protobuf contract that pairs an attribute set with a string dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

namespace App.Globals
{
    public class SkinFile
    {
        private string path;

        private Dictionary<string, string> entries = new Dictionary<string, string>();

        /// <summary>
        /// Private, so Load is the only way to create a SkinFile.
        /// </summary>
        private SkinFile()
        {
        }

        public static SkinFile Load(string name)
        {
            SkinFile skinFile = new SkinFile();
            skinFile.path = "Strings/gamebase/" + name + ".txt";
            TextAsset textAsset = AssetStreaming.AssetBundleManager.LoadTrackedAsset(null, skinFile.path) as TextAsset;
            if (textAsset == null)
            {
                Global.LogErrorMessage("failed to load skinfile '" + skinFile.path + "'", null);
                return null;
            }
            skinFile.Parse(textAsset.text);
            return skinFile;
        }

        /// <summary>
        /// Returns null for a key that is absent.
        /// </summary>
        public string Get(string key)
        {
            string result;
            if (!this.entries.TryGetValue(key, out result))
            {
                return null;
            }
            return result;
        }

        private void Parse(string text)
        {
            using (StringReader stringReader = new StringReader(text))
            {
                string line;
                while ((line = stringReader.ReadLine()) != null)
                {
                    this.ParseLine(line);
                }
            }
        }

        /// <summary>
        /// Splits at the first '=', so "a=b=c" gives key "a" and value "b=c". A line with no '=',
        /// including a blank line, is logged and skipped. For a repeated key the first value is
        /// kept and the later one is logged.
        /// </summary>
        private void ParseLine(string line)
        {
            int num = line.IndexOf('=');
            if (num < 0)
            {
                Global.LogErrorMessage("SkinFile '" + this.path + "', failed to parse line '" + line + "'", null);
                return;
            }
            string key = line.Substring(0, num);
            string value = line.Substring(num + 1);
            if (this.entries.ContainsKey(key))
            {
                Global.LogErrorMessage(string.Concat(new string[]
				{
					"SkinFile '",
					this.path,
					"', key '",
					key,
					"' defined twice"
				}), null);
                return;
            }
            this.entries[key] = value;
        }
    }

    /// <summary>
    /// Protobuf message with the attributes as field 1 and the key/value strings as field 2.
    /// </summary>
    [ProtoBuf.ProtoContract]
    internal class StringTable
    {
        [ProtoBuf.ProtoMember(1)]
        public StringAttributeSet attributes = new StringAttributeSet();

        [ProtoBuf.ProtoMember(2)]
        public Dictionary<string, string> values = new Dictionary<string, string>();
    }
}
