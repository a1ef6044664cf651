namespace HasOffers
{
	/// <summary>
	/// A JSON object value: a node of named entries.
	/// </summary>
	public class Ju : JS
	{
		public readonly Json.JsonNode Value;

		public Ju (Json.JsonNode value)
		{
			Value = value;
		}

		public override string A ()
		{
			return Value.ToJson ();
		}
	}
}
