using App.Globals;
using Geometry;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace App.Achievements
{
	/// <summary>
	/// The credits: it takes the place of the menu screen that opened it, and its back button brings the main menu back.
	/// </summary>
	public class CreditsMenu : ServiceLocator
	{
		public Button ButtonBack;

		public Text TextCredits;

		public override void OnEnter()
		{
			base.OnEnter();
			SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateMenuCredits", null));
			Get<MenuStack>().Push(this);
			ButtonBack.OnClick = OnBackClicked;
			ServiceLocator.TrackScreen("credits", null);
		}

		public override void OnExit()
		{
			Get<MenuStack>().Pop(this);
			base.OnExit();
		}

		public override void HandleBackPressed(ref bool handled)
		{
			handled = true;
			ChangeState<MainMenuScreen>();
		}

		private void OnBackClicked(Button button)
		{
			ChangeState<MainMenuScreen>();
		}
	}
}
