/*
 * Logs a player in, either silently with credentials preset through SetCredentials or through the
 * login GUI. Next pushes VersionCheckState, and only an up-to-date result starts the login through
 * StateNetworkTransfer. When the transfer's queue empties, the profile is loaded from the session,
 * the social fields are copied, and location and properties requests are queued as needed. Later
 * transfer messages carrying those commands apply the server data, save the profile and move on to
 * RegistrationMenu or the next state. MenuStack registration is paired between OnEnter and OnExit.
 */
using Magic.Game.Common;

namespace App.Flow
{
	public class LoginScreen : LightmapTransfer.ServiceLocator
	{
		public Magic.Gui.Unity.Controls.Button ButtonBack;
		public Magic.Gui.Unity.Controls.Button ButtonNext;
		/// <summary>
		/// Tagged for the mobile platform. OnEnter checks it for null before using it.
		/// </summary>
		[Configuration.Platform(new MagicPlatform[] { MagicPlatform.MOBILE })]
		public Magic.Gui.Unity.Controls.Button ButtonPassword;
		public Magic.Gui.Unity.Controls.TextInput TextInputNickname;
		public Magic.Gui.Unity.Controls.TextInput TextInputPassword;

		private string pendingToken;
		/// <summary>
		/// Filled by SetCredentials and cleared in OnExit, so preset credentials last for one visit
		/// only.
		/// </summary>
		private string pendingNick;
		private string pendingPassword;
		/// <summary>
		/// Set to true on entry and cleared once the properties response has been handled.
		/// </summary>
		private bool loginPending;

		public LoginScreen()
		{
		}

		/// <summary>
		/// Goes to RegistrationMenu automatically only when the screen was not reached from
		/// SignupMenuState and no credentials were preset.
		/// </summary>
		public bool CanAutoLogin() { return !(PreviousState is App.Registration.SignupMenuState) && !HasCredentials(); }
		public bool GetLoginPending() { return loginPending; }
		void SetLoginPending(bool value) { loginPending = value; }

		public override void HandleMessage(Configuration.GameMessage m)
		{
			base.HandleMessage(m);

			if (m is VersionCheckState)
			{
				VersionCheckState versionCheck = m as VersionCheckState;
				// A version check that is not up to date simply returns, leaving the screen as it
				// is.
				if (versionCheck.UpToDate)
				{
					// The password is encoded for storage before it is sent, while the nickname is
					// sent as typed.
					string pwd = App.Globals.Global.EncodeForStorage(TextInputPassword.GetText());
					Get<StateNetworkTransfer>().Login(TextInputNickname.GetText(), pwd);
					PushState<StateNetworkTransfer>();
				}
				return;
			}

			StateNetworkTransfer transfer = m as StateNetworkTransfer;
			if (transfer == null) return;

			if (transfer.IsQueueEmpty())
			{
				if (!transfer.IsTransferring)
				{
					// The session's Title and Subtitle select the profile. Its Credit, Version and
					// Edition then become the social id, network type and social name.
					Circuits.GhostserverProtocol login = Get<StateNetworkTransfer>().Session;

					Magic.Game.Common.Profile.XmlProfile profile = Get<ProfileManager>().Login(login.Title, login.Subtitle);

					// store nameBase64, socialID, socialName, socialNetworkType
					profile.Player.SocialId = login.Credit;
					profile.Player.SocialNetworkType = login.Version;
					profile.Player.SocialName = login.Edition;

					if (!profile.IsDefaultProfile && !profile.Player.OnlineSaved) transfer.EnqueueCommand(new App.Requests.GetLocationCommand());

					// Properties are requested for the default profile, or unless both the
					// controls and settings flags compare equal to false.
					if (profile.IsDefaultProfile || profile.Controls.OnlineSaved != false || profile.Settings.OnlineSaved != false) transfer.EnqueueCommand(new App.Requests.PropertiesRequest());

					OnProfileLoaded(transfer);
					// The transfer is attached as a child only after the follow-up commands have
					// been queued on it.
					AddChild(transfer);
				}
				else if (HasCredentials())
				{
					NextState();
				}

				return;
			}

			// get player's details
			App.Requests.GetLocationCommand locationCmd = transfer.FindCommand<App.Requests.GetLocationCommand>();
			if (locationCmd != null)
			{
				Magic.Game.Common.Profile.XmlProfile p = Get<ProfileManager>().GetCurrentProfile();

				// Location is applied only after the transfer has finished.
				if (!transfer.IsTransferring)
				{
					// initialize location
					p.Player.Location = locationCmd.Location;
					p.Player.OnlineSaved = true;
				}
			}

			// get settings of a profile and override local values
			App.Requests.PropertiesRequest properties = transfer.FindCommand<App.Requests.PropertiesRequest>();
			if (properties != null)
			{
				Magic.Game.Common.Profile.XmlProfile current = Get<ProfileManager>().GetCurrentProfile();

				if (!transfer.IsTransferring)
				{
					string appearanceString; if (properties.Values.TryGetValue(Property.APPEARANCE, out appearanceString))
					{
						// Values starting with "<?xml" are ignored, and only the Key:Value form is
						// parsed. Deserialize returns null for empty text or an odd token count,
						// and that leaves the current settings untouched.
						XmlDictionary<string> appearance = null; if (!appearanceString.StartsWith("<?xml"))
							appearance = XmlDictionary<string>.Deserialize(appearanceString);
						if (appearance != null)
						{
							// The local settings are replaced as a whole, marked online-saved, and
							// announced to listeners.
							current.Settings = appearance; current.Settings.OnlineSaved = true;
							Configuration.GameMessage.Broadcast(new App.Requests.SettingsChanged(), true);
						}
					}

					string controlsString; if (properties.Values.TryGetValue(Property.CONTROLS, out controlsString))
					{
						XmlDictionary<string> controls = null; if (!controlsString.StartsWith("<?xml"))
							controls = XmlDictionary<string>.Deserialize(controlsString);
						if (controls != null)
						{
							current.Controls = controls; current.Controls.OnlineSaved = true;
							// ChangedProperty marks this broadcast as a controls change, unlike
							// the appearance broadcast above.
							Configuration.GameMessage.Broadcast(new App.Requests.SettingsChanged() { ChangedProperty = Property.CONTROLS }, true);
						}
					}

					// for instance a new user, no save on server
					if (!current.Controls.OnlineSaved.HasValue()) current.Controls.OnlineSaved = false;
					// An unset flag becomes false. ModeMenu.ContinueToPlay uploads settings when
					// this flag is false.
					if (!current.Settings.OnlineSaved.HasValue()) current.Settings.OnlineSaved = false;
				}

				// This runs for every message carrying the properties command. The profile is
				// saved before the next screen is chosen.
				SetLoginPending(false);
				Get<ProfileManager>().Save();	// store player login details

				if (CanAutoLogin())
				{
					Get<App.Registration.RegistrationMenu>().IsEditing = false;
					ChangeState<App.Registration.RegistrationMenu>();
				}
				else NextState();
			}
		}

