using System;
using System.Linq;
using App.Commands;
using App.Requests;
using Circuits;
using Client.Network;
using Magic.Game.Common.User;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The requests that no screen of their own sends (find players, friends, groups, private tournaments, ghost
	/// preview), through the game's request classes against the game server stand-in, after a login.
	/// </summary>
	[Collection("Network")]
	public class SocialRequestTests : NetworkTestBase
	{
		private GhostserverProtocol LogIn(string nick)
		{
			AddPlayer(nick, "pw");
			GhostserverProtocol protocol = Connect(Url, nick, "pw");
			Assert.True(protocol.IsConnected());
			return protocol;
		}

		[Fact]
		public void Findplayers_finds_the_nicks_with_the_pattern_and_refuses_an_empty_pattern()
		{
			AddPlayer("anders", "x");
			AddPlayer("bert", "x");
			GhostserverProtocol protocol = LogIn("anna");

			var found = new FindPlayersRequest(probe, "AN");
			var empty = new FindPlayersRequest(probe, string.Empty);
			Run(protocol, found, empty);

			Assert.Equal(new[] { "anders", "anna" }, found.Players.Select(p => p.PlayerName).OrderBy(n => n).ToArray());
			Assert.Equal(ClientCommand.ErrorCodes.ERROR_PATTERN_TOO_SHORT, empty.GetErrorCode());
		}

		[Fact]
		public void Setfriend_adds_a_friend_that_getfriends_lists_and_an_unknown_nick_is_refused()
		{
			AddPlayer("bert", "x");
			GhostserverProtocol protocol = LogIn("anna");

			var friend = new SetFriendRequest(probe, "bert", true);
			var unknown = new SetFriendRequest(probe, "nobody", true);
			Run(protocol, friend, unknown);
			Run(protocol, new NewGameRequest(probe, 3, 0));
			Run(protocol, new SendGameRequest(probe, new SendGameRequest.GameResultData { Credit = 1, Time = 30000, Data = "run" }));
			var friends = new GetFriendsCommand(probe, 3, Weather.SUN, GameMode.DEFAULT);
			Run(protocol, friends);

			Assert.False(friend.HasError());
			Assert.Equal(ClientCommand.ErrorCodes.ERROR_PLAYERNOTFOUND, unknown.GetErrorCode());
			// The player's own row stands among the friends who raced (the finish screen's Facebook page looks for it).
			Assert.Equal("anna", friends.Friends.Single().Name);
			Assert.Equal("bert", friends.OtherFriends.Single().Name);
		}

		[Fact]
		public void Creategroup_with_a_taken_name_is_answered_as_existing_and_the_group_takes_an_invited_player()
		{
			AddPlayer("bert", "x");
			GhostserverProtocol protocol = LogIn("anna");

			var create = new CreateGroupRequest(probe, "Fast Skiers");
			Run(protocol, create);
			var again = new CreateGroupRequest(probe, "fast skiers");
			Run(protocol, again);
			var memberships = new GetGroupMembershipsCommand(probe);
			Run(protocol, memberships);
			int groupId = memberships.Memberships.Single().GroupId;
			var invite = new SetGroupPlayerRequest(probe, SetGroupPlayerRequest.GroupPlayerAction.Invite, groupId, "bert");
			var wrongGroup = new SetGroupPlayerRequest(probe, SetGroupPlayerRequest.GroupPlayerAction.Invite, groupId + 100, "bert");
			Run(protocol, invite, wrongGroup);

			Assert.False(create.GroupAlreadyExists);
			Assert.True(again.GroupAlreadyExists);
			Assert.False(again.HasError());
			Assert.False(invite.HasError());
			Assert.Equal(ClientCommand.ErrorCodes.ERROR_NO_GROUP, wrongGroup.GetErrorCode());
		}

		[Fact]
		public void Private_tournament_is_created_listed_read_and_deleted_and_is_gone_afterwards()
		{
			GhostserverProtocol protocol = LogIn("anna");

			var create = new CreatePrivateTournamentRequest(probe, DateTime.Now.AddMinutes(-1), CreatePrivateTournamentRequest.Duration.Minutes30, 1, "cup");
			var list = new PrivateTournamentsRequest(probe);
			Run(protocol, create, list);
			PrivateTournamentsRequest.TournamentInfo info = list.Tournaments.Single();
			var read = new GetPrivateTournamentCommand(probe, info.Id, 10);
			var delete = new DeletePrivateTournamentRequest(probe, info.Id);
			Run(protocol, read, delete);
			var gone = new GetPrivateTournamentCommand(probe, info.Id, 10);
			Run(protocol, gone);

			Assert.False(create.HasError());
			Assert.Equal("anna", info.Name);
			Assert.Equal("anna", read.Name);
			Assert.Equal("cup", read.Description);
			Assert.Equal(1800, read.End - read.Start);
			Assert.False(delete.HasError());
			Assert.Equal(ClientCommand.ErrorCodes.ERROR_PRIVATETOURNAMENT_ILLEGAL, gone.GetErrorCode());
		}

		[Fact]
		public void Ghost_preview_names_the_best_ghost_of_a_track_and_a_track_without_races_has_none()
		{
			GhostserverProtocol protocol = LogIn("anna");
			var newGame = new NewGameRequest(probe, 3, 0);
			Run(protocol, newGame);
			var sendGame = new SendGameRequest(probe, new SendGameRequest.GameResultData { Time = 62000, Data = "replay" });
			Run(protocol, sendGame);

			var preview = new GetGhostPreviewCommand(probe, GetGhostCommand.GhostModes.BEST, null, 3, 0);
			var none = new GetGhostPreviewCommand(probe, GetGhostCommand.GhostModes.BEST, null, 4, 0);
			Run(protocol, preview, none);

			Assert.Equal("anna", preview.Ghost.Owner);
			Assert.False(string.IsNullOrEmpty(preview.Ghost.Url));
			Assert.False(none.HasError());
			Assert.Null(none.Ghost.Owner);
		}
	}
}
