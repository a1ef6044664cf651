/*
 * Builds a tree of JsonNode objects through chained calls and renders it as JSON text with ToJson.
 * Current is the node that Add writes to. Start and BeginArray push a child whose Parent is the
 * old Current, and End pops back to that Parent. Start links its child into the parent at once.
 * BeginArray keeps its child detached and only turns the child's values into a JU, added to the
 * parent, when End runs. Unity vector, quaternion, colour and rect values are stored as a JU list
 * of Jt component values.
 */
using UnityEngine;

namespace Json
{
	public class JsonBuilder
	{
		/// <summary>
		/// Every Add, Start and BeginArray acts on this node. It starts as a root with no parent,
		/// and End never moves above a node whose Parent is null. So each Start or BeginArray needs
		/// one matching End to bring Current back to the root.
		/// </summary>
		public JsonNode Current = new JsonNode ();

		public JsonBuilder ()
		{
		}

		public string ToJson ()
		{
			// This renders only Current, so while a Start or BeginArray is still open the text
			// covers just that unfinished child. Call End once per open level first to get the
			// whole document.
			return Current.ToJson ();
		}

		/// <summary>
		/// Each value type comes in three forms: with a string key, with an int index, and with no
		/// key. All three append a new entry to Current, so adding the same key twice keeps both
		/// entries.
		/// </summary>
		public JsonBuilder Add (string key, string value)
		{
			Current.Add (key, new HasOffers.JT (value));
			return this;
		}

		/// <summary>
		/// JsonNode.Add turns the index into a string key, so Add(2, "x") stores the entry under
		/// "2". It does not replace anything or place anything at position 2.
		/// </summary>
		public JsonBuilder Add (int index, string value)
		{
			Current.Add (index, new HasOffers.JT (value));
			return this;
		}

		/// <summary>
		/// A keyless entry gets a null key. If it is Current's only entry, JsonNode.ToJson prints
		/// the bare value with no braces.
		/// </summary>
		public JsonBuilder Add (string value)
		{
			Current.Add (new HasOffers.JT (value));
			return this;
		}

		public JsonBuilder Add (string key, float value)
		{
			Current.Add (key, new HasOffers.Jt (value));
			return this;
		}

		public JsonBuilder Add (int index, float value)
		{
			Current.Add (index, new HasOffers.Jt (value));
			return this;
		}

		public JsonBuilder Add (float value)
		{
			Current.Add (new HasOffers.Jt (value));
			return this;
		}

		public JsonBuilder Add (string key, bool value)
		{
			Current.Add (key, new HasOffers.JV (value));
			return this;
		}

		public JsonBuilder Add (int index, bool value)
		{
			Current.Add (index, new HasOffers.JV (value));
			return this;
		}

		public JsonBuilder Add (bool value)
		{
			Current.Add (new HasOffers.JV (value));
			return this;
		}

		public JsonBuilder Add (string key, Vector2 value)
		{
			// Components are stored in x, y order as two Jt values inside one JU, so Vector2(1, 2)
			// becomes a single entry holding two items. The Vector3, Vector4 and Quaternion
			// overloads below follow the same pattern with z and then w.
			System.Collections.Generic.List <HasOffers.JS> values = new System.Collections.Generic.List <HasOffers.JS> ();
			values.Add (new HasOffers.Jt (value.x));
			values.Add (new HasOffers.Jt (value.y));
			Current.Add (key, new HasOffers.JU (values));
			return this;
		}

		public JsonBuilder Add (int index, Vector2 value)
		{
			System.Collections.Generic.List <HasOffers.JS> values = new System.Collections.Generic.List <HasOffers.JS> ();
			values.Add (new HasOffers.Jt (value.x));
			values.Add (new HasOffers.Jt (value.y));
			Current.Add (index, new HasOffers.JU (values));
			return this;
		}

		public JsonBuilder Add (Vector2 value)
		{
			System.Collections.Generic.List <HasOffers.JS> values = new System.Collections.Generic.List <HasOffers.JS> ();
			values.Add (new HasOffers.Jt (value.x));
			values.Add (new HasOffers.Jt (value.y));
			Current.Add (new HasOffers.JU (values));
			return this;
		}

		public JsonBuilder Add (string key, Vector3 value)
		{
			System.Collections.Generic.List <HasOffers.JS> values = new System.Collections.Generic.List <HasOffers.JS> ();
			values.Add (new HasOffers.Jt (value.x));
			values.Add (new HasOffers.Jt (value.y));
			values.Add (new HasOffers.Jt (value.z));
			Current.Add (key, new HasOffers.JU (values));
			return this;
		}