		public override void OnExit()
		{
			Get<Geometry.MenuStack>().Pop(this);
			// Clearing the credentials means the next visit shows the GUI unless SetCredentials is
			// called again.
			pendingToken = pendingNick = pendingPassword = null;
			base.OnExit();
		}

		public override void OnEnter()
		{
			base.OnEnter();
			Get<Geometry.MenuStack>().Push(this);

			SetLoginPending(true);

			// With credentials present, no GUI is loaded. OnUpdate's null check on ButtonNext
			// covers that case.
			if (HasCredentials())
			{
				// login without screen
				LoginDirect();
				return;
			}

			BlocksInput = true; SetScreenState(Magic.Gui.Unity.Reader.GuiReader.LoadGui(this, "StateMenuLogin", null));
			ButtonBack.OnClick = OnBackClicked;
			ButtonNext.OnClick = OnNextClicked;
			ButtonNext.SetEnabled(false);

			if (ButtonPassword != null)
			{
				string url = App.Globals.Localization.Get("ForgottenPwdLink");
				// Substitutes the configured language for "%lang%". An empty link disables the
				// button; otherwise a click logs the link and opens it.
				url = url.Replace("%lang%", Get<UserConfigSection>().GetConfig().Language);
				if (string.IsNullOrEmpty(url)) ButtonPassword.SetEnabled(false);
				else ButtonPassword.OnClick = i => { App.Globals.Global.LogCategoryMessage(LogCat.NETWORK, "opening ForgottenPwdLink " + url, null); UnityEngine.Application.OpenURL(url); };
			}

			Magic.Game.Common.Profile.XmlProfile profile = Get<ProfileManager>().GetCurrentProfile();
			// A returning non-default profile that did not come from signup gets its nickname
			// filled in and locked.
			if (!(PreviousState is App.Registration.SignupMenuState) && !profile.IsDefaultProfile)
			{
				TextInputNickname.SetText(profile.Player.Nickname);
				TextInputNickname.SetEnabled(false);
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			// Re-evaluated every frame, so Next is enabled exactly while both inputs have a valid
			// length. This overrides the initial disable in OnEnter.
			if (ButtonNext != null) ButtonNext.SetEnabled(TextInputPassword.HasValidLength() && TextInputNickname.HasValidLength());
		}

		/// <summary>
		/// A hook for subclasses. It is called after the profile is loaded and the follow-up
		/// requests are queued, and before the transfer is re-added.
		/// </summary>
		protected virtual void OnProfileLoaded(StateNetworkTransfer ev) { }

		public void SetCredentials(string nick, string password)
		{
			pendingNick = nick;
			pendingPassword = password;
		}

		void OnBackClicked(Magic.Gui.Unity.Controls.Button pgui)
		{
			if (PreviousState is App.Registration.SignupMenuState) ChangeState<App.Registration.SignupMenuState>();
			else NextState();
		}

		void OnNextClicked(Magic.Gui.Unity.Controls.Button pgui)
		{
			PushState<VersionCheckState>();
		}

		bool HasCredentials()
		{
			// Either a nickname or a token counts as credentials.
			return !string.IsNullOrEmpty(pendingNick) || !string.IsNullOrEmpty(pendingToken);
		}

		void LoginDirect()
		{
			Get<StateNetworkTransfer>().Login(pendingNick, pendingPassword);
			PushState<StateNetworkTransfer>();
		}
	}
}
