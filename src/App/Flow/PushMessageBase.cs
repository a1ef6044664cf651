/*
 * Provides a base for push-message plugins in which every scheduling and registration hook is a
 * virtual no-op for platform subclasses to override. ShowPushNotification is the shared path that
 * turns a received or scheduled message into a queued notification popup.
 */
using System.Xml.Serialization;

using UnityEngine;
using App.Commands;
using App.Globals;
using LightmapTransfer;

namespace App.Flow
{
	public abstract class PushMessageBase : PluginManager
    {
        //properties
        override protected string GetJavaObjectName()
        {
            return "PushMessagePlugin";
        }

        //functions
        public virtual void Register(string id)
        {

        }

        public virtual void Schedule(string title, string text, string ticker, string sound, int seconds)
        {

        }

		public virtual void CancelSchedule(string id)
		{
			
		}
		
		public virtual void CancelAll()
		{
			
		}
		
		/// <summary>
		/// The icon path always comes from one fixed localization key, whatever the message is.
		/// </summary>
		protected void ShowPushNotification(string title, string text)
		{
			NotificationPopup.Notification msg = new NotificationPopup.Notification();
			msg.Title = title;
			msg.Description = text;
			msg.IconPath = Localization.Get("StateNotificationPopup.IconPath.PushMessage");

            ServiceLocator.Get<NotificationPopup>().QueueNotification(msg);
		}
    }
}
