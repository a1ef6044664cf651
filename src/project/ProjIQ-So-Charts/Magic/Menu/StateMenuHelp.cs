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
			am<ModeMenu>().SetHelpButtonEnabled(true);
			base.OnExit();
		}


		public override void OnEnter()
		{
			base.OnEnter();

			a(Magic.Gui.Unity.Reader.GuiReader.LoadGui(this, "StateMenuHelp", null));
			am<ModeMenu>().SetHelpButtonEnabled(false);

		}
	}
}
