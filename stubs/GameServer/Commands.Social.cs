// Stand-in of the game's server: duels, friends, groups, private tournaments, inventories and devices.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServerStandIn
{
	public partial class Commands
	{
		private void AddSocial()
		{
			Add("acquireduel", AcquireDuel, true);
			Add("sendduel", SendDuel, true);
			Add("getduelranking", GetDuelRanking, false);
			Add("friendduelchallenge", FriendDuelChallenge, true);
			Add("acceptfriendduel", AcceptFriendDuel, true);
			Add("sendfriendduel", SendFriendDuel, true);
			Add("getfriendduel", GetFriendDuel, true);
			Add("getfriendduels", GetFriendDuels, true);
			Add("getfriendduelstats", GetFriendDuelStats, true);
			Add("getnuminvitations", GetNumInvitations, true);
			Add("getfriends", GetFriends, true);
			Add("setfriend", SetFriend, true);
			Add("updatefriendranking", UpdateFriendRanking, true);
			Add("facebookconnect", FacebookConnect, true);
			Add("creategroup", CreateGroup, true);
			Add("getgroup", GetGroup, false);
			Add("getgroupmemberships", GetGroupMemberships, true);
			Add("setgroupplayer", SetGroupPlayer, true);
			Add("createprivatetournament", CreatePrivateTournament, true);
			Add("deleteprivatetournament", DeletePrivateTournament, true);
			Add("getprivatetournaments", GetPrivateTournaments, false);
			Add("getprivatetournament", GetPrivateTournament, false);
			Add("getinventory", GetInventory, false);
			Add("setinventory", SetInventory, false);
			Add("virtualpurchase", VirtualPurchase, false);
			Add("registerinstallationdevice", RegisterInstallationDevice, false);
		}

		// ---- public duels ----

		/// <summary>(rank,nick,edition,location,avatar,base64 name,score,points): DuelRankingEntry.</summary>
		private string DuelEntry(Player p, int rank, float score)
		{
			return Wire.Tuple(rank, p.Nick, p.ClientEdition, p.LocationId, "default", Wire.Base64(p.Nick), score, p.DuelPoints);
		}

		private List<Player> DuelRanking()
		{
			return State.Players.OrderByDescending(p => p.DuelPoints).ThenBy(p => p.Id).ToList();
		}

		private Reply AcquireDuel(Context context, Args args)
		{
			Player me = context.Player;
			List<Player> ranking = DuelRanking();
			int myRank = ranking.IndexOf(me) + 1;
			GameRecord opponentGame = State.Games.Where(g => g.Player != me && ServerState.IsTrackBoard(g.Board))
				.OrderBy(g => Math.Abs(g.Player.DuelPoints - me.DuelPoints)).ThenByDescending(g => g.Id).FirstOrDefault();
			if (opponentGame == null)
			{
				return Reply.Error(ErrorCode.DUEL_NOT_AVAILABLE, "no opponent available");
			}

			Player opponent = opponentGame.Player;
			var duel = new Duel { Id = State.NextId(), Player = me, Opponent = opponent, OpponentGame = opponentGame };
			State.Duels.Add(duel);
			int opponentRank = ranking.IndexOf(opponent) + 1;
			GameRecord myBest = State.BestGame(me, opponentGame.Board);
			return Reply.Ok(duel.Id, opponentGame.Track, opponentGame.Weather, opponentGame.RaceClass, Wire.Tuple(me.Nick, me.DuelPoints), opponent.Nick, opponentGame.Data, duel.Id, RunWindowMs,
				DuelEntry(opponent, opponentRank, opponentGame.TimeMs / 1000f), DuelEntry(me, myRank, myBest != null ? myBest.TimeMs / 1000f : -1f));
		}

		private Reply SendDuel(Context context, Args args)
		{
			Duel duel = State.Duels.FirstOrDefault(d => d.Id == args.Int("poolid") && d.Player == context.Player);
			if (duel == null || duel.Sent)
			{
				return Reply.Error(ErrorCode.DUEL_NOT_AVAILABLE, "duel not available");
			}

			int time = ResultTime(args.Str("result"));
			if (time <= 0)
			{
				return Reply.Error(ErrorCode.WRONGARGUMENTS, "invalid result");
			}

			duel.Sent = true;
			duel.Won = time < duel.OpponentGame.TimeMs;
			if (duel.Won)
			{
				duel.Player.DuelPoints += 10;
				duel.Opponent.DuelPoints = Math.Max(0, duel.Opponent.DuelPoints - 5);
			}
			else
			{
				duel.Player.DuelPoints = Math.Max(0, duel.Player.DuelPoints - 5);
				duel.Opponent.DuelPoints += 10;
			}

			return Reply.Ok(duel.Won ? 1 : 0);
		}

		private Reply GetDuelRanking(Context context, Args args)
		{
			List<Player> ranking = DuelRanking();
			IEnumerable<Player> shown = ranking;
			if (args.Int("rankingtype", 0) == 1 && context.Player != null)
			{
				shown = ranking.Where(p => p == context.Player || context.Player.Friends.Contains(p.Id));
			}

			int max = args.Int("maxquantity", 100);
			string top = Wire.Bare(shown.Take(max).Select(p => DuelEntry(p, ranking.IndexOf(p) + 1, WinRate(p))));
			string around = string.Empty;
			if (context.Player != null)
			{
				int index = ranking.IndexOf(context.Player);
				around = Wire.Bare(ranking.Skip(Math.Max(0, index - 2)).Take(5).Select(p => DuelEntry(p, ranking.IndexOf(p) + 1, WinRate(p))));
			}

			return Reply.Ok(top, around);
		}

		/// <summary>The share of the player's finished duels that it won, in percent (the duel ranking's "%" column).</summary>
		private int WinRate(Player p)
		{
			int played = State.Duels.Count(d => d.Sent && (d.Player == p || d.Opponent == p))
				+ State.FriendDuels.Count(d => d.Finished && (d.Challenger == p || d.Opponent == p));
			return played == 0 ? 0 : Wins(p) * 100 / played;
		}

		private int Wins(Player p)
		{
			return State.Duels.Count(d => d.Sent && (d.Player == p && d.Won || d.Opponent == p && !d.Won))
				+ State.FriendDuels.Count(d => d.Winner == p);
		}

		// ---- friend duels ----

		/// <summary>(name,edition,location,vehicle,message): AcceptFriendDuelRequest.SetErrorMessage.</summary>
		private string Item(Player p)
		{
			return Wire.Tuple(p.Nick, p.ClientEdition, p.LocationId, "default", string.Empty);
		}

		/// <summary>The time in a duel's result: "(time_ms,61234)" from a friend duel, "(nick,61234)" from a public one.</summary>
		private static int ResultTime(string result)
		{
			List<string> items = Wire.Items(result);
			int time;
			return items.Count > 0 && int.TryParse(items[items.Count - 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out time) ? time : -1;
		}

		private Reply FriendDuelChallenge(Context context, Args args)
		{
			Player me = context.Player;
			Player friend = State.FindPlayer(args.Str("friendnick"));
			if (friend == null || friend == me)
			{
				return Reply.Error(ErrorCode.PLAYERNOTFOUND, "player not found");
			}

			GameRecord last = State.Games.Where(g => g.Player == me && ServerState.IsTrackBoard(g.Board)).OrderBy(g => g.Id).LastOrDefault();
			if (last == null)
			{
				return Reply.Error(ErrorCode.DUEL_NOT_AVAILABLE, "race a track before you challenge a friend");
			}

			var duel = new FriendDuel { Id = State.NextId(), Challenger = me, Opponent = friend, Track = last.Track, Weather = last.Weather, RaceClass = last.RaceClass, Created = DateTime.UtcNow };
			State.FriendDuels.Add(duel);
			return Reply.Ok(duel.Id, duel.Track, duel.Weather, duel.RaceClass, duel.Id, RunWindowMs);
		}

		private Reply AcceptFriendDuel(Context context, Args args)
		{
			FriendDuel duel = State.FriendDuels.FirstOrDefault(d => d.Id == args.Int("friendduelid") && d.Opponent == context.Player);
			if (duel == null || duel.Declined || duel.ChallengerTimeMs < 0)
			{
				return Reply.Error(ErrorCode.DUEL_NOT_AVAILABLE, "duel not available");
			}

			if (duel.Accepted)
			{
				return Reply.Error(ErrorCode.DUEL_MULTIPLE_ACCEPT, "duel already accepted");
			}

			if (args.Int("accept", 1) == 0)
			{
				duel.Declined = true;
				return Reply.Ok(-1, 0, string.Empty, string.Empty, string.Empty, Item(duel.Challenger), Item(duel.Opponent));
			}

			duel.Accepted = true;
			return Reply.Ok(duel.Id, RunWindowMs, duel.Challenger.Nick, duel.ChallengerData, Wire.Tuple(duel.Challenger.Nick, duel.ChallengerTimeMs), Item(duel.Challenger), Item(duel.Opponent));
		}

		private Reply SendFriendDuel(Context context, Args args)
		{
			Player me = context.Player;
			FriendDuel duel = State.FriendDuels.FirstOrDefault(d => d.Id == args.Int("friendduelid") && (d.Challenger == me || d.Opponent == me));
			if (duel == null || duel.Declined || duel.Finished)
			{
				return Reply.Error(ErrorCode.DUEL_NOT_AVAILABLE, "duel not available");
			}

			int time;
			bool surrender = args.Str("surrender", "0") == "1";
			if (surrender)
			{
				time = int.MaxValue;
			}
			else if ((time = ResultTime(args.Str("result"))) <= 0)
			{
				return Reply.Error(ErrorCode.WRONGARGUMENTS, "invalid result");
			}

			if (me == duel.Challenger)
			{
				duel.ChallengerTimeMs = time;
				duel.ChallengerData = args.Str("gamestream", string.Empty);
			}
			else
			{
				duel.OpponentTimeMs = time;
				duel.OpponentData = args.Str("gamestream", string.Empty);
			}

			if (!duel.Finished)
			{
				return Reply.Ok(duel.Id);
			}

			bool won = duel.Winner == me;
			return Reply.Ok(duel.Id, won ? "you won" : "you lost", won ? 1 : 2, won ? 1 : 0);
		}

		private Reply GetFriendDuel(Context context, Args args)
		{
			FriendDuel duel = State.FriendDuels.FirstOrDefault(d => d.Id == args.Int("friendduelid") && (d.Challenger == context.Player || d.Opponent == context.Player));
			if (duel == null)
			{
				return Reply.Error(ErrorCode.DUEL_NOT_AVAILABLE, "duel not available");
			}

			return Reply.Ok(duel.Challenger.Nick, duel.ChallengerData, Wire.Tuple(duel.Challenger.Nick, duel.ChallengerTimeMs),
				duel.Opponent.Nick, duel.OpponentData, Wire.Tuple(duel.Opponent.Nick, duel.OpponentTimeMs), Item(duel.Challenger), Item(duel.Opponent));
		}

		private int[] HeadToHead(Player me, Player other)
		{
			var finished = State.FriendDuels.Where(d => d.Finished && (d.Challenger == me && d.Opponent == other || d.Challenger == other && d.Opponent == me)).ToList();
			return new[] { finished.Count(d => d.Winner == me), finished.Count(d => d.Winner == other) };
		}

		private Reply GetFriendDuels(Context context, Args args)
		{
			Player me = context.Player;
			var duels = State.FriendDuels.Where(d => !d.Declined && (d.Challenger == me || d.Opponent == me && d.ChallengerTimeMs >= 0)).Select(d =>
			{
				int[] stats = HeadToHead(d.Challenger, d.Opponent);
				return Wire.Tuple(d.Id, d.Challenger.Nick, d.Opponent.Nick, d.Track, d.Weather, d.RaceClass, d.Finished ? 1 : 0, Wire.UnixMs(d.Created), stats[0], stats[1]);
			});
			return Reply.Ok(Wire.List(duels));
		}

		private Reply GetFriendDuelStats(Context context, Args args)
		{
			Player other = State.FindPlayer(args.Str("player2"));
			if (other == null)
			{
				return Reply.Error(ErrorCode.PLAYERNOTFOUND, "player not found");
			}

			int[] stats = HeadToHead(context.Player, other);
			return Reply.Ok(stats[0], stats[1], Item(context.Player), Item(other));
		}

		private Reply GetNumInvitations(Context context, Args args)
		{
			Player me = context.Player;
			int duels = State.FriendDuels.Count(d => d.Opponent == me && d.ChallengerTimeMs >= 0 && !d.Accepted && !d.Declined);
			int groups = State.Groups.Count(g => g.Roles.ContainsKey(me.Id) && g.Roles[me.Id] == GroupRank.Invited);
			return Reply.Ok(duels + groups);
		}

		// ---- friends ----

		private Reply GetFriends(Context context, Args args)
		{
			Player me = context.Player;
			string board = args.Board();
			List<GameRecord> ranking = State.Ranking(board);
			List<Player> friends = me.Friends.Select(State.FindPlayer).Where(p => p != null).ToList();
			List<string> raced = Entries(ranking.Where(g => g.Player == me || friends.Contains(g.Player)), ranking);
			List<string> others = friends.Where(f => ranking.All(g => g.Player != f)).Select(f => Wire.Tuple(0, f.Nick, 0, 0.0, f.ClientEdition)).ToList();
			return Reply.Ok(Wire.List(raced), Wire.List(others), friends.Count);
		}

		private Reply SetFriend(Context context, Args args)
		{
			Player friend = State.FindPlayer(args.Str("nick"));
			if (friend == null || friend == context.Player)
			{
				return Reply.Error(ErrorCode.PLAYERNOTFOUND, "player not found");
			}

			context.Player.Friends.Remove(friend.Id);
			if (args.Int("active", 1) == 1)
			{
				context.Player.Friends.Add(friend.Id);
			}

			return Reply.Ok();
		}

		private Reply UpdateFriendRanking(Context context, Args args)
		{
			Player me = context.Player;
			string board = args.Has("tournamentid") ? args.Board() : ServerState.Board(args.Int("trackid"), args.Int("weatherid", 0), args.Int("raceclass", 0));
			HashSet<string> ids = new HashSet<string>(Wire.Items(args.Str("fbfriends", "()")));
			List<Player> friends = State.Players.Where(p => p.FbId != null && ids.Contains(p.FbId)).ToList();
			foreach (Player friend in friends.Where(f => f != me && !me.Friends.Contains(f.Id)))
			{
				me.Friends.Add(friend.Id);
			}

			List<GameRecord> ranking = State.Ranking(board);
			List<GameRecord> circle = ranking.Where(g => g.Player == me || friends.Contains(g.Player)).ToList();
			List<string> rankings = circle.Select((g, i) => Entry(g, i + 1, ranking.Count)).ToList();
			List<string> best = Entries(circle.Take(1), ranking);
			return Reply.Ok(Wire.List(rankings), Wire.List(best), friends.Count);
		}

		private Reply FacebookConnect(Context context, Args args)
		{
			string fbid = args.Str("fbid");
			Player other = State.Players.FirstOrDefault(p => p.FbId == fbid);
			if (other != null && other != context.Player)
			{
				return Reply.Error(ErrorCode.WRONGARGUMENTS, "facebook account linked to another player");
			}

			context.Player.FbId = fbid;
			context.Player.FbName = args.Str("fbname", string.Empty);
			return Reply.Ok();
		}

		// ---- groups ----

		private Reply CreateGroup(Context context, Args args)
		{
			string name = Wire.FromBase64(args.Str("groupname"));
			if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { ',', '(', ')' }) >= 0)
			{
				return Reply.Error(ErrorCode.WRONGARGUMENTS, "invalid group name");
			}

			if (State.Groups.Any(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)))
			{
				return Reply.Error(ErrorCode.GROUP_EXISTS, "group exists");
			}

			var group = new Group { Id = State.NextId(), Name = name };
			group.Roles[context.Player.Id] = GroupRank.Owner;
			State.Groups.Add(group);
			return Reply.Ok();
		}

		private int RoleOf(Group group, Player player)
		{
			int role;
			return player != null && group.Roles.TryGetValue(player.Id, out role) ? role : GroupRank.Unknown;
		}

		private Reply GetGroup(Context context, Args args)
		{
			int kind = args.Int("type", 0);
			List<Group> groups = State.Groups.Where(g => g.Kind == kind).ToList();
			return Reply.Ok(Wire.Tuple(groups.Count), Wire.List(groups.Select(g => Wire.Tuple(g.Id, g.Name, Wire.Base64(g.Description), RoleOf(g, context.Player)))));
		}

		private Reply GetGroupMemberships(Context context, Args args)
		{
			Player me = context.Player;
			var memberships = State.Groups.Where(g => g.Roles.ContainsKey(me.Id)).Select(g =>
			{
				int score = g.Roles.Keys.Sum(id => State.Games.Count(x => x.Player.Id == id));
				return Wire.Tuple(g.Id, RoleOf(g, me) == GroupRank.Owner ? "owner" : "member", score, g.Name, RoleOf(g, me));
			});
			return Reply.Ok(Wire.List(memberships));
		}

		private Reply SetGroupPlayer(Context context, Args args)
		{
			Player me = context.Player;
			Group group = State.Groups.FirstOrDefault(g => g.Id == args.Int("groupid"));
			if (group == null)
			{
				return Reply.Error(ErrorCode.NO_GROUP, "no such group");
			}

			Player player = State.FindPlayer(args.Str("nick"));
			if (player == null)
			{
				return Reply.Error(ErrorCode.PLAYERNOTFOUND, "player not found");
			}

			bool admin = RoleOf(group, me) == GroupRank.Owner;
			int role = RoleOf(group, player);
			switch (args.Str("action", string.Empty))
			{
				case "invite":
					if (!admin || role != GroupRank.Unknown)
					{
						break;
					}

					group.Roles[player.Id] = GroupRank.Invited;
					return Reply.Ok();
				case "immediate":
					if (!admin || role != GroupRank.Unknown)
					{
						break;
					}

					group.Roles[player.Id] = GroupRank.Member;
					return Reply.Ok();
				case "accept":
					if (player != me || role != GroupRank.Invited)
					{
						break;
					}

					group.Roles[player.Id] = GroupRank.Member;
					return Reply.Ok();
				case "decline":
					if (player != me || role != GroupRank.Invited)
					{
						break;
					}

					group.Roles.Remove(player.Id);
					return Reply.Ok();
				case "cancel":
					if (!admin || role != GroupRank.Invited)
					{
						break;
					}

					group.Roles.Remove(player.Id);
					return Reply.Ok();
				case "remove":
					if (!(admin || player == me) || role == GroupRank.Unknown || role == GroupRank.Owner)
					{
						break;
					}

					group.Roles.Remove(player.Id);
					return Reply.Ok();
			}

			return Reply.Error(ErrorCode.INVALID_GROUP_ACTION, "invalid group action");
		}

		// ---- private tournaments ----

		private Reply CreatePrivateTournament(Context context, Args args)
		{
			int duration = args.Int("duration");
			if (duration <= 0)
			{
				return Reply.Error(ErrorCode.WRONGARGUMENTS, "invalid duration");
			}

			var tournament = new PrivateTournament
			{
				Id = State.NextId(),
				Owner = context.Player,
				TournamentId = args.Int("tournamentid"),
				Start = Wire.FromUnixMs(args.Long("starttime")),
				DurationSeconds = duration,
				Properties = args.Str("properties", string.Empty)
			};
			State.PrivateTournaments.Add(tournament);
			return Reply.Ok(tournament.Id);
		}

		private Reply DeletePrivateTournament(Context context, Args args)
		{
			PrivateTournament tournament = State.PrivateTournaments.FirstOrDefault(t => t.Id == args.Int("ptid"));
			if (tournament == null || tournament.Owner != context.Player)
			{
				return Reply.Error(ErrorCode.PRIVATETOURNAMENT_ILLEGAL, "not your private tournament");
			}

			State.PrivateTournaments.Remove(tournament);
			return Reply.Ok();
		}

		private Reply GetPrivateTournaments(Context context, Args args)
		{
			DateTime now = DateTime.UtcNow;
			List<PrivateTournament> open = State.PrivateTournaments.Where(t => t.End > now).OrderBy(t => t.Start).ToList();
			long next = open.Where(t => t.Start > now).Select(t => Wire.UnixMs(t.Start)).DefaultIfEmpty(0).First();
			var infos = open.Select(t =>
			{
				List<GameRecord> ranking = State.Ranking(t.Board);
				string participants = "(" + string.Join(",", ranking.Select((g, i) => "(" + (i + 1) + "," + g.Player.Nick + ")")) + ")";
				return Wire.Tuple(t.Id, t.Owner.Nick, t.Owner.Level, ranking.Count, Wire.UnixMs(t.End), 0, Wire.Base64(participants));
			});
			return Reply.Ok(Wire.Tuple(next), Wire.List(infos));
		}

		private Reply GetPrivateTournament(Context context, Args args)
		{
			PrivateTournament t = State.PrivateTournaments.FirstOrDefault(x => x.Id == args.Int("privatetournamentid"));
			if (t == null)
			{
				return Reply.Error(ErrorCode.PRIVATETOURNAMENT_ILLEGAL, "no such private tournament");
			}

			List<GameRecord> ranking = State.Ranking(t.Board);
			int quantity = args.Int("maxquantity", 100);
			long start = Wire.UnixMs(t.Start) / 1000;
			long end = Wire.UnixMs(t.End) / 1000;
			return Reply.Ok(t.Owner.Nick, t.Properties, start, end, ranking.Count, Wire.List(Entries(ranking.Take(quantity), ranking)), t.TournamentId, t.DurationSeconds);
		}

		// ---- inventories and devices ----

		private static Dictionary<string, int> ParseInventory(string text, out string rest)
		{
			var counts = new Dictionary<string, int>();
			string[] parts = (text ?? string.Empty).Split(',');
			int i = 0;
			for (; i + 1 < parts.Length; i += 2)
			{
				int amount;
				if (int.TryParse(parts[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out amount))
				{
					counts[parts[i]] = amount;
				}
			}

			rest = i < parts.Length ? parts[i] : string.Empty;
			return counts;
		}

		private static string FormatInventory(Dictionary<string, int> counts, string rest)
		{
			return string.Concat(counts.Select(c => c.Key + "," + c.Value + ",")) + rest;
		}

		private Reply GetInventory(Context context, Args args)
		{
			string installation = args.Str("installationid");
			string inventory, change;
			State.Inventories.TryGetValue(installation, out inventory);
			if (State.PendingInventoryChanges.TryGetValue(installation, out change))
			{
				State.PendingInventoryChanges.Remove(installation);
			}

			return Reply.Ok(inventory ?? string.Empty, change ?? string.Empty);
		}

		private Reply SetInventory(Context context, Args args)
		{
			string installation = args.Str("installationid");
			string rest;
			Dictionary<string, int> counts = ParseInventory(args.Str("inventory"), out rest);
			if (counts.Values.Any(v => v < 0))
			{
				return Reply.Error(ErrorCode.WRONGARGUMENTS, "negative amount");
			}

			State.Inventories[installation] = FormatInventory(counts, rest);
			return Reply.Ok();
		}

		private Reply VirtualPurchase(Context context, Args args)
		{
			string installation = args.Str("installationid");
			string stored, rest;
			State.Inventories.TryGetValue(installation, out stored);
			Dictionary<string, int> counts = ParseInventory(stored, out rest);
			string source = args.Str("sourceitem");
			int price = args.Int("sourcequantity");
			int have;
			counts.TryGetValue(source, out have);
			if (price < 0 || have < price)
			{
				return Reply.Error(ErrorCode.INVALIDCREDIT, "not enough " + source);
			}

			string item = args.Str("item");
			int owned;
			counts.TryGetValue(item, out owned);
			counts[source] = have - price;
			counts[item] = owned + args.Int("quantity");
			State.Inventories[installation] = FormatInventory(counts, rest);
			return Reply.Ok();
		}

		private Reply RegisterInstallationDevice(Context context, Args args)
		{
			State.Devices[args.Str("installationid")] = args.Str("tokenvalid", "0") == "1" ? args.Str("type", "NONE") + ":" + args.Str("token", string.Empty) : "NONE";
			return Reply.Ok();
		}
	}
}
