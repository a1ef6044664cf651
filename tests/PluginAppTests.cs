using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using AndroidPlugins;
using App.Achievements;
using App.Flow;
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
		EngineHost.Click(bounds.center.x, bounds.center.y);
		EngineHost.Frames(3);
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

	[Fact]
	public void Facebook_login_through_the_plugin_connects_the_player_with_facebookconnect_at_the_game_server()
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
			Click(licence.ButtonOk);
			RunUntil(() => location.IsActive(), "the location screen");
		}
		Click(location.ButtonOk);
		App.Achievements.MainMenuScreen mainMenu = ServiceLocator.Get<App.Achievements.MainMenuScreen>();
		RunUntil(() => mainMenu.IsActive() && !location.IsActive(), "the main menu");
		ServiceLocator.Get<ProfileManager>().Login("skier", "secret1");
		AndroidPlugin.FacebookPlugin.UserId = "100004711";
		AndroidPlugin.FacebookPlugin.UserName = "Sally Skier";

		Click(mainMenu.ButtonFbConnect);
		FacebookConnectScreen connect = ServiceLocator.Get<FacebookConnectScreen>();
		OnlinePanel panel = ServiceLocator.Get<OnlinePanel>();
		RunUntil(() => panel.IsActive(), "the Facebook confirmation");
		Assert.Same(mainMenu, connect.GetParentNode());
		Assert.Same(connect, panel.GetParentNode());
		Click(panel.ButtonOk);
		RunUntil(() => connect.IsLoggedIn(), "the Facebook connection");

		Assert.Equal(new[] { "login()", "getUserInfo()" }, AndroidPlugin.FacebookPlugin.Calls.Where(c => !c.StartsWith("init(")).ToArray());
		lock (server.Sync)
		{
			Player player = server.State.FindPlayer("skier");
			Assert.Equal("100004711", player.FbId);
			Assert.Equal("Sally Skier", Encoding.UTF8.GetString(Convert.FromBase64String(player.FbName)));
		}
		Assert.Equal("100004711", ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.SocialId);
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
		Assert.Equal("Race day", popup.LabelTitle.GetChildren());
		Assert.Equal("Wengen opens today", popup.TextDesc.GetChildren());
	}
}
