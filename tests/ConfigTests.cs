using System;
using System.IO;
using System.Linq;
using System.Threading;
using App.Globals;
using AssetStreaming;
using Configuration;
using Geometry;
using LightmapTransfer;
using UnityEngine;
using Xunit;

/// <summary>
/// A player's tap on a control: a tap released in a frame in which a state opened or closed before the GUI's turn (a
/// server's answer, say) finds the buttons deactivated and does nothing, so the player taps again.
/// </summary>
internal static class ScreenTap
{
	/// <summary>Notes, last of the frame's LateUpdates, whether the buttons are deactivated for this frame's GUI.</summary>
	public sealed class ReleaseProbe : MonoBehaviour
	{
		public bool Deactivated;

		public void LateUpdate()
		{
			Deactivated = ServiceLocator.IsClickHandled();
		}
	}

	/// <summary>Taps at (x, y) in GUI coordinates; two frames a tap.</summary>
	public static void At(float x, float y)
	{
		ReleaseProbe probe = new GameObject("ReleaseProbe").AddComponent<ReleaseProbe>();
		for (int attempt = 0; attempt < 3; attempt++)
		{
			EngineHost.Click(x, y);
			Host.Program.Frames(2);
			// A level that the tap loaded took the probe with it.
			if (probe == null || !probe.Deactivated)
			{
				break;
			}
		}
		if (probe != null)
		{
			UnityEngine.Object.DestroyImmediate(probe.gameObject);
		}
	}

	/// <summary>Taps the last drawn clickable item that shows the text; false if the last frame drew none.</summary>
	public static bool Text(string text)
	{
		DrawnItem item = EngineHost.FindDrawn(text);
		if (item != null)
		{
			At(item.Rect.center.x, item.Rect.center.y);
		}
		return item != null;
	}
}

/// <summary>
/// Starts the engine stand-in on a copy of data/ and loads the project and application configuration as the game does.
/// </summary>
internal static class GameData
{
	public static string Start(Func<string, string> editXml = null)
	{
		string copy = Path.Combine(Path.GetTempPath(), "gamedata-" + Guid.NewGuid().ToString("N"));
		CopyFolder(copy, editXml);
		EngineHost.Reset();
		EngineHost.Setup(copy, Path.Combine(copy, "persistent"), RuntimePlatform.LinuxPlayer, 800, 480);
		ProjectConfig.Load();
		Global.InitCachedSettings();
		ServiceLocator.Get<AssetStreaming.AppConfig>().Load();
		return copy;
	}

	private static string FindDataFolder()
	{
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			string data = Path.Combine(dir.FullName, "data");
			if (Directory.Exists(Path.Combine(data, "Resources")))
			{
				return data;
			}
		}
		throw new DirectoryNotFoundException("data/Resources not found above " + AppContext.BaseDirectory);
	}

	/// <summary>
	/// Copies data/ to a folder; editXml, where given, rewrites each XML file's text on the way.
	/// </summary>
	public static void CopyFolder(string to, Func<string, string> editXml = null)
	{
		string from = FindDataFolder();
		foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(to, Path.GetRelativePath(from, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			if (editXml != null && file.EndsWith(".xml"))
			{
				File.WriteAllText(target, editXml(File.ReadAllText(file)));
			}
			else
			{
				File.Copy(file, target);
			}
		}
	}
}

[Collection("Engine")]
public class ConfigTests
{
	private class MissingBundleOwner
	{
	}

