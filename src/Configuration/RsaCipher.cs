using System;
using System.Numerics;

namespace Configuration
{
	/// <summary>
	/// The raw RSA operation (block ^ exponent mod modulus) on one block, e.g. to recover the padded digest of a signature with a public key.
	/// </summary>
	public class RsaCipher
	{
		private readonly BigNumber exponent;
		private readonly BigNumber modulus;
		private readonly bool forEncryption;

		public RsaCipher(BigNumber exponent, BigNumber modulus, bool forEncryption)
		{
			this.exponent = exponent;
			this.modulus = modulus;
			this.forEncryption = forEncryption;
		}

		/// <summary>
		/// Size of the output block: a full modulus block when encrypting, one byte less when decrypting (the leading zero of the padding).
		/// </summary>
		public int GetOutputSize()
		{
			int bitSize = modulus.BitLength;
			return forEncryption ? (bitSize + 7) / 8 : (bitSize - 1) / 8;
		}

		/// <summary>
		/// Size of the input block: one byte less than the modulus when encrypting, a full modulus block when decrypting.
		/// </summary>
		public int GetInputSize()
		{
			int bitSize = modulus.BitLength;
			return forEncryption ? (bitSize - 1) / 8 : (bitSize + 7) / 8;
		}

		/// <summary>
		/// Transforms the block from input[inOff..] into output[outOff..outOff + GetOutputSize()], right-aligned.
		/// </summary>
		public int ProcessBlock(byte[] input, int inOff, byte[] output, int outOff)
		{
			byte[] block = new byte[input.Length - inOff];
			Array.Copy(input, inOff, block, 0, block.Length);
			BigInteger value = new BigInteger(block, true, true);
			if (value >= modulus.Value)
			{
				throw new ArgumentException("input too large for RSA cipher");
			}
			byte[] result = BigInteger.ModPow(value, exponent.Value, modulus.Value).ToByteArray(true, true);
			int size = GetOutputSize();
			Array.Clear(output, outOff, size);
			int length = Math.Min(result.Length, size);
			Array.Copy(result, result.Length - length, output, outOff + size - length, length);
			return size;
		}
	}
}
