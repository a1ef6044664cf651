/*
 * Shows the help GUI and hides ModeMenu's help button while this screen is active, then shows the
 * button again on exit.
 */
using Magic.Game.Common;

namespace App.Flow
{
	public class HelpScreen : LightmapTransfer.ServiceLocator
	{
		public HelpScreen() : base()
		{
		}

		public override void OnExit()
		{
			Get<ModeMenu>().SetHelpButtonEnabled(true);
			base.OnExit();
		}


		public override void OnEnter()
		{
			base.OnEnter();

			SetScreenState(Magic.Gui.Unity.Reader.GuiReader.LoadGui(this, "StateMenuHelp", null));
			Get<ModeMenu>().SetHelpButtonEnabled(false);

		}
	}
}
