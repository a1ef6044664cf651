using System;
using System.IO;
using ProtoBuf;

namespace App.Globals
{
	/// <summary>
	/// Keeps string values by key on the device; objects are kept as their protobuf bytes in Base64.
	/// </summary>
	public abstract class StorageBackend
	{
		/// <summary>
		/// Returns the value of a key, or null where there is none.
		/// </summary>
		public abstract string Read(string key);

		public abstract void Write(string key, string value);

		public abstract void Delete(string key);

		public void WriteObject<T>(string key, T value)
		{
			Write(key, Save<T>(value));
		}

		/// <summary>
		/// Returns an object as the text that ReadObject and Load read (its protobuf bytes in Base64).
		/// </summary>
		public string Save<T>(T value)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				Serializer.Serialize<T>(stream, value);
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		/// <summary>
		/// Returns the object of a text that Save wrote, or the default where it can't be read.
		/// </summary>
		public T Load<T>(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return default(T);
			}
			try
			{
				using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(text)))
				{
					return Serializer.Deserialize<T>(stream);
				}
			}
			catch (Exception exception)
			{
				Global.LogErrorMessage("StorageBackend: value unreadable: " + exception.Message, null);
				return default(T);
			}
		}

		/// <summary>
		/// Returns the object kept under a key, or the default where there is none or it can't be read.
		/// </summary>
		public T ReadObject<T>(string key)
		{
			string text = Read(key);
			if (string.IsNullOrEmpty(text))
			{
				return default(T);
			}
			try
			{
				using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(text)))
				{
					return Serializer.Deserialize<T>(stream);
				}
			}
			catch (Exception exception)
			{
				Global.LogErrorMessage("StorageBackend: value of '" + key + "' unreadable: " + exception.Message, null);
				return default(T);
			}
		}
	}
}
