using System.Security.Cryptography;
using System.Text;

namespace App.Globals
{
	/// <summary>
	/// Computes the MD5 digest of the data fed to it.
	/// </summary>
	public class ChecksumEngine
	{
		private readonly IncrementalHash hash;

		public ChecksumEngine() : this(HashAlgorithmName.MD5)
		{
		}

		protected ChecksumEngine(HashAlgorithmName algorithm)
		{
			hash = IncrementalHash.CreateHash(algorithm);
		}

		public void Update(byte[] data)
		{
			Update(data, data.Length);
		}

		public void Update(byte[] data, int length)
		{
			hash.AppendData(data, 0, length);
		}

		/// <summary>
		/// Returns the digest of everything fed so far and starts anew.
		/// </summary>
		public byte[] GetDigest()
		{
			return hash.GetHashAndReset();
		}

		/// <summary>
		/// Returns the digest as lowercase hex text.
		/// </summary>
		public string GetDigestText()
		{
			return ToText(GetDigest());
		}

		/// <summary>
		/// Writes a digest as lowercase hex text.
		/// </summary>
		public static string ToText(byte[] digest)
		{
			StringBuilder builder = new StringBuilder(digest.Length * 2);
			foreach (byte b in digest)
			{
				builder.Append(b.ToString("x2"));
			}
			return builder.ToString();
		}
	}
}
