using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using AmbientAudio;
using AndroidPlugins;
using App.Flow;
using App.Globals;
using Configuration;
using GameServerStandIn;
using LightmapTransfer;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts the engine stand-in as an Android device on a copy of data/, with the Java plugin stand-ins registered,
/// and loads the project and application configuration as the game does.
/// </summary>
internal static class AndroidDevice
{
	/// <summary>With a server, the copy's server list points at its port.</summary>
	public static string Start(GameServer server = null)
	{
		string copy = Path.Combine(Path.GetTempPath(), "android-" + Guid.NewGuid().ToString("N"));
		GameData.CopyFolder(copy, server == null ? null : text => text.Replace("http://127.0.0.1:5080", server.BaseUrl));
		EngineHost.Reset();
		EngineHost.Setup(copy, Path.Combine(copy, "persistent"), RuntimePlatform.Android, 800, 480);
		ServiceLocator.TrackingListener = null;
		AndroidPlugin.Register();
		ProjectConfig.Load();
		Global.InitCachedSettings();
		ServiceLocator.Get<AssetStreaming.AppConfig>().Load();
		// The Init scene's bundle manager runs from the start, as Host.Program.LoadInitScene makes it.
		ServiceLocator.Get<AssetStreaming.AssetBundleManager>().enabled = true;
		return copy;
	}

	public static void Stop(string copy)
	{
		EngineHost.Reset();
		ServiceLocator.TrackingListener = null;
		Directory.Delete(copy, true);
	}
}

/// <summary>Hears the broadcasts, as the application does.</summary>
public class LicenceListener : ServiceLocator
{
	public readonly List<object> Heard = new List<object>();

	public override void HandleEvent(object message, ref bool handled)
	{
		base.HandleEvent(message, ref handled);
		Heard.Add(message);
	}
}

[Collection("Engine")]
public class PluginTests : IDisposable
{
	private readonly string data;

	public PluginTests()
	{
		data = AndroidDevice.Start();
	}

	public void Dispose()
	{
		AndroidDevice.Stop(data);
	}

	/// <summary>A public key in the form the licence check reads (X.509 SubjectPublicKeyInfo of a 2048-bit RSA key).</summary>
	internal static string NewPublicKey()
	{
		using (RSA rsa = RSA.Create(2048))
		{
			return Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo());
		}
	}

	internal static LicensePluginManager StartLicensing()
	{
		LicensePluginManager licence = ServiceLocator.Get<LicensePluginManager>();
		GameMessage.GetRootNode().AddChild(licence);
		licence.StartLicensing("com.example.ski", SystemInfo.deviceUniqueIdentifier, NewPublicKey());
		return licence;
	}

	[Fact]
	public void Licensed_answer_whose_signature_does_not_verify_is_refused()
	{
		LicenceListener listener = ServiceLocator.Get<LicenceListener>();
		GameMessage.GetRootNode().AddChild(listener);
		LicensePluginManager licence = StartLicensing();
		EngineHost.Frames(4);
		listener.Heard.Clear();

		licence.CheckLicense(false);
		string check = AndroidPlugin.LicenseForwarder.Calls.Last(c => c.StartsWith("CheckLicense("));
		string nonce = check.Substring("CheckLicense(".Length).TrimEnd(')');
		string signedData = "0|" + nonce + "|com.example.ski|" + AndroidPlugin.LicenseForwarder.VersionCode + "|user|0";
		string forgedSignature = Convert.ToBase64String(Enumerable.Repeat((byte)0x5a, 256).ToArray());
		licence.gameObject.SendMessage("Callback", "data;0;" + signedData + ";" + forgedSignature);

		Assert.Empty(listener.Heard.OfType<LicensePluginManager.LicenseGrant>());
		Assert.Single(listener.Heard.OfType<LicensePluginManager.LicenseDenial>());
	}

	[Fact]
	public void Rate_dialog_asks_after_three_best_times_and_not_again_once_rated()
	{
		RateDialogController rate = ServiceLocator.Get<RateDialogController>();
		GameMessage.GetRootNode().AddChild(rate);

		rate.OnBestTimeRecorded();
		rate.OnBestTimeRecorded();
		Assert.False(rate.ShouldShowRateDialog());
		rate.OnBestTimeRecorded();
		Assert.True(rate.ShouldShowRateDialog());

		rate.DisableRateDialog();
		rate.OnBestTimeRecorded();
		Assert.False(rate.ShouldShowRateDialog());
	}

	[Fact]
	public void Rate_dialog_asked_later_waits_for_twice_the_app_starts()
	{
		RateDialogController rate = ServiceLocator.Get<RateDialogController>();
		GameMessage.GetRootNode().AddChild(rate);
		rate.OnLaterSelected();

		for (int start = 1; start < 14; start++)
		{
			GameMessage.GetRootNode().RemoveChild(rate);
			GameMessage.GetRootNode().AddChild(rate);
			for (int race = 0; race < 3; race++)
			{
				rate.OnBestTimeRecorded();
			}
			Assert.False(rate.ShouldShowRateDialog(), "asked at app start " + start);
		}
		GameMessage.GetRootNode().RemoveChild(rate);
		GameMessage.GetRootNode().AddChild(rate);
		Assert.True(rate.ShouldShowRateDialog());
	}

	[Fact]
	public void Shipped_ids_start_the_tracking_sessions_and_an_event_reaches_flurry_with_its_parameters()
	{
		Host.Program.LoadInitSceneStates();
		new GameObject("MagicGame").AddComponent<App.Screens.MagicGame>();
		EngineHost.Frames(3);

		Assert.Equal("SKIC8F2K7Q4X9M3N5P6R", AndroidPlugin.FlurryPlugin.ApiKey);
		Assert.Equal("5e1f0c3a9b7d4e2f8a6c1b0d3e5f7a9c", AndroidPlugin.HasOffersPlugin.Key);
		ServiceLocator.TrackEvent("loadtrack", new Dictionary<string, string> { { "track", "7" }, { "weather", "snow" } });

		FlurryPlugin.TrackedEvent tracked = AndroidPlugin.FlurryPlugin.Events.Last();
		Assert.Equal("loadtrack", tracked.Name);
		Assert.Equal("7", tracked.Parameters["track"]);
		Assert.Equal("snow", tracked.Parameters["weather"]);
	}

	[Fact]
	public void Tracking_events_before_the_session_starts_are_not_sent()
	{
		GameMessage.GetRootNode().AddChild(ServiceLocator.Get<FlurryPluginManager>());

		ServiceLocator.TrackEvent("menu", null);

		Assert.Empty(AndroidPlugin.FlurryPlugin.Events);
	}
}
