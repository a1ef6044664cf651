using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using App.Achievements;
using App.Commands;
using App.Controls;
using App.Flow;
using App.Replay;
using App.Requests;
using AmbientAudio;
using Circuits;
using Client.Network;
using Configuration;
using GameServerStandIn;
using App.Globals;
using Magic.Game.Common.User;
using LightmapTransfer;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Ghosts and friend duels, through the game's own commands against the game server stand-in.
	/// </summary>
	[Collection("Engine")]
	public class DuelTests : NetworkTestBase
	{
		// Runs before NetworkTestBase's constructor: the engine and the game's data are set up before the server and the probe.
		private readonly string dataFolder = GameData.Start();

		private static string Replay(int timeMs)
		{
			RaceGameData data = new RaceGameData();
			data.Rounds.Add(new RaceRound { FinalTime = timeMs, CheckPointTimes = new List<int> { timeMs / 2, timeMs } });
			return data.Serialize();
		}

		private int Race(GhostserverProtocol protocol, int track, int timeMs, string data = null)
		{
			var newGame = new NewGameRequest(probe, track, 0);
			Run(protocol, newGame);
			Assert.False(newGame.HasError(), newGame.GetErrorMessage());
			var sendGame = new SendGameRequest(probe, new SendGameRequest.GameResultData { Credit = newGame.Balance, Time = timeMs, Data = data ?? Replay(timeMs) });
			Run(protocol, sendGame);
			Assert.False(sendGame.HasError(), sendGame.GetErrorMessage());
			return newGame.Balance;
		}

		[Fact]
		public void Ghost_fetched_for_a_track_is_the_replay_another_player_sent_there_and_races_beside_the_player()
		{
			AddPlayer("ana", "a");
			AddPlayer("ben", "b");
			GhostserverProtocol ana = Connect(Url, "ana", "a");
			GhostserverProtocol ben = Connect(Url, "ben", "b");
			PlainRace.LoadScenes();
			RaceGameData anaRun = PlainRace.Run(PlainRace.Recording(120f, 0.2f, 150f, 0f), 60f).Data;
			int anaTime = anaRun.GetTotalTime();
			Assert.True(anaTime > 0);
			Race(ana, 3, anaTime, anaRun.Serialize());
			Race(ben, 3, anaTime + 1750);

			var fetch = new GetGhostCommand(probe, GetGhostCommand.GhostModes.BEST, string.Empty, 3, 0);
			Run(ben, fetch);

			Assert.False(fetch.HasError(), fetch.GetErrorMessage());
			Assert.Equal("ana", fetch.Ghost.Owner);
			Assert.Equal(anaRun.Serialize(), fetch.Ghost.Url);

			// The race takes the ghost as RaceGhostLoadState hands it over, and starts it beside the player's skier.
			RaceTrackController session = ServiceLocator.Get<RaceTrackController>();
			session.Ghosts.Clear();
			session.Ghosts.SetPendingSkiers(null);
			session.Ghosts.QueueSkier(fetch.Ghost);
			session.Ghosts.ApplyPending();
			GetGhostCommand.GhostInfo ghostInfo = Assert.Single(session.Ghosts.ActiveSkiers);
			RaceGameData ghostData;
			Assert.True(RaceGameData.TryParse(ghostInfo.Url, out ghostData));
			RaceGameData benRun = PlainRace.Recording(120f, 0.2f, 150f, 0f);
			benRun.GetCurrentRound().KeyEvents.AddKeyEvent(300, 0, 0f);
			PlainRace race = PlainRace.Run(benRun, 60f, ghostData);
			session.Ghosts.AddEntry(new GetGhostCommand.GhostInfo { Url = race.Data.Serialize(), Entry = fetch.Opponent }, 0, true);
			session.Ghosts.AddEntry(ghostInfo, 1, false);

			Assert.Equal(2, race.Manager.Skiers.Count);
			SkierPhysicsController ghost = race.Manager.Skiers[1];
			Assert.NotSame(ghost, race.Manager.CameraTargetSkier);
			Assert.Same(ghostData, ghost.Context);
			Assert.Equal(SkierBase.SkierStatus.FINISHED, race.Manager.CameraTargetSkier.GetStatus());
			Assert.Contains(ghost.GetStatus(), new[] { SkierBase.SkierStatus.FINISHED, SkierBase.SkierStatus.FINISHEDCRASH });
			Assert.Equal(5, ghost.GetProfile().GetFlagIndex());
			Assert.Contains(ghost.GetProfile().Events, e => e is SectorRecord);
			Assert.Equal(anaTime, ghostData.GetCurrentRound().FinalTime);
			Assert.True(race.Data.GetTotalTime() > anaTime, "player " + race.Data.GetTotalTime() + " ghost " + anaTime);
			Assert.Equal("ana", session.Ghosts.GetRankInfo(1).Name);
			Assert.Equal("ben", session.Ghosts.GetRankInfo(0).Name);
		}

		[Fact]
		public void Friend_duel_challenged_by_one_player_is_offered_to_the_other_and_the_faster_wins()
		{
			AddPlayer("ana", "a");
			AddPlayer("ben", "b");
			GhostserverProtocol ana = Connect(Url, "ana", "a");
			GhostserverProtocol ben = Connect(Url, "ben", "b");
			int credit = Race(ana, 3, 64000);

			var challenge = new FriendDuelChallengeRequest(probe, "ben");
			Run(ana, challenge);
			Assert.False(challenge.HasError(), challenge.GetErrorMessage());
			Assert.Equal(3, challenge.Duel.Rank);

			// Not offered before the challenger has run the duel.
			var early = new GetNumInvitationsRequest(probe);
			Run(ben, early);
			Assert.Equal(0, early.Count);

			var anaRun = new SendFriendDuelRequest(probe, challenge.Duel.Id, credit, Replay(62000), "(time_ms,62000)", false);
			Run(ana, anaRun);
			Assert.False(anaRun.HasError(), anaRun.GetErrorMessage());
			Assert.Null(anaRun.Response);

			var invitations = new GetNumInvitationsRequest(probe);
			var duels = new GetFriendDuelsRequest(probe);
			Run(ben, invitations, duels);
			Assert.Equal(1, invitations.Count);
			GetFriendDuelsRequest.FriendDuel offered = Assert.Single(duels.Duels);
			Assert.Equal("ana", offered.OpponentName);
			Assert.Equal("ben", offered.OpponentAvatar);
			Assert.False(offered.IsWinner);
			Assert.Equal(3, offered.Rank);

			var accept = new AcceptFriendDuelRequest(probe, offered.Id, true);
			Run(ben, accept);
			Assert.False(accept.HasError(), accept.GetErrorMessage());
			Assert.Equal(Replay(62000), accept.Weather);
			Assert.Equal("ana", accept.FirstPlayer.Name);
			Assert.Equal(62000, accept.Challenger.Value);

			var again = new AcceptFriendDuelRequest(probe, offered.Id, true);
			Run(ben, again);
			Assert.Equal(ClientCommand.ErrorCodes.ERROR_DUEL_MULTIPLE_ACCEPT, again.GetErrorCode());

			var benRun = new SendFriendDuelRequest(probe, offered.Id, credit, Replay(60500), "(time_ms,60500)", false);
			Run(ben, benRun);
			Assert.NotNull(benRun.Response);
			Assert.True(benRun.Response.Finished);

			var result = new GetFriendDuelRequest(probe, offered.Id);
			var stats = new GetFriendDuelStatsRequest(probe, "ben");
			Run(ana, result, stats);
			Assert.Equal("ben", result.Result.Opponent.Item.Name);
			Assert.Equal(Replay(60500), result.Result.Opponent.Name);
			Assert.Equal(0, stats.Stats.Wins);
			Assert.Equal(1, stats.Stats.Losses);

			// Ben's race as FriendDuelMenu started it after the accept, and the answer to his run as the finish screen takes it over.
			RaceTrackController session = ServiceLocator.Get<RaceTrackController>();
			XmlGameUserConfig config = (XmlGameUserConfig)ServiceLocator.Get<App.Flow.UserConfigSection>().GetConfig();
			config.RaceType = (int)Magic.Game.Common.User.RaceType.DUEL_FRIEND;
			config.TrackName = SkierTests.PlainTrack;
			session.Replay = new DuelBase { PlayerItem = accept.SecondPlayer, OpponentItem = accept.FirstPlayer, Wins = 0, Losses = 0, IsFinished = true };
			session.Replay.IsReady = benRun.Response.Finished;
			App.Globals.AppRestarter.GetInstance().PushState<RaceTrackController>();

			DuelResultScreen screen = App.Globals.AppRestarter.GetInstance().PushState<DuelResultScreen>();
			EngineHost.Frames(2);
			Assert.True(screen.LabelP1 != null, string.Join("\n", EngineHost.Exceptions.Select(e => e.GetType().Name + ": " + e.Message + " " + e.StackTrace)));

			Assert.Equal("ben", screen.LabelP1.GetText());
			Assert.Equal("ana", screen.LabelP2.GetText());
			Assert.Equal("1", screen.LabelWinsP1.GetText());
			Assert.Equal("0", screen.LabelWinsP2.GetText());
		}

		[Fact]
		public void Public_duel_opponents_time_reads_the_same_on_a_device_whose_culture_writes_a_decimal_comma()
		{
			AddPlayer("ana", "a");
			AddPlayer("ben", "b");
			Race(Connect(Url, "ben", "b"), 3, 62500);
			GhostserverProtocol ana = Connect(Url, "ana", "a");
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			try
			{
				System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				var duel = new AcquireDuelRequest(probe);
				Run(ana, duel);
				Assert.Equal(62.5f, duel.Duel.OpponentItem.Time);
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
		}
	}
}

