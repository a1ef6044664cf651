namespace App.Screens
{
  using App.Achievements;
  using App.Flow;
  using App.Globals;
  using Configuration;
  using LightmapTransfer;

  public class FbGiftState : FacebookPostState
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="FbGiftState"/> class.
    /// </summary>
    public FbGiftState() {
    }

    /// <summary>
    /// Called when a message is received.
    /// </summary>
    /// <param name="sender"></param>
    public override void HandleMessage(GameMessage sender)
    {
      base.HandleMessage(sender);

      if (sender is BonusMessageState)
      {
        BonusMessageState popup = sender as BonusMessageState;
        switch (this.CurrentStep)
        {
          case FacebookLoginState.FacebookLoginStep.Unknown:
            {
              if (popup.IsAccepted())
              {
                this.OnLoginAccepted();
              }
              else
              {
                this.OnLoginFailed();
              }

              break;
            }
          case FacebookLoginState.FacebookLoginStep.Retry:
            {
              if (popup.IsAccepted())
              {
                ServiceLocator.Get<UserConfigSection>().GetConfig().ShowSocialLogin = true;
                ServiceLocator.Get<UserConfigSection>().Save();
                this.ShowStep(FacebookLoginState.FacebookLoginStep.Idle, this.GetStatusMessage());
                this.PushState<FbPluginManager>().Invoke("logout", new string[0]);
              }
              else
              {
                this.OnLoginFailed();
              }

              break;
            }
        }
      }
    }

    /// <summary>
    /// Sets the step to execute
    /// </summary>
    /// <param name="popupValue">The popup value</param>
    /// <param name="informText">The inform text</param>
    protected override void ShowStep(FacebookLoginState.FacebookLoginStep popupValue, string informText)
    {
      if (popupValue == FacebookLoginState.FacebookLoginStep.Unknown || popupValue == FacebookLoginState.FacebookLoginStep.Retry)
      {
        this.CurrentStep = popupValue;

        if (ServiceLocator.Get<MobileWalletPopup>().IsActive())
        {
          ServiceLocator.Get<MobileWalletPopup>().NextState();
        }

        ServiceLocator.Get<BonusMessageState>().bonusType = "gfp";
        ServiceLocator.Get<BonusMessageState>().message = informText;
        this.PushState<BonusMessageState>();
      }
      else
      {
        base.ShowStep(popupValue, informText);
      }
    }

    /// <summary>
    /// Instantiates the bonus notification
    /// </summary>
    protected override void SetLoggedIn()
    {
      this.ShowGiftNotification();

      base.SetLoggedIn();
    }

    /// <summary>
    /// Instantiates the gift notification
    /// </summary>
    private void ShowGiftNotification()
    {
      int coins = ServiceLocator.Get<SkiEconomy>().PurchaseByKey("gfp");

      if (coins > 0)
      {
        NotificationPopup.Notification notificationData = new NotificationPopup.Notification();
        notificationData.Title = Localization.Get("StateNotificationPopup.LabelTitle.GiftFbPost");
        notificationData.Title = notificationData.Title.Replace("%x%", coins.ToString());
        notificationData.Description = Localization.Get("StateNotificationPopup.TextDesc.GiftFbPost");
        notificationData.IconPath = Localization.Get("StateNotificationPopup.IconPath.GiftFbPost");

        ServiceLocator.Get<NotificationPopup>().QueueNotification(notificationData);
      }
    }
  }
}
