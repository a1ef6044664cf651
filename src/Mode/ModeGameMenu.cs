/*
 * Menu mode that, on entry, reads dress settings from the game edition and the current profile,
 * adds the active or main menu screen, and loads the "Menu" scene. Dress colors and dress id come
 * from profile settings; a missing color, or a missing id with no default, is generated at random
 * and written back, which marks the settings as not saved online. The ads camera is found after
 * late enable and cleared on exit, so EnabledCameraAds only has an effect between those two calls.
 */
using App.Achievements;
using App.Flow;
using App.Globals;
using Client.Network;
using Configuration;
using Geometry;
using LightmapTransfer;
using Magic.Game.Common.Profile;
using System;
using UnityEngine;
using ProfileManager = App.Flow.ProfileManager;
public class ModeGameMenu : ModeMenu
{
    private Camera mCameraAds;
    public string MessageOfTheDay = string.Empty;
    /// <summary>
    /// A value of -1 means there is no default dress, so GetDressId picks one at random.
    /// </summary>
    private int mDefaultDressId = -1;
    /// <summary>
    /// Random dress ids fall in 0 to mDressCount - 1.
    /// </summary>
    private int mDressCount = 1;
    private System.Random mRandom = new System.Random();

    public bool EnabledCameraAds
    {
        get
        {
            return this.mCameraAds != null && this.mCameraAds.enabled;
        }
        set
        {
            if (this.mCameraAds != null)
            {
                this.mCameraAds.enabled = value;
            }
        }
    }

    public override void ContinueToPlay()
    {
        ServiceLocator.Get<LoadingStatus>().alb = true;
        base.ContinueToPlay();
    }

    public override void OnExit()
    {
        this.mCameraAds = null;
        // Destroys the "Menu" scene object that OnEnter loaded.
        UnityEngine.Object.Destroy(UnityEngine.GameObject.Find("Menu"));
        base.OnExit();
    }

    public override void OnEnter()
    {
        base.OnEnter();
        XmlGameEdition xmlGameEdition = (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;
        // Without a DressConfiguration, the defaults stay at -1 and 1.
        if (xmlGameEdition.DressConfiguration != null)
        {
            this.mDefaultDressId = xmlGameEdition.DressConfiguration.DefaultDressId;
            this.mDressCount = xmlGameEdition.DressConfiguration.DressCount;
        }
        // The results are discarded. These calls run so that missing settings are generated and
        // stored on entry.
        this.GetDressColor("DressColor1");
        this.GetDressColor("DressColor2");
        this.GetDressId();
        // Reuses the current ActiveScreen if it is set, so the menu is not reset to the main
        // screen.
        base.AddChild(this.ActiveScreen ?? ServiceLocator.Get<MainMenuScreen>());
        this.LoadScene("Menu", false);
    }

    protected override void OnLateEnable()
    {
        base.OnLateEnable();
        this.ShowMenuPanel();
        ServiceLocator.TrackEvent("menu", null);
        GameObject gameObject = GameObject.Find("CameraAds");
        if (gameObject != null)
        {
            this.mCameraAds = gameObject.GetComponent<Camera>();
        }
    }

    protected override void OnSceneLoaded(string message)
    {
        base.OnSceneLoaded(message);
        this.ShowMenuPanel();
    }

    public override void SetHelpButtonEnabled(bool enabled)
    {
        // On mobile the help button state is left unchanged.
        if (Global.TargetPlatform != MagicPlatform.MOBILE)
        {
            base.SetHelpButtonEnabled(enabled);
        }
    }

    public void RefreshDressState()
    {
        int dressId;
        Color color1;
        Color color2;
        // The values are discarded, so this call only stores any missing dress settings, through
        // GetMenuState or its override.
        this.GetMenuState(out dressId, out color1, out color2);
    }

    protected virtual void GetMenuState(out int dressId, out Color color1, out Color color2)
    {
        color1 = this.GetDressColor("DressColor1");
        color2 = this.GetDressColor("DressColor2");
        dressId = this.GetDressId();
    }

    protected virtual void ShowMenuPanel()
    {
        Global.FindAudioListener("Menu", true);
    }

    private Color GetDressColor(string key)
    {
        XmlDictionary<string> settings = ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Settings;
        Color color = Color.white;
        string value;
        // An unparsable stored value falls back to white and stays in the settings unchanged.
        if (settings.TryGetValue(key, out value))
        {
            try
            {
                color = XmlProfile.ColorFromString(value);
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
        }
        else
        {
            // The brightness is fixed at 1 and only the hue and saturation are random.
            float hue = (float)this.mRandom.NextDouble();
            float saturation = (float)this.mRandom.NextDouble();
            HsvColor hsvColor = new HsvColor(hue, saturation, 1f);
            color = hsvColor.A();
            this.SaveDressColor(key, color);
        }
        return color;
    }

    private int GetDressId()
    {
        int dressId = 0;
        XmlDictionary<string> settings = ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Settings;
        string value;
        if (settings.TryGetValue("Dress", out value))
        {
            try
            {
                // A bad stored value yields 0 and is not overwritten.
                dressId = int.Parse(value);
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
        }
        else if (this.mDefaultDressId >= 0)
        {
            // The default id is returned but not saved to the profile.
            dressId = this.mDefaultDressId;
        }
        else
        {
            // With mDressCount 4, NextDouble 0.6 gives 1.8, which rounds to 2. The end ids 0 and 3
            // are half as likely as the middle ones. With a count of 1 the id is always 0.
            dressId = (int)Mathf.Round((float)this.mRandom.NextDouble() * (float)(this.mDressCount - 1));
            this.SaveDressId(dressId);
        }
        return dressId;
    }

    private void SaveDressColor(string key, Color color)
    {
        XmlProfile profile = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();
        string current;
        string text = XmlProfile.ColorToString(color);
        // Writes only on a real change, so OnlineSaved is cleared only when the stored text
        // differs.
        if (!profile.Settings.TryGetValue(key, out current) || current != text)
        {
            profile.Settings[key] = text;
            profile.Settings.OnlineSaved = (OptionalValue<bool>)false;
        }
    }

    private void SaveDressId(int dressId)
    {
        XmlProfile profile = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();
        string current;
        // The same compare-then-write rule applies, using the decimal string of the id.
        if (!profile.Settings.TryGetValue("Dress", out current) || current != dressId.ToString())
        {
            profile.Settings["Dress"] = dressId.ToString();
            profile.Settings.OnlineSaved = (OptionalValue<bool>)false;
        }
    }
}
