using System;
using System.Linq;
using App.Globals;
using LightmapTransfer;
using UnityEngine;

namespace AppControl
{
	/// <summary>
	/// Asks the update server for the latest version (version.xml: its id, its bundles and servers) and tells whether
	/// this build may go online as it is, needs a restart to load newer bundles, or needs a new main bundle.
	/// </summary>
	public class UpdateManager : ServiceLocator
	{
		public const string VersionFileName = "version.xml";

		public enum SetOnlineModeResult
		{
			SUCCESS,
			RESTART_REQUIRED,
			MAINBUNDLEUPDATE_REQUIRED
		}

		private WWW download;

		private bool requestFinished;

		private XmlVersion latestVersion;

		/// <summary>
		/// Storage key of the version whose game data a new start loads (the latest known when the update manager went
		/// away), kept where the live assets are kept.
		/// </summary>
		private const string StorageKey = "v";

		/// <summary>
		/// Base URL of the update server of the package (BundleUrlLive, or BundleUrlTest when the settings select the test update server).
		/// </summary>
		public static string GetUpdateUrl()
		{
			XmlAppPackage package = Get<AssetStreaming.AppConfig>().Package;
			if (package == null)
			{
				return string.Empty;
			}
			bool test = Global.CachedSettings != null && Global.CachedSettings.GsUpdateServer != 0;
			return ((test ? package.BundleUrlTest : package.BundleUrlLive) ?? string.Empty).TrimEnd('/');
		}

		/// <summary>
		/// A value that changes at each request, added to update server URLs so that no cache answers them.
		/// </summary>
		public static string GetCacheBreaker()
		{
			return DateTime.UtcNow.Ticks.ToString();
		}

		/// <summary>
		/// True once bundle information may be asked for: the update manager is off, or the version request has finished.
		/// </summary>
		public bool IsReady()
		{
			if (Global.CachedSettings == null || !Global.CachedSettings.GsEnableUpdateManager)
			{
				return true;
			}
			return IsDetectionTriggered();
		}

		/// <summary>
		/// True when the version request has finished, with or without an answer; starts it when none was made.
		/// </summary>
		public bool IsDetectionTriggered()
		{
			if (download == null && !requestFinished)
			{
				TestIfUpdateDetected();
			}
			PollDownload();
			return requestFinished;
		}

		/// <summary>
		/// True when the version request was answered with a version.
		/// </summary>
		public bool UpdateDetected()
		{
			PollDownload();
			return latestVersion != null;
		}

		/// <summary>
		/// (Re)starts the version request.
		/// </summary>
		public void TestIfUpdateDetected()
		{
			requestFinished = false;
			latestVersion = null;
			string url = GetUpdateUrl() + "/" + VersionFileName + "?r=" + GetCacheBreaker();
			Global.LogCategoryMessage(LogCat.NETWORK, "UpdateManager: requesting " + url, null);
			download = new WWW(url);
		}

		/// <summary>
		/// Forgets the answer of the last version request (the server refused this version); the next check asks again.
		/// </summary>
		public void InvalidateVersion()
		{
			download = null;
			requestFinished = false;
			latestVersion = null;
		}

		/// <summary>
		/// What the latest version asks of this build.
		/// </summary>
		public SetOnlineModeResult GetUpdateMethod()
		{
			if (latestVersion == null || latestVersion.Id <= GetInstalledVersion())
			{
				return SetOnlineModeResult.SUCCESS;
			}
			if (latestVersion.MainBundleChanged)
			{
				return SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED;
			}
			return SetOnlineModeResult.RESTART_REQUIRED;
		}

		/// <summary>
		/// The latest version known: the update server's, else the installed one.
		/// </summary>
		public int GetVersion()
		{
			return latestVersion != null ? latestVersion.Id : GetInstalledVersion();
		}

		/// <summary>
		/// Location, version and size of a bundle of the latest version; false if the version or the bundle is unknown.
		/// </summary>
		public bool GetBundleInfo(string bundleName, out string url, out int version, out int size)
		{
			url = null;
			version = -1;
			size = 0;
			PollDownload();
			XmlBundle bundle = latestVersion != null ? latestVersion.FindBundle(bundleName) : null;
			if (bundle == null)
			{
				return false;
			}
			bool test = Global.CachedSettings != null && Global.CachedSettings.GsUpdateServer != 0;
			url = test ? bundle.UrlTest : bundle.UrlLive;
			version = latestVersion.Id;
			size = (int)bundle.Size;
			return true;
		}

		private int GetInstalledVersion()
		{
			XmlBuildInfo info = Get<AssetStreaming.AppConfig>().Loader;
			int restartedVersion;
			int.TryParse(new PersistentStorage().Read(StorageKey), out restartedVersion);
			return Math.Max(info != null ? info.MainBundleVersion : 0, restartedVersion);
		}

		/// <summary>
		/// The application restarts (or quits): a new start loads the game data of the latest version known, unless it
		/// needs a new main bundle.
		/// </summary>
		public override void Shutdown()
		{
			base.Shutdown();
			if (latestVersion != null && !latestVersion.MainBundleChanged && latestVersion.Id > GetInstalledVersion())
			{
				new PersistentStorage().Write(StorageKey, latestVersion.Id.ToString());
			}
		}

		private void PollDownload()
		{
			if (download == null || !download.isDone)
			{
				return;
			}
			if (download.error != null)
			{
				Global.LogCategoryMessage(LogCat.NETWORK, "UpdateManager: version request failed, url=" + download.url + ", error=" + download.error, null);
			}
			else
			{
				latestVersion = XmlTools.LoadXmlFromString(download.text, typeof(XmlVersion), true) as XmlVersion;
				if (latestVersion != null)
				{
					Global.LogCategoryMessage(LogCat.NETWORK, "UpdateManager: latest version " + latestVersion.Id + ", installed " + GetInstalledVersion(), null);
				}
			}
			requestFinished = true;
			download = null;
		}
	}
}
