/*
 * After a login or profile update produces a non-default profile, calls SkiEconomy.PurchaseByKey
 * with "go". When that returns a positive count, it queues a localized notification popup whose
 * title shows the count. Both overrides return the base result unchanged.
 */
namespace App.Screens
{
	using Magic.Game.Common.Profile;
	using App.Achievements;
	using LightmapTransfer;
	using App.Globals;
	using App.Flow;
	
	public class GiftAwareProfileManager : ProfileManager
	{
		public override XmlProfile Login(string userName, string password)
		{
			XmlProfile outvar = base.Login(userName, password);
			if (!outvar.IsDefaultProfile)
			{
				this.ShowGiftNotification();
			}
			return outvar;
		}
		
		public override XmlProfile UpdateCurrentProfile(string userName, string password)
		{
			XmlProfile outvar = base.UpdateCurrentProfile(userName, password);
			if (!outvar.IsDefaultProfile)
			{
				this.ShowGiftNotification();
			}
			return outvar;
		}
		
		private void ShowGiftNotification()
		{
			// The returned count decides whether a popup is shown at all and fills its title; zero
			// or a negative value shows nothing.
			int goStars = ServiceLocator.Get<SkiEconomy>().PurchaseByKey("go");
			if (goStars > 0)
			{
				NotificationPopup.Notification notification = new NotificationPopup.Notification();
				
				notification.Title = Localization.Get("StateNotificationPopup.LabelTitle.GiftOnlineUser");
				// Example: a count of 50 turns the title placeholder "%x%" into "50".
				notification.Title = notification.Title.Replace("%x%", goStars.ToString());
				notification.Description = Localization.Get("StateNotificationPopup.TextDesc.GiftOnlineUser");
				notification.IconPath = Localization.Get("StateNotificationPopup.IconPath.GiftOnlineUser");
				
				ServiceLocator.Get<NotificationPopup>().QueueNotification(notification);
			}
		}
	}
}
