// Stand-in of the game's server: the digest and cipher that the game's protocol code uses (mirrors DigestHelper.ComputeDigestAlt and ByteCipher).
using System;
using System.Security.Cryptography;
using System.Text;

namespace GameServerStandIn
{
	public static class Crypto
	{
		private static readonly byte[] Key = Encoding.UTF8.GetBytes("REPLACE_WITH_24_BYTE_KEY");

		/// <summary>The digest line: lower-case hex of the digest of the command lines' UTF-8 bytes.</summary>
		public static string Digest(string text)
		{
			byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(text));
			return Convert.ToHexString(hash).ToLowerInvariant();
		}

		public static string AchievementHash(int credit, string achievements)
		{
			return Digest(credit + achievements);
		}

		/// <summary>Each byte mixed with the key and the byte encrypted before it (the game's ByteCipher).</summary>
		public static byte[] Encrypt(byte[] data)
		{
			var result = new byte[data.Length];
			byte previous = Seed();
			for (int i = 0; i < data.Length; i++)
			{
				result[i] = (byte)(data[i] ^ Key[i % Key.Length] ^ previous);
				previous = (byte)(result[i] + i);
			}

			return result;
		}

		public static byte[] Decrypt(byte[] data)
		{
			var result = new byte[data.Length];
			byte previous = Seed();
			for (int i = 0; i < data.Length; i++)
			{
				result[i] = (byte)(data[i] ^ Key[i % Key.Length] ^ previous);
				previous = (byte)(data[i] + i);
			}

			return result;
		}

		private static byte Seed()
		{
			byte seed = (byte)Key.Length;
			foreach (byte b in Key)
			{
				seed = (byte)((seed * 31) + b);
			}

			return seed;
		}
	}
}
