using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AmbientAudio;
using App.Achievements;
using App.Controls;
using App.Replay;
using App.Flow;
using App.Globals;
using App.Registration;
using App.Requests;
using Circuits;
using Client.Network;
using Configuration;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
using Image = Magic.Gui.Unity.Controls.Image;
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
			GameData.CopyFolder(dataPath, text => text.Replace("http://127.0.0.1:5080", server.BaseUrl));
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

		private static string OpenAchievementsScreen()
		{
			AchievementsScreen screen = ServiceLocator.Get<AchievementsScreen>();
			AppRestarter.GetInstance().PushState<AchievementsScreen>();
			Stopwatch watch = Stopwatch.StartNew();
			while (screen.GetScreenState() == null || !EngineHost.ScreenText().Contains("Kitzbühel"))
			{
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "the achievements screen did not show: " + EngineHost.ScreenText());
				Host.Program.Frame();
				Thread.Sleep(1);
			}
			string text = EngineHost.ScreenText();
			// The fourth image of the first page: the achievement SpeedLimit (after the track and two others).
			Vector2 image = screen.CanvasSwipeContent.GetControlById<Canvas>("Content0").GetAllControlsByType<Image>().ElementAt(3).GetCenter();
			ScreenTap.At(image.x, image.y);
			Host.Program.Frame();
			text += EngineHost.ScreenText();
			screen.NextState();
			return text;
		}

		[Fact]
		public void The_achievements_screen_shows_the_track_and_the_achievements_logged_out_and_an_earned_one_logged_in()
		{
			// The licence and the location screens, accepted (not the OK of the boot's country check while it waits for its answer).
			foreach (ServiceLocator state in new ServiceLocator[] { ServiceLocator.Get<LicenseState>(), ServiceLocator.Get<LocationState>() })
			{
				Stopwatch watch = Stopwatch.StartNew();
				while (!state.IsActive() || !ScreenTap.Text("OK"))
				{
					Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "no OK: " + EngineHost.ScreenText());
					Host.Program.Frame();
					Thread.Sleep(1);
				}
				Host.Program.Frames(10);
			}
			Assert.Contains("Take part in a tournament on Kitzbühel.", OpenAchievementsScreen());

			GhostserverProtocol ana;
			AchievementManager achievements = StartAsPlayer("ana", "a", out ana);
			achievements.TriggerAchievement(SpeedLimit);
			string loggedIn = OpenAchievementsScreen();

			Assert.Contains("Slow and steady", loggedIn);
			Assert.Contains("Stay on the track for more than nine minutes.", loggedIn);
		}

		[Fact]
		public void A_run_that_leaves_the_slope_before_its_first_gate_earns_NoJumps_with_its_popups_and_the_server_keeps_it()
		{
			const int NoJumps = 50;
			GhostserverProtocol ana;
			AchievementManager achievements = StartAsPlayer("ana", "a", out ana);
			RaceForCredit(ana);
			Stopwatch watch = Stopwatch.StartNew();
			// Until the menu's level replaced the Init scene (a level load takes the race's scene objects with it).
			while (!ServiceLocator.Get<SkiEconomy>().IsEnabled() || Host.Program.InitScenes.Contains(Application.loadedLevelName))
			{
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "the economy was not enabled or the menu not loaded");
				Host.Program.Frame();
				Thread.Sleep(1);
			}
			int coins = ServiceLocator.Get<App.Commands.InAppManager>().GetInventory().GetConsumables().GetAmount(SkiEconomy.CoinsKey);
			// The race as RaceTrackController.SpawnSkier sets it up: a qualifying run on the plain track, watched by the checker.
			PlainRace.LoadScenes();
			SkierPhysicsManager world = PlainRace.CreateWorld(Magic.Game.Common.User.GameMode.DEFAULT);
			RaceTrackController track = ServiceLocator.Get<RaceTrackController>();
			BindingFlags inherited = BindingFlags.NonPublic | BindingFlags.Instance;
			typeof(RaceTrackController).GetMethod("SetWorld", inherited).Invoke(track, new object[] { world });
			typeof(RaceTrackController).GetMethod("SetRaceType", inherited).Invoke(track, new object[] { Magic.Game.Common.User.RaceType.QUALIFYING });
			Assert.Equal(0, world.AddSkier(PlainRace.Recording(2f, 1f), false));
			AchievementChecker checker = ServiceLocator.Get<AchievementChecker>();
			checker.SetRun(world.Skiers[0]);
			GameMessage.GetRootNode().AddChild(checker);
			world.StartAllSkiers();
			while (world.SimulationTime < 30f && world.CameraTargetSkier.GetStatus() != SkierBase.SkierStatus.CRASHING)
			{
				EngineHost.Frame();
				world.Update();
			}
			Host.Program.Frames(3);

			Assert.True(ServiceLocator.Get<OfflineProfileService>().GetPlayerProfile().Achievements.HasTriggeredAchievement(NoJumps));
			Assert.Contains("Achievement: Feet on the ground", EngineHost.ScreenText());
			Assert.Equal(coins + 25, ServiceLocator.Get<App.Commands.InAppManager>().GetInventory().GetConsumables().GetAmount(SkiEconomy.CoinsKey));
			ClientCommand send = achievements.CreateSendCommand();
			Run(ana, send);
			var fetch = new GetAchievementsCommand("ana");
			Run(ana, fetch);
			Assert.Contains(fetch.ResultEntries, r => r.id == NoJumps);
		}

		[Fact]
		public void A_login_after_a_qualification_shows_the_attended_track_achievement_the_server_lists()
		{
			GhostserverProtocol ana;
			AchievementManager achievements = StartAsPlayer("ana", "a", out ana);
			Run(ana, new NewGameRequest(probe, 1, 0));
			Run(ana, new SendGameRequest(probe, new SendGameRequest.GameResultData { Credit = 1, Time = 30000, Data = "run" }));
			var fetch = new GetAchievementsCommand("ana");
			Run(ana, fetch);

			achievements.OnCommandCompleted(Answered(fetch));
			Host.Program.Frames(3);

			Assert.Equal(NotificationPopup.AttendedTournamentId, Assert.Single(fetch.TrackEntries).id);
			Assert.Contains("Achievement: Kitzbühel: attended", EngineHost.ScreenText());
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

		[Fact]
		public void An_achievement_earned_in_two_races_counts_twice_on_the_server()
		{
			GhostserverProtocol ana;
			AchievementManager achievements = StartAsPlayer("ana", "a", out ana);
			for (int race = 0; race < 2; race++)
			{
				RaceForCredit(ana);
				achievements.TriggerAchievement(SpeedLimit);
				ClientCommand send = achievements.CreateSendCommand();
				Run(ana, send);
				achievements.OnCommandCompleted(Answered(send));
			}
			var fetch = new GetAchievementsCommand("ana");
			Run(ana, fetch);
			Assert.Equal(2, Assert.Single(fetch.ResultEntries, r => r.id == SpeedLimit).appId);
		}
	}
}
