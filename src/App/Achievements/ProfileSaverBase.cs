using System;
using App.Flow;
using LightmapTransfer;

namespace App.Achievements
{
	/// <summary>
	/// A state that saves the player's profile before it goes on.
	/// </summary>
	public class ProfileSaverBase : ServiceLocator
	{
		/// <summary>
		/// Saves the profile and then performs the action.
		/// </summary>
		/// <param name="action">The action to perform once the profile is saved.</param>
		/// <param name="createProfile">if set to <c>true</c> the profile is written to the device.</param>
		protected virtual void SaveProfile(Action action, bool createProfile = true)
		{
			if (createProfile)
			{
				SaveLocalProfile();
			}
			if (action != null)
			{
				action();
			}
		}

		/// <summary>
		/// Writes the profiles, the user config and the offline profiles to the device.
		/// </summary>
		protected void SaveLocalProfile()
		{
			Get<ProfileManager>().Save();
			Get<UserConfigSection>().Save();
			Get<OfflineProfileService>().Save();
		}
	}
}
