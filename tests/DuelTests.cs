using System.Collections.Generic;
using System.Linq;
using App.Commands;
using App.Controls;
using App.Flow;
using App.Requests;
using Circuits;
using Client.Network;
using Configuration;
using LightmapTransfer;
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

		private int Race(GhostserverProtocol protocol, int track, int timeMs)
		{
			var newGame = new NewGameRequest(probe, track, 0);
			Run(protocol, newGame);
			Assert.False(newGame.HasError(), newGame.GetErrorMessage());
			var sendGame = new SendGameRequest(probe, new SendGameRequest.GameResultData { Credit = newGame.Balance, Time = timeMs, Data = Replay(timeMs) });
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
			Race(ana, 3, 61250);
			Race(ben, 3, 63000);

			var fetch = new GetGhostCommand(probe, GetGhostCommand.GhostModes.BEST, string.Empty, 3, 0);
			Run(ben, fetch);

			Assert.False(fetch.HasError(), fetch.GetErrorMessage());
			Assert.Equal("ana", fetch.Ghost.Owner);
			Assert.Equal(Replay(61250), fetch.Ghost.Url);

			// The race takes the ghost as RaceGhostLoadState hands it over, and lines it up beside the player's own skier.
			var race = new RaceInfo();
			race.SetPendingSkiers(null);
			race.QueueSkier(fetch.Ghost);
			race.ApplyPending();
			GetGhostCommand.GhostInfo ghostInfo = Assert.Single(race.ActiveSkiers);
			RaceInfo.RaceEntry player = race.AddEntry(new GetGhostCommand.GhostInfo { Url = Replay(63000), Entry = fetch.Opponent }, 0, true);
			RaceInfo.RaceEntry ghost = race.AddEntry(ghostInfo, 1, false);

			Assert.True(player.IsLocal);
			Assert.False(ghost.IsLocal);
			Assert.Equal(61250, ghost.RaceData.GetCurrentRound().FinalTime);
			Assert.Equal(1, race.IndexOfSkier(1));
			Assert.Equal("ana", race.GetRankInfo(1).Name);
			Assert.Equal("ben", race.GetRankInfo(0).Name);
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
		}
	}
}
