/*
 * Holds one JSON object as an ordered list of Js entries, each created from a key string and a JS
 * value. JsonNode is itself a JS, so it can be stored wherever a JS value is expected. Entries
 * keep insertion order and duplicates are never merged. ToJson writes them out as text.
 */
using System.Collections.Generic;

namespace Json
{
	public class JsonNode : HasOffers.JS
	{
		public System.Collections.Generic.List<HasOffers.Js> Entries = new System.Collections.Generic.List<HasOffers.Js>();
		/// <summary>
		/// Only End reads this, and only for BeginArray nodes. It is empty by default, and
		/// BeginArray sets it to the array's key or to null.
		/// </summary>
		public string PendingKey = string.Empty;
		public JsonNode Parent;
		public bool IsNested = false;

		public JsonNode ()
		{
		}

		public JsonNode (JsonNode parent)
		{
			Parent = parent;
		}

		public JsonNode (HasOffers.JS value)
		{
			Entries.Add (new HasOffers.Js ("0", value));
		}

		public JsonNode (List<HasOffers.JS> values)
		{
			for (int i = 0; i < values.Count; i++) {
				// Each key is the position as a string, so a list of three values gives entries
				// "0", "1" and "2".
				Entries.Add (new HasOffers.Js (i.ToString (), values [i]));
			}
		}

		public void Add (string key, HasOffers.JS value) {
			Entries.Add (new HasOffers.Js (key, value));
		}

		public void Add (int index, HasOffers.JS value) {
			Entries.Add (new HasOffers.Js (index.ToString (), value));
		}

		public void Add (HasOffers.JS value) {
			Entries.Add (new HasOffers.Js (null, value));
		}

		public HasOffers.JS Get (string key)
		{
			foreach (HasOffers.Js entry in Entries) {
				if (entry.aWL == key) {
					return entry.aWl;
				}
			}

			return null;
		}

		public HasOffers.JS Get (int index)
		{
			// Here index is a position in Entries, not a key, and a value out of range throws from
			// the List indexer.
			return Entries [index].aWl;
		}

		public int GetCount () {
			return Entries.Count;
		}

		public HasOffers.JU ToArray ()
		{
			List <HasOffers.JS> values = new List <HasOffers.JS> ();

			for (int i = 0; i < Entries.Count; i++) {
				values.Add (Entries [i].aWl);
			}

			return new HasOffers.JU (values);
		}

		public string ToJson ()
		{
			// A node whose single entry has a null or empty aWL is printed as that value alone,
			// without braces. This is how a keyless single value comes out unwrapped.
			if (Entries.Count == 1) {
				if (Entries [0].aWL == string.Empty || Entries [0].aWL == null) {
					return Entries [0].aWl.A ();
				}
			}

			// Otherwise each entry is written as a quoted aWL, a colon and the value, with commas
			// between entries. Two entries a and b give {"a":…,"b":…}, and no entries give {}. A
			// null aWL concatenates as empty text.
			string json = "{";
			string previous;

			if (Entries.Count > 0) {
				previous = json;
				json = previous + "\"" + Entries [0].aWL + "\":" + Entries [0].aWl.A ();
			}

			for (int i = 1; i < Entries.Count; i++) {
				previous = json;
				json = previous + ",\"" + Entries [i].aWL + "\":" + Entries [i].aWl.A ();
			}

			json += "}";

			return json;
		}
	}
}
