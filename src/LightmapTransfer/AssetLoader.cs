using System.Collections.Generic;
using System.Net.NetworkInformation;
using UnityEngine;

namespace LightmapTransfer
{
	/// <summary>
	/// What the game asks of the machine it runs on outside the player's own data: stopping the run, loading an
	/// asset by its project path, and the network addresses of the device.
	/// </summary>
	public static class AssetLoader
	{
		private const string ResourcesFolder = "Assets/Resources/";

		/// <summary>
		/// Ends the run (the editor's play mode; the application elsewhere).
		/// </summary>
		public static void StopPlaying()
		{
			Application.Quit();
		}

		/// <summary>
		/// True where asset loads complete at once rather than over frames.
		/// </summary>
		public static bool IsBlocking()
		{
			return false;
		}

		/// <summary>
		/// True when log lines carry the time since the start.
		/// </summary>
		public static bool LogsTime()
		{
			return true;
		}

		/// <summary>
		/// Loads an asset by its project path (Assets/Resources/... with extension) or its resource name.
		/// </summary>
		public static Object LoadAsset(string path)
		{
			string name = path;
			if (name.StartsWith(ResourcesFolder))
			{
				name = name.Substring(ResourcesFolder.Length);
			}
			int dot = name.LastIndexOf('.');
			if (dot > name.LastIndexOf('/'))
			{
				name = name.Substring(0, dot);
			}
			return Resources.Load(name);
		}

		/// <summary>
		/// The hardware addresses of the device's network interfaces, or null where none can be read.
		/// </summary>
		public static string[] GetMacAddresses()
		{
			List<string> addresses = new List<string>();
			try
			{
				foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
				{
					string address = networkInterface.GetPhysicalAddress().ToString();
					if (!string.IsNullOrEmpty(address))
					{
						addresses.Add(address);
					}
				}
			}
			catch (NetworkInformationException)
			{
				return null;
			}
			return addresses.ToArray();
		}
	}
}
