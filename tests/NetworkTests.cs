using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using App.Globals;
using App.Requests;
using Circuits;
using Client.Network;
using Configuration;
using GameServerStandIn;
using LightmapTransfer;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The state that owns the test's connections: it hears the protocol's messages and the answered commands.
	/// </summary>
	public class NetworkProbeState : ServiceLocator
	{
		public readonly List<object> Events = new List<object>();

		public readonly List<ClientCommand> Answered = new List<ClientCommand>();

		public override void HandleEvent(object message, ref bool handled)
		{
			base.HandleEvent(message, ref handled);
			lock (Events)
			{
				Events.Add(message);
			}
		}

		public override void OnCommandResult(object result)
		{
			base.OnCommandResult(result);
			Answered.Add((ClientCommand)result);
		}
	}

	/// <summary>
	/// The game's protocol stack (ClientCommand, RequestBatch, GhostserverProtocol, HttpConnection, HttpRequest) against
	/// the game server stand-in, started in this process on a free loopback port.
	/// </summary>
	[Collection("Network")]
	public class NetworkTests : IDisposable
	{
		private readonly GameServer server;

		private readonly NetworkProbeState probe;

		public NetworkTests()
		{
			Global.InitCachedSettings();
			server = new GameServer();
			server.Start(0);
			probe = ServiceLocator.Get<NetworkProbeState>();
			GameMessage.GetRootNode().AddChild(probe);
			probe.Events.Clear();
			probe.Answered.Clear();
		}

		public void Dispose()
		{
			server.Stop();
		}

		private string Url
		{
			get { return server.BaseUrl + "/ghostserver"; }
		}

		private static void Pump(ProtocolHandler protocol, Func<bool> done)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "no answer from the server in time");
				protocol.Update();
				Thread.Sleep(2);
			}
		}

		private GhostserverProtocol Connect(string url, string nick, string password)
		{
			var protocol = new GhostserverProtocol(new HttpConnection(probe), url, 0);
			protocol.Title = nick;
			protocol.Subtitle = password;
			protocol.ServerPath = "en";
			protocol.ServerHost = "edition";
			protocol.Nickname = "versionhash";
			protocol.Credit = string.Empty;
			protocol.Edition = string.Empty;
			protocol.Version = 1;
			protocol.SetActive(true);
			Pump(protocol, () => protocol.IsConnected() || probe.Events.OfType<ErrorMessage>().Any());
			return protocol;
		}

		private void Run(GhostserverProtocol protocol, params ClientCommand[] commands)
		{
			var batch = new RequestBatch();
			foreach (ClientCommand command in commands)
			{
				command.owner = probe;
				batch.Add(command);
			}
			protocol.Send(batch);
			Pump(protocol, () => commands.All(command => probe.Answered.Contains(command)));
		}

		private void Register(string nick, string password)
		{
			var protocol = new GhostserverProtocol(new HttpConnection(probe), Url, 0);
			protocol.SetActive(false);
			var register = new RegisterRequest(probe, new RegistrationData { Nick = nick, Password = password, Email = nick + "@example.org" });
			Run(protocol, register);
			Assert.False(register.HasError(), register.GetErrorMessage());
			protocol.Disconnect();
		}

		[Fact]
		public void Batch_of_two_commands_is_answered_line_by_line_and_each_parser_reads_its_answer()
		{
			Register("anna", "secret");
			GhostserverProtocol protocol = Connect(Url, "anna", "secret");
			var setLocation = new App.Commands.SetLocationRequest(7);
			Run(protocol, setLocation);

			var country = new GetCountryCommand();
			var location = new GetLocationCommand();
			Run(protocol, country, location);

			Assert.False(country.HasError());
			Assert.False(location.HasError());
			Assert.Equal(server.DefaultCountry, country.Country);
			Assert.Equal(7, location.Location);
		}

		[Fact]
		public void Registered_player_authorizes_and_gets_a_session()
		{
			Register("bert", "pass1");
			GhostserverProtocol protocol = Connect(Url, "bert", "pass1");

			Assert.True(protocol.IsConnected());
			Assert.True(protocol.Name());
			Assert.Equal("bert", protocol.Title);
			Assert.Empty(probe.Events.OfType<ErrorMessage>());
		}

		[Fact]
		public void Wrong_password_gets_the_wrong_password_error_and_no_session()
		{
			Register("carl", "right");
			GhostserverProtocol protocol = Connect(Url, "carl", "wrong");

			ErrorMessage error = probe.Events.OfType<ErrorMessage>().Single();
			Assert.Equal(ClientCommand.ErrorCodes.ERROR_WRONGPASSWORD, error.ErrorCode);
			Assert.False(protocol.IsConnected());
			Assert.False(protocol.Name());
		}

		[Fact]
		public void Unknown_player_gets_the_authorize_failed_error()
		{
			GhostserverProtocol protocol = Connect(Url, "nobody", "x");

			ErrorMessage error = probe.Events.OfType<ErrorMessage>().Single();
			Assert.Equal(ClientCommand.ErrorCodes.ERROR_AUTHORIZEFAILED, error.ErrorCode);
			Assert.False(protocol.IsConnected());
		}

		private void Race(GhostserverProtocol protocol, int track, int timeMs)
		{
			var newGame = new NewGameRequest(probe, track, 0);
			Run(protocol, newGame);
			Assert.False(newGame.HasError(), newGame.GetErrorMessage());
			var sendGame = new SendGameRequest(probe, new SendGameRequest.GameResultData { Time = timeMs, Data = "replay" });
			Run(protocol, sendGame);
			Assert.False(sendGame.HasError(), sendGame.GetErrorMessage());
		}

		[Fact]
		public void Games_sent_with_sendgame_show_up_in_getranking_fastest_first()
		{
			Register("dora", "d");
			Register("emil", "e");
			GhostserverProtocol dora = Connect(Url, "dora", "d");
			GhostserverProtocol emil = Connect(Url, "emil", "e");

			Race(dora, 3, 65000);
			Race(emil, 3, 61500);
			Race(dora, 3, 63000);
			Race(emil, 4, 50000);

			var ranking = new GetRankingCommand(probe, 3, 0, 10);
			Run(dora, ranking);

			Assert.False(ranking.HasError());
			Assert.Equal(new[] { "emil", "dora" }, ranking.Results.Select(entry => entry.Name).ToArray());
			Assert.Equal(new[] { 61.5f, 63.0f }, ranking.Results.Select(entry => entry.Time).ToArray());
			Assert.Equal(new[] { 1, 2 }, ranking.Results.Select(entry => entry.Id).ToArray());
			Assert.Equal("dora", ranking.TournamentResults.Single().Name);
		}

		[Fact]
		public void Sendgame_without_newgame_is_refused()
		{
			Register("fred", "f");
			GhostserverProtocol protocol = Connect(Url, "fred", "f");

			var sendGame = new SendGameRequest(probe, new SendGameRequest.GameResultData { Time = 60000, Data = "replay" });
			Run(protocol, sendGame);

			Assert.Equal(ClientCommand.ErrorCodes.ERROR_INVALID_STATE, sendGame.GetErrorCode());
		}

		[Fact]
		public void Encrypted_path_round_trips()
		{
			Register("gina", "g");
			string url = server.BaseUrl + "/ghostserver/encrypted";
			GhostserverProtocol protocol = Connect(url, "gina", "g");
			Assert.True(protocol.IsConnected());

			var location = new GetLocationCommand();
			var country = new GetCountryCommand();
			Run(protocol, new App.Commands.SetLocationRequest(42));
			Run(protocol, location, country);

			Assert.Equal(42, location.Location);
			Assert.Equal(server.DefaultCountry, country.Country);
		}

		[Fact]
		public void Dropped_connection_becomes_retryable_and_the_retry_gets_the_answer()
		{
			Register("hugo", "h");
			GhostserverProtocol protocol = Connect(Url, "hugo", "h");
			int port = server.Port;
			server.Stop();

			var location = new GetLocationCommand();
			location.owner = probe;
			var batch = new RequestBatch();
			batch.Add(location);
			protocol.Send(batch);
			Pump(protocol, () => protocol.IsRetrying());

			Assert.Contains(probe.Events, message => message is EmptyMessage);
			Assert.DoesNotContain(location, probe.Answered);

			server.Start(port);
			protocol.Reset();
			Pump(protocol, () => probe.Answered.Contains(location));

			Assert.False(location.HasError());
			Assert.True(protocol.IsConnected());
		}
	}
}
