using System.IO;
using AmbientAudio;
using App.Controls;
using App.Replay;
using GameServerStandIn;
using LightmapTransfer;
using UnityEngine;
using Xunit;

/// <summary>
/// Ghosts, replays and the race checker from the start program: a training run on the first track, then what follows it.
/// </summary>
public partial class AppTests
{
	/// <summary>
	/// Classic, Training, Start: a run steered by tilting, to the finish screen; returns the run's time.
	/// </summary>
	private int TrainingRun()
	{
		OpenTrainingStartMenu();
		Host.Program.RealTime = false;
		Click("Start");
		Host.Program.Frames(60);
		EngineHost.Tilt(new Vector3(-0.3f, 0f, 0f));
		Host.Program.Frames(60);
		EngineHost.Tilt(Vector3.zero);
		RunUntil(() => ServiceLocator.Get<RaceFinishedScreen>().IsActive() && EngineHost.FindDrawn("Replay") != null, "the finish screen");
		return ServiceLocator.Get<RaceTrackController>().World().FocusSkier.Context.GetTotalTime();
	}

	[Fact]
	public void TheStoredTrainingGhostRacesBesideTheNextTrainingRunOnceItIsShown()
	{
		try
		{
			int time = TrainingRun();
			Click("Back");
			RunUntil(() => EngineHost.FindDrawn("Ghost") != null, "the race start menu");
			Click("Ghost");
			Click("Show ghost");
			Click("Back");
			Click("Start");

			RaceTrackController race = ServiceLocator.Get<RaceTrackController>();
			RunUntil(() => race.World().Skiers.Count == 2, "the ghost beside the skier");
			// Before the start, the ghost's HUD line names it (it has no time yet).
			RunUntil(() => EngineHost.ScreenText().Contains("GUIText \"" + ServiceLocator.Get<RaceHud>().OpponentName + "\""), "the ghost's name on the HUD", 10);
			SkierPhysicsController ghost = race.World().Skiers[1];
			Assert.NotSame(race.World().FocusSkier, ghost);
			Assert.Same(ghost, ServiceLocator.Get<RaceHud>().Opponent);
			Assert.Equal(time, race.Ghosts.GetEntry(1).RaceData.GetTotalTime());
			RunUntil(() => ServiceLocator.Get<RaceFinishedScreen>().IsActive(), "the finish screen");
		}
		finally
		{
			Host.Program.SetTestMode(false);
		}
	}

	[Fact]
	public void TheReplayPlaysTheRunBackFasterAndSlowerToTheSameTime()
	{
		try
		{
			int time = TrainingRun();
			Click("Replay");
			RaceTrackController race = ServiceLocator.Get<RaceTrackController>();
			RunUntil(() => ServiceLocator.Get<RaceReporter>().IsActive() && race.IsActiveState(), "the replay");
			SpeedControls speed = ((App.Screens.RaceHud)ServiceLocator.Get<RaceHud>()).GetReplayPlayer();
			Assert.Equal("1x", speed.TextSpeed.text);

			EngineHost.Key(KeyCode.Plus);
			Host.Program.Frames(2);
			Assert.Equal("2x", speed.TextSpeed.text);
			foreach (string slower in new[] { "1x", "0.5x", "0.5x" })
			{
				EngineHost.Key(KeyCode.Minus);
				Host.Program.Frames(2);
				Assert.Equal(slower, speed.TextSpeed.text);
			}

			// As a friend duel's Watch runs it (DuelStartScreen), the replay does not react to the player; it ends all the same.
			ServiceLocator.Get<RaceReporter>().IsEnabled = false;
			RunUntil(() => ServiceLocator.Get<RaceFinishedScreen>().IsActive(), "the end of the replay", 6000);
			Assert.Equal(time, race.World().FocusSkier.Context.GetTotalTime());
			// The replay's speed label goes with it.
			RunUntil(() => EngineHost.FindDrawn("Back") != null, "the finish screen's buttons");
			Click("Back");
			RunUntil(() => EngineHost.FindDrawn("Start") != null, "the race start menu");
			Assert.DoesNotContain("0.5x", EngineHost.ScreenText());

			// A run ended before the finish (the autotest's finish just after the start) replays up to where it ended.
			Click("Start");
			Host.Program.Frames(90);
			ServiceLocator.Get<RaceReporter>().FinishRace();
			RaceFinishedScreen finished = ServiceLocator.Get<RaceFinishedScreen>();
			RunUntil(() => finished.IsActive() && finished.ButtonReplay != null, "the finish screen");
			finished.ButtonReplay.OnClick(finished.ButtonReplay);
			RunUntil(() => race.IsActiveState(), "the replay");
			RunUntil(() => finished.IsActive(), "the end of the replay where the run ended", 300);
		}
		finally
		{
			Host.Program.SetTestMode(false);
		}
	}

	[Fact]
	public void TheStartProgramsCheckCommandPassesAFairGameAndFailsOneWhoseTimeWasCut()
	{
		GameData.Start();
		PlainRace.LoadScenes();
		RaceGameData run = PlainRace.Run(PlainRace.Recording(2000f, 0.15f, 2010f, -0.15f, 2020f, 0f), 60f).Data;
		EngineHost.Reset();
		StartGame();
		AcceptLicenceAndLocation();
		GameRecord fair = ServerGame("ana", run.GetTotalTime(), run.Serialize());
		GameRecord cut = ServerGame("ben", run.GetTotalTime() - 1500, run.Serialize());

		// A wrong password: the checker stops at the login's error, and a later check runs.
		Host.Program.Execute("check Kitzbuehel ana secret2", TextWriter.Null);
		RunUntil(() => EngineHost.ScreenText().Contains("\"wrong password\""), "the login's error");
		Click("OK");
		RunUntil(() => !ServiceLocator.Get<RaceRunner>().IsActive(), "the checker's stop");
		Host.Program.Execute("check Kitzbuehel ana secret1", TextWriter.Null);
		RunUntil(() => fair.Checked && cut.Checked, "the checker's verdicts");
		Assert.Equal(2, fair.CheckLevel);
		Assert.Equal(-1, cut.CheckLevel);
	}

	/// <summary>
	/// A player's game on the first track in the server's ranking, as its sendgame leaves it.
	/// </summary>
	private GameRecord ServerGame(string nick, int timeMs, string data)
	{
		lock (server.Sync)
		{
			Player player = new Player { Id = server.State.NextId(), Nick = nick, Password = App.Globals.Global.EncodeForStorage("secret1") };
			GameRecord game = new GameRecord { Id = server.State.NextId(), Player = player, Board = ServerState.Board(1, 0, 1), Track = 1, RaceClass = 1, TimeMs = timeMs, Credit = 7, Data = data };
			server.State.Players.Add(player);
			server.State.Games.Add(game);
			return game;
		}
	}
}
