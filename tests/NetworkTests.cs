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
			Events.Add(message);
		}

		public override void OnCommandResult(object result)
		{
			base.OnCommandResult(result);
			Answered.Add((ClientCommand)result);
		}
	}

	/// <summary>
	/// Runs the game's protocol stack (ClientCommand, RequestBatch, GhostserverProtocol, HttpConnection, HttpRequest)
	/// against the game server stand-in, started in this process on a free loopback port.
	/// </summary>
	public abstract class NetworkTestBase : IDisposable
	{
		protected readonly GameServer server;

		protected NetworkProbeState probe;

		protected NetworkTestBase()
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

		protected string Url
		{
			get { return server.BaseUrl + "/ghostserver"; }
		}

		protected void AddPlayer(string nick, string password, int location = 0)
		{
			lock (server.Sync)
			{
				server.State.Players.Add(new Player { Id = server.State.NextId(), Nick = nick, Password = password, LocationId = location });
			}
		}

		protected static void Pump(ProtocolHandler protocol, Func<bool> done)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "no answer from the server in time");
				protocol.Update();
				Thread.Sleep(2);
			}
		}

		/// <summary>
		/// Logs in as the game does (StateNetworkTransfer.PerformLogin): an active protocol authorizes in two phases.
		/// </summary>
		protected GhostserverProtocol Connect(string url, string nick, string password)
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

		protected void Run(GhostserverProtocol protocol, params ClientCommand[] commands)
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
	}

	[Collection("Network")]
	public class NetworkTests : NetworkTestBase
	{
		[Fact]
		public void Batch_of_two_commands_is_answered_line_by_line_and_each_parser_reads_its_answer()
		{
			AddPlayer("anna", "secret", 7);
			GhostserverProtocol protocol = Connect(Url, "anna", "secret");

			var country = new GetCountryCommand();
			var location = new GetLocationCommand();
			Run(protocol, country, location);

			Assert.False(country.HasError());
			Assert.False(location.HasError());
			Assert.Equal(7, location.Location);
		}

		[Fact]
		public void Registered_player_authorizes_and_gets_a_session()
		{
			AddPlayer("bert", "pass1");
			GhostserverProtocol protocol = Connect(Url, "bert", "pass1");

			Assert.True(protocol.IsConnected());
			Assert.True(protocol.HasSession());
			Assert.Equal("bert", protocol.Title);
			Assert.Empty(probe.Events.OfType<ErrorMessage>());
		}

		[Fact]
		public void Wrong_password_gets_the_wrong_password_error_and_no_session()
		{
			AddPlayer("carl", "right");
			GhostserverProtocol protocol = Connect(Url, "carl", "wrong");

			ErrorMessage error = probe.Events.OfType<ErrorMessage>().Single();
			Assert.Equal(ClientCommand.ErrorCodes.ERROR_WRONGPASSWORD, error.ErrorCode);
			Assert.False(protocol.IsConnected());
			Assert.False(protocol.HasSession());
		}

		[Fact]
		public void Command_that_needs_a_player_is_refused_without_a_login()
		{
			AddPlayer("dina", "d", 5);
			var protocol = new GhostserverProtocol(new HttpConnection(probe), Url, 0);
			protocol.SetActive(false);

			var location = new GetLocationCommand();
			var country = new GetCountryCommand();
			Run(protocol, location, country);

			Assert.Equal(ClientCommand.ErrorCodes.ERROR_NOTLOGGEDIN, location.GetErrorCode());
			Assert.False(country.HasError());
		}

		[Fact]
		public void Encrypted_path_round_trips()
		{
			AddPlayer("gina", "g", 42);
			GhostserverProtocol protocol = Connect(server.BaseUrl + "/ghostserver/encrypted", "gina", "g");
			Assert.True(protocol.IsConnected());

			var location = new GetLocationCommand();
			var country = new GetCountryCommand();
			Run(protocol, location, country);

			Assert.Equal(42, location.Location);
		}

		[Fact]
		public void Server_named_by_its_host_name_authorizes_the_player()
		{
			AddPlayer("bert", "pass1");
			GhostserverProtocol protocol = Connect(Url.Replace("127.0.0.1", "localhost"), "bert", "pass1");

			Assert.True(protocol.IsConnected());
		}

		private GetLocationCommand SendLocation(GhostserverProtocol protocol)
		{
			var location = new GetLocationCommand();
			location.owner = probe;
			var batch = new RequestBatch();
			batch.Add(location);
			protocol.Send(batch);
			return location;
		}

		[Fact]
		public void Dropped_connection_becomes_retryable_and_the_retry_gets_the_answer()
		{
			AddPlayer("hugo", "h", 3);
			GhostserverProtocol protocol = Connect(Url, "hugo", "h");
			int port = server.Port;
			server.Stop();

			// a transmission error while the server is back within the connection's retries: the request is sent again
			GetLocationCommand location = SendLocation(protocol);
			protocol.Update();
			Thread.Sleep(200);
			server.Start(port);
			Pump(protocol, () => probe.Answered.Contains(location) || protocol.IsRetrying());
			Assert.False(protocol.IsRetrying());
			Assert.Equal(3, location.Location);

			server.Stop();
			location = SendLocation(protocol);
			Pump(protocol, () => protocol.IsRetrying());

			Assert.Contains(probe.Events, message => message is EmptyMessage);
			Assert.DoesNotContain(location, probe.Answered);

			server.Start(port);
			protocol.Reset();
			Pump(protocol, () => probe.Answered.Contains(location));

			Assert.False(location.HasError());
			Assert.Equal(3, location.Location);
			Assert.True(protocol.IsConnected());
		}
	}
}
