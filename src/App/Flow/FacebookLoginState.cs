/*
 * Runs a Facebook login as a conversation between two child states: FbPluginManager, which calls
 * the plugin, and OnlinePanel, which shows prompts. Plugin replies arrive in HandleMessage with
 * the method name in ReturnValues[0]. "login" leads to "getUserInfo", and the user info then
 * completes the login. When the profile already holds a different social id, a Retry prompt offers
 * "logout", then "login", then "getUserInfo" again. Panel answers are read according to
 * CurrentStep, which ShowStep sets and UpdateButtons uses to choose the panel's buttons. The
 * ShowSocialLogin config flag decides whether StartLogin begins with "login" or "getUserInfo".
 */
namespace App.Flow {
	using App.Globals;
	using Configuration;
	using Geometry;
	using LightmapTransfer;

	public class FacebookLoginState : ServiceLocator {
        /// <summary>
        /// When set, OnEnter first asks the Unknown-step question with this text instead of
        /// starting the login. OnExit clears it, so it is asked only once per assignment.
        /// </summary>
        public string pendingMessage;
        
        protected FacebookLoginStep CurrentStep;
        protected FacebookUserInfo userInfo;

		public bool IsLoggedIn() {
                return CurrentStep == FacebookLoginStep.LoggedIn;
		}

        public override void HandleMessage(GameMessage message)
        {
            base.HandleMessage(message);
            FbPluginManager g = message as FbPluginManager;

            if ((g != null) && g.HasReturnValues())
            {

                g.LogReturnValues();

                // Index 0 holds the plugin method name. The cases below also read indexes 1 to 3
                // of ReturnValues.
                var method = g.ReturnValues[0];
                switch (method)
                {
                    case "logout":
                        RequestLogin();
                        break;
                    case "login":
                        RequestUserInfo();
                        break;
                    case "getUserInfo":
                        {
                            var data = new FacebookUserInfo();
                            // The getUserInfo reply is read by position: social id, then user
                            // name, then email.
                            data.SocialId = g.ReturnValues[1];
                            data.UserName = g.ReturnValues[2];
                            data.Email = g.ReturnValues[3];
                            HandleUserInfo(data);
                            break;
                        }
                    case "general":
                        if (g.ReturnValues[1] == "error" || g.ReturnValues[1] == "facebook-error")
                        {
                            Global.LogCategory(LogCat.PLUGINS, "Fb error");
                            OnLoginError();
                        }
                        else if (g.ReturnValues[1] == "cancel")
                        {
                            Global.LogCategory(LogCat.PLUGINS, "Fb cancel");
                            OnLoginCancelled();
                        }
                        break;
                }
            }
            else
            {
                if (message is OnlinePanel)
                {
                    OnlinePanel form = message as OnlinePanel;

                    // Any message that is an OnlinePanel counts as the panel's answer. What it
                    // means depends on the step the panel was shown for: Idle offers only Cancel,
                    // so any answer there fails the login.
                    switch (CurrentStep)
                    {
                        case FacebookLoginStep.Unknown:
                            if (form.IsOk())
                            {
                                OnLoginAccepted();
                            }
                            else
                            {
                                OnLoginFailed();
                            }
                            break;

                        case FacebookLoginStep.Idle:
                            OnLoginFailed();
                            break;
                        case FacebookLoginStep.Failed:
                            OnLoginFailed();
                            break;
                        case FacebookLoginStep.LoggedIn:
                            SetLoggedIn();
                            break;
                        case FacebookLoginStep.Retry:
                            if (!form.IsOk())
                            {
                                OnLoginFailed();
                                break;
                            }

                            // Setting the flag before logout means the next login round asks for a
                            // login again. RequestUserInfo clears the flag once that login
                            // succeeds.
                            ServiceLocator.Get<UserConfigSection>().GetConfig().ShowSocialLogin = true;
                            ServiceLocator.Get<UserConfigSection>().Save();
                            ShowStep(FacebookLoginStep.Idle, GetStatusMessage());

                            this.PushState<FbPluginManager>().Invoke("logout", new string[0]);
                            break;
                    }
                }
            }
        }

		public override void OnExit()
        {
			ServiceLocator.Get<MenuStack>().Pop(this);
			pendingMessage = null;
			base.OnExit();
		}
		
		public override void OnEnter()
        {
			base.OnEnter();
			userInfo = null;
			BlocksInput = true;
			ServiceLocator.Get<MenuStack>().Push(this);
			// The pending message is shown as an Unknown step with OK and Cancel. OK calls
			// OnLoginAccepted, which starts the login; Cancel fails it.
			if(!string.IsNullOrEmpty(pendingMessage)) {
				ShowStep(FacebookLoginStep.Unknown, pendingMessage);
			} else {
				StartLogin();
			}
		}

