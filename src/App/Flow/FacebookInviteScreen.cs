/*
 * Sends a Facebook friend invite once the base login completes. It pushes FbPluginManager and
 * invokes "inviteFriends" with a JSON object built from the localized message and title. When the
 * plugin's first return value is "inviteFriends", the screen marks itself logged in.
 */
using System.Collections.Generic;
using Gui = Magic.Gui.Unity.Controls;
using Magic.Game.Common;

namespace App.Flow
{
	public class FacebookInviteScreen : FacebookLoginState
	{
		/// <summary>
		/// A static lookup shared by all instances, built lazily on the first plugin reply. It maps
		/// a return name to a code for the switch below.
		/// </summary>
		static Dictionary<string, int> resultCodes;

		public FacebookInviteScreen() : base()
		{
		}

		protected override void OnLoginComplete()
		{
			// The braces are left out here and added at the call, because literal braces in a
			// format string would be read as format items. The localized strings are inserted
			// without JSON escaping.
			string m = "\"message\":\"{0}\", \"title\":\"{1}\"";

			m = string.Format(m, App.Globals.Localization.Get("FacebookInvite.Message"), App.Globals.Localization.Get("FacebookInvite.Title"));

			App.Globals.Global.LogCategory(LogCat.PLUGINS, "calling invite friends");
			this.PushState<FbPluginManager>().Invoke("inviteFriends", new string[] { "{" + m + "}" });
		}

		protected override string GetStatusMessage()
		{
			return App.Globals.Localization.Get("StateMenuFbInvite.Message");
		}

		public override void HandleMessage(Configuration.GameMessage h)
		{
			base.HandleMessage(h);

			FbPluginManager myev = h as FbPluginManager;
			if (myev != null && myev.HasReturnValues())
			{
				// Only the first return value is examined.
				string f = myev.ReturnValues[0];
				if (resultCodes == null)
				{
					resultCodes = new Dictionary<string, int>(1);
					resultCodes.Add("inviteFriends", 0);
				}

				int code;
				if (f != null && resultCodes.TryGetValue(f, out code))
				{
					switch (code)
					{
						case 0:
							App.Globals.Global.LogCategory(LogCat.PLUGINS, "Fb inviteFriends okay"); SetLoggedIn();
							break;
					}
				}
			}
		}
	}
}
