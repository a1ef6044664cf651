using System;
using System.IO;
using System.Linq;
using App.Achievements;
using App.Controls;
using App.Flow;
using App.Globals;
using App.Registration;
using Client.Network;
using Configuration;
using LightmapTransfer;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Xunit;

/// <summary>
/// The menu screens as a player reaches them from the start program: the main menu, the mode selection, the options
/// across a restart, the location picker, help, credits, exit and the console, and the splash before the start checks.
/// </summary>
public partial class AppTests
{
	private static void ClickControl(Control control)
	{
		Host.Program.Frame();
		Rect bounds = control.GetLastBounds();
		ScreenTap.At(bounds.center.x, bounds.center.y);
		Host.Program.Frames(4);
	}

	[Fact]
	public void TheSplashShowsItsTwoPicturesFirstAndAClickHandsOnToTheStartChecks()
	{
		CopyData(true);
		Host.Program.Setup(dataPath, Path.Combine(dataPath, "persistent"), RuntimePlatform.LinuxPlayer, 800, 480);
		ProjectConfig.Load();
		Host.Program.Boot();
		RunUntil(() => EngineHost.ScreenText().Contains("texture=Splash02"), "the second splash", 150);
		Assert.False(ServiceLocator.Get<CountryCheckState>().IsActive() || ServiceLocator.Get<LicenseState>().IsActive());
		EngineHost.Click(400, 430);
		Host.Program.Frames(2);
		Assert.DoesNotContain("texture=Splash", EngineHost.ScreenText());
		RunUntil(() => ServiceLocator.Get<LicenseState>().IsActive(), "the licence screen");
		Host.Program.Frames(30);
		Assert.True(ServiceLocator.Get<LicenseState>().IsActive());
	}

	[Fact]
	public void TheMainMenuShowsTheCanvasesOfTheLoggedOutAndLoggedInPlayerAndHidesItsContentUnderASubScreen()
	{
		StartGame();
		AcceptLicenceAndLocation();
		App.Achievements.MainMenuScreen menu = ServiceLocator.Get<App.Achievements.MainMenuScreen>();
		Assert.True(menu.CanvasLoggedOut.isVisible);
		Assert.False(menu.CanvasLoggedIn.isVisible);

		Click("Options");
		Assert.False(menu.CanvasContent.isVisible);
		Assert.Null(EngineHost.FindDrawn("Play"));
		App.Screens.GameOptionsState options = ServiceLocator.Get<App.Screens.GameOptionsState>();
		Assert.All(new[] { options.CanvasMusic, options.CanvasSound, options.CanvasVibration }, toggle => Assert.NotEmpty(toggle.GetAllControlsByType<Label>().First().GetText()));
		Click("Back");
		Assert.True(menu.CanvasContent.isVisible);

		lock (server.Sync)
		{
			server.State.Players.Add(new GameServerStandIn.Player { Id = server.State.NextId(), Nick = "skier", Password = "secret1" });
		}
		ServiceLocator.Get<ProfileManager>().Login("skier", "secret1");
		Host.Program.Frames(2);
		Assert.True(menu.CanvasLoggedIn.isVisible);
		Assert.False(menu.CanvasLoggedOut.isVisible);
		Assert.Equal("skier", menu.LabelUsername.GetText());

		// The back key under the logout question goes to the question (which does nothing), never to the menu beneath.
		Click("Profile");
		Host.Program.Frames(30);
		Click("Logout");
		ConfirmState question = ServiceLocator.Get<ConfirmState>();
		RunUntil(() => question.IsDataReaded, "the logout question");
		string text = question.Text.GetText();
		EngineHost.Key(KeyCode.Escape);
		Host.Program.Frames(6);
		Assert.Equal(text, question.Text.GetText());
		Click("OK");
		RunUntil(() => menu.CanvasLoggedOut.isVisible, "the logout");
	}

