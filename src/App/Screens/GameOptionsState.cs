namespace App.Screens
{
  using App.Achievements;
  using App.Flow;
  using App.Globals;
  using App.Registration;
  using Client.Network;
  using Configuration;
  using Geometry;
  using LightmapTransfer;
  using Magic.Game.Common.User;
  using Magic.Gui.Unity.Controls;
  using Magic.Gui.Unity.Reader;

  public class GameOptionsState : PlainAvatarOptions
  {
    /// <summary> The button clear config </summary>
    public Button ButtonClearConfig;

    /// <summary> The button language </summary>
    public Button ButtonLanguage;

    /// <summary> The canvas music </summary>
    public Canvas CanvasMusic;

    /// <summary> The canvas sound </summary>
    public Canvas CanvasSound;

    /// <summary> The canvas vibration </summary>
    public Canvas CanvasVibration;

    /// <summary> The label language value </summary>
    public Label LabelLanguageValue;

    /// <summary> The slider music </summary>
    private ToggleController SliderMusic;

    /// <summary> The slider sound </summary>
    private ToggleController SliderSound;

    /// <summary> The swipe vibration </summary>
    private ToggleController SwipeVibration;

    /// <summary> The game user </summary>
    private XmlGameUserConfig GameUser;

    /// <summary> The languages </summary>
    private string[] Languages;

    /// <summary> The selected language </summary>
    private int selectedLanguage;

    /// <summary>
    /// Initializes a new instance of the <see cref="GameOptionsState"/> class.
    /// </summary>
    public GameOptionsState()
    {
    }

    /// <summary>
    /// Called when the state closes.
    /// </summary>
    public override void OnExit()
    {
      ServiceLocator.Get<UserConfigSection>().Save();

      base.OnExit();
    }

    /// <summary>
    /// Called when the state opens.
    /// </summary>
    public override void OnEnter()
    {
      base.OnEnter();
      SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateGameOptions", null));
      this.GameUser = (XmlGameUserConfig)ServiceLocator.Get<UserConfigSection>().GetConfig();
      this.Languages = ServiceLocator.Get<TrackCatalog>().Settings.Languages;
      this.ButtonLanguage.OnClick = this.OnClickLanguage;
      this.SwipeVibration = new ToggleController(this.CanvasVibration, this.OnVibration);
      this.SliderMusic = new ToggleController(this.CanvasMusic, this.OnClickMusic);
      this.SliderSound = new ToggleController(this.CanvasSound, this.OnClickSound);

      if (Global.IsRuntimeFlagEnabled(AdConfig.DebugMenu))
      {
        this.ButtonClearConfig.isVisible = true;
        this.ButtonClearConfig.OnClick = this.OnClickClearConfig;
      }

      this.UpdateGui();
    }

    /// <summary>
    /// Switches the language
    /// </summary>
    private void SwitchLanguage()
    {
      this.selectedLanguage = (this.selectedLanguage + 1) % this.Languages.Length;
      this.GameUser.Language = this.Languages[this.selectedLanguage];

      ServiceLocator.Get<AppBootstrap>().OpenDebugOverlay();

      GameMessage.Broadcast(new CultureMap.LocaleHelper(), true);

      if (ServiceLocator.Get<StateNetworkTransfer>().Session != null) 
        ServiceLocator.Get<StateNetworkTransfer>().Session.ServerPath = this.GameUser.Language; 
      
      this.UpdateGui();
    }

    /// <summary>
    /// Toggles the music
    /// </summary>
    private void ToggleMusic()
    {
      AudioService.SoundGroup soundGroup = AudioService.SoundGroup.MUSIC;
      bool active = this.IsChecked(soundGroup);
      active = !active;
      this.ChangeSound(soundGroup, active);
    }

    /// <summary>
    /// Toggles the sound
    /// </summary>
    private void ToggleSound()
    {
      AudioService.SoundGroup soundGroup = AudioService.SoundGroup.AMBIENCE;
      bool active = this.IsChecked(soundGroup);
      active = !active;
      this.ChangeSound(soundGroup, active);
    }

    /// <summary>
    /// Deletes the clear config
    /// </summary>
    private void DeleteClearConfig()
    {
      this.GameUser.UiHints = new System.Collections.Generic.List<UiHintPair>();
      this.GameUser.AcceptedLicense = false;
      this.GameUser.LastActivatedTrack = string.Empty;
      this.GameUser.LocationChosen = false;
      this.GameUser.MainMenuVisits = -1;
      this.GameUser.SeenLoadingHints = new System.Collections.Generic.List<string>();
      this.GameUser.ShowControlHint = true;

      ServiceLocator.Get<UserConfigSection>().Save();

      if (ServiceLocator.Get<UserConfigSection>().GetConfig() == null)
        Global.LogErrorMessage("empty config", null);
    }

    /// <summary>
    /// Determines whether [is checked] [the specified sound group]
    /// </summary>
    /// <param name="soundGroup">The sound group</param>
    /// <returns>State of check</returns>
    private bool IsChecked(AudioService.SoundGroup soundGroup)
    {
      SoundGroupPair soundValue = this.GameUser.SoundVolumes.Find(soundGroupPair => soundGroupPair.Id == soundGroup.ToString());
      return soundValue == null || soundValue.Value == 1;
    }

    /// <summary>
    /// Updates the GUI
    /// </summary>
    private void UpdateGui()
    {
      for (int i = 0; i < this.Languages.Length; i++)
      {
        if (this.GameUser.Language == this.Languages[i])
        {
          this.selectedLanguage = i;
          break;
        }
      }

      this.SwipeVibration.SetHighlighted(this.GameUser.Vibration);
      this.SliderMusic.SetHighlighted(this.IsChecked(AudioService.SoundGroup.MUSIC));
      this.SliderSound.SetHighlighted(this.IsChecked(AudioService.SoundGroup.AMBIENCE));
      this.LabelLanguageValue.SetText(Localization.Get("Lang-" + this.GameUser.Language));
    }

    /// <summary>
    /// Changes the sound
    /// </summary>
    /// <param name="soundGroup">The sound group</param>
    /// <param name="active">If set to <c>true</c> activate</param>
    private void ChangeSound(AudioService.SoundGroup soundGroup, bool active)
    {
      SoundGroupPair soundEntry = this.GameUser.SoundVolumes.Find(soundGroupPair => soundGroupPair.Id == soundGroup.ToString());
      float value = active ? 1f : 0f;

      if (soundEntry != null)
      {
        soundEntry.Value = value;
      }
      else
      {
        this.GameUser.SoundVolumes.Add(new SoundGroupPair
        {
          Id = soundGroup.ToString(),
          Value = value
        });
      }

      ServiceLocator.Get<AudioService>().SetVolume(soundGroup, value);
    }

    /// <summary>
    /// Called when [click language].
    /// </summary>
    /// <param name="button">The sender</param>
    private void OnClickLanguage(Button button) { this.SwitchLanguage(); }

    /// <summary>
    /// Called when [click vibration].
    /// </summary>
    private void OnVibration() { this.GameUser.Vibration = !this.GameUser.Vibration; }

    /// <summary>
    /// Called when [click music].
    /// </summary>
    private void OnClickMusic() { this.ToggleMusic(); }

    /// <summary>
    /// Called when [click sound].
    /// </summary>
    private void OnClickSound() { this.ToggleSound(); }

    /// <summary>
    /// Called when [click clear config].
    /// </summary>
    /// <param name="sender">The sender</param>
    private void OnClickClearConfig(Button sender) { this.DeleteClearConfig(); }
  }
}
