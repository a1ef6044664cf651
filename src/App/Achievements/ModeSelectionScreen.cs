/*
 * Drives the game mode selection screen, which shares the user menu, profile display and
 * sub-screen handling of MainMenuScreen and adds one radio button per mode. On enable it loads its
 * layout, registers on the menu stack, wires the buttons, builds a ModeEntry per mode canvas and
 * restores the saved mode from the user config. The chosen mode is held in currentMode. It is
 * written to the user config on every SaveProfile call, which each save-then-navigate path uses,
 * and the config is saved again on exit. Back closes an open sub-screen, or else saves and returns
 * to MainMenuScreen.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Reader;

using App.Controls;
using App.Flow;
using App.Globals;
using App.Registration;
using Configuration;
using Geometry;
using LightmapTransfer;
using ProfileManager = App.Flow.ProfileManager;

namespace App.Achievements {
public class ModeSelectionScreen: MenuScreen {
	
	public Button   ButtonTracks;
	public Button   ButtonSettings;
	public Button   ButtonCredits;
	
	public Button   ButtonLogout;
	public Button   ButtonEdit;
	public Button   ButtonAvatar;
	public Button   ButtonAchievements;

	public Button   ButtonLogin;

	public Button   ButtonBack;
	
	public Canvas   CanvasContent;
	
	public Canvas   CanvasLoggedOut;
	
	public Canvas   CanvasLoggedIn;
	public Label    LabelUsername;

	public Canvas      CanvasModeDefault;
	public Canvas      CanvasModeExtreme;
	public Canvas      CanvasModeBlackIce;
	public Canvas      CanvasModeLastRun;
	public Canvas      CanvasModeFreeride;
	public Canvas      CanvasModeTimeAttack;
	public Canvas      CanvasModeArcade;
	public Canvas      CanvasModeParallel;
	
	public RadioButton RadioButtonDefault;
	public RadioButton RadioButtonExtreme;
	public RadioButton RadioButtonBlackIce;
	public RadioButton RadioButtonLastRun;
	public RadioButton RadioButtonFreeride;
	public RadioButton RadioButtonTimeAttack;
	public RadioButton RadioButtonArcade;
	public RadioButton RadioButtonParallel;
	
	public Button         ButtonToggleUserMenu;
	public Canvas         CanvasSubUserMenu;
	public Image          ImageUserUp;	
	
	public Text     TextInfo;

	[Platform(new MagicPlatform[] { })]
	public  Button		ButtonFbConnect;
	
	[Platform(new MagicPlatform[] { })]	
	public  Button		ButtonFbInvite;


	private XmlGameEdition edition;
	/// <summary>
	/// Mode currently selected; set only by SelectMode after the initial load, and read by
	/// SaveProfile.
	/// </summary>
	protected ModeChoice currentMode;
	/// <summary>
	/// Built in OnLateEnable with one entry for each of the eight ModeChoice values.
	/// </summary>
	private Dictionary<ModeChoice, ModeEntry> modes;
	
	protected PanelSlider userMenuController;
	
	protected override void OnBackRequested() {
		if(CloseSubScreen()) {
			CanvasContent.isVisible = true;
		} else {
			// With no sub-screen open, Back saves the mode and profile, then changes to
			// MainMenuScreen.
			SaveProfile(GoToMainMenu, true);
		}
	}
	
	protected override void SaveProfile(System.Action m, Boolean n = true) {
		XmlGameUserConfig userConfig = ServiceLocator.Get<UserConfigSection>().GetConfig() as XmlGameUserConfig;
		// Without the config, it fails and returns before the base call, so the follow-up action m
		// never runs.
		if (userConfig == null)
		{
			Global.Fail("XmlGameUserConfig is null");
			return;
		}

		// Save mode selection
		if (currentMode == ModeChoice.Parallel) {
			userConfig.TrackTypeIsParallel = true;
			userConfig.GameMode = GameMode.DEFAULT;
		} else {
			userConfig.TrackTypeIsParallel = false;
			// Other choices are cast by number, so each ModeChoice value must equal its GameMode
			// value; Extreme (9) is stored as GameMode 9.
			userConfig.GameMode = (GameMode)currentMode;
		}
		// The user config is saved before the base save runs the callback.
		ServiceLocator.Get<UserConfigSection>().Save();

		base.SaveProfile(m, n);
	}
	
	/// <summary>
	/// This method handle the message from some state.
	/// </summary>
	public override void HandleMessage(GameMessage m) {

		if(m is StateNetworkTransfer) {
			StateNetworkTransfer transfer = m as StateNetworkTransfer;
			if(transfer != null) {
				ServiceLocator.Get<AchievementManager>().OnCommandCompleted(transfer);
			}
		} else if(IsNavigationMessage(m)) {
			RefreshProfileUi();
			if(!IsBlockingMessage(m)) {
			if(currentSubScreen is AchievementsScreen) {
				ServiceLocator.Get<AchievementsScreen>().Refresh();
			}
			
			if(m is RegistrationMenu) {
				PushState<FacebookConnectScreen>();
			}
			}
		} else if(m is FacebookConnectScreen) {
			RefreshProfileUi();
			if((m as FacebookConnectScreen).IsLoggedIn()) {
				PushState<FacebookInviteScreen>();
			}
		}
		
		base.HandleMessage(m);
	}
	
	public override void OnExit() {
		// Saves the user config whenever this state exits, whatever path led there.
		ServiceLocator.Get<UserConfigSection>().Save();
		ServiceLocator.Get<MenuStack>().Pop(this);
		
		base.OnExit();
	}
	
	public override void HandleEvent(object m, ref Boolean n) {
		
		if((m is ProfileManager.ProfileChangedMessage) || 
		   (m is CultureMap.LocaleHelper) ) {
			RefreshProfileUi();
		}
		
		base.HandleEvent(m, ref n);
	}
	
	/// <summary>
	/// When some state will be at top of states's stack.
	/// </summary>
	protected override void OnLateEnable() {
		base.OnLateEnable();
		
		edition = (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;
		String facebookFolder = edition.IsFacebookEnabled()?"facebook":"non-facebook";
		String guiFile = "StateMenuModeSelection";
		
		// Add the folder to the possible "gui files to load".
		List<String> folders = new List<String>();
		
		folders.Add(facebookFolder);
		
		// Now we change the default gui.xml with the defined gui for this state.
		this.SetScreenState(GuiReader.LoadGui(this, guiFile, folders));
		
		ServiceLocator.Get<MenuStack>().Push(this);
		BindControls();
		
		userMenuController = CreateUserMenuSlider(ButtonToggleUserMenu, CanvasSubUserMenu, ImageUserUp, null, null);
		
		if (!edition.DressCustomization)
		{
			ButtonAvatar.isVisible = false;
		}
					
		GetWeb().ResetAuthToken();		
		
		ButtonTracks.OnClick = OnTracksClicked;
		ButtonSettings.OnClick = OnSettingsClicked;
		ButtonCredits.OnClick = OnCreditsClicked;
		
		ButtonEdit.OnClick = OnEditClicked;
		ButtonLogout.OnClick = OnLogoutClicked;
		ButtonBack.OnClick = OnBackClicked;

		ButtonLogin.OnClick = OnLoginClicked;
		ButtonAvatar.OnClick = OnAvatarClicked;
		ButtonAchievements.OnClick = OnAchievementsClicked;

		if (ButtonFbConnect != null && ButtonFbInvite != null)
		{
			ButtonFbConnect.OnClick = OnFacebookConnectClicked;
			ButtonFbInvite.OnClick = OnFacebookInviteClicked;
		}
		
		// this state only
		modes = new Dictionary<ModeChoice, ModeEntry>();
		// Each entry takes the first RadioButton and Label inside its canvas.
		modes.Add(ModeChoice.Arcade, new ModeEntry(CanvasModeArcade));
		modes.Add(ModeChoice.Extreme, new ModeEntry(CanvasModeExtreme));
		modes.Add(ModeChoice.BlackIce, new ModeEntry(CanvasModeBlackIce));
		modes.Add(ModeChoice.LastRun, new ModeEntry(CanvasModeLastRun));
		modes.Add(ModeChoice.Freeride, new ModeEntry(CanvasModeFreeride));
		modes.Add(ModeChoice.TimeAttack, new ModeEntry(CanvasModeTimeAttack));
		modes.Add(ModeChoice.Parallel, new ModeEntry(CanvasModeParallel));
		modes.Add(ModeChoice.Default, new ModeEntry(CanvasModeDefault));
		
		foreach (ModeChoice mode in modes.Keys) {
			// Copied into a local so each delegate captures its own mode rather than the shared
			// loop variable.
			ModeChoice imode = mode;
			modes[mode].RadioToggle.OnClick = delegate { SelectMode(imode); };
			// The label key is built from the enum name, for example
			// StateMenuModeSelection.LastRun.
			modes[mode].Label.SetText(Localization.Get("StateMenuModeSelection." + mode));
		}
		
		// Handle current mode selection
		XmlGameUserConfig userConfig = ServiceLocator.Get<UserConfigSection>().GetConfig() as XmlGameUserConfig;
		if (userConfig == null)
		{
			Global.Fail("XmlGameUserConfig is null");
			return;
		}
		
		// The stored number maps straight back to ModeChoice, and DEFAULT with the parallel flag
		// becomes Parallel. SelectMode needs a value that is a key of modes, or the lookup throws.
		currentMode = (ModeChoice)userConfig.GameMode;
		if (userConfig.GameMode == GameMode.DEFAULT && userConfig.TrackTypeIsParallel) {
			currentMode = ModeChoice.Parallel;
		}
		SelectMode(currentMode);
		RefreshProfileUi();
	}
	
	protected virtual Boolean IsNavigationMessage(GameMessage m) {
		return (m is SignupMenuState) || (m is LoginScreen) || (m is RegistrationMenu) || (m is ProfileDeleteScreen);
	}
	
	/// <summary>
	/// Hook that lets a subclass change the info text before it is shown; it does nothing here.
	/// </summary>
	protected virtual void ModifyInfoText(ref String m) {
		
	}
	
	protected virtual Boolean IsBlockingMessage(GameMessage m) {
		LoginScreen n = m as LoginScreen;
		if(n != null) {
			return n.GetLoginPending();
		}
		RegistrationMenu o = m as RegistrationMenu;
		if(o != null) {
			return o.GetWaiting();
		}
		ProfileDeleteScreen p = m as ProfileDeleteScreen;
		// Same rule as in MainMenuScreen: blocking unless a delete went ahead, and always blocking
		// for SignupMenuState.
		return p == null || p.DeleteCancelled;
	}

	/// <summary>
	/// Update the labels with the user information.
	/// </summary>
	protected virtual void RefreshProfileUi() {
		XmlProfile p = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();
		Boolean isLogged = !p.IsDefaultProfile;

		CanvasLoggedIn.isVisible = isLogged;
		CanvasLoggedOut.isVisible = !isLogged;

		LabelUsername.SetText(!isLogged? Localization.GetOrDefault(p.Player.Nickname, p.Player.Nickname): p.Player.Nickname);


		if (ButtonFbConnect != null && ButtonFbInvite != null)
		{
			ButtonFbConnect.isVisible = String.IsNullOrEmpty(ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.SocialId);
			ButtonFbInvite.isVisible = !ButtonFbConnect.isVisible;
		}

		ServiceLocator.Get<ModeGameMenu>().RefreshDressState();
	}
	
	/// <summary>
	/// LoadingStatus is pushed before the navigator opens TrackSelectionMenu.
	/// </summary>
	private void OpenTrackSelection() {
		PushState<LoadingStatus>();
		GetNavigator().Open(ServiceLocator.Get<TrackSelectionMenu>());
	}
	
	private void NavigateFromButton(Button m) {
		// Unlike MainMenuScreen, Back and Exit visibility are not changed here; only the content
		// canvas hides, and OnBackRequested shows it again.
		if(m == ButtonCredits) {
			SaveProfile(OpenCredits, true);
		} else if(m == ButtonSettings) {
			CanvasContent.isVisible = false;
			ServiceLocator.Get<ModeGameMenu>().EnabledCameraAds = false;
			ShowSubScreen(ServiceLocator.Get<PlainAvatarOptions>());
		} else if(m == ButtonAvatar) {
			CanvasContent.isVisible = false;
			ServiceLocator.Get<ModeGameMenu>().EnabledCameraAds = false;
			ShowSubScreen(ServiceLocator.Get<AvatarOptions>());
		} else if(m == ButtonAchievements) {
			CanvasContent.isVisible = false;
			ShowSubScreen(ServiceLocator.Get<AchievementsScreen>());
		}
	}
	
	private void SelectMode(ModeChoice m) {
		currentMode = m;
		
		// Only the chosen entry's radio is enabled here.
		modes[m].RadioToggle.SetEnabled(true);
		
		// The key is TextInfo's qualified id plus the mode name, so Arcade gives the qualified id
		// followed by ".Arcade".
		String n = Localization.Get(TextInfo.GetQualifiedId() + "." + currentMode);
		ModifyInfoText(ref n);
		TextInfo.SetText(n);
	}

	private void GoToMainMenu() {
		this.ChangeState<MainMenuScreen>();
	}
	
	private void OnTracksClicked(Button m) {
		// Saving first persists the chosen mode before track selection opens.
		SaveProfile(OpenTrackSelection, true);
	}
	
	private void OnSettingsClicked(Button m) {
		DeferredExecutor.Run(this, delegate { NavigateFromButton(m); });
	}
	
	private void OnCreditsClicked(Button m) {
		DeferredExecutor.Run(this, delegate { NavigateFromButton(m); });
	}
	
	private void OnEditClicked(Button m) {
		userMenuController.ToggleScreen(this, SaveAndShowLoginScreen);
	}
	
	private void OnLogoutClicked(Button m) {
		userMenuController.ToggleScreen(this, SaveAndShowProfileDelete);
	}
	
	/// <summary>
	/// Go back to main menu.
	/// </summary>	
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

	private void OnFacebookConnectClicked(Button m) {
		userMenuController.ToggleScreen(this, SaveAndShowFacebookConnect);
	}

	private void OnFacebookInviteClicked(Button m) {
		userMenuController.ToggleScreen(this, SaveAndShowFacebookInvite);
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
		PushState<SignupMenuState>();
	}
	
	private void SaveAndShowFacebookConnect() {
		SaveProfile(ShowFacebookConnect, false);
	}
	
	private void SaveAndShowFacebookInvite() {
		SaveProfile(ShowFacebookInvite, false);
	}
	
	private void ShowLoginScreen() {
		PushState<LoginScreen>();
	}
	
	private void ShowProfileDelete() {
		PushState<ProfileDeleteScreen>();
	}
	
	private void ShowFacebookConnect() {
		PushState<FacebookConnectScreen>();
	}
	
	private void ShowFacebookInvite() {
		PushState<FacebookInviteScreen>();
	}
	
	/// <summary>
	/// Groups a mode's canvas with the first RadioButton and Label inside it; with a null canvas,
	/// both stay null.
	/// </summary>
	public class ModeEntry {
		public Canvas     Canvas = null;
		public RadioButton RadioToggle = null;
		public Label   Label = null;
		
		public ModeEntry(Canvas m) {
			Canvas = m;
			if(Canvas != null) {
				RadioToggle = System.Linq.Enumerable.FirstOrDefault<RadioButton>(m.GetAllControlsByType<RadioButton>());
				Label = System.Linq.Enumerable.FirstOrDefault<Label>(m.GetAllControlsByType<Label>());
			}
		}
	}
	
	/// <summary>
	/// These numbers are cast to and from GameMode by SaveProfile and OnLateEnable, so they must
	/// not change; Parallel (0) is never written as a GameMode.
	/// </summary>
	public enum ModeChoice {
		Default = 1,
		BlackIce = 5,
		Extreme = 9,
		LastRun = 7,
		Freeride = 4,
		TimeAttack = 6,
		Arcade = 8,
		Parallel = 0
	}
}
}
