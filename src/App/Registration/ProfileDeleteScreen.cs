/*
 * Deletes the current profile after confirmation. OnEnter pushes a ConfirmState showing the
 * nickname. If confirmed, DeleteProfile logs out of the plugin when the profile is linked with
 * network type 2, deletes the profile, and then either logs in the newly current profile or saves
 * and closes directly. After that login, any transfer message saves and closes. If cancelled,
 * DeleteCancelled is set and the flow moves on.
 */
namespace App.Registration
{
	public class ProfileDeleteScreen : LightmapTransfer.ServiceLocator
	{
		public Magic.Gui.Unity.Controls.Button ButtonCancel;

		public Magic.Gui.Unity.Controls.Button ButtonDelete;

		public Magic.Gui.Unity.Controls.Text Text;

		/// <summary>
		/// Reset on every entry and set only when the user cancels, so a caller can read it after
		/// the screen ends.
		/// </summary>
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
					NextState();
				}

			}
			else if (m is App.Flow.StateNetworkTransfer)
			{
					// Any transfer message saves and closes, without looking at the result.
					SaveAndClose();
			}
			base.HandleMessage(m);
		}

		public override void OnEnter()
		{
			DeleteCancelled = false;
			string m = App.Globals.Localization.Get("StateMenuProfileDelete.Text");
			// The nickname fills the {0} slot of the localized text.
			m = string.Format(m, Get<App.Flow.ProfileManager>().GetCurrentProfile().Player.Nickname);
			PushState<App.Flow.ConfirmState>().Text.SetText(m);
		}

		void DeleteProfile()
		{
			if (!string.IsNullOrEmpty(Get<App.Flow.ProfileManager>().GetCurrentProfile().Player.SocialId) && Get<App.Flow.ProfileManager>().GetCurrentProfile().Player.SocialNetworkType == 2)
			{
				this.PushState<FbPluginManager>().Invoke("logout", new string[0]);

				// Flags the social login to be shown again.
				Get<App.Flow.UserConfigSection>().GetConfig().ShowSocialLogin = true;
			}

			Get<App.Flow.ProfileManager>().DeleteCurrentProfile();

			// After deletion, the current profile is whichever one ProfileManager selects next.
			Magic.Game.Common.Profile.XmlProfile current = Get<App.Flow.ProfileManager>().GetCurrentProfile();
			if (!current.IsDefaultProfile)
			{
				Get<App.Flow.StateNetworkTransfer>().Login(current.Player.Nickname, current.Player.Password);
				PushState<App.Flow.StateNetworkTransfer>();
			}
			else
			{
				SaveAndClose();
			}
		}

		void SaveAndClose()
		{
			Get<App.Flow.ProfileManager>().Save();
			NextState();
		}
	}
}
