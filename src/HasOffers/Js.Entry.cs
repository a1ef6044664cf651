namespace HasOffers
{
	/// <summary>
	/// One entry of a JSON node: its key (aWL) and its value (aWl).
	/// </summary>
	public class Js
	{
		public string aWL;

		public JS aWl;

		public Js (string key, JS value)
		{
			aWL = key;
			aWl = value;
		}
	}
}
