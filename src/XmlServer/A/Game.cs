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
    public float SessionRaceTime;

    public override string ProfileExchangeServer
    {
        get
        {
            return "http://203.0.113.8:8000/sc14m/server";
        }
    }

    public override void RegisterScreens()
    {
        ServiceLocator.am<AdMobPluginManager>().DestroyAd();
        base.RegisterScreens();
        if (this.IabManager != null)
        {
            this.IabManager.SaveState();
        }
    }

    public override void Initialize()
    {
        base.Initialize();
        ServiceLocator.am<AudioService>().A(AudioService.SoundGroup.MUSIC, 0.5f);
        XmlGameSettings xmlGameSettings = (XmlGameSettings)ServiceLocator.am<TrackCatalog>().vt;
        ServiceLocator.am<FbPluginManager>().Invoke("init", new string[]
        {
            xmlGameSettings.FbAppId
        });
        if (Application.platform == RuntimePlatform.Android)
        {
            ServiceLocator.am<AudioPluginManager>().Initialize(1000);
        }
        if (!string.IsNullOrEmpty(xmlGameSettings.AdMobId))
        {
            ServiceLocator.am<AdMobPluginManager>().Init(xmlGameSettings.AdMobId, Global.IsRuntimeFlagEnabled(AdConfig.aAT));
        }
        if (!string.IsNullOrEmpty(xmlGameSettings.FlurryId))
        {
            this.aL<FlurryPluginManager>();
            ServiceLocator.am<FlurryPluginManager>().StartSession(xmlGameSettings.FlurryId);
        }
        if (!string.IsNullOrEmpty(xmlGameSettings.HasOffersKey) && !string.IsNullOrEmpty(xmlGameSettings.HasOffersAdvertiserId))
        {
            this.aL<HasOffersPluginManager>();
            ServiceLocator.am<HasOffersPluginManager>().B(xmlGameSettings.HasOffersAdvertiserId, xmlGameSettings.HasOffersKey);
        }
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            this.aL<PushMessageIosManager>();
        }
        else
        {
            this.aL<PushMessageAndroidManager>();
        }
        this.aL<RateDialogController>();
        this.aL<AchievementManager>();
        this.aL<ArchiveMessage>();
        ServiceLocator.am<ArchiveMessage>().A(delegate (ArchiveMessage archive)
        {
            if (ServiceLocator.am<TrackActivationResult>().SecondsSinceCalendar > 0.0)
            {
                return;
            }
            archive.a(ServiceLocator.am<CompetitionCalendarHandler>());
        });
    }
}
