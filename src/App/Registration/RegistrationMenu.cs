/*
 * Base registration screen shared by the basic and full forms. OnEnter loads the layout, builds
 * the info consent toggles from localized texts and takes the error/ok colors from hidden template
 * labels. OnUpdate enables Next only while IsFormValid holds, and Next calls the subclass's
 * SaveRegistration. HandleMessage then advances the flow: a finished registration transfer leads
 * to a version check, an up-to-date check triggers a login transfer, and a transfer that ends with
 * an empty queue writes the session into the profile before leaving.
 */
namespace App.Registration
{
  using App.Commands;
  using App.Flow;
  using App.Globals;
  using Circuits;
  using Configuration;
  using Geometry;
  using LightmapTransfer;
  using Magic.Game.Common.Profile;
  using Magic.Game.Common.User;
  using Magic.Gui.Unity.Controls;
  using Magic.Gui.Unity.Reader;
  using System;
  using System.Collections.Generic;
  using System.Text.RegularExpressions;
  using ProfileManager = App.Flow.ProfileManager;

  public class RegistrationMenu : ServiceLocator
  {
    public Button ButtonBack;

    public Button ButtonChangePwd;

    public Button ButtonNext;

    public Canvas CanvasPasswordInvisible;

    public Canvas CanvasPasswordVisible;

    public Label LabelConfirmD;

    public Label LabelEmailD;

    public Label LabelNicknameD;

    public Label LabelPasswordD;

    public Label LabelTitel;

    /// <summary>
    /// Chooses the save route in subclasses and the Next label. It also controls whether password
    /// inputs start visible.
    /// </summary>
    public bool IsEditing;

    public TextInput TextInputConfirm;

    public TextInput TextInputEmail;

    public TextInput TextInputNickname;

    public TextInput TextInputPassword;

    /// <summary>
    /// One flag per shown info text, in canvas order. SetCheckedInfoIds and OnInfoButtonClick map
    /// index i to CanvasInfo(i+1).
    /// </summary>
    private List<bool> infoAccepted;

    /// <summary>
    /// Set on entry and cleared only once the login result is stored in the profile.
    /// </summary>
    private bool waiting;

    public RegistrationMenu()
    {
    }

    /// <summary>
    /// Static, so the template colors read in OnEnter replace these defaults for every later
    /// instance.
    /// </summary>
    protected static UnityEngine.Color ErrorColor;

    protected static UnityEngine.Color OkColor;

    private void SetWaiting(bool m)
    {
      this.waiting = m;
    }

    public bool GetWaiting()
    {
      return this.waiting;
    }

    static RegistrationMenu()
    {
      // Default red and green, used until a layout supplies its own colors.
      RegistrationMenu.ErrorColor = new UnityEngine.Color(1f, 0f, 0f);
      RegistrationMenu.OkColor = new UnityEngine.Color(0f, 1f, 0f);
    }

    public override void HandleMessage(GameMessage m)
    {
      base.HandleMessage(m);
      VersionCheckState n;
      if (m is VersionCheckState)
      {
        n = m as VersionCheckState;
        // Up to date: logs in with the form's nickname and password through a new transfer, whose
        // end is handled below.
        if (n.UpToDate)
        {
          ServiceLocator.Get<StateNetworkTransfer>().Login(this.TextInputNickname.GetText(), this.GetPassword());
          this.PushState<StateNetworkTransfer>();
          return;
        }
        this.NextState();
      }
      StateNetworkTransfer o = m as StateNetworkTransfer;
      if (o != null && !o.IsTransferring)
      {
        // A registration that just completed, either a new account or saved data, leads to the
        // version check before any login.
        SetRegisterDataRequest p = o.FindCommand<SetRegisterDataRequest>();
        if (o.HasRegisterCommand() || p != null)
        {
          this.TrackOnlineEvent(true);
          this.PushState<VersionCheckState>();
          return;
        }
        // An empty queue after the login transfer means the session is ready to be written into
        // the profile.
        if (o.IsQueueEmpty())
        {
          this.TrackOnlineEvent(true);
          GhostserverProtocol q = ServiceLocator.Get<StateNetworkTransfer>().Session;
          Global.Assert(o.IsTransferring || q != null);
          if (!o.IsTransferring && q != null)
          {
            ProfileManager s = ServiceLocator.Get<ProfileManager>();
            XmlProfile t = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();
            // A default profile is updated in place and its settings and controls are marked as
            // not saved online. Any other profile goes through Login.
            if (t.IsDefaultProfile)
            {
              s.UpdateCurrentProfile(q.Title, q.Subtitle);
              t.Settings.OnlineSaved = false;
              t.Controls.OnlineSaved = false;
            }
            else
            {
              s.Login(q.Title, q.Subtitle);
            }
            this.SetWaiting(false);
            // Saves after the update so the new profile state persists, then NextState leaves the
            // menu.
            s.Save();
          }
          this.NextState();
        }
      }
    }

