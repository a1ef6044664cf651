namespace HasOffers
{
	/// <summary>
	/// A JSON value: the base of strings, numbers, booleans, null, arrays and objects (and of Json.JsonNode).
	/// </summary>
	public class JS
	{
		/// <summary>
		/// The value written as JSON text.
		/// </summary>
		public virtual string A ()
		{
			Json.JsonNode node = this as Json.JsonNode;
			return node != null ? node.ToJson () : "null";
		}
	}
}
