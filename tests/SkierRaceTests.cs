using System.Collections.Generic;
using AmbientAudio;
using App.Controls;
using App.Registration;
using App.Replay;
using App.Requests;
using Geometry;
using LightmapTransfer;
using UnityEngine;
using Xunit;

/// <summary>
/// Races on the plain track (data/Resources/Physic/Kitzbuehel): the track and skier scenes come from the start program's
/// scene table, the physics from the shipped files, and SkierPhysicsManager simulates the skier from a recorded input stream.
/// </summary>
internal sealed class PlainRace
{
	public SkierPhysicsManager Manager;

	public RaceGameData Data;

	/// <summary>
	/// Loads the plain track's scene and the skier's scene through the start program's scene table.
	/// </summary>
	public static void LoadScenes()
	{
		Host.SceneTable.Load(SkierTests.PlainTrack);
		Host.SceneTable.Load("Skier");
	}

	/// <summary>
	/// A race on the plain track: the skier tucks from the start and steers by the given (frame, value) events.
	/// </summary>
	public static RaceGameData Recording(params float[] steering)
	{
		return Recording(Magic.Game.Common.User.GameMode.DEFAULT, steering);
	}

	/// <summary>
	/// The same race in the given game mode.
	/// </summary>
	public static RaceGameData Recording(Magic.Game.Common.User.GameMode mode, params float[] steering)
	{
		RaceEntryInfo entry = new RaceEntryInfo();
		entry.EntryName = "racer";
		SkiSettings settings = new SkiSettings();
		settings.Speed = 34;
		settings.Stability = 33;
		settings.Jump = 33;
		settings.Mode = mode;
		settings.Course = SkierTests.PlainTrack;
		RaceGameData data = new RaceGameData(RaceData.DataType.DATATYPE_TRAINING, 7, entry, new SkierAppearance(), settings, mode);
		RaceRound round = new RaceRound();
		round.KeyEvents.AddKeyEvent(1, 0, 1f);
		for (int i = 0; i + 1 < steering.Length; i += 2)
		{
			round.KeyEvents.AddKeyEvent((int)steering[i], 1, steering[i + 1]);
		}
		data.Rounds.Add(round);
		return data;
	}

	/// <summary>
	/// The physics world of the plain track on the laid-out scene, set up as the race session's InitWorld does.
	/// </summary>
	public static SkierPhysicsManager CreateWorld(Magic.Game.Common.User.GameMode mode)
	{
		RaceTrackController session = ServiceLocator.Get<RaceTrackController>();
		session.TrackName = SkierTests.PlainTrack;
		session.Weather = Magic.Game.Common.User.Weather.SUN;
		session.GameMode = mode;
		SkierPhysicsManager world = new SkierPhysicsManager(SkierTests.PlainTrack, mode, true);
		world.InitializePhysics();
		world.InitializeTrack(GameObject.Find("Track"));
		world.Reset();
		world.MaxFrameStep = 2f;
		return world;
	}

	/// <summary>
	/// Simulates the recorded race as the race checker does, until the skier stops or maxSeconds of race time pass; the
	/// ghosts' races are replayed beside it, added as the race adds the ghosts it fetched.
	/// </summary>
	public static PlainRace Run(RaceGameData data, float maxSeconds, params RaceGameData[] ghosts)
	{
		PlainRace race = new PlainRace();
		race.Data = data;
		race.Manager = CreateWorld(data.GetGameMode());
		Assert.Equal(0, race.Manager.AddSkier(data, false));
		foreach (RaceGameData ghost in ghosts)
		{
			Assert.Equal(race.Manager.Skiers.Count, race.Manager.AddSkier(ghost, true));
		}
		race.Manager.StartAllSkiers();
		while (race.Manager.SimulationTime < maxSeconds && !race.Manager.CameraTargetSkier.IsStopped() && race.Manager.CameraTargetSkier.GetStatus() != SkierBase.SkierStatus.CRASHING)
		{
			EngineHost.Frame();
			race.Manager.Update();
		}
		return race;
	}
}

[Collection("Engine")]
public class SkierRaceTests
{
	/// <summary>
	/// Tucks from the start, a small steer after the start phase, and straight on through the five gates.
	/// </summary>
	private static readonly float[] Straight = new float[] { 120f, 0.2f, 150f, 0f };

