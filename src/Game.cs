/*
 * Boots the game. It exposes the profile exchange server from the track catalog settings, with a
 * fixed fallback. When screens are registered it tears down ads and saves in-app state. On
 * Initialize it sets the music volume and starts the platform and third-party plugins whose ids
 * are configured, then pushes the push-message, rating, achievement and archive states and adds a
 * sync handler that can queue a competition calendar transfer.
 */
using AmbientAudio;
using App.Achievements;
using App.Commands;
using App.Globals;
using App.Registration;
using ClientFeatures;
using Geometry;
using HasOffers;
using LightmapTransfer;
using UnityEngine;
public class Game : AppBootstrap
{
    public const string TRACKINGEVENT_LOADTRACK = "loadtrack";
    public const string TRACKINGEVENT_MENU_ENTERED = "menu";
    public const string TRACKINGEVENT_RACESTARTMENU = "racestartmenu";
    public const string TRACKINGEVENT_RACESTARTREPLAY = "racestartreplay";
    public const string TRACKINGEVENT_SHOP = "shop";
    public const string TRACKINGEVENT_TRACKSELECTION = "trackselection";
    public InAppManager IabManager;
    /// <summary>
    /// Race time of the current session; SkiEconomy reports it as "racetimesession".
    /// </summary>
    public float SessionRaceTime;

    public override string ProfileExchangeServer
    {
        get
        {
            // Settings that aren't XmlGameSettings, or an empty value, fall back to the fixed
            // server.
            XmlGameSettings settings = ServiceLocator.Get<TrackCatalog>().Settings as XmlGameSettings;
            if (settings != null && !string.IsNullOrEmpty(settings.ProfileExchangeServer))
            {
                return settings.ProfileExchangeServer;
            }
            return "http://203.0.113.8:8000/sc14m/server";
        }
    }

    /// <summary>
    /// The ad is destroyed before base registration; in-app state is saved afterwards only when
    /// IabManager is set.
    /// </summary>
    public override void RegisterScreens()
    {
        ServiceLocator.Get<AdMobPluginManager>().DestroyAd();
        base.RegisterScreens();
        if (this.IabManager != null)
        {
            this.IabManager.SaveState();
        }
    }

    public override void Initialize()
    {
        base.Initialize();
        ServiceLocator.Get<AudioService>().SetBaseVolume(AudioService.SoundGroup.MUSIC, 0.5f);
        XmlGameSettings xmlGameSettings = (XmlGameSettings)ServiceLocator.Get<TrackCatalog>().Settings;
        ServiceLocator.Get<FbPluginManager>().Invoke("init", new string[]
        {
            xmlGameSettings.FbAppId
        });
        // The audio plugin starts only on Android, with 1000 as its argument.
        if (Application.platform == RuntimePlatform.Android)
        {
            ServiceLocator.Get<AudioPluginManager>().Initialize(1000);
        }
        if (!string.IsNullOrEmpty(xmlGameSettings.AdMobId))
        {
            ServiceLocator.Get<AdMobPluginManager>().Init(xmlGameSettings.AdMobId, Global.IsRuntimeFlagEnabled(AdConfig.AdTestMode));
        }
        // Each analytics or attribution plugin is pushed and started only when all of its
        // configured keys are non-empty.
        if (!string.IsNullOrEmpty(xmlGameSettings.FlurryId))
        {
            this.PushState<FlurryPluginManager>();
            ServiceLocator.Get<FlurryPluginManager>().StartSession(xmlGameSettings.FlurryId);
        }
        if (!string.IsNullOrEmpty(xmlGameSettings.HasOffersKey) && !string.IsNullOrEmpty(xmlGameSettings.HasOffersAdvertiserId))
        {
            this.PushState<HasOffersPluginManager>();
            ServiceLocator.Get<HasOffersPluginManager>().StartSession(xmlGameSettings.HasOffersAdvertiserId, xmlGameSettings.HasOffersKey);
        }
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            this.PushState<PushMessageIosManager>();
        }
        else
        {
            this.PushState<PushMessageAndroidManager>();
        }
        this.PushState<RateDialogController>();
        this.PushState<AchievementManager>();
        this.PushState<ArchiveMessage>();
        // The calendar transfer is queued only while SecondsSinceCalendar is not positive.
        ServiceLocator.Get<ArchiveMessage>().AddSyncHandler(delegate (ArchiveMessage archive)
        {
            if (ServiceLocator.Get<TrackActivationResult>().SecondsSinceCalendar > 0.0)
            {
                return;
            }
            archive.EnqueueTransfer(ServiceLocator.Get<CompetitionCalendarHandler>());
        });
    }
}
