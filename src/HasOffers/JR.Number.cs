using System.Globalization;

namespace HasOffers
{
	/// <summary>
	/// Number helpers of Json.JsonParser.
	/// </summary>
	public static class JR
	{
		/// <summary>
		/// Whether the character is a decimal digit.
		/// </summary>
		public static bool a (char c)
		{
			return c >= '0' && c <= '9';
		}

		/// <summary>
		/// The number written in the text.
		/// </summary>
		public static double B (string text)
		{
			return double.Parse (text, NumberStyles.Float, CultureInfo.InvariantCulture);
		}
	}
}
