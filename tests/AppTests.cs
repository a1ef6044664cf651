using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using App.Achievements;
using App.Controls;
using App.Flow;
using App.Globals;
using App.Registration;
using App.Screens;
using Configuration;
using GameServerStandIn;
using Geometry;
using LightmapTransfer;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Xunit;

/// <summary>
/// The application object whose layers are recorded in the order the application runs them.
/// </summary>
public class RecordingGame : MagicGame
{
	public static readonly List<string> Calls = new List<string>();

	public override void Initialize()
	{
		Calls.Add("initialize");
		base.Initialize();
	}

	public override void InitializeServices()
	{
		Calls.Add("services");
		base.InitializeServices();
	}

	public override void RegisterServices()
	{
		Calls.Add("register services");
		base.RegisterServices();
	}

	public override void RegisterAdServices()
	{
		Calls.Add("bundle services");
		base.RegisterAdServices();
	}

	protected override void OnLateEnable()
	{
		Calls.Add("late enable");
		base.OnLateEnable();
	}

	public override void HandleMessage(Configuration.GameMessage message)
	{
		// The country check, or the in-app session it hands over to in an edition that sells in-app.
		if (message is CountryCheckState || (message is ServiceLocator state && state.PreviousState is CountryCheckState))
		{
			Calls.Add("country check");
		}
		base.HandleMessage(message);
	}
}

