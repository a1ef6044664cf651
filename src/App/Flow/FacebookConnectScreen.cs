/*
 * Links the current profile to a Facebook account on top of the base login flow. OnEnter skips
 * straight to the next state when the edition has Facebook disabled or the profile already has a
 * social id. HandleUserInfo caches the user's name and id, and OnLoginComplete sends them as a
 * FacebookConnectRequest through StateNetworkTransfer. When the transfer reports back,
 * HandleMessage writes the social fields into the profile and saves it, or falls back to
 * OnLoginFailed.
 */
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
			// The display name is sent as Base64 of its UTF-8 bytes. This depends on
			// HandleUserInfo having already set meName.
			string convertedName = Convert.ToBase64String(Encoding.UTF8.GetBytes(meName));
			App.Requests.FacebookConnectRequest p = new App.Requests.FacebookConnectRequest(socialId, convertedName);
			// The command is queued before the transfer state is pushed, so the transfer already
			// holds it when it runs.
			Get<StateNetworkTransfer>().EnqueueCommand(p); PushState<StateNetworkTransfer>();
		}

		protected override string GetStatusMessage()
		{
			return App.Globals.Localization.Get("StateMenuFbConnect.Connect");
		}

		public override void HandleMessage(Configuration.GameMessage h)
		{
			base.HandleMessage(h);

			StateNetworkTransfer myev = h as StateNetworkTransfer;
			if (myev != null)
			{
				// Only a finished transfer with an error-free connect command stores the link and
				// returns. Every other transfer message reaches OnLoginFailed below.
				if (!myev.IsTransferring)
				{
					App.Requests.FacebookConnectRequest p = myev.FindCommand<App.Requests.FacebookConnectRequest>();
					if (p != null && !p.HasError())
					{
						Magic.Game.Common.Profile.XmlProfile mypf = Get<ProfileManager>().GetCurrentProfile();

						mypf.Player.SocialNetworkType = (int)Magic.Game.Common.Profile.SocialNetworkType.FACEBOOK;
						// The stored id comes from the request's response, not from the socialId
						// cached in HandleUserInfo.
						mypf.Player.SocialId = p.GetFacebookId();
						mypf.Player.SocialName = meName;

						Get<ProfileManager>().Save();

						string confirmationMsg = App.Globals.Localization.Get("Facebook.Success");
						// Replaces the "%name%" placeholder in the localized text with the cached
						// user name.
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
			XmlAppEdition appEdition = Get<Geometry.TrackCatalog>().Edition;

			if (!appEdition.IsFacebookEnabled())
			{
				NextState();
				return;
			}

			string soId = Get<ProfileManager>().GetCurrentProfile().Player.SocialId;
			if (!string.IsNullOrEmpty(soId))
			{
				// known user - skip connect phase
				NextState();
				return;
			}

			// The confirmation text is assigned before base.OnEnter is called.
			pendingMessage = App.Globals.Localization.Get("StateMenuFbConnect.Confirm");

			base.OnEnter();
		}

		protected override void OnLoginError()
		{
			Magic.Game.Common.Profile.XmlProfile mypf = Get<ProfileManager>().GetCurrentProfile();
			// Clears the social link in memory and resets the network type to NONE before the base
			// error handling runs. The profile is not saved here.
			mypf.Player.SocialId = string.Empty;
			mypf.Player.SocialName = string.Empty;
			mypf.Player.SocialNetworkType = (int)Magic.Game.Common.Profile.SocialNetworkType.NONE;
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
