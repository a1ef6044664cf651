/*
 * Handler whose connection state comes straight from the owning IConnection and whose Update just
 * forwards to it; its connect, send, reset and activation methods do nothing. The static helpers
 * form a field codec. A frame is one type byte followed by UTF-8 text fields separated by byte
 * 255, and the lone pair (type, 254) stands for a single empty field. EncodeFields builds such
 * frames and DecodeFields reads them back, skipping the type byte.
 */
using Client.Network;

namespace Circuits
{
	public class Utf8ProtocolHandler : ProtocolHandler
	{
		public Utf8ProtocolHandler(IConnection owner, string name, int index) : base(owner, name, index)
		{
		}

		public override void Connect()
		{
		}

		public override void Disconnect()
		{
		}

		/// <summary>
		/// Maps the owner's connection state. RETRYABLE is never produced here, so IsRetrying is
		/// false for this handler. A ConnectionState not listed throws ArgumentOutOfRangeException.
		/// </summary>
		public override ProtocolState GetState()
		{
			switch (owner.State)
			{
				case ConnectionState.DISCONNECTED:
					return ProtocolState.IDLE;
				case ConnectionState.CONNECTING:
					return ProtocolState.CONNECTING;
				case ConnectionState.CONNECTED:
					return ProtocolState.CONNECTED;
				default:
					throw new System.ArgumentOutOfRangeException();
			}
		}

		public override void Send(byte[] data)
		{
		}

		public override void SetActive(bool value)
		{
		}

		public override void Reset()
		{
		}

		public override void Send(RequestBatch batch)
		{
		}

		public override void Update()
		{
			GetOwner().Update();
		}

		/// <summary>
		/// Converts each element with ToString before encoding, so a null element throws
		/// NullReferenceException.
		/// </summary>
		public static byte[] EncodeFields(byte type, System.Collections.ArrayList values)
		{
			string[] fields = new string[values.Count];
			for (int i = 0; i < fields.Length; i++)
			{
				fields[i] = values[i].ToString();
			}

			return EncodeFields(type, fields);
		}

		/// <summary>
		/// Decodes one- to three-byte sequences by hand: 0xC3 0xA9 gives (3 &lt;&lt; 6) | 41 = 233,
		/// which is 'é'. A lead byte whose sequence would run past end, a stray continuation byte
		/// and four-byte lead bytes are dropped without error.
		/// </summary>
		public static string DecodeUtf8(byte[] data, int offset, int count)
		{
			var text = new System.Text.StringBuilder();
			int end = offset + count;
			for (int i = offset; i < end; i++)
			{
				int first = (int)(data[i] & byte.MaxValue);
				if (first <= 127)
				{
					text.Append((char)first);
				}
				else if ((first & 224) == 192 && i + 1 < end)
				{
					int second = (int)(data[i + 1] & byte.MaxValue);
					text.Append((char)(((first & 31) << 6) | (second & 63)));
					i++;
				}
				else if ((first & 240) == 224 && i + 2 < end)
				{
					int second = (int)(data[i + 1] & byte.MaxValue);
					int third = (int)(data[i + 2] & byte.MaxValue);
					text.Append((char)(((first & 15) << 12) | ((second & 63) << 6) | (third & 63)));
					i += 2;
				}
			}

			return text.ToString();
		}

		/// <summary>
		/// The field count is one more than the number of 255 bytes after the type byte. Encoded
		/// text never contains 254 or 255, because the encoder's highest byte is 0xEF, so the
		/// separators are unambiguous. A frame shorter than two bytes decodes to no fields.
		/// </summary>
		public static string[] DecodeFields(byte[] data)
		{
			int length = data.Length;
			if (length < 2)
			{
				return new string[0];
			}

			// Matches the marker that EncodeFields writes for one empty string.
			if (length == 2 && data[1] == 254)
			{
				return new string[]
				{
				        string.Empty
				};
			}

			int fieldCount = 1;
			for (int i = 1; i < length; i++)
			{
				if (data[i] == 255)
				{
					fieldCount++;
				}
			}

			string[] fields = new string[fieldCount];
			fieldCount = 0;
			int start = 1;
			for (int j = 1; j < length; j++)
			{
				if (data[j] == 255)
				{
					fields[fieldCount++] = DecodeUtf8(data, start, j - start);
					start = j + 1;
				}
			}

			fields[fieldCount] = DecodeUtf8(data, start, length - start);
			return fields;
		}

		/// <summary>
		/// Hides rather than overrides the base SendError, so calls made through a ProtocolHandler
		/// reference still run the base version.
		/// </summary>
		protected new string SendError(ClientCommand command)
		{
			return string.Empty;
		}

		/// <summary>
		/// The buffer is sized for the three-byte worst case and trimmed afterwards; 233 becomes
		/// 0xC3 0xA9. Each UTF-16 unit is encoded on its own, so a surrogate pair yields two
		/// three-byte sequences.
		/// </summary>
		public static byte[] EncodeUtf8(string text)
		{
			int length = text.Length;
			byte[] buffer = new byte[length * 3];
			int position = 0;
			for (int i = 0; i < length; i++)
			{
				int code = (int)text[i];
				if (code <= 127)
				{
					buffer[position] = (byte)code;
					position++;
				}
				else if (code <= 2047)
				{
					buffer[position] = (byte)((code >> 6 & 31) | 192);
					buffer[position + 1] = (byte)((code & 63) | 128);
					position += 2;
				}
				else
				{
					buffer[position] = (byte)((code >> 12 & 15) | 224);
					buffer[position + 1] = (byte)((code >> 6 & 63) | 128);
					buffer[position + 2] = (byte)((code & 63) | 128);
					position += 3;
				}
			}

			byte[] result = new byte[position];
			System.Array.Copy(buffer, 0, result, 0, position);
			return result;
		}

		/// <summary>
		/// Type 5 with fields "ab" and "c" gives 5, 'a', 'b', 255, 'c'. An empty list yields just
		/// the type byte, and one empty field yields type, 254. The first pass sizes the result as
		/// the encoded lengths plus one separator between each pair of fields.
		/// </summary>
		private static byte[] EncodeFields(byte type, string[] fields)
		{
			if (fields.Length == 0)
			{
				return new byte[]
				{
				        type
				};
			}

			if (fields.Length == 1 && fields[0].Length == 0)
			{
				return new byte[]
				{
				        type, 254
				};
			}

			var encoded = new byte[fields.Length][];
			int totalLength = 0;
			for (int i = 0; i < fields.Length; i++)
			{
				encoded[i] = EncodeUtf8(fields[i]);
				if (i != 0)
				{
					totalLength++;
				}

				totalLength += encoded[i].Length;
			}

			var result = new byte[1 + totalLength];
			result[0] = type;
			int position = 1;
			for (int j = 0; j < fields.Length; j++)
			{
				if (j != 0)
				{
					result[position] = byte.MaxValue;
					position++;
				}

				int fieldLength = encoded[j].Length;
				System.Array.Copy(encoded[j], 0, result, position, fieldLength);
				position += fieldLength;
			}

			return result;
		}
	}
}