public partial class AppTests
{
	/// <summary>
	/// The start program's start with ana, who ran track 1 (her run's data), and ben on the server; licence and location.
	/// </summary>
	private Player[] StartGameWithDuelPlayers(out string run)
	{
		StartGame();
		run = PlainRace.Recording(120f, 0.2f, 150f, 0f).Serialize();
		Player[] players;
		lock (server.Sync)
		{
			players = new[] { new Player { Id = server.State.NextId(), Nick = "ana", Password = "a" }, new Player { Id = server.State.NextId(), Nick = "ben", Password = Global.EncodeForStorage("secret1"), LocationId = 2 } };
			server.State.Players.AddRange(players);
			server.State.Games.Add(new GameRecord { Id = 1, Player = players[0], Board = ServerState.Board(1, 0, 1), Track = 1, RaceClass = 1, TimeMs = 65000, Data = run, Submitted = DateTime.UtcNow });
		}
		server.UpdatesFolder = Path.Combine(dataPath, "updates");
		AcceptLicenceAndLocation();
		return players;
	}

	/// <summary>
	/// ben logs in from the main menu's user menu: Profile, Login, Login, his name and password, Log in.
	/// </summary>
	private static void LogInAsBen()
	{
		Click("Profile");
		// The user menu opens below the menu bar, where its layout places it.
		RunUntil(() => EngineHost.FindDrawn("Login") != null && Math.Round(EngineHost.FindDrawn("Login").Rect.y) == 82, "the user menu", 60);
		Click("Login");
		RunUntil(() => ServiceLocator.Get<App.Registration.SignupMenuState>().IsActive() && EngineHost.FindDrawn("Login") != null, "the sign-up screen", 60);
		Click("Login");
		LoginScreen login = ServiceLocator.Get<LoginScreen>();
		RunUntil(() => login.IsActive() && EngineHost.FindDrawn("Log in") != null, "the login screen", 60);
		login.TextInputNickname.SetText("ben");
		EngineHost.Frame();
		Assert.False(((Magic.Gui.Unity.Controls.Control)login.ButtonNext).IsEffectivelyEnabled());
		login.TextInputPassword.SetText("secret1");
		Click("Log in");
		// Once the login has its answers, RedirectState's broadcast takes the main menu to the duel menu.
		RunUntil(() => ServiceLocator.Get<DuelMenu>().IsActive() && EngineHost.FindDrawn("Public duel") != null, "the duel menu");
	}

