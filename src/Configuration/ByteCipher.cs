using System;

namespace Configuration
{
	/// <summary>
	/// A symmetric byte cipher: each byte is mixed with the key and the byte encrypted before it, so the same
	/// key decrypts what it encrypted.
	/// </summary>
	public class ByteCipher
	{
		private readonly byte[] key;

		public ByteCipher(byte[] key)
		{
			if (key == null || key.Length == 0)
			{
				throw new ArgumentException("ByteCipher needs a key");
			}
			this.key = (byte[])key.Clone();
		}

		/// <summary>
		/// Encrypts data from offset on.
		/// </summary>
		public byte[] Encrypt(byte[] data, int offset)
		{
			byte[] result = new byte[data.Length - offset];
			byte previous = Seed();
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = (byte)(data[offset + i] ^ key[i % key.Length] ^ previous);
				previous = (byte)(result[i] + i);
			}
			return result;
		}

		/// <summary>
		/// Decrypts data from offset on.
		/// </summary>
		public byte[] Decrypt(byte[] data, int offset)
		{
			byte[] result = new byte[data.Length - offset];
			byte previous = Seed();
			for (int i = 0; i < result.Length; i++)
			{
				byte encrypted = data[offset + i];
				result[i] = (byte)(encrypted ^ key[i % key.Length] ^ previous);
				previous = (byte)(encrypted + i);
			}
			return result;
		}

		private byte Seed()
		{
			byte seed = (byte)key.Length;
			foreach (byte b in key)
			{
				seed = (byte)((seed * 31) + b);
			}
			return seed;
		}
	}
}
