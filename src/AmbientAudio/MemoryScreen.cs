namespace AmbientAudio
{
	using System;
	using App.Achievements;
	using Geometry;
	using LightmapTransfer;
	using Magic.Gui.Unity.Controls;
	using Magic.Gui.Unity.Reader;
	using Canvas = Magic.Gui.Unity.Controls.Canvas;

	/// <summary>
	/// The pause menu of a race, over the paused gameplay: resume (after a countdown), restart the run, the settings,
	/// or back to the start menu.
	/// </summary>
	public class MemoryScreen : MenuScreen
	{
		public Button ButtonBack;

		public Button ButtonResume;

		public Button ButtonRestart;

		public Button ButtonSettings;

		public override void OnExit()
		{
			Get<MenuStack>().Pop(this);
			base.OnExit();
		}

		public override void OnEnter()
		{
			base.OnEnter();
			Get<MenuStack>().Push(this);
			SetScreenState(GuiReader.LoadGui(this, "StateGameRacePause", null));
			InitMenuBar();
			if (ButtonBack != null)
			{
				ButtonBack.OnClick = OnBackClicked;
			}
			if (ButtonResume != null)
			{
				ButtonResume.OnClick = OnResumeClicked;
			}
			if (ButtonRestart != null)
			{
				ButtonRestart.OnClick = OnRestartClicked;
			}
			if (ButtonSettings != null)
			{
				ButtonSettings.OnClick = OnSettingsClicked;
			}
		}

		public override void HandleBackPressed(ref bool handled)
		{
			handled = true;
			OnBackRequested();
		}

		/// <summary>
		/// Back closes the sub screen shown, else the race goes on.
		/// </summary>
		protected override void OnBackRequested()
		{
			if (!CloseSubScreen())
			{
				ChangeState<RaceResumeState>();
			}
		}

		protected override bool CloseSubScreen()
		{
			if (base.CloseSubScreen())
			{
				SetContentVisible(true);
				return true;
			}
			return false;
		}

		protected virtual void OnMenuButtonClicked(Button button)
		{
			SetContentVisible(false);
			RememberFocus(button);
			if (button == ButtonSettings)
			{
				ShowSubScreen(Get<PlainAvatarOptions>());
			}
		}

		/// <summary>
		/// Closes the pause menu and leaves the paused race for the given state, in the place of the gameplay state.
		/// </summary>
		protected void LeaveRace<T>() where T : ServiceLocator
		{
			ServiceLocator gameplay = GetParentNode() as ServiceLocator;
			Get<RaceTrackController>().OnPausedChanged(false);
			if (gameplay != null)
			{
				gameplay.RemoveChild(this);
				gameplay.ChangeState<T>();
			}
		}

		private void SetContentVisible(bool visible)
		{
			Canvas content = GetScreenState() != null ? GetScreenState().GetControlById<Canvas>("CanvasContent") : null;
			if (content != null)
			{
				content.isVisible = visible;
			}
		}

		private void OnBackClicked(Button button)
		{
			// A panel open over the menu closes first, as the back key closes it.
			if (currentSubScreen != null)
			{
				OnBackRequested();
				return;
			}
			SaveProfile(LeaveRace<RaceStartMenuState>, true);
		}

		private void OnResumeClicked(Button button)
		{
			OnBackRequested();
		}

		private void OnRestartClicked(Button button)
		{
			SaveProfile(LeaveRace<RaceRestartState>, true);
		}

		private void OnSettingsClicked(Button button)
		{
			DeferredExecutor.Run(this, delegate
			{
				OnMenuButtonClicked(button);
			});
		}
	}
}