	[Xunit.Fact]
	public void ALoginFromTheMainMenuLeadsToTheDuelMenuWithOrWithoutAPendingChallenge()
	{
		Player[] players = StartGameWithDuelPlayers(out _);
		LogInAsBen();

		// The login finished (the profile written with the server's location); no pending challenge, no count shows, and
		// the duel menu's Back returns to the main menu.
		DuelMenu duels = ServiceLocator.Get<DuelMenu>();
		Assert.Equal(2, ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.Location);
		Assert.Contains("ben", File.ReadAllText(Path.Combine(dataPath, "Profiles.xml")));
		Assert.False(duels.CanvasInvitations.isVisible);
		Click("Back");
		RunUntil(() => EngineHost.FindDrawn("Play") != null && EngineHost.FindDrawn("Public duel") == null, "the main menu");

		// At the next login, the challenge that ana ran since is counted once the count is sent.
		lock (server.Sync)
		{
			server.State.FriendDuels.Add(new FriendDuel { Id = server.State.NextId(), Challenger = players[0], Opponent = players[1], Track = 1, RaceClass = 1, ChallengerTimeMs = 65000 });
		}
		Click("Profile");
		RunUntil(() => EngineHost.FindDrawn("Logout") != null && Math.Round(EngineHost.FindDrawn("Logout").Rect.y) == 114, "the user menu", 60);
		Click("Logout");
		RunUntil(() => EngineHost.FindDrawn("OK") != null, "the logout's question", 60);
		Click("OK");
		LogInAsBen();
		Assert.Equal("1", duels.LabelInvitations.GetText());
	}

