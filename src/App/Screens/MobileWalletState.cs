namespace App.Screens
{
  using App.Commands;
  using App.Flow;
  using App.Globals;
  using Configuration;
  using LightmapTransfer;

  public class MobileWalletState : ServiceLocator
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="MobileWalletState"/> class.
    /// </summary>
    public MobileWalletState() {
    }

    /// <summary> The in-app manager </summary>
    private InAppManager inAppManager;

    /// <summary> The wallet popup </summary>
    private MobileWalletPopup walletPopup;

    public override void OnExit()
    {
      this.inAppManager = null;
      base.OnExit();
    }

    public override void OnEnter()
    {
      base.OnEnter();
      this.inAppManager = ServiceLocator.Get<InAppManager>();
      this.walletPopup = ServiceLocator.Get<MobileWalletPopup>();
      this.walletPopup.SetMode(MobileWalletPopup.WalletMode.Status);
      this.UpdateStatus();
    }

    public override void OnUpdate()
    {
      base.OnUpdate();
      this.UpdateStatus();
    }

    /// <summary>
    /// Handles dialog result events
    /// </summary>
    /// <param name="sender">The sender</param>
    public override void HandleMessage(GameMessage sender)
    {
      base.HandleMessage(sender);

      if (sender is MobileWalletPopup)
      {
        MobileWalletPopup popup = sender as MobileWalletPopup;

        if (popup.PressedButton == "ButtonRetry")
        {
          this.inAppManager.RedeemPurchases();
        }
        else if (popup.PressedButton == "ButtonCancelRight")
        {
          this.inAppManager.ResetState();
        }
        else
        {
          NextState();
        }
      }
    }

    /// <summary>
    /// Updates the gui status
    /// </summary>
    private void UpdateStatus()
    {
      if (this.inAppManager == null)
        return;

      if (!this.walletPopup.IsActive())
        ((GameMessage)this).AddChild(this.walletPopup);

      InAppManager.InventoryState state = this.inAppManager.GetState();
      // do not differentiate between an additional error message --> use the state
      string message = state != InAppManager.InventoryState.Empty ? "StateGameMobileWalletStatus.Error" : "StateGameMobileWalletStatus.Progress";

      switch (state)
      {
        case InAppManager.InventoryState.Empty:
          this.NextState();
          return;
        case InAppManager.InventoryState.Ready:
          this.walletPopup.SetTitleStyle(MobileWalletPopup.WalletTitleStyle.Status);
          this.walletPopup.SetButtonStyle(MobileWalletPopup.WalletButtonStyle.Progress);
          this.walletPopup.SetButtons(MobileWalletPopup.WalletButtons.CancelRight | MobileWalletPopup.WalletButtons.Progress);
          break;
        case InAppManager.InventoryState.Failed:
          this.walletPopup.SetTitleStyle(MobileWalletPopup.WalletTitleStyle.Status);
          this.walletPopup.SetButtonStyle(MobileWalletPopup.WalletButtonStyle.Error);
          this.walletPopup.SetButtons(MobileWalletPopup.WalletButtons.Retry | MobileWalletPopup.WalletButtons.CancelRight);
          break;
      }

      this.walletPopup.SetText(Localization.Get(message));
    }
  }
}
