using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using App.Achievements;
using App.Flow;
using App.Globals;
using AppControl;
using Configuration;
using GameServerStandIn;
using Geometry;
using LightmapTransfer;
using UnityEngine;
using Xunit;

/// <summary>
/// The start-up services against the game server stand-in, whose update folder is the copy's data/updates: the version
/// check, the live assets, the news feed and the profile upload.
/// </summary>
[Collection("Engine")]
public class StartupTests : IDisposable
{
	private readonly GameServer server = new GameServer();

	private readonly string dataPath = Path.Combine(Path.GetTempPath(), "startuptests-" + Guid.NewGuid().ToString("N"));

	public StartupTests()
	{
		// A port of four digits, so that the news address in the binary string tables keeps its length in the copy.
		for (int port = 5081; server.Port == 0; port++)
		{
			try
			{
				server.Start(port);
			}
			catch (SocketException)
			{
			}
		}
		string address = "127.0.0.1:" + server.Port;
		GameData.CopyFolder(dataPath, text => text.Replace("127.0.0.1:5080", address));
		string strings = Path.Combine(dataPath, "Resources", "Strings", "stringtables.bytes");
		File.WriteAllBytes(strings, Encoding.Latin1.GetBytes(Encoding.Latin1.GetString(File.ReadAllBytes(strings)).Replace("127.0.0.1:5080", address)));
		server.UpdatesFolder = Path.Combine(dataPath, "updates");
		EngineHost.Reset();
		Host.Program.RealTime = true;
	}

	public void Dispose()
	{
		Host.Program.RealTime = false;
		server.Stop();
		NewProcess();
	}