		public JsonBuilder Add (int index, Vector3 value)
		{
			System.Collections.Generic.List<HasOffers.JS> values = new System.Collections.Generic.List<HasOffers.JS> ();
			values.Add (new HasOffers.Jt (value.x));
			values.Add (new HasOffers.Jt (value.y));
			values.Add (new HasOffers.Jt (value.z));
			Current.Add (index, new HasOffers.JU (values));
			return this;
		}

		public JsonBuilder Add (Vector3 value)
		{
			System.Collections.Generic.List<HasOffers.JS> values = new System.Collections.Generic.List<HasOffers.JS> ();
			values.Add (new HasOffers.Jt (value.x));
			values.Add (new HasOffers.Jt (value.y));
			values.Add (new HasOffers.Jt (value.z));
			Current.Add (new HasOffers.JU (values));
			return this;
		}

		public JsonBuilder Add (string key, Vector4 value)
		{
			System.Collections.Generic.List<HasOffers.JS> values = new System.Collections.Generic.List<HasOffers.JS> ();
			values.Add (new HasOffers.Jt (value.x));
			values.Add (new HasOffers.Jt (value.y));
			values.Add (new HasOffers.Jt (value.z));
			values.Add (new HasOffers.Jt (value.w));
			Current.Add (key, new HasOffers.JU (values));
			return this;
		}

		public JsonBuilder Add (int index, Vector4 value)
		{
			System.Collections.Generic.List<HasOffers.JS> values = new System.Collections.Generic.List<HasOffers.JS> ();
			values.Add (new HasOffers.Jt (value.x));
			values.Add (new HasOffers.Jt (value.y));
			values.Add (new HasOffers.Jt (value.z));
			values.Add (new HasOffers.Jt (value.w));
			Current.Add (index, new HasOffers.JU (values));
			return this;
		}

		public JsonBuilder Add (Vector4 value)
		{
			System.Collections.Generic.List<HasOffers.JS> values = new System.Collections.Generic.List<HasOffers.JS> ();
			values.Add (new HasOffers.Jt (value.x));
			values.Add (new HasOffers.Jt (value.y));
			values.Add (new HasOffers.Jt (value.z));
			values.Add (new HasOffers.Jt (value.w));
			Current.Add (new HasOffers.JU (values));
			return this;
		}

		public JsonBuilder Add (string key, Quaternion value)
		{
			System.Collections.Generic.List<HasOffers.JS> values = new System.Collections.Generic.List<HasOffers.JS> ();
			values.Add (new HasOffers.Jt (value.x));
			values.Add (new HasOffers.Jt (value.y));
			values.Add (new HasOffers.Jt (value.z));
			values.Add (new HasOffers.Jt (value.w));
			Current.Add (key, new HasOffers.JU (values));
			return this;
		}

		public JsonBuilder Add (int index, Quaternion value)
		{
			System.Collections.Generic.List<HasOffers.JS> values = new System.Collections.Generic.List<HasOffers.JS> ();
			values.Add (new HasOffers.Jt (value.x));
			values.Add (new HasOffers.Jt (value.y));
			values.Add (new HasOffers.Jt (value.z));
			values.Add (new HasOffers.Jt (value.w));
			Current.Add (index, new HasOffers.JU (values));
			return this;
		}

		public JsonBuilder Add (Quaternion value)
		{
			System.Collections.Generic.List<HasOffers.JS> values = new System.Collections.Generic.List<HasOffers.JS> ();
			values.Add (new HasOffers.Jt (value.x));
			values.Add (new HasOffers.Jt (value.y));
			values.Add (new HasOffers.Jt (value.z));
			values.Add (new HasOffers.Jt (value.w));
			Current.Add (new HasOffers.JU (values));
			return this;
		}

		public JsonBuilder Add (string key, Color value)
		{
			System.Collections.Generic.List<HasOffers.JS> values = new System.Collections.Generic.List<HasOffers.JS> ();
			// Colour channels go in r, g, b, a order.
			values.Add (new HasOffers.Jt (value.r));
			values.Add (new HasOffers.Jt (value.g));
			values.Add (new HasOffers.Jt (value.b));
			values.Add (new HasOffers.Jt (value.a));
			Current.Add (key, new HasOffers.JU (values));
			return this;
		}

		public JsonBuilder Add (int index, Color value)
		{
			System.Collections.Generic.List<HasOffers.JS> values = new System.Collections.Generic.List<HasOffers.JS> ();
			values.Add (new HasOffers.Jt (value.r));
			values.Add (new HasOffers.Jt (value.g));
			values.Add (new HasOffers.Jt (value.b));
			values.Add (new HasOffers.Jt (value.a));
			Current.Add (index, new HasOffers.JU (values));
			return this;
		}

