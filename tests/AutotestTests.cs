using System;
using System.IO;
using System.Linq;
using App.Globals;
using Client.Network;
using HasOffers;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Xunit;

/// <summary>The application of the autotest tests: registers the catalog of the test at start, as MagicGame registers the game's.</summary>
public class AutotestApp : AppRestarter
{
	public static ScreenButtonProvider Catalog;

	public override void InitializeServices()
	{
		base.InitializeServices();
		GameLauncher.Register(Catalog, new ButtonContext());
	}
}

/// <summary>A test-only screen whose button opens AutotestResult; the handler is set once the screen is up, as the game's screens do.</summary>
public class AutotestMenu : ServiceLocator
{
	public Button ButtonNext;

	public int Clicks;

	public override void OnEnter()
	{
		base.OnEnter();
		SetScreenState(GuiReader.LoadGui(this, "StateAutotest", null));
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		ButtonNext.OnClick = button =>
		{
			Clicks++;
			PushState<AutotestResult>();
		};
	}
}

public class AutotestResult : ServiceLocator
{
}

public class AutotestNeverOpened : ServiceLocator
{
}

/// <summary>A catalog of the checks a test gives.</summary>
public class AutotestCatalog : ScreenButtonProvider
{
	private readonly TimedCheck[] checks;

	public AutotestCatalog(params TimedCheck[] checks)
	{
		this.checks = checks;
	}

	public override TimedCheck[] CreateButtons(ButtonContext context)
	{
		return checks;
	}
}

/// <summary>
/// The game's UI autotest (GameLauncher running a ScreenButtonProvider's timed checks), switched on by the TestMode
/// runtime flag, run by the stand-in's frame loop over test-only states.
/// </summary>
[Collection("Engine")]
public class AutotestTests : IDisposable
{
	private const string Layout =
		"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
		"<mx:Application xmlns:fx=\"http://ns.adobe.com/mxml/2009\" xmlns:mx=\"library://ns.adobe.com/flex/mx\">\n" +
		"\t<mx:Button id=\"ButtonNext\" left=\"300\" top=\"200\" width=\"120\" height=\"40\"/>\n" +
		"</mx:Application>\n";

	private readonly string dataPath;

	public AutotestTests()
	{
		dataPath = Path.Combine(Path.GetTempPath(), "AutotestTests-" + Guid.NewGuid().ToString("N"));
		string gui = Path.Combine(dataPath, "Resources", "Gui");
		Directory.CreateDirectory(gui);
		File.WriteAllText(Path.Combine(gui, "StateAutotest.xml"), Layout);
		EngineHost.Setup(dataPath, Path.Combine(dataPath, "persistent"), RuntimePlatform.LinuxPlayer, 800, 600);
		EngineHost.Reset();
		Global.InitCachedSettings();
		ConsoleLog.Clear();
	}

	public void Dispose()
	{
		EngineHost.Reset();
		Global.logFilter = null;
		Directory.Delete(dataPath, true);
	}

	private static AutotestApp Start(bool testMode, params TimedCheck[] checks)
	{
		Global.CachedSettings.SetRuntimeFlags(testMode ? new[] { AdConfig.TestMode } : new AdConfig[0], true);
		AutotestApp.Catalog = new AutotestCatalog(checks);
		AutotestApp app = new GameObject("AutotestApp").AddComponent<AutotestApp>();
		EngineHost.Frames(2);
		return app;
	}

	[Fact]
	public void AButtonTriggerPressesItsButtonOnceTheStateIsOpenAndTheNextCheckRuns()
	{
		bool actionRan = false;
		AutotestApp app = Start(true,
			new LoadingTimeEntry(typeof(AutotestMenu), "SC.TEST.", "menu loading time", 20f),
			new ButtonTrigger(typeof(AutotestMenu), "ButtonNext", "next", 20f),
			new ActionTrigger(typeof(AutotestResult), () => actionRan = true, "result", 20f));

		AutotestMenu menu = app.PushState<AutotestMenu>();
		menu.NextState();
		EngineHost.Frames(10);
		Assert.Equal(0, menu.Clicks);
		Assert.Equal(0, GameLauncher.Report.Step);

		app.PushState<AutotestMenu>();
		EngineHost.Frames(6);

		Assert.Equal(1, menu.Clicks);
		Assert.True(ServiceLocator.Get<AutotestResult>().IsActive());
		Assert.True(actionRan);
		StepState report = GameLauncher.Report;
		Assert.True(report.IsFinished);
		Assert.Null(report.FailedCheck);
		Assert.Equal(3, report.Step);
		Assert.Contains(report.Lines, line => line.StartsWith("##teamcity[buildStatisticValue key='SC.TEST.LoadingTime' value='"));
		Assert.Contains("Autotest passed all 3 checks", ConsoleLog.GetText(false));
	}

	[Fact]
	public void ACheckWhoseStateNeverOpensFailsAfterItsTimeoutAndTheReportNamesIt()
	{
		bool actionRan = false;
		AutotestApp app = Start(true,
			new ButtonTrigger(typeof(AutotestNeverOpened), "ButtonNext", string.Empty, 2f),
			new ActionTrigger(typeof(AutotestMenu), () => actionRan = true, string.Empty, 20f));
		app.PushState<AutotestMenu>();

		EngineHost.Frames(45);
		Assert.False(GameLauncher.Report.IsFinished);

		EngineHost.Frames(30);
		StepState report = GameLauncher.Report;
		Assert.True(report.IsFinished);
		Assert.IsType<ButtonTrigger>(report.FailedCheck);
		Assert.Equal(0, report.Step);
		Assert.False(actionRan);
		string log = ConsoleLog.GetText(false);
		Assert.Contains("Autotest failed at step 1/2: ButtonTrigger (id=ButtonNext, state=AutotestNeverOpened)", log);
		Assert.Contains("state 'AutotestNeverOpened' not active", log);
	}

	[Fact]
	public void WithoutTheTestModeFlagTheAutotestDoesNotRun()
	{
		AutotestApp app = Start(false, new ButtonTrigger(typeof(AutotestMenu), "ButtonNext", string.Empty, 20f));
		AutotestMenu menu = app.PushState<AutotestMenu>();
		EngineHost.Frames(10);

		Assert.Equal(0, menu.Clicks);
		Assert.Null(GameLauncher.Report);
	}
}
