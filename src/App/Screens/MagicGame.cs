/*
 * Game entry point that prepares services and in-app billing. InitializeServices loads the profile
 * and user config, starts billing, resets the economy state and registers the button catalog.
 * GoToModePlay pushes the rating prompt when the rate controller asks for it. On billing editions,
 * OnLateEnable picks the iOS or Android billing manager by platform, attaches it and the economy
 * to the root node and refreshes it. The country check state is added as a child in every case.
 */
namespace App.Screens
{
	using AmbientAudio;
	using App.Achievements;
	using App.Commands;
	using App.Flow;
	using Configuration;
	using Geometry;
	using HasOffers;
	using LightmapTransfer;
	using UnityEngine;
	using ProfileManager = App.Flow.ProfileManager;
	
	public class MagicGame : Game
	{
		public override void InitializeServices()
		{
			ServiceLocator.Get<ProfileManager>().Load();
			ServiceLocator.Get<UserConfigSection>().Load();
			ServiceLocator.Get<InAppManager>().StartBilling();
			ServiceLocator.Get<SkiEconomy>().ResetEconomyState();
			
			GameLauncher.Register(new ButtonCatalog(), new ButtonContext());
		}
		
		public override void GoToModePlay()
		{
			base.GoToModePlay();
			
			if (ServiceLocator.Get<RateDialogController>().ShouldShowRateDialog())
			{
				PushState<RateAppState>();
			}
		}
		
		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			
			XmlGameEdition edition = (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;

			CountryCheckState iab = ServiceLocator.Get<CountryCheckState>();
			if (edition.InAppBilling)
			{
				if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					// Every platform other than iPhone, including the editor, gets the Android
					// manager.
					this.IabManager = ServiceLocator.Get<IabIosManager>();
				}
				else
				{
					this.IabManager = ServiceLocator.Get<IabAndroidManager>();
				}

				GameMessage.GetRootNode().AddChild(this.IabManager);
				this.IabManager.Refresh();
				GameMessage.GetRootNode().AddChild(ServiceLocator.Get<SkiEconomy>());
				// RedirectState is set only on billing editions; otherwise the country check is
				// added without it.
				iab.RedirectState = ServiceLocator.Get<AppSession>();
			}
			this.AddChild(iab);
		}
	}
}
