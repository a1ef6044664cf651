using System.Text;

namespace HasOffers
{
	/// <summary>
	/// A JSON string value.
	/// </summary>
	public class JT : JS
	{
		public readonly string Value;

		public JT (string value)
		{
			Value = value;
		}

		public override string A ()
		{
			if (Value == null) {
				return "null";
			}

			StringBuilder json = new StringBuilder ("\"");

			foreach (char c in Value) {
				switch (c) {
				case '"': json.Append ("\\\""); break;
				case '\\': json.Append ("\\\\"); break;
				case '\n': json.Append ("\\n"); break;
				case '\r': json.Append ("\\r"); break;
				case '\t': json.Append ("\\t"); break;
				case '\b': json.Append ("\\b"); break;
				case '\f': json.Append ("\\f"); break;
				default:
					if (c < ' ') {
						json.Append ("\\u").Append (((int)c).ToString ("x4"));
					} else {
						json.Append (c);
					}
					break;
				}
			}

			return json.Append ('"').ToString ();
		}
	}
}
