namespace HasOffers
{
	/// <summary>
	/// A JSON boolean value.
	/// </summary>
	public class JV : JS
	{
		public readonly bool Value;

		public JV (bool value)
		{
			Value = value;
		}

		public override string A ()
		{
			return Value ? "true" : "false";
		}
	}
}