	[Fact]
	public void ConfigurationGivesTheEditionAndItsTracks()
	{
		GameData.Start();

		TrackCatalog catalog = ServiceLocator.Get<TrackCatalog>();
		XmlGameEdition edition = Assert.IsType<XmlGameEdition>(catalog.Edition);

		Assert.Equal("int", edition.Id);
		Assert.Equal(new[] { "en", "de" }, edition.Languages);
		Assert.Equal(new[] { 1, 2 }, edition.Locations.Select(k => k.Id).ToArray());
		Assert.Equal(new[] { "Groeden", "Bormio", "Wengen", "Schl", "Bcr_sg", "Kitzbuehel" }, edition.GetTracks().Select(k => k.Name).ToArray());
		Assert.Equal(new[] { "Schl" }, edition.GetTracks().Where(k => k.IsPremium).Select(k => k.Name).ToArray());
		Assert.Equal(new[] { "Bcr_sg" }, edition.GetTracks().Where(k => k.IsBonus).Select(k => k.Name).ToArray());
		Assert.Equal(2, catalog.GetTrackId("Wengen"));
		Assert.Equal("Kitzbuehel", catalog.GetTrackName(1));
		Assert.Equal(-1, catalog.GetTrackId("Streif"));
		Assert.Equal(new[] { "en", "de" }, catalog.Settings.Languages);
	}

	[Fact]
	public void UnknownEditionKeepsTheDefaultOne()
	{
		GameData.Start();
		TrackCatalog catalog = ServiceLocator.Get<TrackCatalog>();

		catalog.SetEdition("nowhere");

		Assert.Equal("int", catalog.Edition.Id);
	}

	[Fact]
	public void ServerUrlFollowsTheServerSetting()
	{
		GameData.Start();
		TrackCatalog catalog = ServiceLocator.Get<TrackCatalog>();
		string live = catalog.GetServerUrl(0);
		string test;
		try
		{
			Global.CachedSettings.GsServer = (int)ServerType.TEST;
			test = catalog.GetServerUrl(0);
		}
		finally
		{
			Global.CachedSettings.GsServer = (int)ServerType.LIVE;
		}

		Assert.StartsWith("http://127.0.0.1:", live);
		Assert.StartsWith("http://127.0.0.1:", test);
		Assert.NotEqual(live, test);
		Assert.Null(catalog.GetServerUrl(7));
	}

	[Fact]
	public void BundleThatIsNotThereFailsItsRequest()
	{
		GameData.Start();
		AssetBundleManager bundles = ServiceLocator.Get<AssetBundleManager>();
		bool loaded = false;
		bool failed = false;

		bundles.QueueBundleLoad(ServiceLocator.Get<AssetStreaming.AppConfig>(), "NoSuchBundle", () => loaded = true, () => failed = true);
		for (int i = 0; i < 200 && !failed && !loaded; i++)
		{
			bundles.Update();
			Thread.Sleep(10);
		}

		Assert.True(failed);
		Assert.False(loaded);
		Assert.Null(bundles.GetBundleContent("NoSuchBundle", false));
	}

	[Fact]
	public void SectionsOfABundleThatIsNotThereAreMissing()
	{
		GameData.Start();

		ConfigManager.GetInstance().Load<MissingBundleOwner>(null, "NoSuchBundle", null, false);

		Assert.False(ConfigManager.GetInstance().HasSection<XmlAppSectionEditions>(typeof(MissingBundleOwner)));
		Assert.True(ConfigManager.GetInstance().HasSection<XmlAppSectionEditions>(typeof(Configuration.AppConfig)));
	}

	[Fact]
	public void LiveAssetsThatCannotBeDownloadedLeaveTheBundledConfiguration()
	{
		// The live assets' address points at a loopback port that nothing listens on.
		System.Net.Sockets.TcpListener closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		closed.Start();
		int port = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
		closed.Stop();
		GameData.Start(text => text.Replace("http://127.0.0.1:5080/updates", "http://127.0.0.1:" + port + "/updates"));
		LiveAssetLoader loader = ServiceLocator.Get<LiveAssetLoader>();
		bool? failed = null;

		loader.LoadArchive(error => failed = error);
		for (int i = 0; i < 500 && failed == null; i++)
		{
			loader.Update();
			Thread.Sleep(10);
		}

		Assert.True(failed);
		Assert.False(loader.IsLoaded);
		Assert.Null(LiveAssetLoader.GetLiveAssetBytes("AppConfig/AppSectionEditions.xml"));
		Assert.Equal("int", ServiceLocator.Get<TrackCatalog>().Edition.Id);
	}
}
