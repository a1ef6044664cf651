/*
 * Attaches the profile manager, offline profile service and user config section to the GameMessage
 * root when ad services register, and intercepts bundle load failures.
 */
using System;
using App.Flow;
using App.Globals;
using Configuration;
using LightmapTransfer;
using Magic.Game.Common.User;
using UnityEngine;

namespace App.Registration
{
	public class AssetBundleLoader : AppControl.FF
	{
		public AssetBundleLoader()
		{
		}

		public override void RegisterAdServices()
		{
			base.RegisterAdServices();
			GameMessage.GetRootNode().AddChild(ServiceLocator.Get<ProfileManager>());
			GameMessage.GetRootNode().AddChild(ServiceLocator.Get<OfflineProfileService>());
			GameMessage.GetRootNode().AddChild(ServiceLocator.Get<UserConfigSection>());
		}

		protected override void OnBundleLoadFailed(string bundleName)
		{
			// Failed bundles named with the "Ads_" prefix, like those LocaleInitializer requests,
			// are only logged as warnings and passed to k; all others go to the base handling.
			if (bundleName.StartsWith("Ads_"))
			{
				Global.LogWarning("could not load adbundle " + bundleName);
				k(bundleName);
			}
			else
			{
				base.OnBundleLoadFailed(bundleName);
			}
		}
	}
}
