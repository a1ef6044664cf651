using System.Globalization;

namespace HasOffers
{
	/// <summary>
	/// A JSON number value.
	/// </summary>
	public class Jt : JS
	{
		public readonly double Value;

		public Jt (double value)
		{
			Value = value;
		}

		public override string A ()
		{
			return Value.ToString ("R", CultureInfo.InvariantCulture);
		}
	}
}
