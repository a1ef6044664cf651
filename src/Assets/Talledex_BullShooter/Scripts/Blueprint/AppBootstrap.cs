using System;
using App.Flow;
using App.Globals;
using Basics.Device.Physics;
using Basics.Gui.Flash;
using Basics.Sound;
using Basics.System;
using Circuits;
using Configuration;
using Geometry;
using LightmapTransfer;
using Magic.Game.Common.User;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace App.Registration
{
	public class AppBootstrap : AppRestarter
	{
		public static XmlAppQuality DeviceQuality;

		public AppBootstrap()
		{
		}

		public override void RegisterScreens()
		{
			base.RegisterScreens();
			base.aa().f(ServiceLocator.am<ProtocolManager>());
			base.aa().f(ServiceLocator.am<hM>());
			base.aa().f(ServiceLocator.am<AdSlotRegistry>());
		}

		public override void Initialize()
		{
			base.Initialize();
			if (ZK.acw != null)
			{
				string str = ZK.acw.a("versionhash");
				if (str.Length > 0 && str != "OK")
				{
					Global.LogMessage("got versionhash " + str);
					ServiceLocator.am<TrackCatalog>().D(vP: true);
					ServiceLocator.am<TrackCatalog>().F(str);
				}
				else
				{
					Global.LogMessage("got no versionhash " + str);
				}
			}
			DetectDeviceQuality();
			UpdateLocalizationVariables();
			ApplySoundSettings();
			GameMessage.aM().e(ServiceLocator.am<ProtocolManager>());
			GameMessage.aM().e(ServiceLocator.am<hM>());
			ServiceLocator.am<hM>().aNX = ServiceLocator.am<TrackCatalog>().aHw.Id;
			Magic.Gui.Unity.Reader.GuiReader.RegisterControlFactory(AdImage.Create);
			GameMessage.aM().e(ServiceLocator.am<MenuStack>());
			GameMessage.aM().e(ServiceLocator.am<ProgressStore>());
			ServiceLocator.am<ModeMenu>().GotoModePlayAction = delegate
			{
				GoToModePlay();
			};
			ServiceLocator.am<LoadingState>().LoadCompleted = delegate
			{
				ReturnToModeMenu();
			};
			ServiceLocator.am<AdSlotRegistry>().ac();
			if (Global.BuildTarget() == MagicBuildTarget.Android && RsaKeys.IsEnabled)
			{
				string productIdentifier = ServiceLocator.am<AssetStreaming.AppConfig>().vU.ProductIdentifier;
				string publicKey = RsaKeys.PublicKey;
				GameMessage.aM().e(ServiceLocator.am<LicensePluginManager>());
				ServiceLocator.am<LicensePluginManager>().StartLicensing(productIdentifier, SystemInfo.deviceUniqueIdentifier, publicKey);
			}
		}

		public override void OnLicenseResult(object message, ref bool handled)
		{
			base.OnLicenseResult(message, ref handled);
			if (message is LicensePluginManager.LicenseDenial)
			{
				ServiceLocator feedbackScreen = ServiceLocator.am<LicenseFeedbackState>();
				if (feedbackScreen.ap())
				{
					feedbackScreen.aR();
				}
				LicenseFeedbackState feedbackState = ServiceLocator.am<LicenseFeedbackState>();
				feedbackState.hasRetry = ((LicensePluginManager.LicenseDenial)message).IsTransient;
				e(feedbackState);
			}
		}

		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			GameMessage.aM().e(ServiceLocator.am<AdSlotRegistry>());
		}

		public override void HandleDebugKey()
		{
			base.HandleDebugKey();
			if (Global.IsRuntimeFlagEnabled(AdConfig.aAm) && AppRestarter.c() && Input.GetKeyDown(KeyCode.F9))
			{
				OpenDebugOverlay();
			}
		}

		public virtual void ReturnToModeMenu()
		{
			int raceType = ServiceLocator.am<UserConfigSection>().aC().RaceType;
			if (raceType != 0)
			{
				ServiceLocator.am<ModeMenu>().TournamentInfo = null;
			}
			B<ModeMenu>();
			ServiceLocator.am<AdSlotRegistry>().ac();
		}

		public virtual void GoToModePlay()
		{
			B<LoadingState>();
			ServiceLocator.am<AdSlotRegistry>().ac();
		}

		public void OpenDebugOverlay()
		{
			UpdateLocalizationVariables();
			Localization.B();
			Control.RefreshTooltipsInTree(GameMessage.aM());
		}

		public void ApplySoundSettings()
		{
			AudioListener.volume = GetSoundVolume("VOLUME");
			AudioService audioService = ServiceLocator.am<AudioService>();
			float ambienceVolume = GetSoundVolume(AudioService.SoundGroup.AMBIENCE.ToString());
			audioService.a(AudioService.SoundGroup.AMBIENCE, ambienceVolume);
			audioService.a(AudioService.SoundGroup.MUSIC, GetSoundVolume(AudioService.SoundGroup.MUSIC.ToString()));
			if (Application.platform == RuntimePlatform.Android)
			{
				int num = 2;
				if (DeviceQuality != null)
				{
					num = DeviceQuality.Level;
				}
				if (num < 2)
				{
					audioService.B(0);
				}
				else if (num > 2)
				{
					audioService.B(2);
				}
			}
		}

		private float GetSoundVolume(string id)
		{
			SoundGroupPair soundGroupPair = ServiceLocator.am<UserConfigSection>().aC().SoundVolumes.Find((SoundGroupPair pair) => pair.Id == id) ?? AppConfig.GetSection<XmlUserConfig>().SoundVolumes.Find((SoundGroupPair pair) => pair.Id == id);
			return (soundGroupPair != null) ? soundGroupPair.Value : 1f;
		}

		private void DetectDeviceQuality()
		{
			Global.LogCategoryMessage(LogCat.PHYSICS, "HW: Model=" + DeviceIdentity.GetDeviceModel());
			Global.LogCategoryMessage(LogCat.PHYSICS, "HW: Cpu=" + DeviceIdentity.GetCpuInfo());
			string cpuFreqString = DeviceIdentity.GetCpuFrequencyMax();
			int num = (cpuFreqString != string.Empty) ? Convert.ToInt32(cpuFreqString) : 0;
			Global.LogCategoryMessage(LogCat.PHYSICS, "HW: CpuFreq=" + num);
			Global.LogCategoryMessage(LogCat.PHYSICS, "HW: Width=" + Screen.width);
			Global.LogCategoryMessage(LogCat.PHYSICS, "HW: Height=" + Screen.height);
			if (AppConfig.HasSection<XmlAppSectionDeviceQuality>())
			{
				XmlAppSectionDeviceQuality xmlAppSectionDeviceQuality = AppConfig.GetSection<XmlAppSectionDeviceQuality>();
				DeviceQuality = xmlAppSectionDeviceQuality.GetQualityByDevice(DeviceIdentity.GetDeviceModel());
				if (DeviceQuality != null)
				{
					Global.LogCategoryMessage(LogCat.PHYSICS, "found quality by device");
					return;
				}
				DeviceQuality = xmlAppSectionDeviceQuality.GetQualityBySpecs(DeviceIdentity.GetCpuInfo(), num, Screen.width, Screen.height);
				if (DeviceQuality != null)
				{
					Global.LogCategoryMessage(LogCat.PHYSICS, "found quality by specs");
				}
			}
		}

		private void UpdateLocalizationVariables()
		{
			XmlUserConfig xmlUserConfig = ServiceLocator.am<UserConfigSection>().aC();
			TrackCatalog trackCatalog = ServiceLocator.am<TrackCatalog>();
			XmlAppEdition edition = trackCatalog.aHw;
			Localization.b();
			Localization.A("language", xmlUserConfig.Language);
			Localization.A("edition", edition.Id);
			Localization.A("platform", Enum.GetName(typeof(MagicBuildTarget), Global.BuildTarget()));
			Localization.A("package", trackCatalog.Z());
		}
	}
}
