using System;
using System.Globalization;

namespace HasOffers
{
	/// <summary>
	/// Reads the fields of a flat JSON object (e.g. the purchase data of a store) into typed values, one call a field.
	/// </summary>
	public class JsonRecord
	{
		private readonly Json.JsonNode node;

		private JsonRecord(Json.JsonNode node)
		{
			this.node = node;
		}

		/// <summary>
		/// Returns the record of a JSON object text, or null where the text is no JSON object.
		/// </summary>
		public static JsonRecord Parse(string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			Json.JsonNode parsed = new Json.JsonParser().Parse(new Jr(json));
			return parsed != null ? new JsonRecord(parsed) : null;
		}

		/// <summary>
		/// Reads a field as text (numbers as their JSON text); null where the field is missing.
		/// </summary>
		public JsonRecord Get(string key, out string value)
		{
			JS field = this.node.Get(key);
			JT text = field as JT;
			if (text != null)
			{
				value = text.Value;
			}
			else
			{
				value = (field == null || field is Jv) ? null : field.A();
			}
			return this;
		}

		/// <summary>
		/// Reads a field as a whole number (from a number or a text of digits); 0 where there is none.
		/// </summary>
		public JsonRecord Get(string key, out long value)
		{
			JS field = this.node.Get(key);
			Jt number = field as Jt;
			JT text = field as JT;
			if (number != null)
			{
				value = (long)number.Value;
			}
			else if (text == null || !long.TryParse(text.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				value = 0L;
			}
			return this;
		}
	}
}