    public override void OnExit()
    {
      Get<MenuStack>().Pop(this);
      base.OnExit();
    }

    public override void OnEnter()
    {
      base.OnEnter();
      this.SetWaiting(true);
      this.BlocksInput = true;
      this.SetScreenState((ScreenState) GuiReader.LoadGui((ServiceLocator) this, "StateMenuRegister", (List<string>) null));
      Get<MenuStack>().Push(this);
      this.ButtonBack.OnClick = new System.Action<Button>(this.OnBackClick);
      // The label suffix is ".Save" when IsEditing is false and ".Register" when it is true. A
      // missing key yields an empty label.
      this.ButtonNext.SetText(Localization.GetOrDefault(this.ButtonNext.GetQualifiedId() + (!this.IsEditing ? ".Save" : ".Register"), string.Empty));
      this.ButtonNext.OnClick = new System.Action<Button>(this.OnNextClick);
      // Disabled until the first OnUpdate finds the form valid.
      this.ButtonNext.SetEnabled(false);
      this.infoAccepted = new List<bool>();
      int num = 1;
      // Walks CanvasInfo1, CanvasInfo2 and so on until a canvas is missing. Canvases without
      // localized text are hidden and get no flag.
      while (true)
      {
        Canvas controlById = ((Control) (object) this.GetScreenState()).GetControlById<Canvas>("CanvasInfo" + num);
        if (controlById == null)
        {
          break;
        }
        string key = Localization.GetOrDefault("RegistrationInfoText" + num, string.Empty);
        controlById.isVisible = !string.IsNullOrEmpty(key);
        if (!string.IsNullOrEmpty(key))
        {
          // A leading "|+|" marker makes the item start accepted. Both markers are then stripped
          // before display.
          bool isFault = key.StartsWith("|+|");
          this.infoAccepted.Add(isFault);
          key = key.Replace("|+|", string.Empty).Replace("|-|", string.Empty).Trim();
          Button buttonById = controlById.GetControlById<Button>("ButtonInfo");
          Text labelById = controlById.GetControlById<Text>("TextInfo");
          Global.Assert(buttonById != null && labelById != null);
          labelById.SetText(key);
          buttonById.OnClick = new System.Action<Button>(this.OnInfoButtonClick);
          this.SetInfoState(controlById, isFault);
        }
        num++;
      }
      Control control = (object) this.GetScreenState() as Control;
      if (control != null)
      {
        // Template labels carry the layout's colors and are removed from their parent so they
        // never show.
        Label label = control.GetControlById<Label>("LabelColorRegisterGood");
        if (label != null)
        {
          RegistrationMenu.OkColor = label.GetTextColor();
          label.GetParent().GetChildren().Remove(label);
        }
        label = control.GetControlById<Label>("LabelColorRegisterBad");
        if (label != null)
        {
          RegistrationMenu.ErrorColor = label.GetTextColor();
          label.GetParent().GetChildren().Remove(label);
        }
      }
    }

    public override void OnUpdate()
    {
      base.OnUpdate();
      // Revalidates every frame, which also recolors the field labels.
      this.ButtonNext.SetEnabled(this.IsFormValid());
    }

    protected virtual void SaveRegistration()
    {
    }

    protected virtual string GetPassword()
    {
      // Hidden password inputs mean no new password was entered, so the profile's stored one is
      // sent again. Typed text is encoded with Global.EncodeForStorage first.
      if (!this.TextInputPassword.isVisible)
      {
        return Get<ProfileManager>().GetCurrentProfile().Player.Password;
      }
      else
      {
        return Global.EncodeForStorage(this.TextInputPassword.GetText());
      }
    }

    protected string GetCheckedInfoIds()
    {
      string str = string.Empty;
      // Example: flags [true, false, true] give "0,2,", trimmed to "0,2". No accepted flags give
      // "".
      for (int i = 0; i < this.infoAccepted.Count; i++)
      {
        if (this.infoAccepted[i])
        {
          str = str + i + ",";
        }
      }
      return str.TrimEnd(new char[] { ',' });
    }

    public void SetCheckedInfoIds(string m)
    {
      for (int i = 0; i < this.infoAccepted.Count; i++)
      {
        this.infoAccepted[i] = false;
      }
      // Entries that are not integers, including the empty result of "", are skipped, leaving
      // their flags cleared.
      string[] array = m.Split(new char[] { ',' });
      for (int i = 0; i < array.Length; i++)
      {
        string s = array[i];
        int num;
        if (int.TryParse(s, out num))
        {
          this.infoAccepted[num] = true;
        }
      }
      for (int i = 0; i < this.infoAccepted.Count; i++)
      {
        // Syncs each toggle's images with the new flags; flag i belongs to CanvasInfo(i+1).
        Canvas controlById = ((Control) (object) this.GetScreenState()).GetControlById<Canvas>("CanvasInfo" + (i + 1));
        this.SetInfoState(controlById, this.infoAccepted[i]);
      }
    }

