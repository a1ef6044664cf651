// Stand-in of the game's server: the state it keeps in memory (players, sessions, games, duels, groups, tournaments, inventories).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	/// <summary>
	/// The error codes of the game's ClientCommand.ErrorCodes that the server answers with.
	/// </summary>
	public static class ErrorCode
	{
		public const int OK = 0;
		public const int NOTAUTHORIZED = 1;
		public const int NEWSESSIONID = 2;
		public const int INVALIDVERSION = 3;
		public const int AUTHORIZEFAILED = 4;
		public const int WRONGPASSWORD = 5;
		public const int ILLEGALTIMESTAMP = 6;
		public const int WRONGARGUMENTS = 7;
		public const int INVALIDCREDIT = 13;
		public const int NOTOURNAMENT = 14;
		public const int WRONGPACKETHASH = 16;
		public const int REG_NICK = 17;
		public const int REG_PASSWORD = 18;
		public const int REG_NICKNAMEEXISTS = 35;
		public const int REG_EMAILINUSE = 36;
		public const int PATTERN_TOO_SHORT = 40;
		public const int PRIVATETOURNAMENT_NOTSTARTED = 43;
		public const int PRIVATETOURNAMENT_OVER = 44;
		public const int PRIVATETOURNAMENT_ILLEGAL = 45;
		public const int REQUESTLINEFORMAT = 51;
		public const int UNKNOWNCOMMAND = 52;
		public const int NOTLOGGEDIN = 53;
		public const int PLAYERNOTFOUND = 54;
		public const int INVALID_STATE = 55;
		public const int NO_GROUP = 80;
		public const int GROUP_EXISTS = 83;
		public const int INVALID_GROUP_ACTION = 84;
		public const int DUEL_NOT_AVAILABLE = 900;
		public const int DUEL_MULTIPLE_ACCEPT = 902;
	}

	public class Player
	{
		public int Id;
		public string Nick;
		public string Password;
		public string FbId;
		public string FbName;
		public string Email = string.Empty;
		public string FirstName = string.Empty;
		public string LastName = string.Empty;
		public string Birthday = string.Empty;
		public int CountryId;
		public string Street = string.Empty;
		public string StreetNumber = string.Empty;
		public string Place = string.Empty;
		public string ZipCode = string.Empty;
		public bool IsMale = true;
		public string Language = string.Empty;
		public string InfoMode = string.Empty;
		public string ClientEdition = string.Empty;
		public string OptionalFields = string.Empty;
		public int LocationId;
		public int Coins;
		public int DuelPoints;
		public string InstallationId = string.Empty;
		public readonly Dictionary<string, string> Properties = new Dictionary<string, string>();
		public readonly Dictionary<int, int> Achievements = new Dictionary<int, int>();
		public readonly List<int> Friends = new List<int>();
		public OpenGame Open;
		public int GamesPlayed;

		public int Level
		{
			get { return 1 + GamesPlayed / 5; }
		}
	}

	public class Session
	{
		public int Id;
		public Player Player;
		public int LastTimestamp;
		public string Token;
	}

	/// <summary>
	/// A game opened with newgame and closed by sendgame.
	/// </summary>
	public class OpenGame
	{
		public string Board;
		public int Track;
		public int Weather;
		public int RaceClass;
		public int PrivateTournamentId;
	}

	public class GameRecord
	{
		public int Id;
		public Player Player;
		public string Board;
		public int Track;
		public int Weather;
		public int RaceClass;
		public int TimeMs;
		public int Credit;
		public string Data = string.Empty;
		public bool Checked;
		/// <summary>The race checker's verdict (setcheckedgame's level: 2 passed, -1 failed).</summary>
		public int CheckLevel;
		public string Comment = string.Empty;
		public DateTime Submitted;
	}

	public class Duel
	{
		public int Id;
		public Player Player;
		public Player Opponent;
		public GameRecord OpponentGame;
		public bool Sent;
		public bool Won;
	}

	public class FriendDuel
	{
		public int Id;
		public Player Challenger;
		public Player Opponent;
		public int Track;
		public int Weather;
		public bool Accepted;
		public bool Declined;
		public int RaceClass;
		public int ChallengerTimeMs = -1;
		public int OpponentTimeMs = -1;
		public string ChallengerData = string.Empty;
		public string OpponentData = string.Empty;
		public DateTime Created;

		public bool Finished
		{
			get { return ChallengerTimeMs >= 0 && OpponentTimeMs >= 0; }
		}

		public Player Winner
		{
			get
			{
				if (!Finished)
				{
					return null;
				}

				return ChallengerTimeMs <= OpponentTimeMs ? Challenger : Opponent;
			}
		}
	}

	public class Group
	{
		public int Id;
		public string Name;
		public string Description = string.Empty;
		public int Kind;
		/// <summary>Role of each member (GetGroupMembershipsCommand.GroupRank values).</summary>
		public readonly Dictionary<int, int> Roles = new Dictionary<int, int>();
	}

	public static class GroupRank
	{
		public const int Unknown = -1;
		public const int Member = 0;
		public const int Owner = 3;
		public const int Invited = 5;
		public const int Pending = 6;
	}

	public class PrivateTournament
	{
		public int Id;
		public Player Owner;
		public int TournamentId;
		public DateTime Start;
		public int DurationSeconds;
		public string Properties = string.Empty;

		public DateTime End
		{
			get { return Start.AddSeconds(DurationSeconds); }
		}

		public string Board
		{
			get { return "pt" + Id; }
		}
	}

	public class ServerState
	{
		public readonly List<Player> Players = new List<Player>();
		public readonly Dictionary<int, Session> Sessions = new Dictionary<int, Session>();
		public readonly List<GameRecord> Games = new List<GameRecord>();
		public readonly List<Duel> Duels = new List<Duel>();
		public readonly List<FriendDuel> FriendDuels = new List<FriendDuel>();
		public readonly List<Group> Groups = new List<Group>();
		public readonly List<PrivateTournament> PrivateTournaments = new List<PrivateTournament>();
		public readonly Dictionary<string, string> Inventories = new Dictionary<string, string>();
		public readonly Dictionary<string, string> PendingInventoryChanges = new Dictionary<string, string>();
		public readonly Dictionary<string, string> Devices = new Dictionary<string, string>();
		public readonly Dictionary<string, byte[]> Profiles = new Dictionary<string, byte[]>();
		public readonly List<string> Stats = new List<string>();
		public readonly Random Random = new Random();
		private int nextId = 1;

		public int NextId()
		{
			return nextId++;
		}

		public Player FindPlayer(string nick)
		{
			return Players.FirstOrDefault(p => string.Equals(p.Nick, nick, StringComparison.OrdinalIgnoreCase));
		}

		public Player FindPlayer(int id)
		{
			return Players.FirstOrDefault(p => p.Id == id);
		}

		public static string Board(int track, int weather, int raceClass)
		{
			return "t" + track + "w" + weather + "c" + raceClass;
		}

		/// <summary>The board of a tournament activation's games.</summary>
		public static string TournamentBoard(int tournamentId)
		{
			return "tour" + tournamentId;
		}

		/// <summary>Whether a board is a track's (the qualification's), as Board names it: not a tournament's ("tour") or a private one's ("pt").</summary>
		public static bool IsTrackBoard(string board)
		{
			return board.StartsWith("t", StringComparison.Ordinal) && !board.StartsWith("tour", StringComparison.Ordinal);
		}

		/// <summary>
		/// The best game of each player on a board, fastest first (the earlier game first on equal times).
		/// </summary>
		public List<GameRecord> Ranking(string board)
		{
			return Games.Where(g => g.Board == board)
				.GroupBy(g => g.Player)
				.Select(g => g.OrderBy(x => x.TimeMs).ThenBy(x => x.Id).First())
				.OrderBy(g => g.TimeMs).ThenBy(g => g.Id)
				.ToList();
		}

		public GameRecord BestGame(Player player, string board)
		{
			return Ranking(board).FirstOrDefault(g => g.Player == player);
		}

		public int Position(Player player, string board)
		{
			int index = Ranking(board).FindIndex(g => g.Player == player);
			return index < 0 ? -1 : index + 1;
		}
	}
}
