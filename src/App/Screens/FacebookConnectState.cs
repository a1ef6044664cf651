/*
 * Extends the social-login screen so that the Unknown and Retry steps show a pushed
 * BonusMessageState dialog instead of the base display. ShowStep records the step in CurrentStep,
 * and HandleMessage later reads it to decide what the dialog's answer means. Reaching the LoggedIn
 * step also calls SkiEconomy.PurchaseByKey with "gfc" and queues a notification when the returned
 * amount is positive.
 */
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
    public override void HandleMessage(GameMessage s)
    {
      // The base class handles every message first, so its handling always runs before the dialog
      // answer below.
      base.HandleMessage(s);
      if (s is BonusMessageState)
      {
        BonusMessageState t = s as BonusMessageState;
        // CurrentStep was set by ShowStep before the dialog was pushed, so it tells which question
        // was answered; any other step ignores the answer.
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
            // A declined retry fails the login, and nothing below runs.
            if (!t.IsAccepted())
            {
              this.OnLoginFailed();
              break;
            }

            // On an accepted retry, ShowSocialLogin is set and saved before the screen returns to
            // Idle and a "logout" call goes through FbPluginManager.
            Get<UserConfigSection>().GetConfig().ShowSocialLogin = true;
            Get<UserConfigSection>().Save();
            this.ShowStep(FacebookLoginState.FacebookLoginStep.Idle, this.GetStatusMessage());
            this.PushState<FbPluginManager>().Invoke("logout", new string[0]);
            break;
          }
        }
      }
    }

    protected override void ShowStep(FacebookLoginState.FacebookLoginStep s, string t)
    {
      // Unknown and Retry are shown as a dialog. The step is stored for HandleMessage, an active
      // MobileWalletPopup is moved on first, and then the dialog's fields are filled.
      if (s == FacebookLoginState.FacebookLoginStep.Unknown || s == FacebookLoginState.FacebookLoginStep.Retry)
      {
        this.CurrentStep = s;
        if (Get<MobileWalletPopup>().IsActive())
        {
          Get<MobileWalletPopup>().NextState();
        }

        // The type and message are set before PushState, so they are in place when the dialog is
        // pushed.
        Get<BonusMessageState>().bonusType = "gfc";
        Get<BonusMessageState>().message = t;
        this.PushState<BonusMessageState>();
      }
      else
      {
        base.ShowStep(s, t);
      }

      // This check runs after either branch, so the gift notice follows the base display of
      // LoggedIn.
      if (s == FacebookLoginState.FacebookLoginStep.LoggedIn)
      {
        this.ShowGiftNotification();
      }
    }

    private void ShowGiftNotification()
    {
      // The returned value is the gift amount; zero or less queues nothing.
      int gift = Get<SkiEconomy>().PurchaseByKey("gfc");
      if (gift > 0)
      {
        NotificationPopup.Notification notification = new NotificationPopup.Notification();
        notification.Title = Localization.Get("StateNotificationPopup.LabelTitle.GiftFbConnect");
        // The %x% placeholder in the localized title becomes the amount; for example, 50 replaces
        // %x% with "50".
        notification.Title = notification.Title.Replace("%x%", gift.ToString());
        notification.Description = Localization.Get("StateNotificationPopup.TextDesc.GiftFbConnect");
        notification.IconPath = Localization.Get("StateNotificationPopup.IconPath.GiftFbConnect");
        Get<NotificationPopup>().QueueNotification(notification);
      }
    }
  }
}