	/// <summary>
	/// What a new process of the game holds in memory: no live assets, nothing the update manager kept.
	/// </summary>
	private static void NewProcess()
	{
		EngineHost.Reset();
		typeof(LiveAssetLoader).GetField("archive", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		foreach (FieldInfo field in typeof(UpdateManager).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(field => !field.IsLiteral))
		{
			field.SetValue(null, null);
		}
	}

	/// <summary>
	/// The engine on the copy, and the game's project and application configuration as the game loads them.
	/// </summary>
	private void LoadConfig()
	{
		EngineHost.Setup(dataPath, Path.Combine(dataPath, "persistent"), RuntimePlatform.LinuxPlayer, 800, 480);
		ProjectConfig.Load();
		Global.InitCachedSettings();
		ServiceLocator.Get<AssetStreaming.AppConfig>().Load();
	}

	/// <summary>
	/// The start program's start, up to the licence screen over the main menu (or the main menu, once the licence is accepted).
	/// </summary>
	private void StartGame(bool firstStart = true)
	{
		Host.Program.Setup(dataPath, Path.Combine(dataPath, "persistent"), RuntimePlatform.LinuxPlayer, 800, 480);
		ProjectConfig.Load();
		Host.Program.Boot();
		RunUntil(() => Array.IndexOf(Host.Program.InitScenes, Application.loadedLevelName) >= 0, "the Init scene");
		AppTests.SkipSplash();
		RunUntil(() => (firstStart ? (ServiceLocator)ServiceLocator.Get<LicenseState>() : ServiceLocator.Get<App.Achievements.MainMenuScreen>()).IsActive(), firstStart ? "the licence screen" : "the main menu");
	}

	private static void RunUntil(Func<bool> condition, string what)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!condition())
		{
			Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "never reached: " + what + "\n" + EngineHost.ScreenText());
			Host.Program.Frame();
		}
	}

	private static void Click(string text)
	{
		Host.Program.Frame();
		Assert.True(ScreenTap.Text(text), "nothing clickable shows \"" + text + "\": " + EngineHost.ScreenText());
		Host.Program.Frames(4);
	}

	/// <summary>
	/// The login screen over the main menu sends the player's name and password: the version check comes first.
	/// </summary>
	private void LogIn(string nick, string password)
	{
		lock (server.Sync)
		{
			server.State.Players.Add(new Player { Id = server.State.NextId(), Nick = nick, Password = Global.EncodeForStorage(password) });
		}
		StartGame();
		Click("OK");
		RunUntil(() => ServiceLocator.Get<LocationState>().IsActive(), "the location screen");
		Click("OK");
		SendLogin(nick, password);
	}

	private static LoginScreen SendLogin(string nick, string password)
	{
		LoginScreen login = AppRestarter.GetInstance().PushState<LoginScreen>();
		Host.Program.Frames(2);
		login.TextInputNickname.SetText(nick);
		login.TextInputPassword.SetText(password);
		Click("Log in");
		return login;
	}

	private bool HasSession(string nick)
	{
		lock (server.Sync)
		{
			return server.State.Sessions.Values.Any(session => session.Player.Nick == nick);
		}
	}

	[Fact]
	public void TheVersionCheckFindsTheGameUpToDateAndTheServerAcceptsItsVersionAtLogin()
	{
		server.CurrentVersionHash = GameServer.VersionHash("com.example.skichallenge/1");

		LogIn("anna", "secret1");
		RunUntil(() => HasSession("anna"), "the login");

		Assert.True(ServiceLocator.Get<VersionCheckState>().UpToDate);
	}

	[Fact]
	public void NewGameDataAsksToRestartAndOkRestartsTheGameToItsMainMenuWithTheDataInUse()
	{
		string version = Path.Combine(dataPath, "updates", "version.xml");
		File.WriteAllText(version, File.ReadAllText(version).Replace("Id=\"1\" MainBundleChanged=\"true\"", "Id=\"2\" MainBundleChanged=\"false\""));

		LogIn("bruno", "snowy42");
		RunUntil(() => EngineHost.ScreenText().Contains("New game data is ready. Tap OK to restart the game with it."), "the new-data dialog");
		Assert.True(ServiceLocator.Get<LoginScreen>().IsTransitioning());
		AppRestarter game = AppRestarter.GetInstance();
		Click("OK");
		RunUntil(() => AppRestarter.GetInstance() != game, "the restart");
		AppTests.SkipSplash();
		RunUntil(() => ServiceLocator.Get<App.Achievements.MainMenuScreen>().IsActive(), "the main menu after the restart");
		SendLogin("bruno", "snowy42");
		RunUntil(() => HasSession("bruno"), "the login after the restart");
		Assert.True(ServiceLocator.Get<VersionCheckState>().UpToDate);

		// The next start of the install runs with the data it loaded: its version check asks nothing.
		NewProcess();
		StartGame(false);
		VersionCheckState check = AppRestarter.GetInstance().PushState<VersionCheckState>();
		RunUntil(() => !check.IsActive(), "the version check at the next start");
		Assert.True(check.UpToDate);
	}

	[Fact]
	public void TheServerRefusesAnOutdatedVersionAtLoginAndOkChecksTheVersionAgain()
	{
		server.CurrentVersionHash = GameServer.VersionHash("com.example.skichallenge/2");

		LogIn("anna", "secret1");
		RunUntil(() => EngineHost.ScreenText().Contains("This version of the game is outdated."), "the refusal");
		ServiceLocator.Get<VersionCheckState>().UpToDate = false;
		Click("OK");
		RunUntil(() => !ServiceLocator.Get<StateNetworkTransfer>().IsActive(), "the version check after the refusal");

		Assert.True(ServiceLocator.Get<VersionCheckState>().UpToDate);
		Assert.Empty(server.State.Sessions);
	}

	[Fact]
	public void LiveAssetsFromTheUpdateServerPutWengenFirstInTheTrackListAtTheNextStart()
	{
		LoadConfig();
		Assert.Equal("Groeden", ServiceLocator.Get<TrackCatalog>().Edition.GetTracks()[0].Name);
		LiveAssetLoader loader = ServiceLocator.Get<LiveAssetLoader>();
		GameMessage.GetRootNode().AddChild(loader);

		RunUntil(() =>
		{
			loader.Update();
			return loader.IsLoaded;
		}, "the live assets");
		Dispose();
		LoadConfig();

		Assert.Equal(new[] { "Wengen", "Groeden", "Bormio", "Schl", "Bcr_sg", "Kitzbuehel" }, ServiceLocator.Get<TrackCatalog>().Edition.GetTracks().Select(track => track.Name).ToArray());
	}

	[Fact]
	public void TheMainMenuShowsTheNewsFeedAndATapOnALineOpensItsLink()
	{
		StartGame();
		Click("OK");
		RunUntil(() => ServiceLocator.Get<LocationState>().IsActive(), "the location screen");
		Click("OK");
		RunUntil(() => EngineHost.ScreenText().Contains("New this week: dress up your skier"), "the news");

		EngineHost.Click(360, 250);
		Host.Program.Frames(4);
		Assert.Empty(EngineHost.OpenedUrls);
		EngineHost.Click(360, 124);
		Host.Program.Frames(4);

		Assert.Equal(new[] { "https://skichallenge.example.com/news/avatar" }, EngineHost.OpenedUrls);
	}

	[Fact]
	public void TheProfileUploaderSendsTheProjectOptionsFolderToTheProfileExchangeServer()
	{
		string workingFolder = Directory.GetCurrentDirectory();
		Host.Program.Setup(dataPath, Path.Combine(dataPath, "persistent"), RuntimePlatform.LinuxPlayer, 800, 480);
		ProjectConfig.Load();
		Host.Program.Boot();
		try
		{
			Host.Program.UploadProfile(Path.Combine(dataPath, "profile"));
			RunUntil(() => EngineHost.QuitRequested, "the end of the upload");
		}
		finally
		{
			Directory.SetCurrentDirectory(workingFolder);
		}

		byte[] data;
		lock (server.Sync)
		{
			data = server.State.Profiles.Values.Single();
		}
		LiveAssetArchive profile = ProtobufSerializer.Deserialize<LiveAssetArchive>(EncryptedFiles.Decrypt(data));
		Assert.Equal(new[] { "Assets/Resources/__CONFIG_PROJECT__/AppSectionEditions.protobuf.bytes" }, profile.Names);
		Assert.Equal(File.ReadAllBytes(Path.Combine(dataPath, "profile", "ProjectOptions", "AppSectionEditions.protobuf.bytes")), profile.Contents.Single());
	}
}
