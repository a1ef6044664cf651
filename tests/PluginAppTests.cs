using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using AndroidPlugins;
using App.Achievements;
using AmbientAudio;
using App.Flow;
using App.Globals;
using App.Screens;
using Configuration;
using GameServerStandIn;
using Geometry;
using LightmapTransfer;
using UnityEngine;
using Xunit;

/// <summary>The plugins' jobs inside the running application, on an Android device, with the game server stand-in on a free loopback port.</summary>
[Collection("Engine")]
public class PluginAppTests : IDisposable
{
	private readonly string data;

	private readonly GameServer server = new GameServer();

	public PluginAppTests()
	{
		server.Start(0);
		data = AndroidDevice.Start(server);
	}

	public void Dispose()
	{
		AndroidDevice.Stop(data);
		server.Stop();
	}

	private static void RunUntil(Func<bool> condition, string what)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(20))
		{
			EngineHost.Frame();
			Thread.Sleep(2);
		}
		Assert.True(condition(), "never reached: " + what + "\n" + string.Join("\n", EngineHost.Exceptions.Select(e => e.GetType().Name + ": " + e.Message + " " + e.StackTrace)));
	}

	/// <summary>Clicks the control where the last frame drew it.</summary>
	private static void Click(Magic.Gui.Unity.Controls.Control control)
	{
		EngineHost.Frame();
		Rect bounds = control.GetLastBounds();
		ScreenTap.At(bounds.center.x, bounds.center.y);
		EngineHost.Frame();
	}

	[Fact]
	public void Denied_licence_opens_the_licence_feedback_screen()
	{
		MagicGame app = new GameObject("MagicGame").AddComponent<MagicGame>();
		EngineHost.Frame();

		PluginTests.StartLicensing();
		EngineHost.Frames(4);

		Assert.Contains(AndroidPlugin.LicenseForwarder.Calls, c => c.StartsWith("CheckLicense("));
		LicenseFeedbackState feedback = ServiceLocator.Get<LicenseFeedbackState>();
		Assert.True(feedback.IsActive());
		Assert.Same(app, feedback.GetParentNode());
		Assert.True(feedback.hasRetry);
	}

	/// <summary>Boots the game to its main menu with a logged-in player known to the server.</summary>
	private App.Achievements.MainMenuScreen StartAtMainMenu()
	{
		lock (server.Sync)
		{
			server.State.Players.Add(new Player { Id = server.State.NextId(), Nick = "skier", Password = "secret1" });
		}
		Host.Program.LoadInitSceneStates();
		new GameObject("MagicGame").AddComponent<MagicGame>();
		LicenseState licence = ServiceLocator.Get<LicenseState>();
		LocationState location = ServiceLocator.Get<LocationState>();
		RunUntil(() => licence.IsActive() || location.IsActive(), "the licence or the location screen");
		// The licence screen shows only where the licence text is loaded.
		if (licence.IsActive())
		{
			RunUntil(() => { if (licence.IsActive()) Click(licence.ButtonOk); return location.IsActive(); }, "the location screen");
		}
		App.Achievements.MainMenuScreen mainMenu = ServiceLocator.Get<App.Achievements.MainMenuScreen>();
		RunUntil(() => { if (location.IsActive()) Click(location.ButtonOk); return mainMenu.IsActive() && !location.IsActive(); }, "the main menu");
		ServiceLocator.Get<ProfileManager>().Login("skier", "secret1");
		return mainMenu;
	}

	[Fact]
	public void Facebook_login_through_the_plugin_connects_the_player_at_the_game_server_then_invites_friends()
	{
		App.Achievements.MainMenuScreen mainMenu = StartAtMainMenu();
		AndroidPlugin.FacebookPlugin.UserId = "100004711";

		Click(mainMenu.ButtonFbConnect);
		FacebookConnectScreen connect = ServiceLocator.Get<FacebookConnectScreen>();
		BonusMessageState confirmation = ServiceLocator.Get<BonusMessageState>();
		RunUntil(() => confirmation.IsActive(), "the Facebook confirmation");
		Assert.Same(mainMenu, connect.GetParentNode());
		Assert.Same(connect, confirmation.GetParentNode());
		Click(confirmation.ButtonAction);
		RunUntil(() => connect.IsLoggedIn(), "the Facebook connection");

		Assert.Equal(new[] { "login()", "getUserInfo()" }, AndroidPlugin.FacebookPlugin.Calls.Where(c => !c.StartsWith("init(")).ToArray());
		lock (server.Sync)
		{
			Player player = server.State.FindPlayer("skier");
			Assert.Equal("100004711", player.FbId);
			Assert.Equal("Sally Skier", Encoding.UTF8.GetString(Convert.FromBase64String(player.FbName)));
		}
		Assert.Equal("100004711", ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.SocialId);
		Assert.Contains(AndroidPlugin.FlurryPlugin.Events, e => e.Name == "gift" && e.Parameters["item"] == "gfc" && e.Parameters["coins"] == "20");

		// The success notice closes on a tap; the main menu then invites the friends.
		Click(ServiceLocator.Get<OnlinePanel>().Text);
		RunUntil(() => AndroidPlugin.FacebookPlugin.Invites.Count == 1, "the invitation");
		Assert.StartsWith("{\"message\":", AndroidPlugin.FacebookPlugin.Invites[0]);
	}

	[Fact]
	public void Facebook_connect_cancelled_at_the_confirmation_signs_in_nobody()
	{
		App.Achievements.MainMenuScreen mainMenu = StartAtMainMenu();

		Click(mainMenu.ButtonFbConnect);
		BonusMessageState confirmation = ServiceLocator.Get<BonusMessageState>();
		RunUntil(() => confirmation.IsActive(), "the Facebook confirmation");
		Click(confirmation.ButtonCancel);

		Assert.False(ServiceLocator.Get<FacebookConnectScreen>().IsActive());
		Assert.True(mainMenu.IsActive());
		Assert.DoesNotContain("login()", AndroidPlugin.FacebookPlugin.Calls);
		Assert.True(string.IsNullOrEmpty(ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.SocialId));
	}

	[Fact]
	public void Facebook_post_of_the_init_scene_asks_with_its_gift_message_and_posts_the_race_text()
	{
		App.Achievements.MainMenuScreen mainMenu = StartAtMainMenu();
		FacebookPostState post = ServiceLocator.Get<FacebookPostState>();
		Assert.IsType<FbGiftState>(post);
		post.pendingMessage = "New best time on Wengen!";
		post.messageTemplate = "%name% skied Wengen in 2:31.40";

		mainMenu.PushState<FacebookPostState>();
		BonusMessageState ask = ServiceLocator.Get<BonusMessageState>();
		RunUntil(() => ask.IsActive(), "the post confirmation");
		Assert.Equal("gfp", ask.bonusType);
		Click(ask.ButtonAction);
		RunUntil(() => !post.IsActive(), "the post");

		Assert.True(post.IsLoggedIn());
		Assert.Contains("\"message\":\"Sally Skier skied Wengen in 2:31.40\"", Assert.Single(AndroidPlugin.FacebookPlugin.Posts));
	}

	[Fact]
	public void Play_asks_for_the_banner_and_the_finish_screens_ad_image_shows_the_ad_slot_of_the_hud_scene()
	{
		Host.Program.LoadInitSceneStates();
		MagicGame app = new GameObject("MagicGame").AddComponent<MagicGame>();
		RunUntil(() => ServiceLocator.Get<ModeMenu>().IsActive(), "the mode menu");
		app.GoToModePlay();
		RunUntil(() => ServiceLocator.Get<AdMobPluginManager>().ScreenHeight > 0, "the banner");
		Assert.Contains("Init(a1500000000000f, false)", AndroidPlugin.AdMobPlugin.Calls);
		Assert.Contains("RequestNewAd()", AndroidPlugin.AdMobPlugin.Calls);

		Host.SceneTable.Load("Hud");
		ServiceLocator.Get<Geometry.AdSlotRegistry>().CollectSlots();
		Magic.Gui.Unity.Controls.Control finish = Magic.Gui.Unity.Reader.GuiReader.LoadGui(ServiceLocator.Get<RaceFinishedState>(), "StateGameRaceFinished");
		AdImage ad = finish.GetControlById<AdImage>("AdImageFinish");
		Assert.Same(GameObject.Find("AdSlot").GetComponent<AdSlotGui>(), ad.AdSlotGui);
		Assert.NotNull(ad.AdSlotGui.AdGroup);
	}

	[Theory]
	[InlineData("Yes", "market://details?id=com.example.skichallenge&referrer=Android")]
	[InlineData("No", "mailto:feedback@skichallenge.example.com?subject=Ski%20Challenge%20feedback&body=Your%20feedback")]
	[InlineData("Cancel", null)]
	public void Rate_prompt_answer_opens_the_store_or_a_feedback_mail_and_the_prompt_never_comes_again(string answer, string url)
	{
		App.Globals.Localization.Unserialize();
		StartAtMainMenu();
		RateAppState prompt = AppRestarter.GetInstance().PushState<RateAppState>();
		Click(answer == "Yes" ? prompt.ButtonYes : answer == "No" ? prompt.ButtonNo : prompt.ButtonCancel);

		Assert.False(prompt.IsActive());
		Assert.Equal(url == null ? 0 : 1, EngineHost.OpenedUrls.Count);
		Assert.StartsWith(url ?? string.Empty, EngineHost.OpenedUrls.FirstOrDefault() ?? string.Empty);
		Assert.False(((XmlGameUserConfig)ServiceLocator.Get<UserConfigSection>().GetConfig()).RateDialog.Enabled);
	}

	[Fact]
	public void Rate_prompt_after_three_best_times_opens_on_play_and_later_postpones_it()
	{
		StartAtMainMenu();
		MagicGame app = (MagicGame)AppRestarter.GetInstance();
		RateDialogController rate = ServiceLocator.Get<RateDialogController>();
		for (int race = 0; race < 3; race++)
		{
			rate.OnBestTimeRecorded();
		}

		app.GoToModePlay();
		RateAppState prompt = ServiceLocator.Get<RateAppState>();
		RunUntil(() => prompt.IsActive() && prompt.ButtonLater != null, "the rate prompt");
		Click(prompt.ButtonLater);

		Assert.False(prompt.IsActive());
		Assert.Equal(1, ((XmlGameUserConfig)ServiceLocator.Get<UserConfigSection>().GetConfig()).RateDialog.Later);
		Assert.False(rate.ShouldShowRateDialog());
		Assert.Empty(EngineHost.OpenedUrls);
	}

	[Fact]
	public void Push_registration_at_start_reaches_the_game_server_and_a_received_message_shows()
	{
		Host.Program.LoadInitSceneStates();
		new GameObject("MagicGame").AddComponent<MagicGame>();
		RunUntil(() => { lock (server.Sync) { return server.State.Devices.Count > 0; } }, "the device registration");

		Assert.Equal(new[] { "480516273948" }, AndroidPlugin.PushMessagePlugin.Registrations);
		lock (server.Sync)
		{
			Assert.Equal("GCM:" + AndroidPlugin.PushMessagePlugin.Token, server.State.Devices[App.Globals.Global.InstallationId]);
		}
		Assert.Equal(AndroidPlugin.PushMessagePlugin.Token, ServiceLocator.Get<UserConfigSection>().GetConfig().PushMessageToken);

		AndroidPlugin.PushMessagePlugin.Receive("Race day", "Wengen opens today");
		NotificationPopup popup = ServiceLocator.Get<NotificationPopup>();
		RunUntil(() => popup.IsActive() && popup.LabelTitle != null, "the push message");
		Assert.Equal("Race day", popup.LabelTitle.GetText());
		Assert.Equal("Wengen opens today", popup.TextDesc.GetText());
	}
}

[Collection("Network")]
public class FacebookAuthorizeTests : Tests.NetworkTestBase
{
	[Fact]
	public void Authorize_answers_the_players_facebook_link_where_the_login_screen_reads_it()
	{
		lock (server.Sync)
		{
			server.State.Players.Add(new Player { Id = server.State.NextId(), Nick = "sally", Password = "pass1", FbId = "100004711", FbName = Convert.ToBase64String(Encoding.UTF8.GetBytes("Sally Skier")) });
		}
		Circuits.GhostserverProtocol protocol = Connect(Url, "sally", "pass1");

		Assert.Equal("100004711", protocol.Credit);
		Assert.Equal(2, protocol.Version);
		Assert.Equal("Sally Skier", protocol.Edition);
	}
}
