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
			Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "timed out waiting for " + what + "\n" + EngineHost.ScreenText() + string.Join("\n", EngineHost.Exceptions.Select(e => e.GetType().Name + ": " + e.Message + " " + e.StackTrace)));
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
		ProjectConfig.Load();
		Host.Program.Boot();
		for (int i = 0; i < 10 && Array.IndexOf(Host.Program.InitScenes, Application.loadedLevelName) < 0; i++)
		{
			EngineHost.Frame();
		}
		Assert.Contains(Application.loadedLevelName, Host.Program.InitScenes);
		UnityEngine.Object.DestroyImmediate(GameObject.Find("MagicGame"));
		RecordingGame game = new GameObject("MagicGame").AddComponent<RecordingGame>();
		EngineHost.Frames(3);
		SkipSplash();
		return game;
	}

	/// <summary>
	/// Once the Init scene is loaded, a click during the start splash skips it, as a player does.
	/// </summary>
	internal static void SkipSplash()
	{
		RunUntil(() => ServiceLocator.Get<SplashScreen>().IsActive(), "the splash", 30);
		EngineHost.Click(400, 240);
		Host.Program.Frames(2);
	}

	/// <summary>
	/// The start program's own start, with the server stand-in, up to the licence screen over the main menu; the
	/// action runs once the Init scene's objects are there.
	/// </summary>
	private void StartGame(Action onInitScene = null, RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
	{
		CopyData(true);
		Host.Program.Setup(dataPath, Path.Combine(dataPath, "persistent"), platform, 800, 480);
		ProjectConfig.Load();
		Host.Program.Boot();
		RunUntil(() => Array.IndexOf(Host.Program.InitScenes, Application.loadedLevelName) >= 0, "the Init scene", 10);
		if (onInitScene != null)
		{
			onInitScene();
		}
		SkipSplash();
		RunUntil(() => ServiceLocator.Get<LicenseState>().IsActive(), "the licence screen");
	}

	private static void AcceptLicenceAndLocation()
	{
		// The licence's own OK, while the licence shows, until the location screen opens (the country check's dialog may show one too).
		RunUntil(() =>
		{
			if (ServiceLocator.Get<LicenseState>().IsActive())
			{
				ClickControl(ServiceLocator.Get<LicenseState>().ButtonOk);
			}
			return ServiceLocator.Get<LocationState>().IsActive();
		}, "the location screen", 30);
		Click("OK");
		RunUntil(() => !ServiceLocator.Get<LocationState>().IsActive(), "the main menu", 30);
	}

	/// <summary>
	/// The start program's start, licence and location, test mode on, Classic, Training: the race start menu, once it
	/// shows Start.
	/// </summary>
	private AmbientAudio.RaceStartMenuState OpenTrainingStartMenu(Action onMainMenu = null)
	{
		StartGame();
		AcceptLicenceAndLocation();
		Host.Program.SetTestMode(true);
		if (onMainMenu != null)
		{
			onMainMenu();
		}
		Click("Classic");
		Click("Training");
		AmbientAudio.RaceStartMenuState start = ServiceLocator.Get<AmbientAudio.RaceStartMenuState>();
		RunUntil(() => start.IsActive() && EngineHost.FindDrawn("Start") != null, "the race start menu");
		return start;
	}

	private static void Click(string text)
	{
		Host.Program.Frame();
		Assert.True(ScreenTap.Text(text), "nothing clickable shows \"" + text + "\": " + EngineHost.ScreenText());
		Host.Program.Frames(4);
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
		StartGame();
		AcceptLicenceAndLocation();
		BasicRegistrationMenu form = ServiceLocator.Get<BasicRegistrationMenu>();
		form.IsEditing = true;
		AppRestarter.GetInstance().PushState<BasicRegistrationMenu>();
		Host.Program.Frames(2);

		form.TextInputPassword.SetText("secret1");
		form.TextInputConfirm.SetText("secret1");
		form.TextInputNickname.SetText("no spaces");
		form.TextInputEmail.SetText("skier@example.com");
		Host.Program.Frames(2);
		Assert.False(form.ButtonNext.IsEffectivelyEnabled());

		form.TextInputNickname.SetText("Skier_42");
		form.TextInputEmail.SetText("skier@example");
		Host.Program.Frames(2);
		Assert.False(form.ButtonNext.IsEffectivelyEnabled());

		form.TextInputEmail.SetText("skier@example.com");
		Host.Program.Frames(2);
		Assert.True(form.ButtonNext.IsEffectivelyEnabled());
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
	public void TheAccountFormShowsWhatWasRegisteredAndSavesAChange()
	{
		StartGame();
		AcceptLicenceAndLocation();
		lock (server.Sync)
		{
			server.State.Players.Add(new Player { Id = server.State.NextId(), Nick = "anna", Password = "secret1", Email = "anna@example.com", FirstName = "Anna", LastName = "Berg", Birthday = "1990-03-14", CountryId = 6, Street = "Dorfstrasse", StreetNumber = "12a", ZipCode = "6370", Place = "Kitzbuehel", InfoMode = "0" });
		}
		ServiceLocator.Get<ProfileManager>().Login("anna", "secret1");
		// As the Edit login opens it: the form asks for the account (getregisterdata) and fills its fields.
		FullRegistrationMenu form = ServiceLocator.Get<FullRegistrationMenu>();
		form.IsEditing = false;
		AppRestarter.GetInstance().PushState<FullRegistrationMenu>();
		RunUntil(() => form.TextInputPlace.GetText() == "Kitzbuehel", "the account's town");
		Assert.Equal(new[] { "anna@example.com", "Anna", "Berg", "14", "3", "1990", "Dorfstrasse", "12a", "6370" }, new TextControl[] { form.TextInputEmail, form.TextInputName, form.TextInputLastName, form.TextInputBirthDay, form.TextInputBirthMonth, form.TextInputBirthYear, form.TextInputStreet, form.TextInputNr, form.TextInputPostcode }.Select(field => field.GetText()));
		Assert.Equal("France", form.LabelSelCountry.GetText());

		form.TextInputPlace.SetText("Kirchberg");
		Click("Save");
		RunUntil(() =>
		{
			lock (server.Sync)
			{
				return server.State.FindPlayer("anna").Place == "Kirchberg";
			}
		}, "the changed town on the server");
		Assert.Empty(EngineHost.Exceptions);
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
			// Classic syncs the background transfers as the track selection opens: the calendar's, as after a start
			// without the server, which is gone.
			server.Stop();
			ServiceLocator.Get<TrackActivationResult>().SecondsSinceCalendar = 0;
			Click("Classic");
			TrackSelectionMenu menu = ServiceLocator.Get<TrackSelectionMenu>();
			Assert.IsType<App.Screens.ShopScreen>(menu);
			RunUntil(() => TrackSelectionProbe.Tracks(menu).Count > 0, "the track pages", 60);
			List<TrackSelectionMenu.TrackItem> tracks = TrackSelectionProbe.Tracks(menu);

			string[] editionTracks = ServiceLocator.Get<TrackCatalog>().Edition.GetTracks().Select(track => track.Name).ToArray();
			Assert.NotEmpty(editionTracks);
			Assert.Equal(editionTracks, tracks.Select(track => track.TrackName).ToArray());
			foreach (TrackSelectionMenu.TrackItem open in tracks.Where(track => !track.IsPremium))
			{
				Assert.False(open.ImageLocked.isVisible);
				Assert.True(open.LabelName.isVisible);
			}

			// The transfer was entered before the track selection opened: its error dialog holds it until it is answered.
			RunUntil(() => EngineHost.FindDrawn("Retry") != null, "the transfer's error dialog");
			Assert.True(menu.IsTransitioning());
			Click("Cancel");
			Assert.False(menu.IsTransitioning());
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

	/// <summary>
	/// After three best times a Training opens the rating prompt over the race start menu: the back key goes to the
	/// prompt, and the race beneath stays until the prompt is answered.
	/// </summary>
	[Fact]
	public void TheRatePromptOverTheRaceStartMenuKeepsTheBackKeyFromIt()
	{
		try
		{
			AmbientAudio.RaceStartMenuState start = OpenTrainingStartMenu(() =>
			{
				for (int race = 0; race < 3; race++)
				{
					ServiceLocator.Get<AmbientAudio.RateDialogController>().OnBestTimeRecorded();
				}
			});
			RateAppState prompt = ServiceLocator.Get<RateAppState>();
			Assert.True(prompt.IsActive());
			EngineHost.Key(KeyCode.Escape);
			Host.Program.Frames(30);
			Assert.True(start.IsActive() && prompt.IsActive());
			Click("Later");
			Assert.False(prompt.IsActive());
			Assert.True(start.IsActive());
		}
		finally
		{
			Host.Program.SetTestMode(false);
		}
	}

	/// <summary>
	/// Classic, Training on the first track, Start: the HUD shows the run; Escape pauses it and Resume counts it back
	/// in (the menu bar's Back closes its Controls panel first); the HUD's clock stops at the skier's time, and the run ends on the finish screen with it; Restart starts the next round with the HUD's clock anew, and its finish (after a Restart from the pause menu, which closes it) pays the first run's distance gift and lists the stored best beside it.
	/// </summary>
	[Fact]
	public void ATrainingRunFromTheTrackSelectionPausesResumesAndEndsOnTheFinishScreen()
	{
		try
		{
			AmbientAudio.RaceStartMenuState start = OpenTrainingStartMenu();
			Assert.IsType<RaceStartState>(start);
			Host.Program.RealTime = false;
			Click("Start");
			AmbientAudio.RaceHud hud = ServiceLocator.Get<AmbientAudio.RaceHud>();
			RunUntil(() => hud.CurrentState == AmbientAudio.RaceHud.HudState.RACING, "the run");

			EngineHost.Key(KeyCode.Escape);
			Host.Program.Frames(2);
			Assert.True(ServiceLocator.Get<AmbientAudio.MemoryScreen>().IsActive());
			Assert.True(ServiceLocator.Get<AmbientAudio.RaceTrackController>().IsPausedState());
			// With a panel open, the menu bar's Back closes it and the pause menu shows again.
			Click("Controls");
			Click("Back");
			Assert.True(ServiceLocator.Get<AmbientAudio.MemoryScreen>().IsActive());
			// Opened again, the panel shows the tilt scheme's settings as the first time.
			Click("Controls");
			Assert.NotNull(EngineHost.FindDrawn("Camera tilt"));
			Click("Back");
			Click("Resume");
			RunUntil(() => !ServiceLocator.Get<AmbientAudio.RaceTrackController>().IsPausedState(), "the resumed run");

			// The HUD's clock is the race time: it stops at the run's final time.
			RunUntil(() => hud.CurrentState == AmbientAudio.RaceHud.HudState.FINISHED, "the finish line");
			int time = ServiceLocator.Get<AmbientAudio.RaceTrackController>().World().FocusSkier.Context.GetCurrentRound().FinalTime;
			RunUntil(() => EngineHost.ScreenText().Contains("GUIText \"" + AmbientAudio.RaceTrackController.SetRaceProgress(time) + "\""), "the clock at the final time", 10);
			AmbientAudio.RaceFinishedScreen finished = ServiceLocator.Get<AmbientAudio.RaceFinishedScreen>();
			RunUntil(() => finished.IsActive(), "the finish screen");
			Assert.InRange(time, 10000, 60000);
			RunUntil(() => EngineHost.ScreenText().Contains("Label \"" + AmbientAudio.RaceTrackController.SetRaceProgress(time) + "\""), "the time on the finish screen", 600);
			// A training has no ranking pages: its finish screen hides the Ranking button with the ranking switch.
			Assert.Null(EngineHost.FindDrawn("Ranking"));

			Click("Restart");
			Assert.DoesNotMatch("GUIText \"0:[1-9]", EngineHost.ScreenText());
			// The finish screen pays the distance gift of the runs before it (the first run's 600 m: 32 coins).
			Assert.Equal(100, ServiceLocator.Get<SkiEconomy>().GetCoins());
			RunUntil(() => hud.CurrentState == AmbientAudio.RaceHud.HudState.RACING, "the second run");
			// Restart from the pause menu closes it: the next run goes on without it.
			EngineHost.Key(KeyCode.Escape);
			Host.Program.Frames(2);
			Click("Restart");
			RunUntil(() => hud.CurrentState == AmbientAudio.RaceHud.HudState.RACING, "the restarted run");
			Assert.False(ServiceLocator.Get<AmbientAudio.MemoryScreen>().IsActive());
			RunUntil(() => finished.IsActive(), "the second finish");
			Assert.Equal(132, ServiceLocator.Get<SkiEconomy>().GetCoins());
			RunUntil(() => EngineHost.ScreenText().Contains("You got 32 coins"), "the gift's popup", 300);
			// Beside the stored best of the first run: two rows.
			RunUntil(() => EngineHost.ScreenText().Contains("Label \"2\" ["), "the second row", 600);
			Assert.Contains("Label \"" + AmbientAudio.RaceTrackController.SetRaceProgress(time) + "\"", EngineHost.ScreenText());
		}
		finally
		{
			Host.Program.SetTestMode(false);
		}
	}

	/// <summary>
	/// A logged-in player's Qualification run on the first track, on Android: the game asks the server for a new game, sends the
	/// run when it ends and shows the ranking the server gives back below the ad banner; a best rank in the top 10 % wins the sponsored ski.
	/// </summary>
	[Fact]
	public void AQualificationRunOfALoggedInPlayerIsSentAndRankedByTheServer()
	{
		StartGame(null, RuntimePlatform.Android);
		lock (server.Sync)
		{
			Player player = new Player { Id = server.State.NextId(), Nick = "skier", Password = "secret1" };
			server.State.Players.Add(player);
			server.State.Games.Add(new GameRecord { Id = 1, Player = player, Board = ServerState.Board(1, 1, 1), Track = 1, Weather = 1, RaceClass = 1, TimeMs = 95000, Data = PlainRace.Recording(120f, 0.2f, 150f, 0f).Serialize(), Submitted = DateTime.UtcNow });
			for (int i = 0; i < 9; i++)
			{
				Player rival = new Player { Id = server.State.NextId(), Nick = "rival" + i, Password = "secret1" };
				server.State.Players.Add(rival);
				server.State.Games.Add(new GameRecord { Id = 2 + i, Player = rival, Board = ServerState.Board(1, 0, 1), Track = 1, RaceClass = 1, TimeMs = 70000 + i, Data = server.State.Games[0].Data, Submitted = DateTime.UtcNow });
			}
		}
		server.UpdatesFolder = Path.Combine(dataPath, "updates");
		server.LoadActivations(dataPath);
		server.MessageOfTheDay = "Fresh snow on the Streif tonight.";
		List<string> commands = new List<string>();
		server.Log = line => { lock (commands) { commands.Add(line); } };
		AcceptLicenceAndLocation();
		ServiceLocator.Get<ProfileManager>().Login("skier", "secret1");
		Host.Program.SetTestMode(true);
		try
		{
			Click("Classic");
			RunUntil(() => EngineHost.FindDrawn("Qualification") != null, "the track selection");
			RunUntil(() => commands.Any(line => line.StartsWith("answer: authorize;0;")), "the login");
			// The track shows the player's best time and place on the qualification's board (in snow) from the server's rank
			// info; over the qualification's limit (1:30.000), the tournament stays closed.
			RunUntil(() => EngineHost.ScreenText().Contains("1:35.000 (1.)"), "the track's best time and rank");
			Assert.False(EngineHost.FindDrawn("Tournament").Enabled);
			Host.Program.Frames(10);
			// The server's qualifying mode answers the message of the day its operator set, shown once; once it is read,
			// the race loads.
			Click("Qualification");
			RunUntil(() => ServiceLocator.Get<ActiveResultDialog>().IsActive() && EngineHost.FindDrawn("OK") != null, "the day's message");
			Assert.Contains("Fresh snow on the Streif tonight.", EngineHost.ScreenText());
			Click("OK");
			RunUntil(() => EngineHost.FindDrawn("Start") != null, "the race start menu");
			Assert.True(ServiceLocator.Get<AmbientAudio.RaceStartMenuState>().IsActive());
			Assert.Equal(RaceType.QUALIFYING, ServiceLocator.Get<AmbientAudio.RaceTrackController>().GetRaceType());
			Click("Start");
			RunUntil(() => ServiceLocator.Get<AmbientAudio.RaceHud>().CurrentState == AmbientAudio.RaceHud.HudState.RACING, "the run");
			RunUntil(() => ServiceLocator.Get<AmbientAudio.RaceFinishedScreen>().IsActive(), "the finish screen");
			lock (server.Sync)
			{
				GameRecord game = server.State.Games.Last();
				Assert.Equal("skier", game.Player.Nick);
				Assert.Equal(1, game.Track);
				Assert.InRange(game.TimeMs, 10000, 60000);
			}
			RunUntil(() => commands.Any(line => line.Contains("command=getranking")), "the ranking");
			Assert.True(commands.FindIndex(line => line.Contains("command=newgame")) < commands.FindIndex(line => line.Contains("command=sendgame")));
			// First of ten: the best rank is in the top 10 %, which wins the sponsored ski.
			RunUntil(() => ServiceLocator.Get<SponsoredSkiWonState>().IsActive(), "the sponsored ski");
			Assert.Equal(1, ServiceLocator.Get<App.Commands.InAppManager>().GetInventory().GetConsumables().GetAmount("ss"));
			// One popup at a time: a new best time's note, which the finish screen shows as it is, comes once it is closed.
			Assert.DoesNotContain("\"Place 1 of 10: 0:", EngineHost.ScreenText());
			Click("OK");
			RunUntil(() => EngineHost.ScreenText().Contains("\"Place 1 of 10: 0:"), "the new best time's message");
			// Each finish screen, opened on the server's answer, shows its content below the ad banner: a Restart's too.
			Click("OK");
			RunUntil(() => EngineHost.FindDrawn("Restart") != null, "the finish screen's menu");
			// Below the banner the ranking switch stays above the menu bar: Ranking pages from the board to the friends.
			Assert.Contains("\"rival0\"", EngineHost.ScreenText());
			Click("Ranking");
			Assert.DoesNotContain("\"rival0\"", EngineHost.ScreenText());
			Click("Restart");
			RunUntil(() => ServiceLocator.Get<AmbientAudio.RaceHud>().CurrentState == AmbientAudio.RaceHud.HudState.RACING, "the next run");
			RunUntil(() => EngineHost.FindDrawn("Restart") != null, "the next finish screen's menu");
			Assert.Contains("Label \"Qualification\" [120,60 ", EngineHost.ScreenText());
			// The run within the limit opened the tournament: back on the track selection Tournament races on the
			// tournament's own board, and the panel then shows that board's time and place.
			Click("Back");
			RunUntil(() => EngineHost.FindDrawn("Start") != null, "the race start menu");
			Click("Back");
			RunUntil(() => EngineHost.FindDrawn("Tournament") != null && EngineHost.FindDrawn("Tournament").Enabled, "the tournament opened by the qualification");
			Click("Tournament");
			RunUntil(() => EngineHost.FindDrawn("Start") != null, "the tournament's start menu");
			Assert.Equal(RaceType.TOURNAMENT, ServiceLocator.Get<AmbientAudio.RaceTrackController>().GetRaceType());
			Click("Start");
			RunUntil(() =>
			{
				// The finish screen's messages (a new best time on the tournament's board) closed with OK.
				if (EngineHost.FindDrawn("OK") != null)
				{
					ScreenTap.Text("OK");
				}
				return EngineHost.ScreenText().Contains("Label \"Tournament\" [");
			}, "the tournament's finish screen");
			string time;
			lock (server.Sync)
			{
				Assert.Equal("tour2", server.State.Games.Last().Board);
				time = TimeSpan.FromMilliseconds(server.State.Games.Last().TimeMs).ToString(@"m\:ss\.fff");
			}
			Click("Back");
			RunUntil(() => EngineHost.FindDrawn("Start") != null, "the race start menu");
			Click("Back");
			RunUntil(() => EngineHost.ScreenText().Contains(time + " (1.)"), "the tournament's time and place in the panel");
		}
		finally
		{
			Host.Program.SetTestMode(false);
		}
	}

	/// <summary>
	/// The race start menu's Controls screen: Next picks the following control scheme, and leaving the screen makes it
	/// the one the run steers with and the one the profile keeps.
	/// </summary>
	[Fact]
	public void TheStartMenusControlsScreenSwitchesTheSchemeTheRunSteersWith()
	{
		try
		{
			OpenTrainingStartMenu();
			ControlSchemeInput input = (ControlSchemeInput)ServiceLocator.Get<AmbientAudio.RaceTrackController>().Camera();
			string before = input.GetCurrentScheme().Name;

			Click("Controls");
			Assert.True(ServiceLocator.Get<ControlsState>().IsActive());
			Click("Next");
			EngineHost.Key(KeyCode.Escape);
			Host.Program.Frames(6);

			Assert.False(ServiceLocator.Get<ControlsState>().IsActive());
			string after = input.GetCurrentScheme().Name;
			Assert.NotEqual(before, after);
			Assert.Equal(after, ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Controls["CurrentScheme"]);
		}
		finally
		{
			Host.Program.SetTestMode(false);
		}
	}

	[Fact]
	public void ControlsChangedWhileTheServerIsDownAreStillToBeSavedOnlineAfterTheStartsTransferFails()
	{
		StartGame();
		lock (server.Sync)
		{
			server.State.Players.Add(new Player { Id = server.State.NextId(), Nick = "skier", Password = "secret1" });
		}
		AcceptLicenceAndLocation();
		ServiceLocator.Get<ProfileManager>().Login("skier", "secret1");
		// as the login screen leaves a profile whose controls the server has
		ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Controls.OnlineSaved = true;
		Host.Program.SetTestMode(true);
		try
		{
			Click("Classic");
			RunUntil(() => EngineHost.FindDrawn("Training") != null, "the track selection");
			Click("Training");
			RunUntil(() => ServiceLocator.Get<AmbientAudio.RaceStartMenuState>().IsActive() && EngineHost.FindDrawn("Start") != null, "the race start menu");
			Click("Controls");
			Click("Next");
			EngineHost.Key(KeyCode.Escape);
			Host.Program.Frames(6);
			Magic.Game.Common.Profile.XmlProfile profile = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();
			Assert.True(profile.Controls.OnlineSaved == false);

			server.Stop();
			Click("Start");
			RunUntil(() => ServiceLocator.Get<AmbientAudio.RaceHud>().CurrentState == AmbientAudio.RaceHud.HudState.RACING, "the run");

			Assert.True(profile.Controls.OnlineSaved == false);
		}
		finally
		{
			Host.Program.SetTestMode(false);
		}
	}

	/// <summary>
	/// The race start menu's Ski button shows the run's ski settings; a preset picked there is kept for the track when
	/// the screen closes.
	/// </summary>
	[Fact]
	public void TheStartMenusSkiScreenShowsTheRunsSettingsAndKeepsAPresetPickedThere()
	{
		try
		{
			OpenTrainingStartMenu();
			Click("Ski");
			Assert.True(ServiceLocator.Get<SkiAdvancedScreen>().IsActive(), EngineHost.ScreenText());
			Assert.Contains("\"Points used: 100\"", EngineHost.ScreenText());
			Click("Extreme");
			EngineHost.Key(KeyCode.Escape);
			Host.Program.Frames(6);

			Assert.False(ServiceLocator.Get<SkiAdvancedScreen>().IsActive());
			Assert.Contains("25-15-60", ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Settings.Dictionary.Values);
		}
		finally
		{
			Host.Program.SetTestMode(false);
		}
	}

	/// <summary>
	/// A worn ski opens the repair panel at the start menu in place of its content: the menu's Start stays at hand, and
	/// the run's health check (where the back key opens no pause menu) lets the player start as it is.
	/// </summary>
	[Fact]
	public void AWornSkisRepairPanelAtTheStartMenuLeavesStartToTheHealthCheckThatStartsTheRunAsItIs()
	{
		StartGame();
		AcceptLicenceAndLocation();
		Host.Program.SetTestMode(true);
		try
		{
			SkiEconomy economy = ServiceLocator.Get<SkiEconomy>();
			economy.ResetHealth();
			economy.ApplyDamage();
			economy.ApplyDamage();
			Click("Classic");
			Click("Training");
			RunUntil(() => ServiceLocator.Get<RaceRepairState>().IsActive() && EngineHost.FindDrawn("Start") != null, "the repair panel at the start menu");
			Click("Start");
			RunUntil(() => ServiceLocator.Get<CheckHealthState>().IsActive() && EngineHost.FindDrawn("Start anyway") != null, "the health check");
			// The back key opens no pause menu before the run starts.
			EngineHost.Key(KeyCode.Escape);
			Host.Program.Frames(2);
			Assert.False(ServiceLocator.Get<AmbientAudio.MemoryScreen>().IsActive());
			Click("Start anyway");
			RunUntil(() => ServiceLocator.Get<AmbientAudio.RaceHud>().CurrentState == AmbientAudio.RaceHud.HudState.RACING, "the run");
		}
		finally
		{
			Host.Program.SetTestMode(false);
		}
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

public partial class AppTests
{
	/// <summary>
	/// A later start of a logged-in install: the calendar sync and the main menu's own requests (rank info,
	/// achievements), which open the one transfer in the same frames, each reach the server once.
	/// </summary>
	[Fact]
	public void ALaterStartOfALoggedInInstallSendsTheCalendarSyncAndTheMainMenusRequestsOnceEach()
	{
		StartGame();
		lock (server.Sync)
		{
			server.State.Players.Add(new Player { Id = server.State.NextId(), Nick = "skier", Password = "secret1" });
		}
		AcceptLicenceAndLocation();
		ServiceLocator.Get<ProfileManager>().Login("skier", "secret1");
		ServiceLocator.Get<ProfileManager>().Save();
		List<string> requests = new List<string>();
		server.Log = line => { if (line.StartsWith("request: ")) { lock (requests) { requests.Add(line); } } };
		EngineHost.Reset();

		Host.Program.Setup(dataPath, Path.Combine(dataPath, "persistent"), RuntimePlatform.LinuxPlayer, 800, 480);
		Host.Program.Boot();
		RunUntil(() => requests.Any(line => line.Contains("command=getrankinfo")), "the main menu's rank info");
		Host.Program.Frames(90);
		Assert.Single(requests, line => line.Contains("command=getrankinfo"));
		Assert.Single(requests, line => line.Contains("command=getcompetitioncalendar"));
	}
}
