namespace HasOffers
{
	/// <summary>
	/// The JSON null value.
	/// </summary>
	public class Jv : JS
	{
		public override string A ()
		{
			return "null";
		}
	}
}
