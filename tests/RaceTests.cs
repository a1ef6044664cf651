using System.IO;
using System.Threading;
using AmbientAudio;
using App.Controls;
using App.Flow;
using App.Globals;
using App.Replay;
using App.Screens;
using Configuration;
using LightmapTransfer;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class RaceTests
{
	private const string DisqualifiedLayout =
		"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
		"<mx:Application xmlns:fx=\"http://ns.adobe.com/mxml/2009\" xmlns:mx=\"library://ns.adobe.com/flex/mx\">\n" +
		"\t<mx:Canvas id=\"CanvasContent\" left=\"0\" top=\"0\" width=\"800\" height=\"400\">\n" +
		"\t\t<mx:Text id=\"TextReason\" left=\"100\" top=\"100\" width=\"600\" height=\"40\"/>\n" +
		"\t\t<mx:Button id=\"ButtonRestart\" left=\"100\" top=\"200\" width=\"150\" height=\"40\"/>\n" +
		"\t\t<mx:Button id=\"ButtonReplay\" left=\"300\" top=\"200\" width=\"150\" height=\"40\"/>\n" +
		"\t</mx:Canvas>\n" +
		"\t<mx:Canvas id=\"CanvasMenuBar\" left=\"0\" bottom=\"0\" width=\"800\" height=\"60\">\n" +
		"\t\t<mx:Button id=\"ButtonBack\" left=\"10\" top=\"10\" width=\"120\" height=\"40\"/>\n" +
		"\t\t<mx:Button id=\"ButtonSettings\" right=\"10\" top=\"10\" width=\"120\" height=\"40\"/>\n" +
		"\t</mx:Canvas>\n" +
		"</mx:Application>\n";

	/// <summary>
	/// The game's data with the disqualification screen's layout, a player logged in, and the race session of the
	/// edition (the object the race scene holds) at real time speed.
	/// </summary>
	private static App.Screens.RaceSession StartRace()
	{
		string data = GameData.Start();
		File.WriteAllText(Path.Combine(data, "Resources", "Gui", "StateGameRaceDisqualified.xml"), DisqualifiedLayout);
		ServiceLocator.Get<ProfileManager>().Login("skier", "secret1");
		App.Screens.RaceSession race = new GameObject("Game").AddComponent<App.Screens.RaceSession>();
		race.SetTimeScale(1f);
		return race;
	}

	/// <summary>
	/// The gameplay state, running below the root as the start menu leaves it.
	/// </summary>
	private static RaceReporter StartGameplay()
	{
		RaceReporter reporter = ServiceLocator.Get<RaceReporter>();
		GameMessage.GetRootNode().AddChild(reporter);
		EngineHost.Frame();
		return reporter;
	}

	[Fact]
	public void TheSchemeChosenInTheProfileIsTheOneTheRaceSteersWith()
	{
		App.Screens.RaceSession race = StartRace();
		ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Controls["CurrentScheme"] = "Digital";

		ControlSchemeInput input = Assert.IsType<ControlSchemeInput>(race.CreateCameraRig());
		PedalControl scheme = input.ResetSent();

		Assert.IsType<SideButtonsControl>(scheme);
		Assert.Equal("Digital", scheme.Name);
		EngineHost.Key(KeyCode.LeftArrow);
		EngineHost.Frame();
		scheme.Update();
		Assert.Equal(-1f, scheme.GetKeyboardSteer());
	}

	[Fact]
	public void AMissedFlagDisqualifiesAQualifyingRunButNotARowdyOne()
	{
		StartRace();
		RaceReporter reporter = StartGameplay();

		RaceRules rowdy = RaceRules.Create(GameMode.MINIMODE_ROWDY, RaceType.QUALIFYING);
		rowdy.ReportFlagMissed(null);
		Assert.True(reporter.IsActive());
		Assert.False(ServiceLocator.Get<DisqualifiedScreen>().IsActive());
		Assert.False(new RowdyMode().CheckSkiCrash());

		RaceRules.Create(GameMode.DEFAULT, RaceType.QUALIFYING).ReportFlagMissed(null);
		DisqualifiedScreen screen = ServiceLocator.Get<DisqualifiedScreen>();
		Assert.True(screen.IsActive());
		Assert.False(reporter.IsActive());
		Assert.Equal(DisqualifiedScreen.DisqualifiedReason.REASON_FLAGMISSED, screen.Reason);
		Assert.EndsWith(".FlagMissed", ((TextControl)screen.TextReason).GetChildren());
	}

	[Fact]
	public void ARunWhoseTimeRunsOutShowsTheTimeoutOnTheDisqualificationScreen()
	{
		StartRace();
		RaceReporter reporter = StartGameplay();

		reporter.SetTimeLimit(Global.ElapsedTime + 0.05f);
		EngineHost.Frame();
		Assert.True(reporter.IsActive());
		Thread.Sleep(100);
		EngineHost.Frame();

		DisqualifiedScreen screen = ServiceLocator.Get<DisqualifiedScreen>();
		Assert.True(screen.IsActive());
		Assert.Equal(DisqualifiedScreen.DisqualifiedReason.REASON_TIMEOUT, screen.Reason);
		Assert.EndsWith(".Timeout", ((TextControl)screen.TextReason).GetChildren());
	}
}
