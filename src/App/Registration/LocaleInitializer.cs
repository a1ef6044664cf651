/*
 * Pushes the edition selector state when services register and requests the ad bundles for the
 * current edition and for tracks. Once an EditionSelector message arrives, it fills in a missing
 * user language from the system language and sets the thread culture from the edition's culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using App.Flow;
using App.Globals;
using Configuration;
using Geometry;
using LightmapTransfer;
using Magic.Game.Common.User;
using UnityEngine;

namespace App.Registration
{
	public class LocaleInitializer : AppControl.Fd
	{
		public LocaleInitializer()
		{
		}

		public override void HandleMessage(GameMessage message)
		{
			base.HandleMessage(message);
			// Both steps read TrackCatalog.Edition, so they wait for the edition selector's
			// message.
			if (message is EditionSelector)
			{
				InitializeLanguage();
				ApplyCulture();
			}
		}

		public override void RegisterServices()
		{
			base.RegisterServices();
			PushState<EditionSelector>();
			GameMessage.GetRootNode().AddChild(ServiceLocator.Get<NativeToolsPluginManager>());
			I("Ads_" + ServiceLocator.Get<TrackCatalog>().Edition.Id);
			I("Ads_Tracks");
		}

		private void ApplyCulture()
		{
			// On mobile builds outside the editor the thread culture is left untouched.
			if (Global.TargetPlatform == MagicPlatform.MOBILE && !Application.isEditor)
			{
				return;
			}
			// en-GB is the base, and only its date and time formats are swapped for the edition
			// culture's. With "de-DE", dates format the German way while numbers keep en-GB rules.
			// An invalid culture name is logged and en-GB stays whole.
			CultureInfo cultureInfo = new CultureInfo("en-GB");
			CultureInfo cultureInfo2 = null;
			string culture = ServiceLocator.Get<TrackCatalog>().Edition.Culture;
			if (!string.IsNullOrEmpty(culture))
			{
				try
				{
					cultureInfo2 = new CultureInfo(culture);
				}
				catch (Exception)
				{
					Global.LogErrorMessage("Error: could not set culture info: " + culture);
				}
			}
			if (cultureInfo2 != null)
			{
				cultureInfo.DateTimeFormat = cultureInfo2.DateTimeFormat;
			}
			Thread currentThread = Thread.CurrentThread;
			CultureInfo cultureInfo3 = cultureInfo;
			Thread.CurrentThread.CurrentUICulture = cultureInfo3;
			currentThread.CurrentCulture = cultureInfo3;
		}

		private void InitializeLanguage()
		{
			XmlUserConfig xmlUserConfig = ServiceLocator.Get<UserConfigSection>().GetConfig();
			// A language already stored in the user config is kept.
			if (!string.IsNullOrEmpty(xmlUserConfig.Language))
			{
				return;
			}
			string english = CultureMap.GetDefaultLanguageCode();
			string[] languages = ServiceLocator.Get<TrackCatalog>().Edition.Languages;
			if (languages.Length == 0)
			{
				Global.LogErrorMessage("UserConfigManager: no languages defined for edition " + ServiceLocator.Get<TrackCatalog>().Edition);
				return;
			}
			SystemLanguage systemLanguage = Application.systemLanguage;
			// The system language is mapped to a code, falling back to the default code when
			// unmapped. A code the edition does not list also falls back, so "fr" on an edition
			// listing only "en" and "de" stores the default.
			xmlUserConfig.Language = ((!CultureMap.GetLanguageCodes().TryGetValue(systemLanguage, out string language)) ? english : language);
			if (!languages.Any((string code) => code.Equals(language)))
			{
				xmlUserConfig.Language = english;
			}
		}
	}
}