	[Fact]
	public void EachModeOfTheModeSelectionSavesItsGameModeAndLeadsToItsOwnTrackList()
	{
		StartGame();
		try
		{
			AcceptLicenceAndLocation();
			Host.Program.SetTestMode(true);
			TrackSelectionMenu tracks = ServiceLocator.Get<TrackSelectionMenu>();
			XmlGameUserConfig config = (XmlGameUserConfig)ServiceLocator.Get<UserConfigSection>().GetConfig();
			ModeSelectionScreen modes = ServiceLocator.Get<ModeSelectionScreen>();
			Func<ModeSelectionScreen.ModeChoice, RadioButton, string> openTracks = (choice, radio) =>
			{
				RunUntil(() => modes.IsActive(), "the mode selection", 60);
				ClickControl(radio);
				Assert.Equal(Localization.Get("StateMenuModeSelection.TextInfo." + choice), modes.TextInfo.GetText());
				Click("Tracks");
				RunUntil(() => tracks.IsActive(), "the track selection", 120);
				Host.Program.Frames(2);
				RunUntil(() => TrackSelectionProbe.Tracks(tracks).Count > 0, "the track list", 120);
				return string.Join(",", TrackSelectionProbe.Tracks(tracks).Select(track => track.TrackName + (track.ImageLocked.isVisible ? " locked" : " open") + (track.TournamentActivator == null ? "" : " " + track.TournamentActivator.Id)));
			};

			Click("Play");
			Assert.Equal(Localization.Get("StateMenuModeSelection.TextInfo.Default"), modes.TextInfo.GetText());
			Assert.Equal("Groeden open 23,Bormio open 22,Wengen open 21,Schl locked 105,Bcr_sg open 106,Kitzbuehel open 5", openTracks(ModeSelectionScreen.ModeChoice.Freeride, modes.RadioButtonFreeride));
			Assert.Equal(GameMode.MINIMODE_ROWDY, config.GameMode);
			Assert.False(config.TrackTypeIsParallel);

			Click("Back");
			Click("Play");
			Assert.Equal("Groeden open 9,Bormio open 7,Wengen open 4,Schl locked 102,Bcr_sg open 104,Kitzbuehel open 2", openTracks(ModeSelectionScreen.ModeChoice.Default, modes.RadioButtonDefault));
			Assert.Equal(GameMode.DEFAULT, config.GameMode);
		}
		finally
		{
			Host.Program.SetTestMode(false);
		}
	}

	/// <summary>
	/// Time attack from the mode selection: Training on its track, Start; the run ends on the finish screen when the time
	/// runs out, and the run is kept as the mode's training ghost, in the weather of a mini mode's track.
	/// </summary>
	[Fact]
	public void ATimeAttackTrainingEndsWhenItsTimeRunsOutAndIsKeptAsTheModesGhost()
	{
		StartGame();
		try
		{
			AcceptLicenceAndLocation();
			Host.Program.SetTestMode(true);
			Click("Play");
			ClickControl(ServiceLocator.Get<ModeSelectionScreen>().RadioButtonTimeAttack);
			Click("Tracks");
			RunUntil(() => EngineHost.FindDrawn("Training") != null && EngineHost.FindDrawn("Training").Enabled, "the open track");
			Click("Training");
			RunUntil(() => ServiceLocator.Get<AmbientAudio.RaceStartMenuState>().IsActive() && EngineHost.FindDrawn("Start") != null, "the race start menu");
			Host.Program.RealTime = false;
			Click("Start");
			RunUntil(() => ServiceLocator.Get<AmbientAudio.RaceFinishedScreen>().IsActive(), "the finish screen when the time runs out");

			Assert.Empty(EngineHost.Exceptions);
			XmlGameOfflineProfile profile = (XmlGameOfflineProfile)ServiceLocator.Get<OfflineProfileService>().GetPlayerProfile();
			Assert.NotNull(profile.GetTrainingGhost("Kitzbuehel", Weather.MINIMODE, GameMode.MINIMODE_TIMEATTACK));
		}
		finally
		{
			Host.Program.SetTestMode(false);
		}
	}

	[Fact]
	public void TheOptionsChangedStayAppliedAfterARestartWithTheSameFolders()
	{
		StartGame();
		AcceptLicenceAndLocation();
		Click("Options");
		Click("Language");
		Click("Musik");
		Click("Vibration");
		Click("Zurück");

		EngineHost.Reset();
		Host.Program.Setup(dataPath, Path.Combine(dataPath, "persistent"), RuntimePlatform.LinuxPlayer, 800, 480);
		Host.Program.Boot();
		RunUntil(() => Array.IndexOf(Host.Program.InitScenes, Application.loadedLevelName) >= 0, "the Init scene", 10);
		SkipSplash();
		RunUntil(() => ServiceLocator.Get<App.Achievements.MainMenuScreen>().IsActive() && EngineHost.FindDrawn("Spielen") != null, "the main menu after the restart");
		Assert.Equal(0f, ServiceLocator.Get<AudioService>().GetVolume(AudioService.SoundGroup.MUSIC));
		Assert.Equal(1f, ServiceLocator.Get<AudioService>().GetVolume(AudioService.SoundGroup.AMBIENCE));
		Assert.True(((XmlGameUserConfig)ServiceLocator.Get<UserConfigSection>().GetConfig()).Vibration);
		Assert.Equal(2, AppBootstrap.DeviceQuality.Level);
	}