/// <summary>
/// Reads the track pages of the track selection (the Init scene's ShopScreen) once they are loaded.
/// </summary>
public class TrackSelectionProbe : TrackSelectionMenu
{
	public static List<TrackItem> Tracks(TrackSelectionMenu menu)
	{
		if (!(bool)typeof(TrackSelectionMenu).GetField("TracksLoaded", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(menu))
		{
			return new List<TrackItem>();
		}
		List<TrackPage> pages = (List<TrackPage>)typeof(TrackSelectionMenu).GetField("TrackPages", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(menu);
		return pages == null ? new List<TrackItem>() : pages.SelectMany(page => page.Tracks).ToList();
	}
}

/// <summary>
/// The start and the menus: the application object run by the stand-in's frame loop on a copy of data/, with the
/// game server stand-in on a free loopback port where a job talks to the server.
/// </summary>
[Collection("Engine")]
public partial class AppTests : IDisposable
{
	private readonly string dataPath;

	private GameServer server;

	public AppTests()
	{
		dataPath = Path.Combine(Path.GetTempPath(), "apptests-" + Guid.NewGuid().ToString("N"));
		EngineHost.Reset();
		RecordingGame.Calls.Clear();
		Host.Program.RealTime = true;
	}

	public void Dispose()
	{
		Host.Program.RealTime = false;
		EngineHost.Reset();
		if (server != null)
		{
			server.Stop();
		}
	}

	/// <summary>
	/// Copies data/ for the test; with a server, the server list points at its port.
	/// </summary>
	private void CopyData(bool withServer)
	{
		if (withServer)
		{
			server = new GameServer();
			server.Start(0);
		}
		GameData.CopyFolder(dataPath, server == null ? null : text => text.Replace("http://127.0.0.1:5080", server.BaseUrl));
	}

	/// <summary>
	/// Runs frames until the condition holds, giving the server time to answer.
	/// </summary>
	private static void RunUntil(Func<bool> condition, string what, int maxFrames = 3000)
	{
		Stopwatch watch = Stopwatch.StartNew();
		for (int i = 0; i < maxFrames && !condition(); i++)
		{
			Host.Program.Frame();
			Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "timed out waiting for " + what);
		}
		Assert.True(condition(), "never reached: " + what + "\n" + string.Join("\n", EngineHost.Exceptions.Select(e => e.GetType().Name + ": " + e.Message + " " + e.StackTrace)));
	}

	/// <summary>
	/// The boot scene, then, once the boot loader loaded the Init scene, the recording application object.
	/// </summary>
	private RecordingGame StartRecordingGame(bool withServer)
	{
		CopyData(withServer);
		Host.Program.Setup(dataPath, Path.Combine(dataPath, "persistent"), RuntimePlatform.LinuxPlayer, 800, 480);
		Host.Program.Boot();
		for (int i = 0; i < 10 && Array.IndexOf(Host.Program.InitScenes, Application.loadedLevelName) < 0; i++)
		{
			EngineHost.Frame();
		}
		Assert.Contains(Application.loadedLevelName, Host.Program.InitScenes);
		Host.Program.LoadInitSceneStates();
		RecordingGame game = new GameObject("MagicGame").AddComponent<RecordingGame>();
		EngineHost.Frames(3);
		return game;
	}

	/// <summary>
	/// The start program's own start, with the server stand-in, up to the licence screen over the main menu; the
	/// action runs once the Init scene's objects are there.
	/// </summary>
	private void StartGame(Action onInitScene = null)
	{
		CopyData(true);
		Host.Program.Setup(dataPath, Path.Combine(dataPath, "persistent"), RuntimePlatform.LinuxPlayer, 800, 480);
		Host.Program.Boot();
		RunUntil(() => Array.IndexOf(Host.Program.InitScenes, Application.loadedLevelName) >= 0, "the Init scene", 10);
		if (onInitScene != null)
		{
			onInitScene();
		}
		RunUntil(() => ServiceLocator.Get<LicenseState>().IsActive(), "the licence screen");
	}

	private static void AcceptLicenceAndLocation()
	{
		Click("OK");
		RunUntil(() => ServiceLocator.Get<LocationState>().IsActive(), "the location screen", 30);
		Click("OK");
		RunUntil(() => !ServiceLocator.Get<LocationState>().IsActive(), "the main menu", 30);
	}

	private static void Click(string text)
	{
		Host.Program.Frame();
		Assert.True(EngineHost.ClickText(text), "nothing clickable shows \"" + text + "\": " + EngineHost.ScreenText());
		Host.Program.Frames(6);
	}

	[Fact]
	public void TheApplicationRunsItsLayersInOrderAndOpensTheCountryCheck()
	{
		RecordingGame game = StartRecordingGame(true);
		Assert.Same(game, AppRestarter.GetInstance());
		Assert.False(string.IsNullOrEmpty(ServiceLocator.Get<TrackCatalog>().Edition.Id));

		RunUntil(() => ServiceLocator.Get<ModeMenu>().IsActive(), "the mode menu");
		Assert.Equal(new[] { "initialize", "services", "register services", "late enable", "country check" }, RecordingGame.Calls.Where(call => call != "bundle services").ToArray());
		CountryCheckState countryCheck = ServiceLocator.Get<CountryCheckState>();
		Assert.False(countryCheck.IsActive());
		Assert.False(string.IsNullOrEmpty(countryCheck.CountryCode));
		Assert.Same(game, ServiceLocator.Get<ModeMenu>().GetParentNode());
	}

	[Fact]
	public void TheRegistrationFormRefusesABadNickAndEmailAndSendsAValidOne()
	{
		StartRecordingGame(true);
		RunUntil(() => ServiceLocator.Get<ModeMenu>().IsActive(), "the mode menu");
		BasicRegistrationMenu form = ServiceLocator.Get<BasicRegistrationMenu>();
		form.IsEditing = true;
		AppRestarter.GetInstance().PushState<BasicRegistrationMenu>();
		Host.Program.Frames(2);

		form.TextInputPassword.SetText("secret1");
		form.TextInputConfirm.SetText("secret1");
		form.TextInputNickname.SetText("no spaces");
		form.TextInputEmail.SetText("skier@example.com");
		Host.Program.Frames(2);
		Assert.False(((Control)form.ButtonNext).IsEffectivelyEnabled());

		form.TextInputNickname.SetText("Skier_42");
		form.TextInputEmail.SetText("skier@example");
		Host.Program.Frames(2);
		Assert.False(((Control)form.ButtonNext).IsEffectivelyEnabled());

		form.TextInputEmail.SetText("skier@example.com");
		Host.Program.Frames(2);
		Assert.True(((Control)form.ButtonNext).IsEffectivelyEnabled());
		Click("Register");
		RunUntil(() =>
		{
			lock (server.Sync)
			{
				return server.State.FindPlayer("Skier_42") != null;
			}
		}, "the registration on the server");
	}

	[Fact]
	public void TheOptionsMusicAndSoundSwitchesChangeTheUserConfig()
	{
		StartGame();
		AcceptLicenceAndLocation();
		Click("Options");
		XmlUserConfig config = ServiceLocator.Get<UserConfigSection>().GetConfig();
		Func<AudioService.SoundGroup, float> volume = group =>
		{
			SoundGroupPair pair = config.SoundVolumes.Find(p => p.Id == group.ToString());
			return pair == null ? 1f : pair.Value;
		};

		Click("Music");
		Assert.Equal(0f, volume(AudioService.SoundGroup.MUSIC));
		Assert.Equal(1f, volume(AudioService.SoundGroup.AMBIENCE));

		Click("Sound");
		Assert.Equal(0f, volume(AudioService.SoundGroup.AMBIENCE));

		Click("Music");
		Assert.Equal(1f, volume(AudioService.SoundGroup.MUSIC));
		Assert.Equal(0f, ServiceLocator.Get<AudioService>().GetVolume(AudioService.SoundGroup.AMBIENCE));
	}

	[Fact]
	public void TheTrackSelectionOffersTheEditionsTracksThatTheLocalActivationOpens()
	{
		StartGame();
		try
		{
			AcceptLicenceAndLocation();
			Host.Program.SetTestMode(true);
			Click("Classic");
			TrackSelectionMenu menu = ServiceLocator.Get<TrackSelectionMenu>();
			Assert.IsType<App.Screens.ShopScreen>(menu);
			RunUntil(() => TrackSelectionProbe.Tracks(menu).Count > 0, "the track pages", 60);
			List<TrackSelectionMenu.TrackItem> tracks = TrackSelectionProbe.Tracks(menu);

			string[] editionTracks = ServiceLocator.Get<TrackCatalog>().Edition.GetTracks().Select(track => track.Name).ToArray();
			Assert.NotEmpty(editionTracks);
			Assert.Equal(editionTracks, tracks.Select(track => track.TrackName).ToArray());
			foreach (TrackSelectionMenu.TrackItem open in tracks)
			{
				Assert.False(open.ImageLocked.isVisible);
				Assert.True(open.LabelName.isVisible);
			}
		}
		finally
		{
			Host.Program.SetTestMode(false);
		}
	}

	[Fact]
	public void TheStartProgramBootsToTheMainMenuOnceTheLicenceIsAccepted()
	{
		StartGame();
		Assert.False(string.IsNullOrEmpty(ServiceLocator.Get<CountryCheckState>().CountryCode));

		Host.Program.Frames(30);
		Assert.True(ServiceLocator.Get<LicenseState>().IsActive());
		Assert.False(ServiceLocator.Get<LocationState>().IsActive());

		Click("OK");
		Assert.False(ServiceLocator.Get<LicenseState>().IsActive());
		Assert.True(((XmlGameUserConfig)ServiceLocator.Get<UserConfigSection>().GetConfig()).AcceptedLicense);
		RunUntil(() => ServiceLocator.Get<LocationState>().IsActive(), "the location screen", 30);

		Click("OK");
		App.Achievements.MainMenuScreen mainMenu = ServiceLocator.Get<App.Achievements.MainMenuScreen>();
		Assert.True(mainMenu.IsActive());
		Assert.False(ServiceLocator.Get<LocationState>().IsActive());
		Host.Program.Frame();
		Assert.NotNull(EngineHost.FindDrawn("Options"));
		Assert.Null(EngineHost.FindDrawn("OK"));
	}

	[Fact]
	public void TwoRequestErrorsInARowAreEachShownAndDismissedWithOk()
	{
		StartGame();
		AcceptLicenceAndLocation();
		lock (server.Sync)
		{
			server.State.Players.Add(new Player { Id = server.State.NextId(), Nick = "anna", Password = "a" });
		}
		ServiceLocator.Get<ProfileManager>().Login("anna", "a");
		App.Achievements.MainMenuScreen menu = ServiceLocator.Get<App.Achievements.MainMenuScreen>();
		StateNetworkTransfer transfer = ServiceLocator.Get<StateNetworkTransfer>();

		foreach (Client.Network.ClientCommand request in new Client.Network.ClientCommand[] { new App.Commands.SetFriendRequest(menu, "nobody", true), new App.Requests.FindPlayersRequest(menu, string.Empty) })
		{
			transfer.EnqueueCommand(request);
			menu.PushState<StateNetworkTransfer>();
			RunUntil(() => request.HasError() && EngineHost.FindDrawn("OK") != null, "the error of " + request.GetCommandName());
			Click("OK");
			Assert.False(transfer.IsActive());
			Assert.False(ServiceLocator.IsInputBlocked());
		}
	}
}
