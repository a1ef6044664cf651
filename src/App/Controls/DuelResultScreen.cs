/*
 * Shows the outcome of a duel race. OnEnter pauses the race track, pushes the screen onto the menu
 * stack and builds the layout from the current race and its duel data. OnExit clears NeedsRefresh
 * and pops the screen again. Home, next-duel and new-duel clicks all go through OpenRaceMenu,
 * while replay saves the profile first and then starts the replay state.
 */
using System;
using LightmapTransfer;
using App.Achievements;
using AmbientAudio;
using App.Commands;
using Configuration;
using App.Flow;
using App.Registration;
using AssetStreaming;
using Geometry;
using UnityEngine;
using Magic.Game.Common;
using Magic.Gui.Unity.Reader;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
namespace App.Controls
{
	public class DuelResultScreen : MenuScreen
	{
		public Button ButtonHome;

		[Platform(new MagicPlatform[]
		{

		})]
		public Button ButtonNewDuel;

		[Platform(new MagicPlatform[]
		{

		})]
		public Button ButtonNextDuel;

		public Button ButtonReplay;

		public Image ImageBackground;

		public Image ImageDuel;

		public Label LabelP1;

		public Label LabelP2;

		public Label LabelWinsP1;

		public Label LabelWinsP2;
		
		/// <summary>
		/// When true at layout time, the screen is hidden and StartReplay is scheduled after 2.0;
		/// OnExit resets it.
		/// </summary>
		public bool NeedsRefresh;

		public override void OnExit()
		{
			NeedsRefresh = false;
			ServiceLocator.Get<MenuStack>().Pop(this);
			base.OnExit();
		}

		public override void OnEnter()
		{
			base.OnEnter();
			this.BlocksInput = true;
			ServiceLocator.Get<RaceTrackController>().OnPausedChanged(true);
			ServiceLocator.Get<MenuStack>().Push(this);
			this.BuildLayout();
		}

		/// <summary>
		/// The by-ref flag is set to true and nothing else is done, so no screen change happens
		/// here.
		/// </summary>
		public override void HandleBackPressed(ref bool m)
		{
			m = true;
		}

		/// <summary>
		/// Copies the current race type into DuelMenu, sets IsReady from the argument (false for
		/// Home, true otherwise) and makes DuelMenu active; the loading wait runs only when loading
		/// status is not active.
		/// </summary>
		protected void OpenRaceMenu(bool m)
		{
			ServiceLocator.Get<DuelMenu>().SelectedRaceType = ServiceLocator.Get<RaceTrackController>().GetRaceType();
			ServiceLocator.Get<DuelMenu>().IsReady = m;
			ServiceLocator.Get<ModeGameMenu>().SetActiveScreen(ServiceLocator.Get<DuelMenu>());
			if (!ServiceLocator.Get<LoadingStatus>().IsActive())
			{
				ServiceLocator.Get<App.Registration.LoadingState>().WaitUntilReady();
			}
		}

		private void StartReplay()
		{
			// The replay starts only when the parent node is a ServiceLocator; otherwise the call
			// does nothing.
			if (this.GetParentNode() is ServiceLocator)
			{
				RaceTrackController m = ServiceLocator.Get<RaceTrackController>();
				m.World().BeginFinish();

				ReplayStartState replayState = ServiceLocator.Get<ReplayStartState>();
				replayState.ReplaySource = m.World().FocusSkier.Context;
				replayState.ReplayData = m.Ghosts.PlayerRank;
				ChangeState<ReplayStartState>();
			}
		}

		private void BuildLayout()
		{
			// A public duel, or a friend duel with an open duel against the selected friend, loads
			// the "next" variant. A friend duel without one loads "new".
			bool flag = ServiceLocator.Get<RaceTrackController>().GetRaceType() == Magic.Game.Common.User.RaceType.DUEL_PUBLIC;
			bool flag2 = !flag && ServiceLocator.Get<FriendDuelMenu>().HasOpenDuelWithSelected();
			base.SetScreenState(GuiReader.LoadGui(this, "StateGameRaceDuelResult", new List<string>
			{
				(!flag && !flag2) ? "new" : "next"
			}));
			InitMenuBar();
			if (NeedsRefresh)
			{
				ServiceLocator.Get<MenuStack>().SetVisible(this, false);
				Scheduler.Schedule(new Action(this.StartReplay), 2.0);
			}
			this.ButtonHome.OnClick = new Action<Button>(this.OnHomeClicked);
			this.ButtonReplay.OnClick = new Action<Button>(this.OnReplayClicked);
			// Replay can only be pressed while the world is running.
			this.ButtonReplay.SetEnabled(ServiceLocator.Get<RaceTrackController>().World().IsRunning);
			if (this.ButtonNextDuel != null)
			{
				this.ButtonNextDuel.OnClick = new Action<Button>(this.OnNextDuelClicked);
			}
			if (this.ButtonNewDuel != null)
			{
				this.ButtonNewDuel.OnClick = new Action<Button>(this.OnNewDuelClicked);
			}
			GetScreenState().Show();
			RaceTrackController cg = ServiceLocator.Get<RaceTrackController>();
			DuelBase duel = cg.Replay;
			this.LabelP1.SetText(duel.PlayerItem.Name);
			this.LabelP2.SetText(duel.OpponentItem.Name);
			// IsReady selects the P1Wins background; otherwise P2Wins is shown.
			this.ImageDuel.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/BackgroundDuel" + ((!duel.IsReady) ? "P2Wins.png" : "P1Wins.png")) as Texture2D);
			// Scores count the finished duel by adding one to the winner's side. For example, Wins
			// 3, Losses 2 and IsReady true show 4 and 2. Non-friend duels show points, and only
			// the player's points ever get the extra one.
			if (cg.GetRaceType() == Magic.Game.Common.User.RaceType.DUEL_FRIEND)
			{
				if (duel.IsReady)
				{
					this.LabelWinsP1.SetText(string.Empty + (duel.Wins + 1));
					this.LabelWinsP2.SetText(string.Empty + duel.Losses);
				}
				else
				{
					this.LabelWinsP1.SetText(string.Empty + duel.Wins);
					this.LabelWinsP2.SetText(string.Empty + (duel.Losses + 1));
				}
			}
			else if (duel.IsReady)
			{
				this.LabelWinsP1.SetText((duel.PlayerItem.Points + 1).ToString());
				this.LabelWinsP2.SetText(duel.OpponentItem.Points.ToString());
			}
			else
			{
				this.LabelWinsP1.SetText(duel.PlayerItem.Points.ToString());
				this.LabelWinsP2.SetText(duel.OpponentItem.Points.ToString());
			}
		}

		private void OnHomeClicked(Button button)
		{
			this.OpenRaceMenu(false);
		}

		private void OnReplayClicked(Button button)
		{
			// The replay starts as the callback once the profile save completes.
			this.SaveProfile(new Action(this.StartReplay), true);
		}

		private void OnNextDuelClicked(Button button)
		{
			this.OpenRaceMenu(true);
		}

		private void OnNewDuelClicked(Button button)
		{
			this.OpenRaceMenu(true);
		}
	}
}
