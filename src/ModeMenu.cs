/*
 * Hosts the mode menu GUI and the hand-off from menu to play mode. ContinueToPlay first uploads
 * unsaved appearance settings through StateNetworkTransfer; when that transfer reports back,
 * HandleMessage records the saved state, pushes LoadingStatus and goes to play. Otherwise it
 * detaches the top child screen, registers ReturnToMenu as the pending action, pushes
 * LoadingStatus, frees unused assets and goes to play. If the loading is later cancelled,
 * ReturnToMenu runs once. The class also drives the help button and starts logins with a given
 * profile.
 */
using System;
using System.Linq;
using Magic.Game.Common;

public class ModeMenu : LightmapTransfer.ServiceLocator
{
	[Configuration.Platform(new MagicPlatform[0])]
	public Magic.Gui.Unity.Controls.Button ButtonHelp;
	[Configuration.Platform(new MagicPlatform[0])]
	public Magic.Gui.Unity.Controls.Label LabelProfileName;

	// read only in case of online tournament, others return null
	public App.Commands.StartTournamentModeRequest.TournamentStartInfo TournamentInfo { get { return tournamentInfo != null && tournamentInfo.Note == Get<App.Flow.ProfileManager>().GetCurrentProfile().Player.Nickname ? tournamentInfo : null; } set { if ((tournamentInfo = value) != null) tournamentInfo.Note = Get<App.Flow.ProfileManager>().GetCurrentProfile().Player.Nickname; } }

	protected Configuration.GameMessage ActiveScreen;
	/// <summary>
	/// Invoked by GotoModePlay without a null check, so it must be assigned before ContinueToPlay
	/// or an upload reply arrives.
	/// </summary>
	public System.Action GotoModePlayAction;
	/// <summary>
	/// A one-shot action: it runs only when a LoadingStatus reports a cancel, and is then cleared.
	/// </summary>
	private System.Action pendingLoadAction;
	/// <summary>
	/// The setter stamps this with the current nickname. The TournamentInfo getter returns it only
	/// while the current profile's nickname still matches, so switching profiles hides it.
	/// </summary>
	App.Commands.StartTournamentModeRequest.TournamentStartInfo tournamentInfo;

	public override void HandleMessage(Configuration.GameMessage m)
	{
		App.Flow.LoadingStatus loading = m as App.Flow.LoadingStatus;
		if (loading != null && loading.IsCanceled() && pendingLoadAction != null) {
			pendingLoadAction();
			pendingLoadAction = null;
		}
		App.Flow.StateNetworkTransfer transfer = m as App.Flow.StateNetworkTransfer;
		if (transfer != null && transfer.FindCommand<App.Commands.SetPropertyRequest>() != null) {
			// The saved flag follows the transfer: false while it is still transferring, true once
			// it has stopped.
			Get<App.Flow.ProfileManager>().GetCurrentProfile().Settings.OnlineSaved = !transfer.IsTransferring;
			PushState<App.Flow.LoadingStatus>();
			GotoModePlay();
		}
		base.HandleMessage(m);
	}

	public override void OnEnter()
	{
		base.OnEnter();
		// Non-mobile targets fetch FullRegistrationMenu and mobile targets BasicRegistrationMenu.
		// The returned instance is not kept.
		if (App.Globals.Global.TargetPlatform != MagicPlatform.MOBILE) Get<App.Registration.FullRegistrationMenu>(); else Get<App.Registration.BasicRegistrationMenu>();
		LevelOfDetail.Enabled = false;
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		// LevelOfDetail is disabled in OnEnter and re-enabled here with its camera cleared.
		LevelOfDetail.CameraTransform = null;
		LevelOfDetail.Enabled = true;
		SetScreenState(Magic.Gui.Unity.Reader.GuiReader.LoadGui(this, "ModeMenu", null));
		if (ButtonHelp != null) ButtonHelp.OnClick = OnHelpClicked;
	}

	protected virtual void GotoModePlay()
	{
		GotoModePlayAction();
	}

	public virtual void ContinueToPlay()
	{
		Magic.Game.Common.Profile.XmlProfile profile = Get<App.Flow.ProfileManager>().GetCurrentProfile();

		// Settings are uploaded only for a non-default profile whose settings flag is false. The
		// reply is handled in HandleMessage, which then goes to play.
		if (!profile.IsDefaultProfile && profile.Settings.OnlineSaved == false)
		{
			// store local settings to server via idle loading state
			App.Flow.StateNetworkTransfer s = Get<App.Flow.StateNetworkTransfer>(); s.EnqueueCommand(new App.Commands.SetPropertyRequest(Property.APPEARANCE, profile.Settings.ToString())); s.isErrorMode = true;
			AddChild(s);
		}
		else
		{
			// The first ServiceLocator child is treated as the active screen and detached before
			// loading starts.
			ActiveScreen = Children.OfType<LightmapTransfer.ServiceLocator>().FirstOrDefault();
			RemoveChild(ActiveScreen);
			pendingLoadAction = ReturnToMenu;
			PushState<App.Flow.LoadingStatus>();

			// Unused assets are dropped and a collection is forced before play mode is entered.
			AssetStreaming.AssetBundleManager.DeleteUnusedAssets();
			GC.Collect();
			GotoModePlay();
		}
	}

	public void SetActiveScreen(LightmapTransfer.ServiceLocator p)
	{
		ActiveScreen = p;
	}

	public virtual void SetHelpButtonEnabled(bool m)
	{
		if (ButtonHelp != null) ButtonHelp.isVisible = m;
	}

	public virtual void SetMenuEnabled(bool m)
	{
		GetScreenState().isVisible = m;
	}

	public void LoginWithProfile(Magic.Game.Common.Profile.XmlProfile profile)
	{
		Get<App.Flow.LoginScreen>().SetCredentials(profile.Player.Nickname, profile.Player.Password);
		PushState<App.Flow.LoginScreen>();
	}

	void ShowInTopScreen<T>() where T : LightmapTransfer.ServiceLocator
	{
		LightmapTransfer.ServiceLocator top = Children.OfType<LightmapTransfer.ServiceLocator>().FirstOrDefault();
		// Does nothing when there is no child screen.
		if (top != null) top.PushState<T>();
	}

	void OnHelpClicked(Magic.Gui.Unity.Controls.Button pgui)
	{
		// the main menu's own content opens the help pages as its sub screen, other screens their quick help
		App.Achievements.MainMenuScreen menu = Children.OfType<LightmapTransfer.ServiceLocator>().FirstOrDefault() as App.Achievements.MainMenuScreen;
		// The help button press is forwarded to the main menu screen only while its content canvas
		// is visible.
		if (menu != null && menu.CanvasContent.isVisible) menu.PressButton(pgui); else
		ShowInTopScreen<App.Registration.QuickHelpMenu>();
	}

	void ReturnToMenu()
	{
		// Releases the assets owned by this menu, then re-attaches LoadingStatus, setting alb
		// before adding it and alc after.
		AssetStreaming.AssetBundleManager.ReleaseOwnerAssets(this);
		App.Flow.LoadingStatus loading = Get<App.Flow.LoadingStatus>();
		loading.alb = true;
		AddChild(loading);
		loading.alc = false;
	}
}
