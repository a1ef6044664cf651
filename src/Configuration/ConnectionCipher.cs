using System.Text;

namespace Configuration
{
	/// <summary>
	/// Encrypts the packets of a multiplexed connection (WwwConnection): the key is named when the connection is opened
	/// ("cryptoopen"), each packet is ciphered with the key followed by its sequence number.
	/// </summary>
	public class ConnectionCipher
	{
		private readonly byte[] key;

		private readonly string keyId;

		public string GetKeyId()
		{
			return this.keyId;
		}

		/// <summary>
		/// Appends the handshake token (the connection's context) to the open request.
		/// </summary>
		public void AppendHandshake(StringBuilder url, object context)
		{
			if (context != null)
			{
				url.Append(System.Uri.EscapeDataString(context.ToString()));
			}
		}

		public byte[] Encrypt(byte[] data, int sequence)
		{
			return this.CipherFor(sequence).Encrypt(data, 0);
		}

		public byte[] Decrypt(byte[] data, int sequence)
		{
			return this.CipherFor(sequence).Decrypt(data, 0);
		}

		private ByteCipher CipherFor(int sequence)
		{
			byte[] sequenceKey = new byte[this.key.Length + 4];
			System.Array.Copy(this.key, sequenceKey, this.key.Length);
			System.Array.Copy(System.BitConverter.GetBytes(sequence), 0, sequenceKey, this.key.Length, 4);
			return new ByteCipher(sequenceKey);
		}
	}
}
