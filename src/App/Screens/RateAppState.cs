namespace App.Screens
{
  using AmbientAudio;
  using App.Globals;
  using AppControl;
  using AssetStreaming;
  using Geometry;
  using LightmapTransfer;
  using Magic.Gui.Unity.Controls;
  using Magic.Gui.Unity.Reader;

  public class RateAppState : ServiceLocator
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RateAppState"/> class.
    /// </summary>
    public RateAppState()
    {
    }

    /// <summary> The button cancel </summary>
    public Button ButtonCancel;

    /// <summary> The button later </summary>
    public Button ButtonLater;

    /// <summary> The button no </summary>
    public Button ButtonNo;

    /// <summary> The button yes </summary>
    public Button ButtonYes;

    /// <summary> The canvas content </summary>
    public Canvas CanvasContent;

    /// <summary>
    /// Called when the state closes.
    /// </summary>
    public override void OnExit()
    {
      ServiceLocator.Get<MenuStack>().Pop(this);
      base.OnExit();
    }

    /// <summary>
    /// Called when the state opens.
    /// </summary>
    public override void OnEnter()
    {
      base.OnEnter();
      this.BlocksInput = true;
      SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateGameRateApp", null));

      ServiceLocator.Get<MenuStack>().Push(this);

      this.ButtonYes.OnClick = this.OnButtonClick;
      this.ButtonNo.OnClick = this.OnButtonClick;
      this.ButtonLater.OnClick = this.OnButtonClick;
      this.ButtonCancel.OnClick = this.OnButtonClick;
    }

    /// <summary>
    /// Handles the Click event of the sender.
    /// </summary>
    /// <param name="sender">The sender.</param>
    private void OnButtonClick(Button sender)
    {
      if (sender == this.ButtonYes)
      {
        ServiceLocator.Get<RateDialogController>().DisableRateDialog();
        string url = Localization.Get("RateAppUrl");
        url = url.Replace("%bundleId%", ServiceLocator.Get<AppConfig>().Loader.ProductIdentifier);
        url = url.Replace("%platform%", System.Enum.GetName(typeof(MagicBuildTarget), Global.BuildTarget));

        Global.LogCategoryMessage(LogCat.WEB, "opening url " + url, null);
        UnityEngine.Application.OpenURL(url);
      }
      else if (sender == this.ButtonNo)
      {
        ServiceLocator.Get<RateDialogController>().DisableRateDialog();
        this.SendFeedbackMail();
      }
      else if (sender == this.ButtonLater)
      {
        ServiceLocator.Get<RateDialogController>().OnLaterSelected();
      }
      else if (sender == this.ButtonCancel)
      {
        ServiceLocator.Get<RateDialogController>().DisableRateDialog();
      }

      NextState();
    }

    /// <summary>
    /// Triggers the sending of an e-mail
    /// </summary>
    private void SendFeedbackMail()
    {
      string recipient = Localization.Get("FeedbackMail");
      string subject = Localization.Get("FeedbackSubject");
      string body = Localization.GetOrDefault("FeedbackBody", string.Empty);

      body = body.Replace("%product%", ServiceLocator.Get<AppConfig>().Loader.ProductIdentifier);
      body = body.Replace("%platform%", System.Enum.GetName(typeof(MagicBuildTarget), Global.BuildTarget));
      body = body.Replace("%device%", DeviceIdentity.GetDeviceModel());
      body = body.Replace("%version%", ServiceLocator.Get<UpdateManager>().GetVersion().ToString());

      body = UnityEngine.WWW.EscapeURL(body);
      subject = UnityEngine.WWW.EscapeURL(subject);

      body = body.Replace("+", "%20");
      subject = subject.Replace("+", "%20");

      string appUri = "mailto:" + recipient + "?subject=" + subject + "&body=" + body;

      Global.LogCategoryMessage(LogCat.DEFAULT, "triggering send mail " + appUri, null);
      UnityEngine.Application.OpenURL(appUri);
    }
  }
}
