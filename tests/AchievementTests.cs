using System.Linq;
using App.Achievements;
using App.Flow;
using App.Registration;
using App.Requests;
using Circuits;
using Client.Network;
using Configuration;
using LightmapTransfer;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The race whose credit the achievements are sent with (RaceTrackController in the game).
	/// </summary>
	public class CreditedRace : RaceSession
	{
		public override void Begin()
		{
		}
	}

	/// <summary>
	/// Achievements: triggered in a race, kept in the player's profile through AchievementContainer, sent with sendachievements.
	/// </summary>
	[Collection("Engine")]
	public class AchievementTests : NetworkTestBase
	{
		// AchievementChecker.AchievementTrigger.SpeedLimit: a run longer than nine minutes.
		private const int SpeedLimit = 49;

		// Runs before NetworkTestBase's constructor: the engine and the game's data are set up before the server and the probe.
		private readonly string dataFolder = GameData.Start();

		private AchievementManager StartAsPlayer(string nick, string password, out GhostserverProtocol protocol)
		{
			ServiceLocator.Get<ProfileManager>().Login(nick, password);
			ServiceLocator.Get<SkiEconomy>();
			AddPlayer(nick, password);
			protocol = Connect(Url, nick, password);
			AchievementManager achievements = ServiceLocator.Get<AchievementManager>();
			GameMessage.GetRootNode().AddChild(achievements);
			return achievements;
		}

		private void RaceForCredit(GhostserverProtocol protocol)
		{
			var newGame = new NewGameRequest(probe, 3, 0);
			Run(protocol, newGame);
			Assert.False(newGame.HasError(), newGame.GetErrorMessage());
			ServiceLocator.Get<CreditedRace>().SetProgressAndEndTime(newGame.Balance, 900f);
		}

		private static StateNetworkTransfer Answered(params ClientCommand[] commands)
		{
			StateNetworkTransfer transfer = ServiceLocator.Get<StateNetworkTransfer>();
			foreach (ClientCommand command in commands)
			{
				transfer.EnqueueCommand(command);
			}
			return transfer;
		}

		[Fact]
		public void Achievement_a_race_triggers_is_recorded_once_sent_with_sendachievements_and_saved_in_the_profile()
		{
			GhostserverProtocol ana;
			AchievementManager achievements = StartAsPlayer("ana", "a", out ana);
			RaceForCredit(ana);

			achievements.TriggerAchievement(SpeedLimit);
			achievements.TriggerAchievement(SpeedLimit);

			Assert.Single(achievements.GetTriggeredAchievements(), r => r.id == SpeedLimit);
			Assert.True(ServiceLocator.Get<OfflineProfileService>().GetPlayerProfile().Achievements.HasTriggeredAchievement(SpeedLimit));

			ClientCommand send = achievements.CreateSendCommand();
			Assert.IsType<SendAchievementsRequest>(send);
			Run(ana, send);
			Assert.False(send.HasError(), send.GetErrorMessage());
			var fetch = new GetAchievementsCommand("ana");
			Run(ana, fetch);
			achievements.OnCommandCompleted(Answered(send, fetch));

			Assert.Null(achievements.CreateSendCommand());
			TriggeredAchievementRecord sent = Assert.Single(fetch.ResultEntries);
			Assert.Equal(SpeedLimit, sent.id);
			Assert.Equal(2, sent.appId);
			TriggeredAchievementRecord saved = Assert.Single(AchievementContainer.Load().TriggeredAchievements);
			Assert.Equal(SpeedLimit, saved.id);
			Assert.Equal(2, saved.appId);
		}

		[Fact]
		public void Achievements_are_not_sent_without_the_credit_of_a_race()
		{
			GhostserverProtocol ana;
			AchievementManager achievements = StartAsPlayer("ana", "a", out ana);
			ServiceLocator.Get<CreditedRace>().SetProgressAndEndTime(0, 900f);

			achievements.TriggerAchievement(SpeedLimit);

			Assert.Null(achievements.CreateSendCommand());
			RaceForCredit(ana);
			Assert.IsType<SendAchievementsRequest>(achievements.CreateSendCommand());
		}
	}
}
