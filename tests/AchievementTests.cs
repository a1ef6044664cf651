using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using App.Achievements;
using App.Flow;
using App.Registration;
using App.Requests;
using Circuits;
using Client.Network;
using Configuration;
using LightmapTransfer;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Achievements in the application that the host starts (its economy pays the achievements' gifts): triggered in a
	/// race, kept in the player's profile through AchievementContainer, sent with sendachievements to the game server stand-in.
	/// </summary>
	[Collection("Engine")]
	public class AchievementTests : NetworkTestBase, IDisposable
	{
		// AchievementChecker.AchievementTrigger.SpeedLimit: a run longer than nine minutes.
		private const int SpeedLimit = 49;

		private const string EconomySection =
			"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
			"<Economy StartFriction=\"0.02\" StopFriction=\"0.2\" FinishGiftKm0=\"50\" FinishGiftDecay=\"0.5\" SponsoredRankPercentage=\"10\">\n" +
			"\t<Items>\n\t\t<XmlEconomyItem Id=\"a49\" Credits=\"25\" Level=\"0\" />\n\t</Items>\n" +
			"</Economy>\n";

		// Runs before NetworkTestBase's constructor: the engine starts empty.
		private readonly bool engineReset = ResetEngine();

		private readonly string dataPath = Path.Combine(Path.GetTempPath(), "achievementtests-" + Guid.NewGuid().ToString("N"));

		private static bool ResetEngine()
		{
			EngineHost.Reset();
			return true;
		}

		public AchievementTests()
		{
			GameData.CopyFolder(dataPath, text => text.Replace("http://127.0.0.1:5080", server.BaseUrl).Replace("<InAppBilling>false</InAppBilling>", "<InAppBilling>true</InAppBilling>")
				.Replace("<Name>AppConfig/InAppBilling.xml</Name>", "<Name>AppConfig/InAppBilling.xml</Name>\n\t\t<Name>AppConfig/Economy.xml</Name>"));
			File.WriteAllText(Path.Combine(dataPath, "Resources", "__PRECACHED_BUNDLES__", "AppConfig", "Economy.xml"), EconomySection);
			Host.Program.Setup(dataPath, Path.Combine(dataPath, "persistent"), RuntimePlatform.LinuxPlayer, 800, 480);
			// NetworkTestBase read the project settings before the data folder was set: read them from this one.
			ProjectConfig.Load();
			Host.Program.Boot();
			Stopwatch watch = Stopwatch.StartNew();
			while (!(UnityEngine.Object.FindObjectOfType(typeof(SkiEconomy)) is SkiEconomy economy && economy.IsActive()))
			{
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "the application did not start its economy");
				Host.Program.Frame();
				Thread.Sleep(1);
			}
			// The boot loader destroyed the states that stood before it, the probe among them.
			probe = ServiceLocator.Get<NetworkProbeState>();
			GameMessage.GetRootNode().AddChild(probe);
		}

		void IDisposable.Dispose()
		{
			Dispose();
			EngineHost.Reset();
			try
			{
				Directory.Delete(dataPath, true);
			}
			catch (IOException)
			{
			}
		}

		private AchievementManager StartAsPlayer(string nick, string password, out GhostserverProtocol protocol)
		{
			ServiceLocator.Get<ProfileManager>().Login(nick, password);
			AddPlayer(nick, password);
			protocol = Connect(Url, nick, password);
			AchievementManager achievements = ServiceLocator.Get<AchievementManager>();
			if (!achievements.IsActive())
			{
				GameMessage.GetRootNode().AddChild(achievements);
			}
			achievements.OnPlayerChanged();
			return achievements;
		}

		private void RaceForCredit(GhostserverProtocol protocol)
		{
			var newGame = new NewGameRequest(probe, 3, 0);
			Run(protocol, newGame);
			Assert.False(newGame.HasError(), newGame.GetErrorMessage());
			ServiceLocator.Get<RaceSession>().SetProgressAndEndTime(newGame.Balance, newGame.Seconds);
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
			ServiceLocator.Get<RaceSession>().SetProgressAndEndTime(0, 900f);

			achievements.TriggerAchievement(SpeedLimit);

			Assert.Null(achievements.CreateSendCommand());
			RaceForCredit(ana);
			Assert.IsType<SendAchievementsRequest>(achievements.CreateSendCommand());
		}
	}
}
