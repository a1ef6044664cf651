/*
 * Shows the duel menu, from which the player opens the public or the friend duel subscreen. Both
 * buttons go through RequestOpen. While the player is still on the default profile, it keeps the
 * clicked button in pendingButton and pushes signup, and HandleMessage opens that submenu once a
 * profile screen returns with a non-default profile. While a subscreen is shown, CanvasContent is
 * hidden. Back closes the subscreen and restores the content, or leaves for the main menu.
 * SelectedRaceType lets a caller open a submenu on entry and is reset on exit.
 */
using System;
using System.Collections.Generic;
using App.Globals;
using LightmapTransfer;
using Configuration;
using App.Controls;
using Geometry;
using App.Registration;
using App.Flow;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;

namespace App.Achievements
{
  public class DuelMenu : MenuScreen
  {
    /// <summary>
    /// Button whose submenu waits until the player has left the default profile; only RequestOpen
    /// sets it.
    /// </summary>
    private Button pendingButton;
    public Button ButtonBack;
    public Button ButtonPublicDuel;
    public Button ButtonFriendDuel;
    public Canvas CanvasContent;
    public Canvas CanvasInvitations;
    public Label LabelInvitations;
    public bool IsReady;
    /// <summary>
    /// Set before entry to open a submenu directly: DUEL_PUBLIC or DUEL_FRIEND; any other value
    /// leaves the menu as it is.
    /// </summary>
    public RaceType SelectedRaceType = RaceType.UNDEFINED;

    protected override void OnBackRequested()
    {
      if (this.CloseSubScreen())
        this.CanvasContent.isVisible = true;
      else
        this.ChangeState<MainMenuScreen>();
    }

    public override void HandleMessage(GameMessage message)
    {
      base.HandleMessage(message);
      // Only messages from the signup, login, registration or profile deletion screens count, and
      // only once the current profile is no longer the default one.
      if (!this.IsProfileMessage(message) || ServiceLocator.Get<ProfileManager>().GetCurrentProfile().IsDefaultProfile)
        return;
      this.OpenSubmenu(this.pendingButton);
    }

    public override void OnExit()
    {
      ServiceLocator.Get<MenuStack>().Pop(this);
      SelectedRaceType = RaceType.UNDEFINED;
      base.OnExit();
    }

    protected override void OnLateEnable()
    {
      base.OnLateEnable();
      // Pushed here and popped in OnExit, so the menu stack holds this screen while it is enabled.
      ServiceLocator.Get<MenuStack>().Push(this);
      ((ServiceLocator) this).SetScreenState((ScreenState) Magic.Gui.Unity.Reader.GuiReader.LoadGui((ServiceLocator) this, "StateGameMenuDuel", (List<string>) null));
      this.CanvasInvitations.isVisible = false;
      this.ButtonPublicDuel.OnClick = new System.Action<Button>(this.OnPublicDuelClick);
      this.ButtonFriendDuel.OnClick = new System.Action<Button>(this.OnFriendDuelClick);
      this.ButtonBack.OnClick = new System.Action<Button>(this.OnBackClick);
      this.UpdateInvitations();
      // Runs last, after the buttons are wired, because RequestOpen and OpenSubmenu compare
      // against ButtonPublicDuel and ButtonFriendDuel.
      this.TryOpenPendingDuel();
    }

    private void UpdateInvitations()
    {
      int pendingInvitationsEvent = ServiceLocator.Get<FriendDuelMenu>().PendingChallenges;
      // The badge shows only when the count is above zero: 3 shows "3", while 0 hides the canvas.
      this.CanvasInvitations.isVisible = pendingInvitationsEvent > 0;
      this.LabelInvitations.SetText(pendingInvitationsEvent.ToString());
    }

    protected bool TryOpenPendingDuel()
    {
      if (this.SelectedRaceType == RaceType.DUEL_PUBLIC)
      {
        this.RequestOpen(this.ButtonPublicDuel);
        return true;
      }
      if (this.SelectedRaceType == RaceType.DUEL_FRIEND)
      {
        this.RequestOpen(this.ButtonFriendDuel);
        return true;
      }
      return false;
    }

    private bool IsProfileMessage(GameMessage message)
    {
      if (!((object) message is SignupMenuState) && !((object) message is LoginScreen) && !((object) message is RegistrationMenu))
        return (object) message is ProfileDeleteScreen;
      return true;
    }

    private void RequestOpen(Button button)
    {
      if (ServiceLocator.Get<ProfileManager>().GetCurrentProfile().IsDefaultProfile)
      {
        this.pendingButton = button;
        this.PushState<SignupMenuState>();
      }
      else
        this.OpenSubmenu(button);
    }

    protected override bool CloseSubScreen()
    {
      bool b = base.CloseSubScreen();
      // Closing a subscreen such as the friend duel menu may have changed the pending challenge
      // count, so the badge is refreshed.
      if (b)
        this.UpdateInvitations();
      return b;
    }

    private void OpenSubmenu(Button button)
    {
      this.CanvasContent.isVisible = false;
      if (button == this.ButtonPublicDuel)
        this.ShowSubScreen((ServiceLocator) ServiceLocator.Get<PublicDuelMenu>());
      else if (button == this.ButtonFriendDuel)
        this.ShowSubScreen((ServiceLocator) ServiceLocator.Get<FriendDuelMenu>());
    }

    private void OnPublicDuelClick(Button button)
    {
      this.RequestOpen(button);
    }

    private void OnFriendDuelClick(Button button)
    {
      this.RequestOpen(button);
    }

    private void OnBackClick(Button button)
    {
      this.OnBackRequested();
    }
  }
}
