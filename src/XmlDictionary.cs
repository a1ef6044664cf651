/*
 * Stores string-keyed string or int entries and flattens them to one text form shared by XML,
 * where it is the "entries" attribute, and protobuf, where it is ProtoValue. Fill splits that text
 * into pairs and Serialize joins the pairs back. OnlineSaved is a separate optional flag, written
 * only when it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

// this type represents Dictionary<string, TValue> xml serialized
// in case of an error unexpected delimiters might appear,
// this type handles only common string or number types
[ProtoBuf.ProtoContract]
public class XmlDictionary<TValue> : IXmlSerializable
{
	/// <summary>
	/// Protobuf stores the flattened text. The setter calls Fill, which adds to the existing
	/// entries rather than replacing them.
	/// </summary>
	[ProtoBuf.ProtoMember(1)]
	public string ProtoValue { get { return Serialize(); } set { Fill(value); } }

	/// <summary>
	/// Split treats both characters alike, so "a:1,b:2" and "a,1:b,2" parse the same way.
	/// </summary>
	static char[] Delimiters = new char[2] { ',', ':' };
	[ProtoBuf.ProtoMember(2)]
	public Configuration.OptionalValue<bool> OnlineSaved;

	protected Dictionary<string, TValue> Entries = new Dictionary<string, TValue>();
	public Dictionary<string, TValue> Dictionary { get { return Entries; } }
	public TValue this[string key] { get { return Entries[key]; } set { Entries[key] = value; } }

	public XmlSchema GetSchema()
	{
		return null;
	}

	public void ReadXml(XmlReader reader)
	{
		string serDict = reader.GetAttribute("entries");
		Fill(serDict);
		serDict = reader.GetAttribute("OnlineSaved");
		// An empty or missing attribute clears the flag. Any other text sets it to true unless it
		// equals "False" exactly, so a lowercase "false" yields true.
		if (string.IsNullOrEmpty(serDict)) OnlineSaved.Clear();
		else OnlineSaved.SetValue((serDict != false.ToString()));
		reader.Read();
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("entries", Serialize());
		if (OnlineSaved.HasValue()) writer.WriteAttributeString("OnlineSaved", OnlineSaved.GetValue().ToString());
	}

	// returns string Key1:Value1,Key2:Value2,...
	public override string ToString()
	{
		return Serialize();
	}

	public static XmlDictionary<TValue> Deserialize(string s)
	{
		XmlDictionary<TValue> result = new XmlDictionary<TValue>();
		// Returns null for empty text or an odd token count, even if some pairs were already
		// filled.
		if (!result.Fill(s)) return null;
		return result;
	}

	public bool TryGetValue(string key, out TValue value)
	{
		return Entries.TryGetValue(key, out value);
	}

	object GetValue(string valueString)
	{
		if (typeof(TValue) == typeof(string)) return valueString;

		// int.Parse throws on text that is not a number.
		if (typeof(TValue) == typeof(int)) return int.Parse(valueString);

		App.Globals.Global.Fail("XmlDictionary supports only string and int values");
		return null;
	}

	bool Fill(string sourceString)
	{
		if (string.IsNullOrEmpty(sourceString)) return false;
		bool result = true;
		string[] dictString = sourceString.Split(Delimiters);
		int dictStringCount = dictString.Length;			
		// With an odd count the last token is dropped. For example, "a:1,b" gives the tokens a, 1
		// and b; only a=1 is stored, and the method returns false.
		if (dictStringCount % 2 != 0) {
			App.Globals.Global.LogErrorMessage(GetType().Name + ": inconsistent attribute count, string = " + sourceString, null);
			dictStringCount --;
			result = false;
		}
		for (int i = 0; i < dictStringCount; ) {
			string key = dictString[i++];
			string valueString = dictString[i++];
			object value = GetValue(valueString);
			// When a key repeats, the later value wins.
			Entries[key] = (TValue)value;
		}
		return result;
	}

	string Serialize()
	{
		// Pairs whose key or value contains a delimiter are only logged. They are still written
		// out and will split wrongly on reading.
		foreach (string key in Entries.Keys.Where(c => Delimiters
			.Any(d => (c + Entries[c]).Contains(d))))
			App.Globals.Global.LogMessage(string.Format(
				"{0}: key-value pair isn't allowed to contain delimiter elements ({1}:{2})",
				GetType().Name, key, Entries[key]), null);

		string result = Entries.Keys.Aggregate(string.Empty, (core, key) =>
			core + string.Format("{0}:{1},", key, Entries[key]));

		// Removes the trailing comma. An empty dictionary yields an empty string.
		return result.Trim(',');
	}
}
