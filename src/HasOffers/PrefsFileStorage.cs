/*
 * Keeps string values under keys in files, also mirroring them to PlayerPrefs outside the editor
 * and to IabIosPlugin on iPhone. Write sends each value to every store that applies; Read checks
 * the file first, then PlayerPrefs, then the iOS plugin, and returns null if none of them applies.
 * GetFilePath picks the file location for each platform.
 */
using System.IO;
using System.Text;
using App.Globals;
using AppControl;
using LightmapTransfer;
using UnityEngine;

namespace HasOffers
{
	/// <summary>
	/// Keeps values in files, mirrored to player prefs outside the editor and to the iOS plugin on iPhone.
	/// </summary>
	public class PrefsFileStorage : StorageBackend
	{
		public override void Delete(string key)
		{
			PlayerPrefs.DeleteKey(key);
			// Rather than deleting the file, this overwrites it with zero bytes.
			Global.WriteFile2(GetFilePath(key), new ASCIIEncoding().GetBytes(string.Empty));
		}

		public override string Read(string key)
		{
			FileInfo file = new FileInfo(GetFilePath(key));
			byte[] data = Global.ReadAllBytes(file);
			if (data != null)
			{
				return new ASCIIEncoding().GetString(data);
			}

			// PlayerPrefs are read only outside the editor, matching where Write stores them.
			if (!Application.isEditor && PlayerPrefs.HasKey(key))
			{
				return PlayerPrefs.GetString(key);
			}

			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				IabIosPlugin plugin = ServiceLocator.Get<IabIosPlugin>();
				return plugin.GetValue(key);
			}

			return null;
		}

		public override void Write(string key, string value)
		{
			byte[] data = new ASCIIEncoding().GetBytes(value);
			Global.WriteFile2(GetFilePath(key), data);

			if (!Application.isEditor)
			{
				PlayerPrefs.SetString(key, value);
			}

			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				IabIosPlugin plugin = ServiceLocator.Get<IabIosPlugin>();
				plugin.SetValue(key, value);
			}
		}

		private string GetFilePath(string key)
		{
			if (Application.isEditor)
			{
				return key;
			}

			if (Application.platform == RuntimePlatform.Android)
			{
				string path = Global.DataPath + "/";
				string marker = "Android/";
				// If DataPath holds no "Android/" segment, the key goes straight under DataPath.
				int index = path.IndexOf(marker);
				if (index < 0)
				{
					return path + key;
				}
				// Everything from "Android/" onward is replaced, so "A/Android/B/" becomes "A/" +
				// ProductIdentifier + "/" + key.
				path = path.Substring(0, index);
				path = path + VersionInfo.ReadVersion().ProductIdentifier + "/" + key;
				return path;
			}

			return Global.DataPath + "/" + key;
		}
	}
}
