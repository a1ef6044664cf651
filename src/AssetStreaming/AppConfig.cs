using System;
using System.Linq;
using App.Globals;
using AppControl;
using LightmapTransfer;
using UnityEngine;

namespace AssetStreaming
{
	/// <summary>
	/// The running package: its name, its package template in the application configuration and the build's version info.
	/// Loads the application configuration (Configuration.AppConfig) from the bundle that holds it.
	/// </summary>
	public class AppConfig : ServiceLocator
	{
		/// <summary>Asset bundle holding the application configuration sections</summary>
		public const string ConfigBundleName = "AppConfig";

		/// <summary>
		/// Name of the package selected for this build (project settings).
		/// </summary>
		public string PackageName
		{
			get
			{
				return Global.SettingsDialog != null ? Global.SettingsDialog.BsSelectedPackage : null;
			}
		}

		/// <summary>
		/// The package template of this build from the application configuration (AppSectionPackages).
		/// </summary>
		public XmlAppPackage Package
		{
			get
			{
				if (!Configuration.AppConfig.HasSection<XmlAppSectionPackages>() || PackageName == null)
				{
					return null;
				}
				return Configuration.AppConfig.GetSection<XmlAppSectionPackages>().GetPackageTemplate(Global.BuildTarget, PackageName);
			}
		}

		/// <summary>
		/// Version info of the build (__VERSION__.txt): product identifier, main bundle version, default edition.
		/// </summary>
		public XmlBuildInfo Loader
		{
			get
			{
				return VersionInfo.ReadVersion();
			}
		}

		/// <summary>
		/// Id of this game among the games that share the track list (tracks with a GameId belong to one game only).
		/// </summary>
		public string GameId
		{
			get
			{
				XmlAppPackage package = Package;
				return package != null ? package.TemplateId : null;
			}
		}

		/// <summary>
		/// URLs of the servers that the game synchronizes with: the package's server list of the type selected in the settings.
		/// </summary>
		public string[] SyncUrls()
		{
			XmlAppPackage package = Package;
			if (package == null || package.Servers == null || package.Servers.Length == 0)
			{
				return new string[0];
			}
			int serverType = Global.CachedSettings != null ? Global.CachedSettings.GsServer : 0;
			XmlAppServer server = package.Servers.FirstOrDefault(k => (int)k.Type == serverType) ?? package.Servers[0];
			return server.UrlList.Split(',').Select(url => url.Trim()).Where(url => url.Length > 0).ToArray();
		}

		/// <summary>
		/// Registers the configuration bundle and loads the application configuration from it; the configuration is
		/// initialized from then on (IsInited), though it is never opened.
		/// </summary>
		public void Load()
		{
			Get<AssetBundleManager>().QueueBundleLoad(this, ConfigBundleName, OnConfigBundleLoaded, OnConfigBundleFailed);
			Configuration.AppConfig.Load(true);
			EnsureInitialized();
		}

		private void OnConfigBundleLoaded()
		{
			Global.LogCategoryMessage(LogCat.STREAMING, "bundle " + ConfigBundleName + " loaded", null);
		}

		private void OnConfigBundleFailed()
		{
			Global.LogErrorCategory(LogCat.STREAMING, "bundle " + ConfigBundleName + " could not be loaded", null);
		}
	}
}
