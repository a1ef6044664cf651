using System.Globalization;

namespace Geometry
{
	/// <summary>
	/// Formats floats the same on every machine (invariant culture, round-trip precision).
	/// </summary>
	public static class FloatFormatter
	{
		public static string Format(float value)
		{
			return value.ToString("R", CultureInfo.InvariantCulture);
		}
	}
}
