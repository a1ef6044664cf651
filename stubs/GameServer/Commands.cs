// Stand-in of the game's server: the account, game, ranking and ghost commands, answered in the columns the game's parsers read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace GameServerStandIn
{
	/// <summary>
	/// Runs each command of a batch against the server's state.
	/// </summary>
	public partial class Commands
	{
		/// <summary>What one batch carries from line to line: the session its authorize line opened.</summary>
		public class Context
		{
			public Session Session;

			public Player Player
			{
				get { return Session != null ? Session.Player : null; }
			}
		}

		private delegate Reply Handler(Context context, Args args);

		private readonly GameServer server;
		private readonly Dictionary<string, Handler> handlers = new Dictionary<string, Handler>();
		private readonly HashSet<string> needPlayer = new HashSet<string>();

		public Commands(GameServer server)
		{
			this.server = server;

			Add("authorize", Authorize, false);
			Add("login", Login, false);
			Add("register", Register, false);
			Add("getregisterdata", GetRegisterData, true);
			Add("setregisterdata", SetRegisterData, true);
			Add("getcountry", GetCountry, false);
			Add("getlocation", GetLocation, true);
			Add("setlocation", SetLocation, true);
			Add("getproperty", GetProperty, true);
			Add("setproperty", SetProperty, true);
			Add("getservertime", GetServerTime, false);
			Add("newgame", NewGame, true);
			Add("sendgame", SendGame, true);
			Add("setprivatetournamentbesttime", SendGame, true);
			Add("getranking", GetRanking, false);
			Add("getbestrank", GetBestRank, true);
			Add("getrankinfo", GetRankInfo, true);
			Add("getghost", GetGhost, false);
			Add("getghostpreview", GetGhost, false);
			Add("getmultighosts", GetMultiGhosts, false);
			Add("queryplayers", QueryPlayers, false);
			Add("findplayers", FindPlayers, false);
			Add("getuncheckedgames", GetUncheckedGames, false);
			Add("setcheckedgame", SetCheckedGame, true);
			Add("getachievements", GetAchievements, false);
			Add("sendachievements", SendAchievements, true);
			Add("getachievementconfig", GetAchievementConfig, false);
			Add("getcompetitioncalendar", GetCompetitionCalendar, false);
			Add("startqualifyingmode", StartQualifyingMode, true);
			Add("starttournamentmode", StartTournamentMode, true);
			Add("startvideomode", StartVideoMode, false);
			Add("uploadprofile", UploadProfile, false);
			Add("stats_diga", StatsDiga, false);
			Add("errorproducer", ErrorProducer, false);
			AddSocial();
		}

		private void Add(string name, Handler handler, bool withPlayer)
		{
			handlers[name] = handler;
			if (withPlayer)
			{
				needPlayer.Add(name);
			}
		}

		private ServerState State
		{
			get { return server.State; }
		}

		public Reply Run(Context context, string name, Dictionary<string, string> parameters)
		{
			Handler handler;
			if (!handlers.TryGetValue(name, out handler))
			{
				return Reply.Error(ErrorCode.UNKNOWNCOMMAND, "unknown command " + name);
			}

			if (needPlayer.Contains(name) && context.Player == null)
			{
				return Reply.Error(ErrorCode.NOTLOGGEDIN, "not logged in");
			}

			try
			{
				return handler(context, new Args(parameters));
			}
			catch (ArgumentException e)
			{
				return Reply.Error(ErrorCode.WRONGARGUMENTS, e.Message);
			}
		}

		/// <summary>
		/// The parameters of one command line.
		/// </summary>
		private class Args
		{
			private readonly Dictionary<string, string> values;

			public Args(Dictionary<string, string> values)
			{
				this.values = values;
			}

			public bool Has(string name)
			{
				return values.ContainsKey(name);
			}

			public string Str(string name, string fallback = null)
			{
				string value;
				if (values.TryGetValue(name, out value))
				{
					return value;
				}

				if (fallback == null)
				{
					throw new ArgumentException("missing parameter " + name);
				}

				return fallback;
			}

			public int Int(string name, int? fallback = null)
			{
				string value;
				int result;
				if (values.TryGetValue(name, out value))
				{
					if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
					{
						return result;
					}

					throw new ArgumentException("parameter " + name + " is no number");
				}

				if (fallback == null)
				{
					throw new ArgumentException("missing parameter " + name);
				}

				return fallback.Value;
			}

			public long Long(string name)
			{
				long result;
				if (!long.TryParse(Str(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
				{
					throw new ArgumentException("parameter " + name + " is no number");
				}

				return result;
			}

			/// <summary>The board a command names: a track with weather and race class, a tournament or a private tournament.</summary>
			public string Board(string track = "track", string weather = "weather")
			{
				if (Has("privatetournamentid"))
				{
					return "pt" + Int("privatetournamentid");
				}

				if (Has("tournamentid"))
				{
					return ServerState.TournamentBoard(Int("tournamentid"));
				}

				return ServerState.Board(Int(track), Int(weather, 0), Int("raceclass", 0));
			}
		}

		// ---- accounts ----

		private Reply Authorize(Context context, Args args)
		{
			Reply outdated = CheckVersion(args);
			if (outdated != null)
			{
				return outdated;
			}

			int sessionId = args.Int("sessionid", 0);
			int timestamp = args.Int("timestamp", 0);
			if (sessionId == 0)
			{
				Player player;
				if (args.Has("fbid"))
				{
					player = State.Players.FirstOrDefault(p => p.FbId == args.Str("fbid"));
					if (player == null)
					{
						return Reply.Error(ErrorCode.AUTHORIZEFAILED, "unknown player");
					}
				}
				else
				{
					player = State.FindPlayer(args.Str("nickname", string.Empty));
					if (player == null)
					{
						return Reply.Error(ErrorCode.AUTHORIZEFAILED, "unknown player");
					}

					if (player.Password != args.Str("password", string.Empty))
					{
						return Reply.Error(ErrorCode.WRONGPASSWORD, "wrong password");
					}
				}

				var session = new Session { Player = player, LastTimestamp = timestamp };
				do
				{
					session.Id = State.Random.Next(1, int.MaxValue);
				}
				while (State.Sessions.ContainsKey(session.Id));
				session.Token = session.Id.ToString("x8") + player.Id.ToString("x4");
				State.Sessions[session.Id] = session;
				player.InstallationId = args.Str("installationid", player.InstallationId);
				return Reply.Error(ErrorCode.NEWSESSIONID, session.Id.ToString(CultureInfo.InvariantCulture));
			}

			Session known;
			if (!State.Sessions.TryGetValue(sessionId, out known))
			{
				return Reply.Error(ErrorCode.NOTAUTHORIZED, "session unknown or expired");
			}

			if (timestamp <= known.LastTimestamp)
			{
				return Reply.Error(ErrorCode.ILLEGALTIMESTAMP, "illegal timestamp");
			}

			known.LastTimestamp = timestamp;
			context.Session = known;
			Player me = known.Player;
			// As AuthorizeCommand and LoginScreen read them: account name, social id, social network type (2 Facebook,
			// -1 none), social name (base64, as facebookconnect sent it).
			return Reply.Ok(0, me.Nick, me.FbId ?? string.Empty, me.FbId != null ? 2 : -1, me.FbName ?? string.Empty);
		}

		private Reply Login(Context context, Args args)
		{
			Player player = State.FindPlayer(args.Str("nick"));
			if (player == null)
			{
				return Reply.Error(ErrorCode.AUTHORIZEFAILED, "unknown player");
			}

			if (player.Password != args.Str("password", string.Empty))
			{
				return Reply.Error(ErrorCode.WRONGPASSWORD, "wrong password");
			}

			return Reply.Ok(player.Nick);
		}

		private Reply Register(Context context, Args args)
		{
			string nick = args.Str("nick", string.Empty).Trim();
			string fbid = args.Str("fbid", string.Empty);
			if (nick.Length == 0 || nick.IndexOfAny(new[] { ',', '(', ')' }) >= 0)
			{
				return Reply.Error(ErrorCode.REG_NICK, "invalid nickname");
			}

			if (State.FindPlayer(nick) != null)
			{
				return Reply.Error(ErrorCode.REG_NICKNAMEEXISTS, "nickname exists");
			}

			if (args.Str("pass", string.Empty).Length == 0 && fbid.Length == 0)
			{
				return Reply.Error(ErrorCode.REG_PASSWORD, "password missing");
			}

			string email = args.Str("email", string.Empty);
			if (email.Length > 0 && State.Players.Any(p => string.Equals(p.Email, email, StringComparison.OrdinalIgnoreCase)))
			{
				return Reply.Error(ErrorCode.REG_EMAILINUSE, "email in use");
			}

			var player = new Player { Id = State.NextId(), Nick = nick, Password = args.Str("pass", string.Empty), FbId = fbid.Length > 0 ? fbid : null };
			ApplyRegisterData(player, args);
			player.ClientEdition = args.Str("clientedition", string.Empty);
			player.InstallationId = args.Str("installationid", string.Empty);
			State.Players.Add(player);
			return Reply.Ok();
		}

		private static void ApplyRegisterData(Player player, Args args)
		{
			player.Password = args.Str("pass", player.Password);
			player.Email = args.Str("email", player.Email);
			player.FirstName = args.Str("firstname", player.FirstName);
			player.LastName = args.Str("lastname", player.LastName);
			player.Birthday = args.Str("birthday", player.Birthday);
			player.CountryId = args.Int("fk_country", player.CountryId);
			player.Street = args.Str("street", player.Street);
			player.StreetNumber = args.Str("streetnumber", player.StreetNumber);
			player.Place = args.Str("place", player.Place);
			player.ZipCode = args.Str("zipcode", player.ZipCode);
			player.IsMale = args.Str("male", player.IsMale ? "1" : "0") != "0";
			player.OptionalFields = args.Str("optional_fields", player.OptionalFields);
			player.LocationId = args.Int("location", player.LocationId);
			player.Language = args.Str("language", player.Language);
			player.InfoMode = args.Str("infomode", player.InfoMode);
		}

		/// <summary>In the order that the account forms read (FullRegistrationMenu, BasicRegistrationMenu): 0 e-mail, 1 male, 2/3 first/last name, 5 country, 6 postcode, 8 info ids, 9 birthday (yyyy-MM-dd, as sent), 11/12/13 street/number/town; nothing reads 4/7/10 (nick, location, language).</summary>
		private Reply GetRegisterData(Context context, Args args)
		{
			Player p = context.Player;
			return Reply.Ok(p.Email, p.IsMale, p.FirstName, p.LastName, p.Nick, p.CountryId, p.ZipCode, p.LocationId, p.InfoMode, p.Birthday, p.Language, p.Street, p.StreetNumber, p.Place);
		}

		private Reply SetRegisterData(Context context, Args args)
		{
			string email = args.Str("email", string.Empty);
			if (email.Length > 0 && State.Players.Any(p => p != context.Player && string.Equals(p.Email, email, StringComparison.OrdinalIgnoreCase)))
			{
				return Reply.Error(ErrorCode.REG_EMAILINUSE, "email in use");
			}

			ApplyRegisterData(context.Player, args);
			return Reply.Ok();
		}

		private string CountryOf(Player player)
		{
			return player != null && player.CountryId != 0 ? player.CountryId.ToString(CultureInfo.InvariantCulture) : server.DefaultCountry;
		}

		private Reply GetCountry(Context context, Args args)
		{
			return Reply.Ok(CountryOf(context.Player));
		}

		private Reply GetLocation(Context context, Args args)
		{
			return Reply.Ok(context.Player.LocationId);
		}

		private Reply SetLocation(Context context, Args args)
		{
			context.Player.LocationId = args.Int("locationid");
			return Reply.Ok();
		}

		private Reply GetProperty(Context context, Args args)
		{
			Player p = context.Player;
			IEnumerable<string> names = args.Has("name") ? new[] { args.Str("name") } : p.Properties.Keys.OrderBy(k => k).ToArray();
			return Reply.Ok(names.Select(n => "(" + n + "," + (p.Properties.ContainsKey(n) ? p.Properties[n] : "null") + ")").ToArray<object>());
		}

		private Reply SetProperty(Context context, Args args)
		{
			string value = args.Str("value");
			if (Wire.FromBase64(value) == null)
			{
				return Reply.Error(ErrorCode.WRONGARGUMENTS, "value is not base64");
			}

			context.Player.Properties[args.Str("name").ToLowerInvariant()] = value;
			return Reply.Ok();
		}

		private Reply GetServerTime(Context context, Args args)
		{
			return Reply.Ok(Wire.UnixMs(DateTime.UtcNow));
		}

		// ---- games and rankings ----

		/// <summary>How long a credit that newgame, acquireduel or a friend duel hands out stays good for a run (the game's RaceSession end time).</summary>
		private const int RunWindowMs = 15 * 60 * 1000;

		/// <summary>(credit,ms): the credit of the run and how long it may take to send it.</summary>
		private Reply NewGame(Context context, Args args)
		{
			Player me = context.Player;
			var game = new OpenGame();
			if (args.Has("privatetournamentid"))
			{
				PrivateTournament tournament = State.PrivateTournaments.FirstOrDefault(t => t.Id == args.Int("privatetournamentid"));
				if (tournament == null)
				{
					return Reply.Error(ErrorCode.PRIVATETOURNAMENT_ILLEGAL, "no such private tournament");
				}

				if (DateTime.UtcNow < tournament.Start)
				{
					return Reply.Error(ErrorCode.PRIVATETOURNAMENT_NOTSTARTED, "private tournament not started");
				}

				if (DateTime.UtcNow > tournament.End)
				{
					return Reply.Error(ErrorCode.PRIVATETOURNAMENT_OVER, "private tournament is over");
				}

				game.PrivateTournamentId = tournament.Id;
				game.Track = tournament.TournamentId;
			}
			else if (!args.Has("tournamentid"))
			{
				game.Track = args.Int("track");
				game.Weather = args.Int("weather", 0);
				game.RaceClass = args.Int("raceclass", 0);
			}

			game.Board = args.Board();
			me.Open = game;
			return Reply.Ok(State.NextId(), RunWindowMs);
		}

		private Reply SendGame(Context context, Args args)
		{
			Player me = context.Player;
			OpenGame open = me.Open;
			if (open == null)
			{
				return Reply.Error(ErrorCode.INVALID_STATE, "no game started");
			}

			if (args.Has("privatetournamentid") && open.PrivateTournamentId != args.Int("privatetournamentid"))
			{
				return Reply.Error(ErrorCode.PRIVATETOURNAMENT_ILLEGAL, "the game was started for another tournament");
			}

			int time = args.Int("time");
			if (time <= 0)
			{
				return Reply.Error(ErrorCode.WRONGARGUMENTS, "invalid time");
			}

			GameRecord before = State.BestGame(me, open.Board);
			int positionBefore = State.Position(me, open.Board);
			var game = new GameRecord
			{
				Id = State.NextId(),
				Player = me,
				Board = open.Board,
				Track = open.Track,
				Weather = open.Weather,
				RaceClass = open.RaceClass,
				TimeMs = time,
				Credit = args.Int("credit", 0),
				Data = args.Str("data", string.Empty),
				Submitted = DateTime.UtcNow
			};
			State.Games.Add(game);
			me.Open = null;
			me.GamesPlayed++;

			// No bonus code (the game shows the first field as one); the extras and the note are messages that the finish
			// screen shows as they are: a better place, and a new best time (which the game offers to post).
			var extras = new List<string>();
			int position = State.Position(me, open.Board);
			if (positionBefore > 0 && position < positionBefore)
			{
				extras.Add("You moved up from place " + positionBefore + " to place " + position + ".");
			}

			var values = new List<object> { string.Empty, extras.Count };
			values.AddRange(extras);
			values.Add(before == null || time < before.TimeMs ? "Place " + position + " of " + State.Ranking(open.Board).Count + ": " + TimeSpan.FromMilliseconds(time).ToString(@"m\:ss\.fff") + "." : string.Empty);
			// No sectors; the checkpoints are the tournaments that a qualification's time opens (the finish screen marks them unlocked).
			List<string> opened = server.Activations.Where(a => !a.IsQualifier && a.TrackId == open.Track && a.RaceClass == open.RaceClass && ServerState.IsTrackBoard(open.Board) && Qualifies(a, time))
				.Select(a => a.Id.ToString()).ToList();
			values.Add(string.Empty);
			values.Add(opened.Count > 0 ? Wire.List(opened) : string.Empty);
			return Reply.Ok(values.ToArray());
		}

		/// <summary>(position,nick,score,percent,edition,track,weather,vehicle,location,base64 message): RankingEntry.ParseEntry.</summary>
		private string Entry(GameRecord game, int position, int count)
		{
			Player p = game.Player;
			string vehicle = p.Properties.ContainsKey("appearance") ? "custom" : "default";
			return Wire.Tuple(position, p.Nick, game.TimeMs, RankPercent(position, count), p.ClientEdition, game.Track, game.Weather, vehicle, p.LocationId, Wire.Base64(game.Comment));
		}

		/// <summary>A place as a percentage of a ranking of count entries (top n %, rounded up).</summary>
		private static int RankPercent(int position, int count)
		{
			return (position * 100 + count - 1) / count;
		}

		private List<string> Entries(IEnumerable<GameRecord> ranking, List<GameRecord> all)
		{
			return ranking.Select(g => Entry(g, all.IndexOf(g) + 1, all.Count)).ToList();
		}

		private Reply GetRanking(Context context, Args args)
		{
			string board = args.Board();
			int max = args.Int("maxquantity", 100);
			List<GameRecord> ranking = State.Ranking(board);
			IEnumerable<GameRecord> shown = ranking;
			if (args.Int("rankingtype", 0) == 1)
			{
				if (context.Player == null)
				{
					return Reply.Error(ErrorCode.NOTLOGGEDIN, "not logged in");
				}

				shown = ranking.Where(g => g.Player == context.Player || context.Player.Friends.Contains(g.Player.Id));
			}

			// The second list is the board's ranking (GetRankingCommand.TournamentResults, the finish screen's online ranking):
			// its first maxquantity rows, the player's among them (in the last one's place when it stands further down).
			int own = ranking.FindIndex(g => g.Player == context.Player);
			IEnumerable<GameRecord> top = ranking.Where((g, i) => i < max - 1 || i == (own < max ? max - 1 : own));
			return Reply.Ok(Wire.List(Entries(shown.Take(max), ranking)), Wire.List(Entries(top, ranking)));
		}

		private Reply GetBestRank(Context context, Args args)
		{
			// The game reads the best rank as a percentage of the ranking (top n %), which decides the sponsored ski.
			int best = State.Games.Where(g => g.Player == context.Player).Select(g => g.Board).Distinct()
				.Select(b => RankPercent(State.Position(context.Player, b), State.Ranking(b).Count)).DefaultIfEmpty(100).Min();
			return Reply.Ok(best);
		}

		/// <summary>
		/// (tournament activation id,place-1,best time ms,qualified,active): RankInfoRequest, for each tournament whose
		/// qualification (same track and race class) the player raced; qualified once the best time is within the
		/// qualification's threshold. Once the player raced the tournament, the best time and place are its board's.
		/// </summary>
		private Reply GetRankInfo(Context context, Args args)
		{
			var infos = new List<string>();
			foreach (Activation tournament in server.Activations.Where(a => !a.IsQualifier))
			{
				GameRecord best = BestQualification(context.Player, tournament);
				if (best != null && QualifierOf(tournament) != null)
				{
					GameRecord shown = State.BestGame(context.Player, ServerState.TournamentBoard(tournament.Id)) ?? best;
					infos.Add(Wire.Tuple(tournament.Id, State.Position(context.Player, shown.Board) - 1, shown.TimeMs, Qualifies(tournament, best.TimeMs) ? 1 : 0, tournament.IsActive ? 1 : 0));
				}
			}

			return Reply.Ok(string.Join(",", infos));
		}

		/// <summary>The qualifier activation of a tournament: the one on its track and race class.</summary>
		private Activation QualifierOf(Activation tournament)
		{
			return server.Activations.FirstOrDefault(a => a.IsQualifier && a.TrackId == tournament.TrackId && a.RaceClass == tournament.RaceClass);
		}

		/// <summary>Whether a qualification time takes part in a tournament: within its qualifier's threshold.</summary>
		private bool Qualifies(Activation tournament, int timeMs)
		{
			Activation qualifier = QualifierOf(tournament);
			return qualifier != null && (qualifier.QualificationThreshold <= 0 || timeMs <= qualifier.QualificationThreshold);
		}

		/// <summary>The player's fastest qualification game (a track's board, not a tournament's) on a tournament's track and race class.</summary>
		private GameRecord BestQualification(Player player, Activation tournament)
		{
			return State.Games.Where(g => g.Player == player && g.Track == tournament.TrackId && g.RaceClass == tournament.RaceClass && ServerState.IsTrackBoard(g.Board))
				.OrderBy(g => g.TimeMs).FirstOrDefault();
		}

		/// <summary>The ghost as the game reads it into GhostInfo.Url: the replay that was sent with the game (RaceGameData, base64).</summary>
		private string GhostUrl(GameRecord game)
		{
			return game.Data;
		}

		private Reply GetGhost(Context context, Args args)
		{
			string board = args.Board("trackid", "weatherid");
			List<GameRecord> ranking = State.Ranking(board);
			int mode = args.Int("mode", 0);
			GameRecord own = context.Player != null ? ranking.FirstOrDefault(g => g.Player == context.Player) : null;
			GameRecord ghost = null;
			switch (mode)
			{
				case 0:
					break;
				case 1:
					ghost = own == null ? ranking.LastOrDefault() : ranking.Where(g => g.TimeMs < own.TimeMs).LastOrDefault() ?? own;
					break;
				case 2:
					ghost = ranking.FirstOrDefault();
					break;
				case 3:
					int rank = args.Int("parameter");
					ghost = rank >= 1 && rank <= ranking.Count ? ranking[rank - 1] : null;
					break;
				case 4:
					ghost = ranking.FirstOrDefault(g => string.Equals(g.Player.Nick, args.Str("parameter"), StringComparison.OrdinalIgnoreCase));
					break;
				case 5:
				case 6:
				case 7:
					int time = args.Int("parameter");
					ghost = ranking.OrderBy(g => Math.Abs(g.TimeMs - time)).FirstOrDefault();
					break;
				default:
					return Reply.Error(ErrorCode.WRONGARGUMENTS, "no ghost mode");
			}

			if (ghost == null)
			{
				// No ghost (none asked for, or nobody raced the board yet): an answer without the ghost's columns, which GetGhostCommand reads as no ghost.
				return Reply.Ok();
			}

			var entries = new List<string> { Entry(ghost, ranking.IndexOf(ghost) + 1, ranking.Count) };
			if (own != null)
			{
				entries.Add(Entry(own, ranking.IndexOf(own) + 1, ranking.Count));
			}

			return Reply.Ok(ghost.Player.Nick, GhostUrl(ghost), Wire.List(entries));
		}

		private Reply GetMultiGhosts(Context context, Args args)
		{
			string board = args.Board("trackid", "weatherid");
			List<GameRecord> ranking = State.Ranking(board);
			if (ranking.Count == 0)
			{
				return Reply.Error(ErrorCode.PLAYERNOTFOUND, "no ghosts on this track");
			}

			int high = args.Int("highrange", 1);
			int low = args.Int("lowrange", ranking.Count);
			int from = Math.Max(1, Math.Min(high, low));
			int to = Math.Max(high, low);
			var ghosts = ranking.Select((g, i) => new { Game = g, Position = i + 1 })
				.Where(x => x.Position >= from && x.Position <= to && x.Game.Player != context.Player)
				.Take(args.Int("numghosts", 1))
				.Select(x => Wire.Tuple(x.Game.Player.Nick, GhostUrl(x.Game), Entry(x.Game, x.Position, ranking.Count)));
			return Reply.Ok(Entry(ranking[0], 1, ranking.Count), Wire.List(ghosts));
		}

		private Reply QueryPlayers(Context context, Args args)
		{
			string pattern = args.Str("pattern", string.Empty);
			if (pattern.Length < 1)
			{
				return Reply.Error(ErrorCode.PATTERN_TOO_SHORT, "pattern too short");
			}

			string board = args.Has("tournamentid") ? args.Board() : ServerState.Board(args.Int("trackid"), args.Int("weatherid", 0), args.Int("raceclass", 0));
			List<GameRecord> ranking = State.Ranking(board);
			List<string> found = Entries(ranking.Where(g => g.Player.Nick.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0), ranking);
			return Reply.Ok(Wire.Bare(found), found.Count);
		}

		private Reply FindPlayers(Context context, Args args)
		{
			string pattern = args.Str("pattern", string.Empty);
			if (pattern.Length < 1)
			{
				return Reply.Error(ErrorCode.PATTERN_TOO_SHORT, "pattern too short");
			}

			return Reply.Ok(Wire.List(State.Players.Where(p => p.Nick.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0).Select(p => Wire.Tuple(p.Id, p.Nick))));
		}

		private Reply GetUncheckedGames(Context context, Args args)
		{
			string board = args.Board();
			List<GameRecord> ranking = State.Ranking(board);
			int min = args.Int("minrankingpos", 1);
			int max = args.Int("maxrankingpos", ranking.Count);
			int maxLevel = args.Int("maxlevel", int.MaxValue);
			var games = ranking.Select((g, i) => new { Game = g, Position = i + 1 })
				.Where(x => !x.Game.Checked && x.Position >= Math.Min(min, max) && x.Position <= Math.Max(min, max) && x.Game.Player.Level <= maxLevel)
				.Take(args.Int("maxquantity", 10))
				.Select(x => string.Join(",", x.Game.Player.Nick, x.Game.TimeMs, x.Game.Weather, x.Position, x.Position, x.Game.Data, x.Game.Credit))
				.ToArray<object>();
			return Reply.Ok(games);
		}

		private Reply SetCheckedGame(Context context, Args args)
		{
			Player player = State.FindPlayer(args.Str("nick"));
			if (player == null)
			{
				return Reply.Error(ErrorCode.PLAYERNOTFOUND, "player not found");
			}

			GameRecord game = State.BestGame(player, args.Board());
			if (game == null)
			{
				return Reply.Error(ErrorCode.PLAYERNOTFOUND, "the player has no game there");
			}

			game.Checked = true;
			game.CheckLevel = args.Int("level", 0);
			game.Comment = args.Str("comment", string.Empty);
			return Reply.Ok();
		}

		// ---- achievements and configuration ----

		/// <summary>The tournament achievement of a track the player raced on ("attended", NotificationPopup.AttendedTournamentId); a track entry's first column is its id.</summary>
		private const int AttendedTournament = 39;

		private Reply GetAchievements(Context context, Args args)
		{
			Player player = State.FindPlayer(args.Str("nick"));
			if (player == null)
			{
				return Reply.Error(ErrorCode.PLAYERNOTFOUND, "player not found");
			}

			string triggered = string.Join(",", player.Achievements.OrderBy(a => a.Key).Select(a => Wire.Tuple(a.Key, a.Value)));
			string tracks = string.Join(",", State.Games.Where(g => g.Player == player && ServerState.IsTrackBoard(g.Board))
				.GroupBy(g => g.Board).Select(g => g.First()).Select(g => Wire.Tuple(AttendedTournament, g.Credit, 0, g.Track, g.Weather)));
			// No collectible achievements (the fourth list): the shipped achievements config has none.
			return Reply.Ok(player.Nick, triggered, tracks, string.Empty);
		}

		private Reply SendAchievements(Context context, Args args)
		{
			string list = args.Str("achievements", string.Empty);
			if (!string.Equals(Crypto.AchievementHash(args.Int("credit", 0), list), args.Str("ahash", string.Empty), StringComparison.OrdinalIgnoreCase))
			{
				return Reply.Error(ErrorCode.WRONGPACKETHASH, "wrong achievement hash");
			}

			foreach (string item in Wire.Items("(" + list + ")"))
			{
				List<string> pair = Wire.Items(item);
				int id, value;
				if (pair.Count != 2 || !int.TryParse(pair[0], out id) || !int.TryParse(pair[1], out value))
				{
					return Reply.Error(ErrorCode.WRONGARGUMENTS, "invalid achievement " + item);
				}

				context.Player.Achievements[id] = context.Player.Achievements.GetValueOrDefault(id) + value;
			}

			return Reply.Ok();
		}

		/// <summary>The weather windows (id,level,weather,to,from): one for each board that has games, open around the latest game.</summary>
		private Reply GetAchievementConfig(Context context, Args args)
		{
			var windows = State.Games.Where(g => ServerState.IsTrackBoard(g.Board))
				.GroupBy(g => g.Board).Select(g => g.OrderBy(x => x.Id).Last())
				.Select(g => Wire.Tuple(g.Track, g.Player.Level, g.Weather, g.Submitted.Hour + 1, g.Submitted.Hour));
			return Reply.Ok(string.Join(",", windows));
		}

		private Reply GetCompetitionCalendar(Context context, Args args)
		{
			string edition = args.Str("edition", string.Empty);
			string calendar;
			server.Calendars.TryGetValue(edition, out calendar);
			return Reply.Ok(Wire.UnixMs(DateTime.UtcNow), calendar ?? string.Empty, edition);
		}

		private Reply StartQualifyingMode(Context context, Args args)
		{
			GameRecord last = State.Games.Where(g => g.Player == context.Player).OrderBy(g => g.Id).LastOrDefault();
			// The first field is the message of the day that the track selection shows once per change (none: it starts the race).
			return Reply.Ok(server.MessageOfTheDay, last == null ? 0 : last.RaceClass);
		}

		/// <summary>
		/// (name,level,comment,not started,mode,message,track,weather,tournament id,start ms,end ms): the running tournament
		/// of the track and race class, to a player who qualified for it; no message, so the race starts at once.
		/// </summary>
		private Reply StartTournamentMode(Context context, Args args)
		{
			Activation tournament = server.Activations.FirstOrDefault(a => !a.IsQualifier && a.IsActive && a.TrackId == args.Int("trackid") && a.RaceClass == args.Int("raceclass", 0));
			GameRecord best = tournament == null ? null : BestQualification(context.Player, tournament);
			if (best == null || !Qualifies(tournament, best.TimeMs))
			{
				return Reply.Error(ErrorCode.NOTOURNAMENT, "no tournament on this track");
			}

			return Reply.Ok("tournament " + tournament.Id, context.Player.Level, string.Empty, 0, 0, string.Empty, tournament.TrackId, tournament.Weather, tournament.Id, tournament.StartTime, tournament.EndTime);
		}

		/// <summary>The video modes a replay can be rendered in (name,width,height,fps,quality).</summary>
		private Reply StartVideoMode(Context context, Args args)
		{
			var modes = new[] { new object[] { "480p", 854, 480, 30, 70 }, new object[] { "720p", 1280, 720, 30, 80 } };
			var values = new List<object> { modes.Length };
			foreach (object[] mode in modes)
			{
				values.AddRange(mode);
			}

			return Reply.Ok(values.ToArray());
		}

		private Reply UploadProfile(Context context, Args args)
		{
			string name = args.Str("name");
			if (State.Profiles.ContainsKey(name))
			{
				return Reply.Error(ErrorCode.WRONGARGUMENTS, "profile id in use");
			}

			try
			{
				State.Profiles[name] = Convert.FromBase64String(args.Str("data"));
			}
			catch (FormatException)
			{
				return Reply.Error(ErrorCode.WRONGARGUMENTS, "data is not base64");
			}

			return Reply.Ok();
		}

		private Reply StatsDiga(Context context, Args args)
		{
			State.Stats.Add(args.Str("edition", string.Empty) + ":" + args.Str("data"));
			return Reply.Ok();
		}

		private Reply ErrorProducer(Context context, Args args)
		{
			int code = args.Int("errorcode", ErrorCode.WRONGARGUMENTS);
			return code == 0 ? Reply.Ok() : Reply.Error(code, "error " + code + " as requested");
		}
	}
}