		/// <summary>
		/// This hook is empty here, so completing a login does not leave the state in this class. A
		/// subclass has to move on, for example through SetLoggedIn.
		/// </summary>
		protected virtual void OnLoginComplete()
        {
		}

		protected virtual void OnLoginAccepted()
        {
			StartLogin();
		}

		protected virtual void OnLoginFailed()
        {
			CurrentStep = FacebookLoginStep.Failed;
			NextState();
		}

		protected virtual string GetStatusMessage()
        {
			return string.Empty;
		}

		protected virtual void OnLoginCancelled()
        {
			OnLoginFailed();
		}

		protected virtual void OnLoginError()
        {
			string error = Localization.Get("Facebook.Error");
			ShowStep(FacebookLoginStep.Failed, error);
		}

        protected virtual void HandleUserInfo(FacebookUserInfo data)
        {
			userInfo = data;
			string socialId = ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.SocialId;
			string name = ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.SocialName;
            // An empty stored id accepts any account. For example, with stored id "1" and received
            // id "2", the Retry prompt names the stored SocialName through the %name% placeholder.
            if ((!string.IsNullOrEmpty(socialId)) && (!socialId.Equals(data.SocialId)))
            {
				string text = Localization.Get("Facebook.Retry");
				text = text.Replace("%name%", name);
                ShowStep(FacebookLoginStep.Retry, text);
				return;
			}
			OnLoginComplete();
		}

		protected virtual void RequestUserInfo()
        {
			// Clearing the flag means later entries skip the login call and ask for user info
			// directly.
			ServiceLocator.Get<UserConfigSection>().GetConfig().ShowSocialLogin = false;
			ServiceLocator.Get<UserConfigSection>().Save();
            Global.LogCategory(LogCat.PLUGINS, "calling getUserInfo");
			this.PushState<FbPluginManager>().Invoke("getUserInfo", new string[0]);
		}

        protected virtual void RequestLogin()
        {
			this.PushState<FbPluginManager>().Invoke("login", new string[0]);
		}

        protected virtual void ShowStep(FacebookLoginStep state, string prompt)
        {
			// CurrentStep is set before UpdateButtons, because UpdateButtons reads it to choose
			// the panel mode.
			CurrentStep = state;
			OnlinePanel control = ServiceLocator.Get<OnlinePanel>();
            // The panel is pushed only when it is not already showing, so repeated steps reuse the
            // same panel.
            if (!control.IsActive())
            {
				this.PushState<OnlinePanel>();
			}
            UpdateButtons();
            control.SetText(prompt);
		}

		private void UpdateButtons()
        {
			OnlinePanel control = ServiceLocator.Get<OnlinePanel>();
			if (CurrentStep == FacebookLoginStep.Unknown || CurrentStep == FacebookLoginStep.Retry)
            {
                control.SetMode(OnlinePanelMode.OkCancel);
			}
            else if (CurrentStep == FacebookLoginStep.Idle)
            {
                control.SetMode(OnlinePanelMode.CancelOnly);
			} else if (CurrentStep == FacebookLoginStep.Failed) {
                control.SetMode(OnlinePanelMode.OkOnly);
			} else if(CurrentStep == FacebookLoginStep.LoggedIn) {
                control.SetMode(OnlinePanelMode.None);
			}
		}
		
		protected virtual void SetLoggedIn()
        {
			CurrentStep = FacebookLoginStep.LoggedIn;
			NextState();
		}

		private void StartLogin()
        {
			ShowStep(FacebookLoginStep.Idle, GetStatusMessage());

			// With the flag set, the plugin's login runs first and its reply leads to getUserInfo.
			// Otherwise getUserInfo is requested at once.
			if (ServiceLocator.Get<UserConfigSection>().GetConfig().ShowSocialLogin) { 
				this.PushState<FbPluginManager>().Invoke("login", new string[0]);
			} else {
				Global.LogCategory(LogCat.PLUGINS, "calling getUserInfo");
				this.PushState<FbPluginManager>().Invoke("getUserInfo", new string[0]);
			}
		}

		public class FacebookUserInfo {
            public string Email;
            public string SocialId;
            public string UserName;
		}

		protected enum FacebookLoginStep : int {
			Unknown = 0,
			Idle=1,
			Failed=2,
			LoggedIn=3,
			Retry=4,
		}
	}
}
