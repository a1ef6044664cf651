/*
 * Drives app startup on top of the base lobby screen. It moves shared services under the
 * GameMessage root, takes an optional version hash from web page parameters, picks a device
 * quality profile, fills localization variables and applies sound settings. On Android with keys
 * enabled, it also starts a license check. Initialize links the mode menu and the loading state:
 * choosing play enters loading, a finished load returns to the mode menu, and ad slots are
 * collected after each switch. DeviceQuality is static and shared, and must be set before
 * ApplySoundSettings reads it.
 */
using System;
using App.Flow;
using App.Globals;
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
	public class AppBootstrap : App.Achievements.LobbyScreen
	{
		/// <summary>
		/// Stays null until DetectDeviceQuality finds a match; ApplySoundSettings treats null as
		/// level 2.
		/// </summary>
		public static XmlAppQuality DeviceQuality;

		public AppBootstrap()
		{
		}

		public override void RegisterScreens()
		{
			base.RegisterScreens();
			// These three services are detached from the parent node here. Initialize attaches the
			// protocol manager and texture replacements under the GameMessage root, and
			// OnLateEnable attaches the ad slot registry there.
			base.GetParentNode().RemoveChild(ServiceLocator.Get<ProtocolManager>());
			base.GetParentNode().RemoveChild(ServiceLocator.Get<TextureReplacements>());
			base.GetParentNode().RemoveChild(ServiceLocator.Get<AdSlotRegistry>());
		}

		public override void Initialize()
		{
			base.Initialize();
			if (WebPageParameters.Current != null)
			{
				string str = WebPageParameters.Current.Get("versionhash");
				// An empty value or the literal "OK" counts as no hash, and the catalog keeps its
				// own.
				if (str.Length > 0 && str != "OK")
				{
					Global.LogMessage("got versionhash " + str);
					ServiceLocator.Get<TrackCatalog>().UseExternalVersionHash(true);
					ServiceLocator.Get<TrackCatalog>().SetVersionHash(str);
				}
				else
				{
					Global.LogMessage("got no versionhash " + str);
				}
			}
			// Quality detection must run before ApplySoundSettings, which reads DeviceQuality to
			// pick the Android audio quality.
			DetectDeviceQuality();
			UpdateLocalizationVariables();
			ApplySoundSettings();
			GameMessage.GetRootNode().AddChild(ServiceLocator.Get<ProtocolManager>());
			GameMessage.GetRootNode().AddChild(ServiceLocator.Get<TextureReplacements>());
			ServiceLocator.Get<TextureReplacements>().Edition = ServiceLocator.Get<TrackCatalog>().Edition.Id;
			Magic.Gui.Unity.Reader.GuiReader.RegisterControlFactory(AdImage.Create);
			GameMessage.GetRootNode().AddChild(ServiceLocator.Get<MenuStack>());
			GameMessage.GetRootNode().AddChild(ServiceLocator.Get<ProgressStore>());
			// These two callbacks form the play loop: the mode menu's play action enters the
			// loading state, and a completed load returns to the mode menu.
			ServiceLocator.Get<ModeMenu>().GotoModePlayAction = delegate
			{
				GoToModePlay();
			};
			ServiceLocator.Get<LoadingState>().LoadCompleted = delegate
			{
				ReturnToModeMenu();
			};
			ServiceLocator.Get<AdSlotRegistry>().CollectSlots();
			// The license manager is attached to the root before licensing starts.
			if (Global.BuildTarget == MagicBuildTarget.Android && RsaKeys.IsEnabled)
			{
				string productIdentifier = ServiceLocator.Get<AssetStreaming.AppConfig>().Loader.ProductIdentifier;
				string publicKey = RsaKeys.PublicKey;
				GameMessage.GetRootNode().AddChild(ServiceLocator.Get<LicensePluginManager>());
				ServiceLocator.Get<LicensePluginManager>().StartLicensing(productIdentifier, SystemInfo.deviceUniqueIdentifier, publicKey);
			}
		}

		public override void OnLicenseResult(object message, ref bool handled)
		{
			base.OnLicenseResult(message, ref handled);
			// Only denials are handled. An already active feedback state is advanced first; then
			// the feedback state takes its retry flag from whether the denial is transient and is
			// added as a child.
			if (message is LicensePluginManager.LicenseDenial)
			{
				ServiceLocator feedbackScreen = ServiceLocator.Get<LicenseFeedbackState>();
				if (feedbackScreen.IsActive())
				{
					feedbackScreen.NextState();
				}
				LicenseFeedbackState feedbackState = ServiceLocator.Get<LicenseFeedbackState>();
				feedbackState.hasRetry = ((LicensePluginManager.LicenseDenial)message).IsTransient;
				AddChild(feedbackState);
			}
		}

		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			GameMessage.GetRootNode().AddChild(ServiceLocator.Get<AdSlotRegistry>());
		}

		public override void HandleDebugKey()
		{
			base.HandleDebugKey();
			// All three must hold on the same frame: the cheats runtime flag, the console key
			// held, and F9 pressed.
			if (Global.IsRuntimeFlagEnabled(AdConfig.Cheats) && AppRestarter.IsConsoleKeyHeld() && Input.GetKeyDown(KeyCode.F9))
			{
				OpenDebugOverlay();
			}
		}

		public virtual void ReturnToModeMenu()
		{
			int raceType = ServiceLocator.Get<UserConfigSection>().GetConfig().RaceType;
			// A non-zero race type clears the tournament info before the mode menu is shown.
			if (raceType != 0)
			{
				ServiceLocator.Get<ModeMenu>().TournamentInfo = null;
			}
			B<ModeMenu>();
			ServiceLocator.Get<AdSlotRegistry>().CollectSlots();
		}

		public virtual void GoToModePlay()
		{
			B<LoadingState>();
			ServiceLocator.Get<AdSlotRegistry>().CollectSlots();
		}

		public void OpenDebugOverlay()
		{
			// Rebuilding the variables, reloading and refreshing every tooltip from the root lets
			// tooltips already on screen pick up the new strings.
			UpdateLocalizationVariables();
			Localization.Reload();
			Control.RefreshTooltipsInTree(GameMessage.GetRootNode());
		}

		public void ApplySoundSettings()
		{
			// Master volume uses the "VOLUME" entry; the ambience and music groups look up entries
			// named after their enum values.
			AudioListener.volume = GetSoundVolume("VOLUME");
			AudioService audioService = ServiceLocator.Get<AudioService>();
			float ambienceVolume = GetSoundVolume(AudioService.SoundGroup.AMBIENCE.ToString());
			audioService.SetVolume(AudioService.SoundGroup.AMBIENCE, ambienceVolume);
			audioService.SetVolume(AudioService.SoundGroup.MUSIC, GetSoundVolume(AudioService.SoundGroup.MUSIC.ToString()));
			if (Application.platform == RuntimePlatform.Android)
			{
				// Without a quality profile the level defaults to 2, which leaves audio quality
				// untouched; level 1 sets quality 0 and level 3 sets quality 2.
				int num = 2;
				if (DeviceQuality != null)
				{
					num = DeviceQuality.Level;
				}
				if (num < 2)
				{
					audioService.SetQualityLevel(0);
				}
				else if (num > 2)
				{
					audioService.SetQualityLevel(2);
				}
			}
		}

		private float GetSoundVolume(string id)
		{
			// The user's own entry wins, even with a value of 0. Only when it has none is the
			// default user config section searched, and with no entry in either the volume is 1.
			// For example, no user MUSIC entry and a default of 0.5 gives 0.5.
			SoundGroupPair soundGroupPair = ServiceLocator.Get<UserConfigSection>().GetConfig().SoundVolumes.Find((SoundGroupPair pair) => pair.Id == id) ?? AppConfig.GetSection<XmlUserConfig>().SoundVolumes.Find((SoundGroupPair pair) => pair.Id == id);
			return (soundGroupPair != null) ? soundGroupPair.Value : 1f;
		}

		private void DetectDeviceQuality()
		{
			Global.LogCategoryMessage(LogCat.PHYSICS, "HW: Model=" + DeviceIdentity.GetDeviceModel());
			Global.LogCategoryMessage(LogCat.PHYSICS, "HW: Cpu=" + DeviceIdentity.GetCpuInfo());
			string cpuFreqString = DeviceIdentity.GetCpuFrequencyMax();
			// An empty frequency string becomes 0 and is passed as such to the spec lookup.
			int num = (cpuFreqString != string.Empty) ? Convert.ToInt32(cpuFreqString) : 0;
			Global.LogCategoryMessage(LogCat.PHYSICS, "HW: CpuFreq=" + num);
			Global.LogCategoryMessage(LogCat.PHYSICS, "HW: Width=" + Screen.width);
			Global.LogCategoryMessage(LogCat.PHYSICS, "HW: Height=" + Screen.height);
			// Without this section DeviceQuality is left as it was. With it, the device model is
			// tried first and returns early on a match, so the spec lookup only runs when the
			// model is unknown.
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
			XmlUserConfig xmlUserConfig = ServiceLocator.Get<UserConfigSection>().GetConfig();
			TrackCatalog trackCatalog = ServiceLocator.Get<TrackCatalog>();
			XmlAppEdition edition = trackCatalog.Edition;
			// Clearing first keeps variables from an earlier call from lingering; the reload at
			// the end applies the new set.
			Localization.ClearVariables();
			Localization.SetVariable("language", xmlUserConfig.Language);
			Localization.SetVariable("edition", edition.Id);
			Localization.SetVariable("platform", Enum.GetName(typeof(MagicBuildTarget), Global.BuildTarget));
			Localization.SetVariable("package", trackCatalog.GetPackageName());
			Localization.Reload();
		}
	}
}
