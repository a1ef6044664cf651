/*
 * Asks the user to confirm quitting by pushing a ConfirmState with localized text. On its reply
 * the application quits if confirmed, and otherwise moves on to the next state.
 */
using Magic.Game.Common;

namespace App.Flow
{
	public class ExitScreen : LightmapTransfer.ServiceLocator
	{
		public ExitScreen()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			PushState<ConfirmState>().Text.SetText(App.Globals.Localization.Get("StateMenuExit.Text"));
		}

		public override void HandleMessage(Configuration.GameMessage m)
		{
			base.HandleMessage(m);

			if (m is ConfirmState)
			{
				ConfirmState confirmEvt = m as ConfirmState;
				if (confirmEvt.IsConfirmed())
				{
					App.Globals.Global.Quit();
				}
				else NextState();
			}
		}
	}
}
