namespace Geometry
{
	/// <summary>
	/// CRC-32 checksum (IEEE 802.3 polynomial, as zip and png use).
	/// </summary>
	public class Crc32Calculator
	{
		private static uint[] table;

		public uint Compute(byte[] data)
		{
			return Compute(data, data.Length);
		}

		/// <summary>
		/// Checksum of the first length bytes of data.
		/// </summary>
		public uint Compute(byte[] data, int length)
		{
			uint[] lookup = GetTable();
			uint crc = 0xFFFFFFFF;
			for (int i = 0; i < length; i++)
			{
				crc = lookup[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFF;
		}

		private static uint[] GetTable()
		{
			if (table == null)
			{
				uint[] entries = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
					{
						c = ((c & 1) != 0) ? (0xEDB88320 ^ (c >> 1)) : (c >> 1);
					}
					entries[n] = c;
				}
				table = entries;
			}
			return table;
		}
	}
}
