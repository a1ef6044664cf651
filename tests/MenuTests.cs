using System;
using System.IO;
using System.Linq;
using App.Achievements;
using App.Controls;
using App.Flow;
using App.Globals;
using App.Registration;
using Client.Network;
using Configuration;
using LightmapTransfer;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Xunit;

/// <summary>
/// The menu screens as a player reaches them from the start program: the main menu, the mode selection, the options
/// across a restart, the location picker, help, credits, exit and the console.
/// </summary>
public partial class AppTests
{
	private static void ClickControl(Control control)
	{
		Host.Program.Frame();
		Rect bounds = control.GetLastBounds();
		EngineHost.Click(bounds.center.x, bounds.center.y);
		Host.Program.Frames(6);
	}

	[Fact]
	public void TheMainMenuShowsTheCanvasesOfTheLoggedOutAndLoggedInPlayerAndHidesItsContentUnderASubScreen()
	{
		StartGame();
		AcceptLicenceAndLocation();
		App.Achievements.MainMenuScreen menu = ServiceLocator.Get<App.Achievements.MainMenuScreen>();
		Assert.True(menu.CanvasLoggedOut.isVisible);
		Assert.False(menu.CanvasLoggedIn.isVisible);

		Click("Options");
		Assert.False(menu.CanvasContent.isVisible);
		Assert.Null(EngineHost.FindDrawn("Play"));
		Click("Back");
		Assert.True(menu.CanvasContent.isVisible);

		lock (server.Sync)
		{
			server.State.Players.Add(new GameServerStandIn.Player { Id = server.State.NextId(), Nick = "skier", Password = "secret1" });
		}
		ServiceLocator.Get<ProfileManager>().Login("skier", "secret1");
		Host.Program.Frames(2);
		Assert.True(menu.CanvasLoggedIn.isVisible);
		Assert.False(menu.CanvasLoggedOut.isVisible);
		Assert.Equal("skier", menu.LabelUsername.GetChildren());
	}

	[Fact]
	public void EachModeOfTheModeSelectionSavesItsGameModeAndLeadsToItsOwnTrackList()
	{
		TrackSelectionProbe tracks = null;
		StartGame(() => tracks = new GameObject("TrackSelection").AddComponent<TrackSelectionProbe>());
		try
		{
			AcceptLicenceAndLocation();
			if (Global.CachedSettings.GsRuntimeFlags == null)
			{
				Global.CachedSettings.GsRuntimeFlags = new bool[Enum.GetValues(typeof(AdConfig)).Length];
			}
			Global.CachedSettings.GsRuntimeFlags[(int)AdConfig.TestMode] = true;
			XmlTrackActivatorContainer.UseLocalXml = true;
			XmlGameUserConfig config = (XmlGameUserConfig)ServiceLocator.Get<UserConfigSection>().GetConfig();
			ModeSelectionScreen modes = ServiceLocator.Get<ModeSelectionScreen>();
			Func<ModeSelectionScreen.ModeChoice, RadioButton, string> openTracks = (choice, radio) =>
			{
				RunUntil(() => modes.IsActive(), "the mode selection", 60);
				ClickControl(radio);
				Assert.Equal(Localization.Get("StateMenuModeSelection.TextInfo." + choice), modes.TextInfo.GetChildren());
				Click("Tracks");
				RunUntil(() => tracks.IsActive(), "the track selection", 120);
				Host.Program.Frames(2);
				RunUntil(() => tracks.Loaded, "the track list", 120);
				return string.Join(",", tracks.Tracks.Select(track => track.TrackName + (track.ImageLocked.isVisible ? " locked" : " open " + track.TournamentActivator.Id)));
			};

			Click("Play");
			Assert.Equal(Localization.Get("StateMenuModeSelection.TextInfo.Default"), modes.TextInfo.GetChildren());
			Assert.Equal("Kitzbuehel open 3,Wengen locked", openTracks(ModeSelectionScreen.ModeChoice.Freeride, modes.RadioButtonFreeride));
			Assert.Equal(GameMode.MINIMODE_ROWDY, config.GameMode);
			Assert.False(config.TrackTypeIsParallel);

			Click("Back");
			Assert.Equal("Kitzbuehel open 1,Wengen locked", openTracks(ModeSelectionScreen.ModeChoice.Default, modes.RadioButtonDefault));
			Assert.Equal(GameMode.DEFAULT, config.GameMode);
		}
		finally
		{
			XmlTrackActivatorContainer.UseLocalXml = false;
			Global.CachedSettings.GsRuntimeFlags[(int)AdConfig.TestMode] = false;
		}
	}
}
