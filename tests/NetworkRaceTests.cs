using System.Linq;
using App.Commands;
using App.Requests;
using Circuits;
using Client.Network;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Registering, racing and the rankings, through the game's own commands against the game server stand-in.
	/// </summary>
	[Collection("Network")]
	public class NetworkRaceTests : NetworkTestBase
	{
		private void Register(string nick, string password)
		{
			var protocol = new GhostserverProtocol(new HttpConnection(probe), Url, 0);
			protocol.SetActive(false);
			var register = new RegisterRequest(probe, new RegistrationData { Nick = nick, Password = password, Email = nick + "@example.org" });
			Run(protocol, register);
			Assert.False(register.HasError(), register.GetErrorMessage());
			protocol.Disconnect();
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
			Assert.Equal(new[] { 61500, 63000 }, ranking.Results.Select(entry => entry.Score).ToArray());
			// The ranking rows show the place as a percentage of the board (LabelPercent).
			Assert.Equal(new[] { 50f, 100f }, ranking.Results.Select(entry => entry.Time).ToArray());
			Assert.Equal(new[] { 1, 2 }, ranking.Results.Select(entry => entry.Id).ToArray());
			Assert.Equal(new[] { "emil", "dora" }, ranking.TournamentResults.Select(entry => entry.Name).ToArray());
		}
	}
}