		public JsonBuilder Add (Color value)
		{
			System.Collections.Generic.List<HasOffers.JS> values = new System.Collections.Generic.List<HasOffers.JS> ();
			values.Add (new HasOffers.Jt (value.r));
			values.Add (new HasOffers.Jt (value.g));
			values.Add (new HasOffers.Jt (value.b));
			values.Add (new HasOffers.Jt (value.a));
			Current.Add (new HasOffers.JU (values));
			return this;
		}

		public JsonBuilder Add (string key, Rect value)
		{
			System.Collections.Generic.List <HasOffers.JS> values = new System.Collections.Generic.List <HasOffers.JS> ();
			// A Rect is stored as x, y, width, height, not as its min and max corners.
			values.Add (new HasOffers.Jt (value.x));
			values.Add (new HasOffers.Jt (value.y));
			values.Add (new HasOffers.Jt (value.width));
			values.Add (new HasOffers.Jt (value.height));
			Current.Add (key, new HasOffers.JU (values));
			return this;
		}

		public JsonBuilder Add (int index, Rect value)
		{
			System.Collections.Generic.List <HasOffers.JS> values = new System.Collections.Generic.List <HasOffers.JS> ();
			values.Add (new HasOffers.Jt (value.x));
			values.Add (new HasOffers.Jt (value.y));
			values.Add (new HasOffers.Jt (value.width));
			values.Add (new HasOffers.Jt (value.height));
			Current.Add (index, new HasOffers.JU (values));
			return this;
		}

		public JsonBuilder Add (Rect value)
		{
			System.Collections.Generic.List <HasOffers.JS> values = new System.Collections.Generic.List <HasOffers.JS> ();
			values.Add (new HasOffers.Jt (value.x));
			values.Add (new HasOffers.Jt (value.y));
			values.Add (new HasOffers.Jt (value.width));
			values.Add (new HasOffers.Jt (value.height));
			Current.Add (new HasOffers.JU (values));
			return this;
		}

		/// <summary>
		/// This opens an array without adding anything to Current yet. The new node is marked
		/// IsNested and remembers key in PendingKey. End later copies the node's values into the
		/// parent as one JU under this key, dropping the keys they were added with. For example,
		/// BeginArray("p").Add(1f).Add(2f).End() gives the parent one entry "p" holding two Jt
		/// values.
		/// </summary>
		public JsonBuilder BeginArray (string key)
		{
			JsonNode node = new JsonNode (Current);
			node.IsNested = true;
			node.PendingKey = key;
			Current = node;
			return this;
		}

		public JsonBuilder BeginArray ()
		{
			JsonNode node = new JsonNode (Current);
			node.IsNested = true;
			// A null PendingKey makes End add the finished array to the parent without a key.
			node.PendingKey = null;
			Current = node;
			return this;
		}

		/// <summary>
		/// Unlike BeginArray, the child is added to Current right away, wrapped in Ju under tag,
		/// and then becomes Current. IsNested stays false, so End only has to move back up for it.
		/// </summary>
		public JsonBuilder Start (string tag)
		{
			JsonNode node = new JsonNode (Current);
			Current.Add (tag, new HasOffers.Ju (node));
			Current = node;
			return this;
		}

		public JsonBuilder Start (int idx)
		{
			JsonNode node = new JsonNode (Current);
			Current.Add (idx, new HasOffers.Ju (node));
			Current = node;
			return this;
		}

		public JsonBuilder Start ()
		{
			JsonNode node = new JsonNode (Current);
			Current.Add (new HasOffers.Ju (node));
			Current = node;
			return this;
		}

		public JsonBuilder End ()
		{
			// At the root Parent is null, so End does nothing and extra End calls leave Current
			// unchanged.
			if (Current.Parent != null) {
				// Only BeginArray nodes are IsNested, and they are still detached. Their values
				// are collected with ToArray and added to the parent, under PendingKey when one
				// was given. Start nodes skip both branches because they were linked when they
				// were opened.
				if (Current.IsNested && Current.PendingKey != null) {
					Current.Parent.Add (Current.PendingKey, Current.ToArray ());
				} else if (Current.IsNested) {
					Current.Parent.Add (Current.ToArray ());
				}

				// Current moves up only after the branches above, because both of them reach the
				// parent through Current.
				Current = Current.Parent;
			}

			return this;
		}
	}
}
