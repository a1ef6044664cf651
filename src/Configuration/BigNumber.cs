using System.Numerics;

namespace Configuration
{
	/// <summary>
	/// A non-negative integer of any size, read from big-endian bytes (as RSA keys are stored).
	/// </summary>
	public class BigNumber
	{
		public BigNumber(byte[] bigEndianMagnitude)
		{
			Value = new BigInteger(bigEndianMagnitude, true, true);
		}

		/// <summary>
		/// Reads the number from its digits in the radix (2 to 36).
		/// </summary>
		public BigNumber(string digits, int radix)
		{
			BigInteger value = BigInteger.Zero;
			foreach (char c in digits)
			{
				int digit = char.IsDigit(c) ? c - '0' : char.ToLowerInvariant(c) - 'a' + 10;
				value = value * radix + digit;
			}
			Value = value;
		}

		public BigInteger Value { get; private set; }

		public int BitLength
		{
			get { return (int)Value.GetBitLength(); }
		}
	}
}