    public virtual void CycleCountry(int m)
    {
    }

    protected bool IsEmailValid()
    {
      string input = this.TextInputEmail.GetText();
      bool flag = false;
      if (input != null)
      {
        // Dot-separated word or hyphen parts, an @, one or more labels each ending in a dot, and a
        // final part of 2 to 7 letters.
        flag = Regex.IsMatch(input, "^[\\w-]+(?:\\.[\\w-]+)*@(?:[\\w-]+\\.)+[a-zA-Z]{2,7}$");
      }
      return flag && this.TextInputEmail.HasValidLength();
    }

    protected virtual bool IsFormValid()
    {
      bool num = this.IsNicknameValid();
      this.LabelNicknameD.SetTextColor(!num ? RegistrationMenu.ErrorColor : RegistrationMenu.OkColor);
      // Password checks pass automatically while the password inputs are hidden, because the
      // stored password is reused.
      bool flag = !this.TextInputPassword.isVisible || this.TextInputPassword.HasValidLength();
      this.LabelPasswordD.SetTextColor(!flag ? RegistrationMenu.ErrorColor : RegistrationMenu.OkColor);
      bool num2 = !this.TextInputPassword.isVisible || this.TextInputConfirm.HasValidLength() && this.TextInputPassword.GetText() == this.TextInputConfirm.GetText();
      this.LabelConfirmD.SetTextColor(!num2 ? RegistrationMenu.ErrorColor : RegistrationMenu.OkColor);
      bool num3 = this.IsEmailValid();
      this.LabelEmailD.SetTextColor(!num3 ? RegistrationMenu.ErrorColor : RegistrationMenu.OkColor);
      // Password and confirm count only while the password canvas is visible.
      bool num4 = this.CanvasPasswordVisible == null || !this.CanvasPasswordVisible.isVisible || (flag && num2);
      if (!num || !num4)
      {
        return false;
      }
      else
      {
        return num4 && num2 && num3;
      }
    }

    protected bool IsNicknameValid()
    {
      string input = this.TextInputNickname.GetText();
      bool flag = false;
      if (input != null)
      {
        // 3 to 13 letters, digits or underscores, matched against the whole text.
        flag = Regex.IsMatch(input, "^[A-Za-z0-9_]{3,13}$");
      }
      return flag && this.TextInputNickname.HasValidLength();
    }

    private void OnInfoButtonClick(Button m)
    {
      Canvas b = m.GetParent() as Canvas;
      Image labelById = m.GetParent().GetControlById<Image>("ImageAccepted");
      Image image2 = m.GetParent().GetControlById<Image>("ImageDeclined");
      Global.Assert(b != null && labelById != null && image2 != null);
      labelById.isVisible = !labelById.isVisible;
      image2.isVisible = !image2.isVisible;
      // Reads the number from the canvas id, so CanvasInfo3 stores into flag 2. The accepted
      // image's new visibility becomes the flag.
      int index = Convert.ToInt32(b.GetId().Replace("CanvasInfo", string.Empty));
      this.infoAccepted[index - 1] = labelById.isVisible;
    }

    private void SetInfoState(Canvas m, bool n)
    {
      Image labelById = m.GetControlById<Image>("ImageAccepted");
      Image image2 = m.GetControlById<Image>("ImageDeclined");
      Global.Assert(labelById != null && image2 != null);
      labelById.isVisible = n;
      image2.isVisible = !n;
    }

    private void TrackOnlineEvent(bool m)
    {
      XmlProfile a = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();
      XmlUserConfig b = ServiceLocator.Get<UserConfigSection>().GetConfig();
      string eventName = "online";
      Dictionary<string, string> dictionary = new Dictionary<string, string>();
      // Reports the event name "online" with register "1" or "0", edition, language, profile
      // location and detected country code.
      dictionary.Add("register", (!m) ? "0" : "1");
      dictionary.Add("edition", ServiceLocator.Get<TrackCatalog>().Edition.Id);
      dictionary.Add("language", b.Language);
      dictionary.Add("location", string.Concat(string.Empty, a.Player.Location));
      dictionary.Add("country", ServiceLocator.Get<CountryCheckState>().CountryCode);
      ServiceLocator.TrackEvent(eventName, dictionary);
    }

    private void OnBackClick(Button m)
    {
      this.ChangeState(this.PreviousState);
    }

    private void OnNextClick(Button m)
    {
      this.SaveRegistration();
    }
  }
}
