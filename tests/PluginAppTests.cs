using System;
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
}
