using System;
using AmbientAudio;
using AndroidPlugins;
using App.Flow;
using App.Screens;
using Configuration;
using LightmapTransfer;
using UnityEngine;
using Xunit;

/// <summary>The plugins' jobs inside the running application, on an Android device.</summary>
[Collection("Engine")]
public class PluginAppTests : IDisposable
{
	private readonly string data;

	public PluginAppTests()
	{
		data = AndroidDevice.Start();
	}

	public void Dispose()
	{
		AndroidDevice.Stop(data);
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
}