	[Fact]
	public void TheLocationPickerKeepsTheChoiceOnAClickBesideTheFlagsAndTakesTheFlagClicked()
	{
		StartGame();
		Click("OK");
		LocationState location = ServiceLocator.Get<LocationState>();
		RunUntil(() => location.IsActive(), "the location screen", 30);
		int before = ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.Location;
		EngineHost.Click(700, 350);
		Host.Program.Frames(3);
		Assert.Equal(before, ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.Location);
		ClickControl(location.CanvasFlags.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageFlag1"));
		Assert.Equal(2, ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.Location);
		Click("OK");
		Assert.False(location.IsActive());
		Assert.True(((XmlGameUserConfig)ServiceLocator.Get<UserConfigSection>().GetConfig()).LocationChosen);
	}

	[Fact]
	public void HelpCreditsAndExitOpenFromTheMenusAndCloseAgain()
	{
		StartGame();
		AcceptLicenceAndLocation();
		Click("Help");
		HelpPagesState help = Assert.IsType<HelpPagesState>(ServiceLocator.Get<HelpScreen>());
		Assert.True(help.IsActive());
		Click("Next >");
		Assert.Equal(Localization.Get("StateMenuHelp.LabelTopic.Page1"), help.LabelTopic.GetText());
		Click("Back");
		Assert.False(help.IsActive());

		Click("Credits");
		Assert.True(ServiceLocator.Get<CreditsMenu>().IsActive());
		Click("Help");
		QuickHelpMenu quickHelp = ServiceLocator.Get<QuickHelpMenu>();
		Assert.Equal(Localization.Get("StateMenuQuickHelp.Text.CreditsMenu"), quickHelp.Text.GetText());
		Click("OK");
		Assert.False(quickHelp.IsActive());
		Click("Back");
		Assert.True(ServiceLocator.Get<App.Achievements.MainMenuScreen>().IsActive());

		Click("Exit");
		ConfirmState confirm = ServiceLocator.Get<ConfirmState>();
		Assert.Equal(Localization.Get("StateMenuExit.Text"), confirm.Text.GetText());
		Click("Cancel");
		Assert.False(confirm.IsActive());
		Assert.False(EngineHost.QuitRequested);
		// The autotest's Escape, sent to the states as it is: the menu bar's exit button takes it.
		GameMessage.Broadcast(new EscapeKeyCommand(), true);
		Host.Program.Frames(6);
		Click("OK");
		Assert.True(EngineHost.QuitRequested);
	}

	[Fact]
	public void TheConsoleKeyOpensAndClosesTheLogConsole()
	{
		StartGame();
		AcceptLicenceAndLocation();
		ConsoleState console = ServiceLocator.Get<ConsoleState>();
		EngineHost.Key(KeyCode.BackQuote);
		Host.Program.Frames(3);
		Assert.False(console.IsActive());
		Host.Program.Execute("key LeftControl+BackQuote", TextWriter.Null);
		Assert.True(console.IsActive());
		Assert.Contains("start checks done", console.Text.GetText());
		Host.Program.Execute("key LeftControl+BackQuote", TextWriter.Null);
		Assert.False(console.IsActive());
	}

	[Fact]
	public void TheAvatarPickersChangeTheSkierAndTheSavedProfile()
	{
		StartGame();
		AcceptLicenceAndLocation();
		lock (server.Sync)
		{
			server.State.Players.Add(new GameServerStandIn.Player { Id = server.State.NextId(), Nick = "skier", Password = "secret1" });
		}
		ServiceLocator.Get<ProfileManager>().Login("skier", "secret1");
		Click("Profile");
		// The user menu slides up from the bottom to its place below the menu bar.
		RunUntil(() => EngineHost.FindDrawn("Avatar") != null && Math.Round(EngineHost.FindDrawn("Avatar").Rect.y) == 146, "the user menu", 60);
		Click("Avatar");
		AvatarOptions avatar = ServiceLocator.Get<AvatarOptions>();
		RunUntil(() => avatar.SkierModel != null, "the skier on the avatar scene", 60);
		DressCustomizer suit = avatar.SkierModel.GetComponentInChildren<DressCustomizer>();
		Magic.Game.Common.Profile.XmlProfile profile = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();

		Click("Colour 1");
		Rect wheel = avatar.ImageColorWheel.GetLastBounds();
		EngineHost.Click(wheel.x + 10, wheel.center.y);
		Host.Program.Frames(3);
		Click("OK");
		Assert.Equal(Magic.Game.Common.Profile.XmlProfile.ColorToString(suit.Color0), profile.Settings["DressColor1"]);

		Click("Dress");
		ClickControl(avatar.CanvasDressChooser.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageDress1"));
		Click("OK");
		Assert.Equal(1, suit.ColorblendTexture);

		Click("Back");
		Assert.False(avatar.IsActive());
		Assert.Equal("1", profile.Settings["Dress"]);
		Assert.Contains("Dress:1", File.ReadAllText(Path.Combine(dataPath, "Profiles.xml")));
	}
}