	[Fact]
	public void ASkierDrivenByARecordedStreamFinishesWithATimeAndTheSameStreamGivesTheSameTime()
	{
		GameData.Start();
		PlainRace.LoadScenes();
		PlainRace first = PlainRace.Run(PlainRace.Recording(Straight), 60f);

		SkierPhysicsController skier = first.Manager.CameraTargetSkier;
		Assert.Equal(SkierBase.SkierStatus.FINISHED, skier.GetStatus());
		Assert.False(skier.HasMissedFlag());
		Assert.Equal(5, skier.GetProfile().GetFlagIndex());
		Assert.Equal(0, first.Data.GetCurrentRound().Score);
		int time = first.Data.GetCurrentRound().FinalTime;
		Assert.InRange(time, 10000, 60000);
		List<int> checkpoints = first.Data.GetCurrentRound().CheckPointTimes;
		Assert.Equal(first.Manager.Checkpoints.Count, checkpoints.Count);
		Assert.Equal(time, checkpoints[checkpoints.Count - 1]);
		Assert.True(checkpoints[0] < checkpoints[1] && checkpoints[1] < time);

		RaceGameData again;
		Assert.True(RaceGameData.TryParse(PlainRace.Recording(Straight).Serialize(), out again));
		PlainRace second = PlainRace.Run(again, 60f);
		Assert.Equal(time, second.Data.GetCurrentRound().FinalTime);
		Assert.Equal(checkpoints, second.Data.GetCurrentRound().CheckPointTimes);
	}

	[Fact]
	public void ASkierSteeredPastAGateMissesIt()
	{
		GameData.Start();
		PlainRace.LoadScenes();
		PlainRace race = PlainRace.Run(PlainRace.Recording(400f, -0.5f, 600f, 0.5f, 800f, 0f), 60f);

		SkierPhysicsController skier = race.Manager.CameraTargetSkier;
		Assert.True(skier.HasMissedFlag());
		Assert.Contains(skier.GetProfile().Events, e => e is FlagRecord);
		Assert.NotEqual(SkierBase.SkierStatus.CRASHING, skier.GetStatus());
	}

	[Fact]
	public void ASkierSteeredOffTheSlopeCrashesAndTheRaceCheckerRejectsTheGame()
	{
		GameData.Start();
		PlainRace.LoadScenes();
		PlainRace race = PlainRace.Run(PlainRace.Recording(400f, 1f), 60f);

		SkierPhysicsController skier = race.Manager.CameraTargetSkier;
		Assert.Equal(SkierBase.SkierStatus.CRASHING, skier.GetStatus());
		Assert.InRange(skier.Position().X, 20f, 30f);
		Assert.Equal(1, race.Data.GetCurrentRound().Score);
		Assert.Equal(0, race.Data.GetTotalTime());

		Assert.False(Check(race.Data.Serialize(), race.Data.GetTotalTime()).IsChecked);
	}

	/// <summary>
	/// Runs the race checker over one unchecked game, as its update loop takes it from the game list to the verdict.
	/// </summary>
	private static UncheckedGamesRequest.UncheckedGame Check(string comment, int reportedTime)
	{
		RaceRunner runner = new RaceRunner();
		runner.TrackName = SkierTests.PlainTrack;
		runner.TrackWeather = Magic.Game.Common.User.Weather.SUN;
		runner.RaceGameMode = Magic.Game.Common.User.GameMode.DEFAULT;
		runner.GamesRequest = new UncheckedGamesRequest(runner, runner.GetTrackId(), 0, 0, 100, 2, 10);
		UncheckedGamesRequest.UncheckedGame game = new UncheckedGamesRequest.UncheckedGame("racer", reportedTime, 0, 0, 100, comment, 7);
		runner.GamesRequest.UncheckedGames.Add(game);
		runner.State = RaceSessionBase.CheckState.NextGame;
		for (int frame = 0; frame < 100000 && runner.State != RaceSessionBase.CheckState.Reporting; frame++)
		{
			EngineHost.Frame();
			runner.OnUpdate();
		}
		Assert.Equal(RaceSessionBase.CheckState.Reporting, runner.State);
		Assert.Equal(1, runner.GameIndex);
		return game;
	}
}
