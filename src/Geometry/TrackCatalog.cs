using System;
using System.Collections.Generic;
using System.Linq;
using App.Globals;
using AssetStreaming;
using Configuration;
using LightmapTransfer;

namespace Geometry
{
	/// <summary>
	/// Holds the current edition and the game settings of the package; finds the edition's tracks and the package's servers.
	/// </summary>
	public class TrackCatalog : ServiceLocator
	{
		private XmlAppEdition edition;

		private bool useExternalVersionHash;

		private string versionHash;

		/// <summary>
		/// The current edition (chosen with SetEdition, else the package's default edition).
		/// </summary>
		public XmlAppEdition Edition
		{
			get
			{
				if (edition == null)
				{
					SetEdition(GetDefaultEditionId());
				}
				return edition;
			}
		}

		/// <summary>
		/// The game settings of the package.
		/// </summary>
		public XmlGameSettings Settings
		{
			get
			{
				XmlAppPackage package = Get<AssetStreaming.AppConfig>().Package;
				if (package == null)
				{
					Global.LogErrorMessage("TrackCatalog.Settings: package " + Get<AssetStreaming.AppConfig>().PackageName + " not configured", null);
					return null;
				}
				return package.GameSettings as XmlGameSettings;
			}
		}

		/// <summary>
		/// Makes the edition with the id the current one; an unknown id keeps the default edition.
		/// </summary>
		public void SetEdition(string editionId)
		{
			XmlAppSectionEditions editions = Configuration.AppConfig.GetSection<XmlAppSectionEditions>();
			if (editions == null)
			{
				return;
			}
			XmlAppEdition found = string.IsNullOrEmpty(editionId) ? null : editions.GetEdition(editionId);
			if (found == null)
			{
				Global.LogErrorMessage("TrackCatalog.SetEdition: edition '" + editionId + "' not configured", null);
				found = editions.GetEdition(GetDefaultEditionId()) ?? editions.Editions.FirstOrDefault();
			}
			edition = found;
			if (edition != null)
			{
				Global.LogMessage("edition " + edition.Id, null);
			}
		}

		/// <summary>
		/// Id of the track with the name in the current edition, -1 if the edition has no such track.
		/// </summary>
		public int GetTrackId(string trackName)
		{
			XmlAppTrack track = Edition.GetTrack(trackName);
			return track != null ? track.Id : -1;
		}

		/// <summary>
		/// Name of the track with the id in the current edition (also its localization key), null if there is none.
		/// </summary>
		public string GetTrackName(int trackId)
		{
			XmlAppTrack track = Edition.GetTracks().FirstOrDefault(k => k.Id == trackId);
			return track != null ? track.Name : null;
		}

		/// <summary>
		/// URL of the server with the index in the package's server list, for the server type selected in the settings (live or test).
		/// </summary>
		public string GetServerUrl(int index)
		{
			XmlAppPackage package = Get<AssetStreaming.AppConfig>().Package;
			if (package == null || package.Servers == null || package.Servers.Length == 0)
			{
				Global.LogErrorMessage("TrackCatalog.GetServerUrl: no servers configured", null);
				return null;
			}
			int serverType = Global.CachedSettings != null ? Global.CachedSettings.GsServer : 0;
			XmlAppServer server = package.Servers.FirstOrDefault(k => (int)k.Type == serverType) ?? package.Servers[0];
			string[] urls = server.UrlList.Split(new char[] { ',' });
			if (index < 0 || index >= urls.Length)
			{
				Global.LogErrorMessage("TrackCatalog.GetServerUrl: no server " + index + " in '" + server.UrlList + "'", null);
				return null;
			}
			return urls[index].Trim();
		}

		/// <summary>
		/// Name of the running package.
		/// </summary>
		public string GetPackageName()
		{
			return Get<AssetStreaming.AppConfig>().PackageName;
		}

		/// <summary>
		/// Whether the version hash sent to the server was handed to the application from outside (SetVersionHash).
		/// </summary>
		public void UseExternalVersionHash(bool enabled)
		{
			useExternalVersionHash = enabled;
		}

		public void SetVersionHash(string hash)
		{
			versionHash = hash;
		}

		/// <summary>
		/// The version hash sent to the server: the one handed in from outside, else the MD5 of the product identifier and main bundle version.
		/// </summary>
		public string GetVersionHash()
		{
			if (useExternalVersionHash && !string.IsNullOrEmpty(versionHash))
			{
				return versionHash;
			}
			XmlBuildInfo info = Get<AssetStreaming.AppConfig>().Loader;
			string version = info != null ? info.ProductIdentifier + "/" + info.MainBundleVersion : string.Empty;
			return BitConverter.ToString(ConfigManager.ComputeHash(version)).Replace("-", string.Empty).ToLowerInvariant();
		}

		private string GetDefaultEditionId()
		{
			XmlGameSettings settings = Settings;
			string editionId = settings != null ? settings.GetDefaultEdition() : null;
			if (string.IsNullOrEmpty(editionId))
			{
				XmlBuildInfo info = Get<AssetStreaming.AppConfig>().Loader;
				editionId = info != null ? info.DefaultEdition : null;
			}
			if (string.IsNullOrEmpty(editionId) && settings != null && settings.Editions != null && settings.Editions.Length > 0)
			{
				editionId = settings.Editions[0];
			}
			return editionId;
		}
	}
}
