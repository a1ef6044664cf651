using System.Security.Cryptography;

namespace App.Globals
{
	/// <summary>
	/// Computes the SHA-1 digest of the data fed to it.
	/// </summary>
	public class ChecksumEngineAlt : ChecksumEngine
	{
		public ChecksumEngineAlt() : base(HashAlgorithmName.SHA1)
		{
		}
	}
}
