/*
 * Drives the main menu screen. When enabled, it loads its GUI layout from a folder chosen by the
 * game edition, registers itself on the menu stack and wires the button handlers. It then pushes
 * the license or location screens if they are still needed, and replays pending achievement
 * commands through a network transfer state. Some buttons swap a sub-screen into the content area;
 * others save the profile and then push or change state from a callback. Messages from child
 * states and profile or locale events lead to RefreshProfileUi, which switches between the
 * logged-in and logged-out canvases. OnLateEnable pushes onto MenuStack and OnExit pops, so the
 * two stay paired.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Magic.Gui.Unity.Controls;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Reader;

using App.Flow;
using App.Globals;
using App.Registration;
using Client.Network;
using Configuration;
using Geometry;
using LightmapTransfer;
using ProfileManager = App.Flow.ProfileManager;

namespace App.Achievements {
public class MainMenuScreen: MenuScreen {
	public Button         ButtonToggleUserMenu;
	public Canvas         CanvasSubUserMenu;
	public Image          ImageUserUp;

	public Canvas         CanvasLoggedIn;
	public Label          LabelUsername;
	public Button         ButtonLogout;
	public Button         ButtonEdit;
	public Button         ButtonAvatar;
	public Button         ButtonAchievements;

	public Canvas         CanvasLoggedOut;
	public Button         ButtonLogin;

	[Platform(new MagicPlatform[] { })]
	public Button         ButtonPlay;

	public Button         ButtonSettings;
	public Button         ButtonCredits;

	public Canvas         CanvasContent;
	public Button         ButtonBack;

	public Button         ButtonExit;

	[Platform(new MagicPlatform[] { })]
	public  Button		ButtonFbConnect;

	[Platform(new MagicPlatform[] { })]	
	public  Button		ButtonFbInvite;

	private XmlGameEdition edition;
	/// <summary>
	/// Set in OnLateEnable: false on the iPhone player, true elsewhere. It decides whether Exit
	/// shows while the main content is displayed.
	/// </summary>
	private Boolean canExit;
	/// <summary>
	/// Slider for the user sub-menu, created in OnLateEnable; the edit, logout and social buttons
	/// run their actions through its ToggleScreen.
	/// </summary>
	protected PanelSlider userMenuController;

		///////////////////////////////////////////////
		// Override
		/////////////////////////////////////////////

	protected override void OnBackRequested() {
		// True means a sub-screen was open and is now closed, so the content canvas, Back and Exit
		// are restored; otherwise nothing changes.
		if(CloseSubScreen()) {
			ShowContent();
		}
	}

	/// <summary>
	/// This method handle the message from some state.
	/// </summary>
	public override void HandleMessage(GameMessage m) {
		// Messages are tested against state types and then read through their own members, such as
		// IsLoggedIn or GetLoginPending.
		if(m is StateNetworkTransfer) {
			StateNetworkTransfer transfer = m as StateNetworkTransfer;
			if(transfer != null) {
				// Completion of the transfer pushed in OnLateEnable for pending commands is handed
				// to AchievementManager.
				ServiceLocator.Get<AchievementManager>().OnCommandCompleted(transfer);
			}
		} else if(m is LicenseState) {
			// True skips the license check, so only LocationState can follow if the location is
			// still unchosen.
			ShowLicenseOrLocation(true);
		} else if(IsNavigationMessage(m)) {
			RefreshProfileUi();
			// A SignupMenuState message matches none of the casts in IsBlockingMessage and so
			// always counts as blocking. Only a finished login, a finished registration or a
			// deletion that went ahead reaches the refresh below.
			if(!IsBlockingMessage(m)) {
				if(currentSubScreen is AchievementsScreen) {
					ServiceLocator.Get<AchievementsScreen>().Refresh();
				}

				// A completed registration is followed straight away by the connect screen.
				if(m is RegistrationMenu) {
					this.PushState<FacebookConnectScreen>();
				}
			}
		} else if(m is FacebookConnectScreen) {
			RefreshProfileUi();
			// Once the connect screen reports a login, the invite screen is pushed next.
			if((m as FacebookConnectScreen).IsLoggedIn()) {
				this.PushState<FacebookInviteScreen>();
			}
		}

		base.HandleMessage(m);
	}

	public override void OnExit() {
		// Pairs with the Push in OnLateEnable.
		ServiceLocator.Get<MenuStack>().Pop(this);
		base.OnExit();
		ServiceLocator.Get<ModeGameMenu>().EnabledCameraAds = false;
	}

	public override void HandleEvent(object m, ref Boolean n) {
		if(m is ProfileManager.ProfileChangedMessage || m is CultureMap.LocaleHelper) {
			// Switching to the default profile clears the duel challenge count before the UI
			// refresh.
			if(m is ProfileManager.ProfileChangedMessage && ServiceLocator.Get<ProfileManager>().GetCurrentProfile().IsDefaultProfile) {
				ServiceLocator.Get<FriendDuelMenu>().PendingChallenges = 0;
			}
			RefreshProfileUi();
		} else if(m is RedirectState.RedirectRequest) {
			this.ChangeState<DuelMenu>();
		}

		base.HandleEvent(m, ref n);
	}

	public override void HandleBackPressed(ref Boolean m) {
		// Back is visible only while a sub-screen is shown. On the main content the back press is
		// consumed (m set to true) and, after saving, the exit screen is pushed; otherwise m is
		// left unchanged.
		if(!ButtonBack.isVisible) {
			m = true;
			SaveProfile(ShowExit, true);
		}
	}

	protected override void OnLateEnable () {
		base.OnLateEnable();
		
		edition = (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;
		// The edition decides whether the facebook or non-facebook folder is searched for the
		// StateMenuMain layout.
		String facebookFolder = edition.IsFacebookEnabled()?"facebook":"non-facebook";
		String guiFile = "StateMenuMain";
		
		// Add the folder to the possible "gui files to load".
		List<String> folders = new List<String>();
		
		folders.Add(facebookFolder);
		
		// Now we change the default gui.xml with the defined gui for this state.
		this.SetScreenState(GuiReader.LoadGui(this, guiFile, folders));

		ServiceLocator.Get<MenuStack>().Push(this);

		// Runs after the layout is set and before any button field below is used.
		BindControls();

		XmlGameUserConfig userConfig = (XmlGameUserConfig)ServiceLocator.Get<UserConfigSection>().GetConfig();
		// A negative count stops counting; otherwise each enable adds one and saves, so 0 becomes
		// 1 on the first visit.
		if(userConfig.MainMenuVisits > -1) {
			userConfig.MainMenuVisits++;
			ServiceLocator.Get<UserConfigSection>().Save();
		}

		userMenuController = CreateUserMenuSlider(ButtonToggleUserMenu, CanvasSubUserMenu, ImageUserUp, null, null);

		if(!edition.DressCustomization) {
			ButtonAvatar.isVisible = false;
		}

		ServiceLocator.Get<ModeGameMenu>().EnabledCameraAds = true;

		GetWeb().ResetAuthToken();
		canExit = !(Application.platform == RuntimePlatform.IPhonePlayer);

		// The screen starts on its main content, so Back starts hidden.
		ButtonBack.isVisible = false;

		ButtonSettings.OnClick = OnSettingsClicked;
		ButtonCredits.OnClick = OnCreditsClicked;
		ButtonEdit.OnClick = OnEditClicked;
		ButtonLogout.OnClick = OnLogoutClicked;
		ButtonBack.OnClick = OnBackClicked;

		ButtonLogin.OnClick = OnLoginClicked;
		ButtonAvatar.OnClick = OnAvatarClicked;
		ButtonAchievements.OnClick = OnAchievementsClicked;

		ButtonExit.OnClick = OnExitClicked;
		ButtonExit.isVisible = canExit;

		// These buttons may be null, so handlers are set only when both are present;
		// RefreshProfileUi makes the same check.
		if (ButtonFbConnect != null && ButtonFbInvite != null)
		{
			ButtonFbConnect.OnClick = OnFacebookConnectClicked;
			ButtonFbInvite.OnClick = OnFacebookInviteClicked;
		}

		if (ButtonPlay != null)
		{
			ButtonPlay.OnClick = OnPlayClicked;
		}
		
		RefreshProfileUi();
		// False keeps the license check active on players other than the iPhone.
		ShowLicenseOrLocation(false);

		List<ClientCommand> pendingCommands = GetPendingItems();
		// Only a non-default profile can produce commands; they are queued, the transfer is put in
		// error mode, and the result comes back through HandleMessage.
		if (pendingCommands.Count>0) {
			ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommands(pendingCommands);
			ServiceLocator.Get<StateNetworkTransfer>().isErrorMode = true;
			this.PushState<StateNetworkTransfer>();
		}
	}


	/// <summary>
	/// If return "true" process the logic.
	/// </summary>
	protected virtual Boolean IsNavigationMessage(GameMessage m) {
		return m is SignupMenuState || m is LoginScreen || m is RegistrationMenu || m is ProfileDeleteScreen;
	}

	/// <summary>
	/// This method handle which button is clicked.
	/// </summary>	
	protected virtual void NavigateFromButton(Button m) {
		// Every navigation first switches to sub-screen mode: content hidden, Back shown, Exit
		// hidden. ShowContent undoes this, including for Credits.
		CanvasContent.isVisible = false;
		ButtonBack.isVisible = true;
		ButtonExit.isVisible = false;
		
		if(m == ButtonCredits) {
			// Credits leaves this screen entirely, after the profile is saved.
			SaveProfile(OpenCredits, true);
		} else if(m == ButtonSettings) {
			ServiceLocator.Get<ModeGameMenu>().EnabledCameraAds = false;
			ShowSubScreen(ServiceLocator.Get<PlainAvatarOptions>());
		} else if(m == ButtonAvatar) {
			ServiceLocator.Get<ModeGameMenu>().EnabledCameraAds = false;
			ShowSubScreen(ServiceLocator.Get<AvatarOptions>());
		} else if(m == ButtonAchievements) {
			ShowSubScreen(ServiceLocator.Get<AchievementsScreen>());
		} else if(m == ServiceLocator.Get<ModeMenu>().ButtonHelp) {
			ShowSubScreen(ServiceLocator.Get<HelpScreen>());
		}
	}

	protected virtual List<ClientCommand> GetPendingItems() {
		if(ServiceLocator.Get<ProfileManager>().GetCurrentProfile().IsDefaultProfile) {
			// An empty list, not null, because OnLateEnable reads Count.
			return new List<ClientCommand>();
		} else {
			List<ClientCommand> list = ServiceLocator.Get<AchievementManager>().CreateCommands();
			return list;
		}
	}
	
	protected virtual void ShowContent() {
		CanvasContent.isVisible = true;
		ServiceLocator.Get<ModeGameMenu>().EnabledCameraAds = true;

		ButtonBack.isVisible = false;
		ButtonExit.isVisible = canExit;
	}

	/// <summary>
	/// Public entry that runs the same navigation as a click on the given button.
	/// </summary>
	public void PressButton(Button m) {
		NavigateFromButton(m);
	}

	protected virtual Boolean IsBlockingMessage(GameMessage m) {
		LoginScreen login = m as LoginScreen;
		if(login != null) {
			return login.GetLoginPending();
		}

		RegistrationMenu registration = m as RegistrationMenu;
		if(registration != null) {
			return registration.GetWaiting();
		}

		ProfileDeleteScreen deletion = m as ProfileDeleteScreen;
		// Deletion counts as blocking unless a delete actually went ahead; this line is also
		// reached for a SignupMenuState, which makes it blocking.
		return deletion == null || deletion.DeleteCancelled;
	}
		
	/// <summary>
	/// Update the labels with the user information.
	/// </summary>
	protected virtual void RefreshProfileUi() {
		XmlProfile p = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();
		Boolean isLogged = !p.IsDefaultProfile;

		CanvasLoggedIn.isVisible = isLogged;
		CanvasLoggedOut.isVisible = !isLogged;

		// For the default profile, the nickname is used as a localization key, falling back to the
		// raw nickname when no translation exists.
		LabelUsername.SetText(!isLogged? Localization.GetOrDefault(p.Player.Nickname, p.Player.Nickname): p.Player.Nickname);

		if (ButtonFbConnect != null && ButtonFbInvite != null)
		{
			// Exactly one of the two shows: connect while the profile has no SocialId, invite once
			// it has one.
			ButtonFbConnect.isVisible = String.IsNullOrEmpty(ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.SocialId);
			ButtonFbInvite.isVisible = !ButtonFbConnect.isVisible;
		}

		ServiceLocator.Get<ModeGameMenu>().RefreshDressState();
	}


	/// <summary>
	/// Relaunch the license activity and location (after) if needed.
	/// </summary>
	private Boolean ShowLicenseOrLocation (Boolean canDisplay = false) {
		// Retrieve the configuration in order to know
		// if the license was read and accepted.
		XmlGameUserConfig XUserConfig = (XmlGameUserConfig)ServiceLocator.Get<UserConfigSection>().GetConfig();

		// Passing true, or running on the iPhone player, skips the license check.
		canDisplay = canDisplay || Application.platform == RuntimePlatform.IPhonePlayer;

        if (!canDisplay && !XUserConfig.AcceptedLicense)
        {
            this.PushState<LicenseState>();
            return true;
        }

		// Location is checked only after the license passes, so at most one state is pushed per
		// call; the result is true when a state was pushed.
		if(!XUserConfig.LocationChosen)  {
			this.PushState<LocationState>();
			return true;
		}
		
		return false;
	}
		
	private void ShowExit() {
		this.PushState<ExitScreen>();
	}

	private void OnSettingsClicked(Button m) {
		// Settings and credits run their navigation through DeferredExecutor instead of inside the
		// click handler.
		DeferredExecutor.Run(this, delegate { NavigateFromButton(m); });
	}

	private void OnCreditsClicked(Button m) {
		DeferredExecutor.Run(this, delegate { NavigateFromButton(m); });
	}

	private void OnEditClicked(Button m) {
		// The slider runs the action through ToggleScreen; the save and the push happen inside
		// that callback.
		userMenuController.ToggleScreen(this, SaveAndShowLoginScreen);
	}
		
	/// <summary>
	/// When the user wants to change the current player.
	/// </summary>		
	private void OnLogoutClicked(Button m) {
		userMenuController.ToggleScreen(this, SaveAndShowProfileDelete);
	}
		
	private void OnBackClicked(Button m) {
		OnBackRequested();
	}

	private void OnLoginClicked(Button m) {
		SaveProfile(ShowSignup, false);
	}

	private void OnAvatarClicked(Button m) {
		NavigateFromButton(m);
	}

	private void OnAchievementsClicked(Button m) {
		NavigateFromButton(m);
	}

	private void OnExitClicked(Button m) {
		SaveProfile(ShowExitScreen, false);
	}

	private void OnFacebookConnectClicked(Button m) {
		userMenuController.ToggleScreen(this, SaveAndShowFacebookConnect);
	}

	private void OnFacebookInviteClicked(Button m) {
		userMenuController.ToggleScreen(this, SaveAndShowFacebookInvite);
	}

	private void OnPlayClicked(Button m) {
		this.ChangeState<ModeSelectionScreen>();
	}

	private void OpenCredits() {
		this.ChangeState<CreditsMenu>();
	}

	private void SaveAndShowLoginScreen() {
		SaveProfile(ShowLoginScreen, false);
	}

	private void SaveAndShowProfileDelete() {
		SaveProfile(ShowProfileDelete, false);
	}

	private void ShowSignup() {
		this.PushState<SignupMenuState>();
	}

	private void ShowExitScreen() {
		this.PushState<ExitScreen>();
	}

	private void SaveAndShowFacebookConnect() {
		SaveProfile(ShowFacebookConnect, false);
	}

	private void SaveAndShowFacebookInvite() {
		SaveProfile(ShowFacebookInvite, false);
	}

	private void ShowLoginScreen() {
		this.PushState<LoginScreen>();
	}

	private void ShowProfileDelete() {
		this.PushState<ProfileDeleteScreen>();
	}

	private void ShowFacebookConnect() {
		this.PushState<FacebookConnectScreen>();
	}

	private void ShowFacebookInvite() {
		this.PushState<FacebookInviteScreen>();
	}
}
}
