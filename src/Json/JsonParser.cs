/*
 * Reads JSON text from a Jr reader into JsonNode trees by recursive descent. Parse expects an
 * object at the top and ParseObject reads its key/value pairs. ParseValue picks a string, number,
 * array, object, bool or null parser from the first character. All methods share the reader field,
 * so one parser handles one input at a time. On malformed input a method logs with Debug.LogError
 * and returns null, empty text or what it had read so far.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Json
{
	public class JsonParser
	{
		private HasOffers.Jr reader;

		public JsonParser ()
		{
		}

		public JsonNode Parse (HasOffers.Jr input)
		{
			reader = input;

			if (input.A () == -1) {
				return null;
			}

			return this.ParseObject ();
		}

		private JsonNode ParseObject () {
			JsonNode node = new JsonNode ();
			this.SkipWhitespace ();

			if (reader.A () != '{') {
				Debug.LogError ("malformed json: no starting '{'");
				return null;
			}

			reader.a ();
			this.SkipWhitespace ();

			// A ',' is accepted before each pair and '}' is checked after it, so a trailing comma
			// before the closing brace is tolerated.
			while (reader.A () != '}') {
				if (reader.A () == -1) {
					Debug.LogError ("malformed json: unexpected end of input before '}'");
					return null;
				}

				if (reader.A () == ',') {
					reader.a ();
				}

				if (reader.A () == '}') {
					break;
				}

				this.SkipWhitespace ();

				string key = this.ReadKey ().Trim ();

				this.SkipWhitespace ();

				reader.a ();

				HasOffers.JS value = this.ParseValue ();

				node.Add (key, value);

				this.SkipWhitespace ();
			}

			reader.a ();
			return node;
		}

		private HasOffers.JS ParseValue () {
			this.SkipWhitespace ();
			char current = (char)reader.A ();

			// Single-quoted strings are accepted as well as double-quoted ones.
			if (current == '"' || current == '\'') {
				return new HasOffers.JT (this.ParseString ());
			} else if (HasOffers.JR.a (current) || current == '-') {
				return new HasOffers.Jt (this.ParseNumber ());
			} else if (current == '[') {
				return new HasOffers.JU (this.ParseArray ());
			} else if (current == '{') {
				return new HasOffers.Ju (this.ParseObject ());
			} else if (current == 't' || current == 'f') {
				return new HasOffers.JV (this.ParseBool ());
			} else if (current == 'n') { //only "null" starts with n
				this.SkipNull ();
				return new HasOffers.Jv ();
			}

			// Any other leading character gives null, and ParseArray checks for that case.
			return null;
		}

		private void SkipWhitespace () {
			while (true) {
				int next = reader.A ();

				if (next == -1 || !char.IsWhiteSpace ((char)next)) {
					break;
				}
				reader.a ();
			}
		}

		private string ReadKey () {
			this.SkipWhitespace ();

			string key = string.Empty;
			char current = (char)reader.A ();
			bool quoted = current == '\'' || current == '"';

			this.SkipWhitespace ();

			// Characters are gathered until ':' is seen. A '}' with nothing gathered means an
			// empty object and gives empty text; a '}' after some characters gives null.
			while (current != ':') {
				if (reader.A () == -1) {
					Debug.LogError ("malformed json: unexpected end of input before ':'");
					return string.Empty;
				}

				if (current == '}') {
					if (key == string.Empty) {
						return string.Empty;
					} else {
						Debug.LogError ("malformed json: read '}' before reading ':'");
						return null;
					}
				}

				key += ((char)reader.a ()).ToString ();

				this.SkipWhitespace ();
				current = (char)reader.A ();
			}

			// For a quoted key the first and last characters are cut off, so 'id' or "id" becomes
			// id.
			if (quoted) {
				if (key.EndsWith ("'") || key.EndsWith ("\"")) {
					key = key.Substring (1, key.Length - 2);
				}
			}

			return key;
		}

		private double ParseNumber () {
			string text = string.Empty;

			while (true) {
				int next = reader.A ();

				// A number runs until end of input, a ',', '}' or ']', or whitespace.
				if (next == -1 || next == ',' || next == '}' || next == ']' || char.IsWhiteSpace ((char)next)) {
					break;
				}

				text += ((char)reader.a ()).ToString ();
			}

			return HasOffers.JR.B (text);
		}

		private bool ParseBool () {
			char current = (char)reader.A ();
			bool value = current == 't';

			// Four calls cover the letters of true, and false takes a fifth.
			for (int i = 0; i < 4; ++i) {
				reader.a ();
			}

			if (!value) { //false
				reader.a ();
			}

			return value;
		}

		private void SkipNull () {
			for (int i = 0; i < 4; ++i) {
				reader.a ();
			}
		}

		private string ParseString () {
			string text = string.Empty;
			// The opening quote decides the closing one, so a double-quoted string may hold ' and
			// a single-quoted one may hold " without escaping.
			bool singleQuoted = reader.A () == '\'';

			reader.a ();

			while (true) {
				if (reader.A () == -1) {
					Debug.LogError ("malformed json: unexpected end of input inside string");
					break;
				}

				if ((char)reader.A () == '\\') {
					reader.a ();
					char escaped = (char)reader.a ();
					// The position in bfnrt picks the matching control character, so n, at index
					// 2, yields a newline.
					int simple = "bfnrt".IndexOf (escaped);

					if (simple >= 0) {
						text += "\b\f\n\r\t" [simple].ToString ();
					} else if (escaped == 'u') {
						string hex = string.Empty;
						for (int i = 0; i < 4; ++i) {
							hex += ((char)reader.a ()).ToString ();
						}
						int code;
						if (int.TryParse (hex, System.Globalization.NumberStyles.HexNumber, null, out code)) {
							text += ((char)code).ToString ();
						}
					} else {
						// Any other escaped character is kept as itself, which covers \", \\ and
						// \/.
						text += escaped.ToString ();
					}
					continue;
				}

				if (!singleQuoted && (char)reader.A () == '"') {
					break;
				}

				if (singleQuoted && (char)reader.A () == '\'') {
					break;
				}

				text += ((char)reader.a ()).ToString ();
			}

			reader.a ();
			return text;
		}

		private List <HasOffers.JS> ParseArray () {
			List <HasOffers.JS> values = new List <HasOffers.JS> ();
			reader.a ();

			while (true) {
				if (reader.A () == -1) {
					Debug.LogError ("malformed json: unexpected end of input before ']'");
					break;
				}

				char current = (char)reader.A ();

				if (current == ']') {
					reader.a ();
					break;
				}

				if (current == ',') {
					reader.a ();
					this.SkipWhitespace ();
				} else {
					HasOffers.JS value = this.ParseValue ();
					values.Add (value);
					// A value ParseValue could not read is still added as null. If the next
					// character is not ']', ',' or end of input, it is logged and passed over so
					// the loop keeps moving.
					if (value == null && reader.A () != ']' && reader.A () != ',' && reader.A () != -1) {
						Debug.LogError ("malformed json: unexpected character in array");
						reader.a ();
					}
					this.SkipWhitespace ();
				}
			}

			return values;
		}
	}
}
