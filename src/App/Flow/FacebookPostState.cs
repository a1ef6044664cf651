/*
 * Extends the Facebook login flow to publish a post. When the login completes, it builds a JSON
 * object from the profile's social id, messageTemplate and localized texts, and sends it to the
 * plugin's "post" method. The "post" reply then marks the state logged in, which moves the flow
 * on.
 */
namespace App.Flow {
	using App.Globals;
	using Configuration;
	using LightmapTransfer;

	public class FacebookPostState : FacebookLoginState {
		public string messageTemplate;

		protected override void OnLoginComplete() {
			base.OnLoginComplete();
			// Each {n} fills one quoted value. The braces are added at the send call, because
			// literal braces here would clash with string.Format's placeholders. messageTemplate
			// must be set, since Replace is called on it.
			string args = "\"fbid\":\"{0}\", \"message\":\"{1}\", \"name\":\"{2}\", \"link\":\"{3}\", \"caption\":\"{4}\", \"description\":\"{5}\", \"picture\":\"{6}\"";
			args = string.Format(args, 
                                 ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.SocialId,
                                 messageTemplate.Replace("%name%", this.userInfo.UserName),
			                     Localization.Get("FacebookPost.Name"),
			                     Localization.Get("FacebookPost.Link"),
			                     Localization.Get("FacebookPost.Caption"),
			                     Localization.Get("FacebookPost.Desc"),
			                     Localization.Get("FacebookPost.Pic"));
            Global.LogCategory(LogCat.PLUGINS, "calling post");
			this.PushState<FbPluginManager>().Invoke("post", new string[] { "{" + args + "}" });
		}

		protected override string GetStatusMessage() {
			return Localization.Get("StateFbPost.Message");
		}

        public override void HandleMessage(GameMessage message)
        {
            // The base runs first, so error and cancel replies still go through the login
            // handling. A "post" reply matches nothing in the base switch and is handled only
            // below.
            base.HandleMessage(message);
            FbPluginManager control = message as FbPluginManager;
            if ((control != null) && control.HasReturnValues())
            {
                switch (control.ReturnValues[0])
                {
                    case "post":
                        {
                            SetLoggedIn();
                            break;
                        }
                }
            }
        }

        public override void HandleBackPressed(ref bool t)
        {
            t = true;
        }

	}
}
