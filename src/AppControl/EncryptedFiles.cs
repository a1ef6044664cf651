/*
 * Wraps one shared ByteCipher so that byte arrays and files can be encrypted and decrypted.
 * Reading goes from the file through Global.ReadAllBytes and Decrypt into a MemoryStream. Writing
 * encrypts first and then hands the bytes to Global.WriteFile2. The static constructor builds the
 * cipher before any member runs, and every cipher call passes 0 as its second argument.
 */
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Text;
using App.Globals;

namespace AppControl
{
	public class EncryptedFiles
	{
		private static Configuration.ByteCipher cipher;

		static EncryptedFiles()
		{
			// placeholder key
			cipher = new Configuration.ByteCipher(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
		}

		public static Stream LoadStream(string path)
		{
			// The whole file is read and decrypted into memory up front, so the returned stream no
			// longer depends on the file.
			byte[] data = ReadDecrypted(new FileInfo(path));

			return new MemoryStream(data);
		}

		public static byte[] Decrypt(byte[] data)
		{
			return cipher.Decrypt(data, 0);
		}

		public static byte[] ReadDecrypted(FileInfo file)
		{
			byte[] encrypted = Global.ReadAllBytes(file);
			Global.Assert(encrypted != null);

			return Decrypt(encrypted);
		}

		/// <summary>
		/// Calls to this method are compiled in only when UNITY_EDITOR is defined; elsewhere the
		/// calls and their argument evaluation disappear.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		public static void EncodeXml(XmlDocument document, string path)
		{
			StringBuilder builder = new StringBuilder();
			StringWriter writer = new StringWriter(builder);

			document.Save(writer);
			writer.Close();

			string text = builder.ToString();
			UTF8Encoding encoding = new UTF8Encoding();
			byte[] bytes = encoding.GetBytes(text);
		}

		/// <summary>
		/// Like EncodeXml, calls to this method exist only in builds that define UNITY_EDITOR.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		public static void WriteEncrypted(byte[] data, FileInfo file)
		{
			byte[] encrypted = cipher.Encrypt(data, 0);
			Global.WriteFile2(file.FullName, encrypted);
		}

		public static byte[] Encrypt(byte[] data)
		{
			return cipher.Encrypt(data, 0);
		}
	} // EncryptedFiles
} // AppControl
