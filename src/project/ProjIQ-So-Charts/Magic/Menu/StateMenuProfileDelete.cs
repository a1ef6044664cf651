namespace App.Registration
{
	public class ProfileDeleteScreen : LightmapTransfer.ServiceLocator
	{
		public Magic.Gui.Unity.Controls.Button ButtonCancel;

		public Magic.Gui.Unity.Controls.Button ButtonDelete;

		public Magic.Gui.Unity.Controls.Text Text;

		public bool DeleteCancelled;

		public override void HandleMessage(Configuration.GameMessage m)
		{

			if (m is App.Flow.ConfirmState)
			{
				App.Flow.ConfirmState confirmEvt = m as App.Flow.ConfirmState;
				if (confirmEvt.IsConfirmed())
				{
					DeleteProfile();
				}
				else
				{
					DeleteCancelled = true;
					aR();
				}

			}
			else if (m is App.Flow.StateNetworkTransfer)
			{
					SaveAndClose();
			}
			base.HandleMessage(m);
		}

		public override void OnEnter()
		{
			DeleteCancelled = false;
			string m = App.Globals.Localization.b("StateMenuProfileDelete.Text");
			m = string.Format(m, am<App.Flow.ProfileManager>().GetCurrentProfile().Player.Nickname);
			aL<App.Flow.ConfirmState>().Text.SetText(m);
		}

		void DeleteProfile()
		{
			if (!string.IsNullOrEmpty(am<App.Flow.ProfileManager>().GetCurrentProfile().Player.SocialId) && am<App.Flow.ProfileManager>().GetCurrentProfile().Player.SocialNetworkType == 2)
			{
				this.aL<FbPluginManager>().Invoke("logout", new string[0]);

				am<App.Flow.UserConfigSection>().aC().ShowSocialLogin = true;
			}

			am<App.Flow.ProfileManager>().DeleteCurrentProfile();

			Magic.Game.Common.Profile.XmlProfile current = am<App.Flow.ProfileManager>().GetCurrentProfile();
			if (!current.IsDefaultProfile)
			{
				am<App.Flow.StateNetworkTransfer>().Login(current.Player.Nickname, current.Player.Password);
				aL<App.Flow.StateNetworkTransfer>();
			}
			else
			{
				SaveAndClose();
			}
		}

		void SaveAndClose()
		{
			am<App.Flow.ProfileManager>().ac();
			aR();
		}
	}
}