	[Xunit.Fact]
	public void AFriendDuelsWatchEndsOnTheDuelsFinishScreenWhoseDuelsReturnsToTheDuelMenuWherePublicDuelStartsARaceAgainstAnotherPlayersRun()
	{
		string run;
		Player[] players = StartGameWithDuelPlayers(out run);
		lock (server.Sync)
		{
			// Two finished duels that ben challenged ana to: their challenger can watch them, one after the other.
			for (int i = 0; i < 2; i++)
			{
				server.State.FriendDuels.Add(new FriendDuel { Id = server.State.NextId(), Challenger = players[1], Opponent = players[0], Track = 1, RaceClass = 1, ChallengerTimeMs = 66000, ChallengerData = run, OpponentTimeMs = 65000, OpponentData = run });
			}
		}
		LogInAsBen();
		Click("Friend duel");
		RunUntil(() => EngineHost.FindDrawn("Watch") != null, "the friend duels");
		Host.Program.RealTime = false;
		Click("Watch");

		// The replay ends on the duel's own finish screen (its replay variant, not the race's with Restart and Ranking).
		RunUntil(() => ServiceLocator.Get<RaceFinishedDuelState>().IsActive() && EngineHost.FindDrawn("Next replay") != null, "the duel's finish screen", 6000);
		// Next replay goes through the duel menu, whose friend duels start the replay again: it runs to its end once more.
		Assert.True(((Magic.Gui.Unity.Controls.Control)ServiceLocator.Get<RaceFinishedDuelState>().ButtonNextReplay).IsEffectivelyEnabled(), "Next replay enabled");
		Click("Next replay");
		RunUntil(() => !ServiceLocator.Get<RaceFinishedDuelState>().IsActive(), "the duel's finish screen closing");
		RunUntil(() => ServiceLocator.Get<RaceFinishedDuelState>().IsActive() && EngineHost.FindDrawn("Next replay") != null, "the next replay's end", 6000);
		Click("Duels");
		RunUntil(() => EngineHost.FindDrawn("Watch") != null, "the friend duels");
		Click("Back");
		RunUntil(() => EngineHost.FindDrawn("Public duel") != null, "the duel menu");
		Assert.DoesNotContain("Watch", EngineHost.ScreenText());
		Assert.DoesNotContain("Next replay", EngineHost.ScreenText());

		// The next race starts with none of the replay's screens left below it: a public duel against ana's run.
		Click("Public duel");
		RunUntil(() => EngineHost.FindDrawn("Start duel") != null && !ServiceLocator.Get<StateNetworkTransfer>().IsActive(), "the duel ranking");
		Assert.Contains("Label \"ana\"", EngineHost.ScreenText());
		Click("Start duel");
		RunUntil(() => ServiceLocator.Get<DuelStartScreen>().ButtonStartDuel != null && EngineHost.FindDrawn("Start") != null, "the duel's start screen");
		Assert.Equal(RaceType.DUEL_PUBLIC, ServiceLocator.Get<AmbientAudio.RaceTrackController>().GetRaceType());
		Assert.Equal("ana", ServiceLocator.Get<AmbientAudio.RaceTrackController>().Ghosts.ActiveSkiers.Single().Owner);
	}
}
