using System.Security.Cryptography;

namespace App.Globals
{
	/// <summary>
	/// Computes the SHA-1 digest of the data fed to it.
	/// </summary>
	public class ChecksumEngineAlt
	{
		private readonly IncrementalHash hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA1);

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
			return ChecksumEngine.ToText(GetDigest());
		}
	}
}
