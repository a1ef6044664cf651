using System.Security.Cryptography;

namespace Configuration
{
	/// <summary>
	/// MD5 digest fed in parts.
	/// </summary>
	public class Md5Digest
	{
		private readonly IncrementalHash hash = IncrementalHash.CreateHash(HashAlgorithmName.MD5);

		public void Update(byte[] data)
		{
			hash.AppendData(data);
		}

		/// <summary>
		/// Returns the digest of everything fed so far and starts anew.
		/// </summary>
		public byte[] Digest()
		{
			return hash.GetHashAndReset();
		}
	}
}
