using System;
using System.Text;
using Gui = Magic.Gui.Unity.Controls;
using Magic.Game.Common;

namespace App.Flow
{
	public class FacebookConnectScreen : FacebookLoginState
	{
		string meName;
		private string socialId;

		public FacebookConnectScreen()
			: base()
		{
		}

		protected override void OnLoginComplete()
		{
			App.Globals.Global.LogCategory(LogCat.PLUGINS, "Fb connect success");
			string convertedName = Convert.ToBase64String(Encoding.UTF8.GetBytes(meName));
			App.Requests.FacebookConnectRequest p = new App.Requests.FacebookConnectRequest(socialId, convertedName);
			am<StateNetworkTransfer>().EnqueueCommand(p); aL<StateNetworkTransfer>();
		}

		protected override string GetStatusMessage()
		{
			return App.Globals.Localization.b("StateMenuFbConnect.Connect");
		}

		public override void OnMessage(Configuration.GameMessage h)
		{
			base.OnMessage(h);

			StateNetworkTransfer myev = h as StateNetworkTransfer;
			if (myev != null)
			{
				if (!myev.IsTransferring())
				{
					App.Requests.FacebookConnectRequest p = myev.FindCommand<App.Requests.FacebookConnectRequest>();
					if (p != null && !p.HasError())
					{
						Magic.Game.Common.Profile.XmlProfile mypf = am<ProfileManager>().GetCurrentProfile();

						mypf.Player.SocialNetworkType = 2; // facebook
						mypf.Player.SocialId = p.GetErrorCode();
						mypf.Player.SocialName = meName;

						am<ProfileManager>().ac();

						string confirmationMsg = App.Globals.Localization.b("Facebook.Success");
						confirmationMsg = confirmationMsg.Replace("%name%", meName);

						ShowStep(FacebookLoginState.FacebookLoginStep.LoggedIn, confirmationMsg);
						return;
					}
				}

				OnLoginFailed();
			}
		}

		public override void OnEnter()
		{
			XmlAppEdition appEdition = am<Geometry.TrackCatalog>().aHw;

			if (!appEdition.IsFacebookEnabled())
			{
				aR();
				return;
			}

			string soId = am<ProfileManager>().GetCurrentProfile().Player.SocialId;
			if (!string.IsNullOrEmpty(soId))
			{
				// known user - skip connect phase
				aR();
				return;
			}

			pendingMessage = App.Globals.Localization.b("StateMenuFbConnect.Confirm");

			base.OnEnter();
		}

		protected override void OnLoginError()
		{
			Magic.Game.Common.Profile.XmlProfile mypf = am<ProfileManager>().GetCurrentProfile();
			mypf.Player.SocialId = string.Empty;
			mypf.Player.SocialName = string.Empty;
			mypf.Player.SocialNetworkType = -1;
			base.OnLoginError();
		}

		protected override void HandleUserInfo(FacebookLoginState.FacebookUserInfo q)
		{
			meName = q.UserName;
			socialId = q.SocialId;
			base.HandleUserInfo(q);
		}
	}
}
