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
	/// <summary>
	/// The game's data, a player logged in, and the race session of the
	/// edition (the object the race scene holds) at real time speed.
	/// </summary>
	private static App.Screens.RaceSession StartRace()
	{
		return StartRace<App.Screens.RaceSession>();
	}

	private static T StartRace<T>() where T : App.Screens.RaceSession
	{
		GameData.Start();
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
		Assert.IsType<SideButtonsControl>(((ControlSchemeInput)race.Camera()).GetCurrentScheme());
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

	/// <summary>
	/// TimeAttack on the plain track with 20 s to start with and a bonus at each gate: the run laps on past the gates and
	/// ends when the time runs out.
	/// </summary>
	[Fact]
	public void TheTimeAttackLimitEndsTheRunWhenItRunsOut()
	{
		GameData.Start();
		Assert.NotNull(Configuration.AppConfig.GetSection<XmlGameMiniModes>());
		PlainRace.LoadScenes();
		PlainRace race = PlainRace.Run(PlainRace.Recording(GameMode.MINIMODE_TIMEATTACK, 120f, 0.2f, 150f, 0f), 120f);

		SkierPhysicsController skier = race.Manager.CameraTargetSkier;
		Assert.IsType<TimeAttackMode>(skier.GetProfile());
		Assert.True(skier.GetProfile().IsRaceOver());
		Assert.Equal(SkierBase.SkierStatus.FINISHEDCRASH, skier.GetStatus());
		Assert.True(race.Data.GetCurrentRound().CheckPointTimes.Count > race.Manager.Checkpoints.Count);
		Assert.InRange(race.Data.GetCurrentRound().FinalTime, 61000, 62000);
		Assert.InRange(race.Manager.SimulationTime, 61f, 62.5f);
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
		Assert.Equal(Localization.Get("StateGameRaceDisqualified.TextReason.FlagMissed"), screen.TextReason.GetText());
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
		Assert.Equal(Localization.Get("StateGameRaceDisqualified.TextReason.Timeout"), screen.TextReason.GetText());
	}
}
