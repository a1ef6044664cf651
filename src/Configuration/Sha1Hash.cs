using System.Security.Cryptography;

namespace Configuration
{
	/// <summary>
	/// SHA-1 digest of a byte array.
	/// </summary>
	public class Sha1Hash
	{
		public byte[] ComputeHash(byte[] data)
		{
			using (SHA1 sha1 = SHA1.Create())
			{
				return sha1.ComputeHash(data);
			}
		}
	}
}
