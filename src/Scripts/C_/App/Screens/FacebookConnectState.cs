namespace App.Screens
{
  using App.Achievements;
  using App.Flow;
  using App.Globals;
  using Configuration;
  using LightmapTransfer;
  using System;

  public class FacebookConnectState : FacebookConnectScreen
  {
    public override void OnMessage(GameMessage s)
    {
      base.OnMessage(s);
      if (s is BonusMessageState)
      {
        BonusMessageState t = s as BonusMessageState;
        switch (this.CurrentStep)
        {
          case FacebookLoginState.FacebookLoginStep.Unknown:
          {
            if (t.IsAccepted())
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
            if (!t.IsAccepted())
            {
              this.OnLoginFailed();
              break;
            }

            am<UserConfigSection>().aC().ShowSocialLogin = true;
            am<UserConfigSection>().ac();
            this.ShowStep(FacebookLoginState.FacebookLoginStep.Idle, this.GetStatusMessage());
            this.aL<FbPluginManager>().Invoke("logout", new string[0]);
            break;
          }
        }
      }
    }

    protected override void ShowStep(FacebookLoginState.FacebookLoginStep s, string t)
    {
      if (s == FacebookLoginState.FacebookLoginStep.Unknown || s == FacebookLoginState.FacebookLoginStep.Retry)
      {
        this.CurrentStep = s;
        if (am<MobileWalletPopup>().ap())
        {
          am<MobileWalletPopup>().aR();
        }

        am<BonusMessageState>().bonusType = "gfc";
        am<BonusMessageState>().message = t;
        this.aL<BonusMessageState>();
      }
      else
      {
        base.ShowStep(s, t);
      }

      if (s == FacebookLoginState.FacebookLoginStep.LoggedIn)
      {
        this.ShowGiftNotification();
      }
    }

    private void ShowGiftNotification()
    {
      int gift = am<SkiEconomy>().PurchaseByKey("gfc");
      if (gift > 0)
      {
        NotificationPopup.Notification notification = new NotificationPopup.Notification();
        notification.Title = Localization.b("StateNotificationPopup.LabelTitle.GiftFbConnect");
        notification.Title = notification.Title.Replace("%x%", gift.ToString());
        notification.Description = Localization.b("StateNotificationPopup.TextDesc.GiftFbConnect");
        notification.IconPath = Localization.b("StateNotificationPopup.IconPath.GiftFbConnect");
        am<NotificationPopup>().QueueNotification(notification);
      }
    }
  }
}
