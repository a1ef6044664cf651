using System.IO;
using System.Threading;
using AmbientAudio;
using App.Controls;
using App.Flow;
using App.Globals;
using App.Replay;
using App.Screens;
using Configuration;
using LightmapTransfer;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class RaceTests
{
	private const string DisqualifiedLayout =
		"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
		"<mx:Application xmlns:fx=\"http://ns.adobe.com/mxml/2009\" xmlns:mx=\"library://ns.adobe.com/flex/mx\">\n" +
		"\t<mx:Canvas id=\"CanvasContent\" left=\"0\" top=\"0\" width=\"800\" height=\"400\">\n" +
		"\t\t<mx:Text id=\"TextReason\" left=\"100\" top=\"100\" width=\"600\" height=\"40\"/>\n" +
		"\t\t<mx:Button id=\"ButtonRestart\" left=\"100\" top=\"200\" width=\"150\" height=\"40\"/>\n" +
		"\t\t<mx:Button id=\"ButtonReplay\" left=\"300\" top=\"200\" width=\"150\" height=\"40\"/>\n" +
		"\t</mx:Canvas>\n" +
		"\t<mx:Canvas id=\"CanvasMenuBar\" left=\"0\" bottom=\"0\" width=\"800\" height=\"60\">\n" +
		"\t\t<mx:Button id=\"ButtonBack\" left=\"10\" top=\"10\" width=\"120\" height=\"40\"/>\n" +
		"\t\t<mx:Button id=\"ButtonSettings\" right=\"10\" top=\"10\" width=\"120\" height=\"40\"/>\n" +
		"\t</mx:Canvas>\n" +
		"</mx:Application>\n";

	/// <summary>
	/// The game's data with the disqualification screen's layout, a player logged in, and the race session of the
	/// edition (the object the race scene holds) at real time speed.
	/// </summary>
	private static App.Screens.RaceSession StartRace()
	{
		return StartRace<App.Screens.RaceSession>();
	}

	private static T StartRace<T>() where T : App.Screens.RaceSession
	{
		string data = GameData.Start();
		File.WriteAllText(Path.Combine(data, "Resources", "Gui", "StateGameRaceDisqualified.xml"), DisqualifiedLayout);
		ServiceLocator.Get<ProfileManager>().Login("skier", "secret1");
		T race = new GameObject("Game").AddComponent<T>();
		race.SetTimeScale(1f);
		return race;
	}

	/// <summary>
	/// The race session on the plain track: its scene laid out and its physics world set up as the session's loading
	/// sets them before the start menu opens.
	/// </summary>
	private sealed class PlainTrackSession : App.Screens.RaceSession
	{
		public void LoadPlainTrack()
		{
			PlainRace.LoadScenes();
			SetWorld(PlainRace.CreateWorld(GameMode.DEFAULT));
		}
	}

	/// <summary>
	/// The race session's frame: the engine's frame, then the session's update that feeds the controls to the world.
	/// </summary>
	private static void RaceFrame(RaceTrackController race)
	{
		EngineHost.Frame();
		race.OnUpdate();
	}

	/// <summary>
	/// The gameplay state, running below the root as the start menu leaves it.
	/// </summary>
	private static RaceReporter StartGameplay()
	{
		RaceReporter reporter = ServiceLocator.Get<RaceReporter>();
		GameMessage.GetRootNode().AddChild(reporter);
		EngineHost.Frame();
		return reporter;
	}

	/// <summary>
	/// The scheme chosen in the profile is the one the race steers with: its left key reaches the skier's input stream.
	/// </summary>
	[Fact]
	public void ASteerLeftOnTheChosenSchemeGivesTheSkierALeftInput()
	{
		PlainTrackSession race = StartRace<PlainTrackSession>();
		ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Controls["CurrentScheme"] = "Digital";
		race.LoadPlainTrack();
		RaceGameData session = PlainRace.Recording();
		session.Rounds[0] = new RaceRound();
		race.SetSession(session, null);
		race.OnActiveChanged(false);
		race.SpawnSkier();
		Assert.IsType<SideButtonsControl>(((ControlSchemeInput)race.Camera()).ResetSent());
		StartGameplay();
		SkierPhysicsController skier = race.World().CameraTargetSkier;
		for (int frame = 0; frame < 1000 && !race.World().IsRunning; frame++)
		{
			Thread.Sleep(10);
			RaceFrame(race);
		}
		while (race.World().SimulationTime < 4f)
		{
			RaceFrame(race);
		}
		Assert.Equal(0f, skier.GetProfile().PenaltyTime);

		EngineHost.Key(KeyCode.LeftArrow);
		RaceFrame(race);
		Assert.Equal(-1f, skier.GetProfile().PenaltyTime);
		RaceFrame(race);
		Assert.Equal(0f, skier.GetProfile().PenaltyTime);
	}

	private const string TimeAttackConfig =
		"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
		"<GameMiniModes>\n" +
		"\t<TimeAttack>\n" +
		"\t\t<TimeAttackInfo TrackName=\"Kitzbuehel\">\n" +
		"\t\t\t<TimeAttackItems>\n" +
		"\t\t\t\t<TimeAttackItem BonusTime=\"5\"/>\n" +
		"\t\t\t\t<TimeAttackItem BonusTime=\"5\"/>\n" +
		"\t\t\t\t<TimeAttackItem BonusTime=\"5\"/>\n" +
		"\t\t\t\t<TimeAttackItem BonusTime=\"5\"/>\n" +
		"\t\t\t</TimeAttackItems>\n" +
		"\t\t</TimeAttackInfo>\n" +
		"\t</TimeAttack>\n" +
		"</GameMiniModes>\n";

	/// <summary>
	/// TimeAttack on the plain track with 5 s to start with: the run ends when they run out, long before the finish.
	/// </summary>
	[Fact]
	public void TheTimeAttackLimitEndsTheRunWhenItRunsOut()
	{
		string data = Path.Combine(Path.GetTempPath(), "gamedata-" + System.Guid.NewGuid().ToString("N"));
		GameData.CopyFolder(data, text => text.Replace("</Names>", "\t<Name>AppConfig/GameMiniModes.xml</Name>\n\t</Names>"));
		File.WriteAllText(Path.Combine(data, "Resources", "__PRECACHED_BUNDLES__", "AppConfig", "GameMiniModes.xml"), TimeAttackConfig);
		EngineHost.Reset();
		EngineHost.Setup(data, Path.Combine(data, "persistent"), RuntimePlatform.LinuxPlayer, 800, 480);
		ProjectConfig.Load();
		Global.InitCachedSettings();
		ServiceLocator.Get<AssetStreaming.AppConfig>().Load();
		Assert.NotNull(Configuration.AppConfig.GetSection<XmlGameMiniModes>());
		PlainRace.LoadScenes();
		PlainRace race = PlainRace.Run(PlainRace.Recording(GameMode.MINIMODE_TIMEATTACK, 120f, 0.2f, 150f, 0f), 60f);

		SkierPhysicsController skier = race.Manager.CameraTargetSkier;
		Assert.IsType<TimeAttackMode>(skier.GetProfile());
		Assert.True(skier.GetProfile().IsRaceOver());
		Assert.Equal(SkierBase.SkierStatus.FINISHEDCRASH, skier.GetStatus());
		Assert.InRange(race.Data.GetCurrentRound().FinalTime, 4990, 5010);
		Assert.InRange(race.Manager.SimulationTime, 5f, 6f);
	}

	[Fact]
	public void AMissedFlagDisqualifiesAQualifyingRunButNotARowdyOne()
	{
		StartRace();
		RaceReporter reporter = StartGameplay();

		RaceRules rowdy = RaceRules.Create(GameMode.MINIMODE_ROWDY, RaceType.QUALIFYING);
		rowdy.ReportFlagMissed(null);
		Assert.True(reporter.IsActive());
		Assert.False(ServiceLocator.Get<DisqualifiedScreen>().IsActive());
		Assert.False(new RowdyMode().CheckSkiCrash());

		RaceRules.Create(GameMode.DEFAULT, RaceType.QUALIFYING).ReportFlagMissed(null);
		DisqualifiedScreen screen = ServiceLocator.Get<DisqualifiedScreen>();
		Assert.True(screen.IsActive());
		Assert.False(reporter.IsActive());
		Assert.Equal(DisqualifiedScreen.DisqualifiedReason.REASON_FLAGMISSED, screen.Reason);
		Assert.EndsWith(".FlagMissed", ((TextControl)screen.TextReason).GetChildren());
	}

	[Fact]
	public void ARunWhoseTimeRunsOutShowsTheTimeoutOnTheDisqualificationScreen()
	{
		StartRace();
		RaceReporter reporter = StartGameplay();

		reporter.SetTimeLimit(Global.ElapsedTime + 0.05f);
		EngineHost.Frame();
		Assert.True(reporter.IsActive());
		Thread.Sleep(100);
		EngineHost.Frame();

		DisqualifiedScreen screen = ServiceLocator.Get<DisqualifiedScreen>();
		Assert.True(screen.IsActive());
		Assert.Equal(DisqualifiedScreen.DisqualifiedReason.REASON_TIMEOUT, screen.Reason);
		Assert.EndsWith(".Timeout", ((TextControl)screen.TextReason).GetChildren());
	}
}
