namespace App.Registration
{
  using App.Commands;
  using App.Flow;
  using App.Globals;
  using App.Requests;
  using Configuration;
  using Geometry;
  using LightmapTransfer;
  using Magic.Game.Common.Profile;
  using Magic.Game.Common.User;
  using Magic.Gui.Unity.Controls;

  public class BasicRegistrationMenu : RegistrationMenu
  {
    public BasicRegistrationMenu()
    {
    }

    protected override void SaveRegistration()
    {
      base.SaveRegistration();
      XmlUserConfig a = ServiceLocator.am<UserConfigSection>().aC();
      XmlProfile profile = ServiceLocator.am<ProfileManager>().GetCurrentProfile();
      RegistrationData m = new RegistrationData();
      m.Nick = ((TextControl) this.TextInputNickname).GetChildren();
      m.Password = this.GetPassword();
      m.Email = ((TextControl) this.TextInputEmail).GetChildren();
      m.LocationId = new int?(profile.Player.Location);
      m.ClientEdition = ServiceLocator.am<TrackCatalog>().aHw.Id;
      m.Language = a.Language;
      m.InfoMode = base.GetCheckedInfoIds();
      RegistrationData n = m;
      if (base.IsEditing)
      {
        ServiceLocator.am<StateNetworkTransfer>().RegisterAccount(n);
      }
      else
      {
        ServiceLocator.am<StateNetworkTransfer>().EnqueueCommand(new SetRegisterDataRequest(null, n));
      }
      this.aL<StateNetworkTransfer>();
    }

    public override void OnResponse(GameMessage m)
    {
      base.OnResponse(m);
      StateNetworkTransfer n = m as StateNetworkTransfer;
      if (n != null && !n.IsTransferring())
      {
        RegisterDataRequest a = n.FindCommand<RegisterDataRequest>();
        if (a != null)
        {
          this.TextInputEmail.SetText(a.Nick);
          this.SetCheckedInfoIds(a.CountryId);
        }
      }
    }

    public override void OnShow()
    {
      base.OnShow();
      CanvasPasswordVisible.isVisible = TextInputPassword.isVisible = TextInputConfirm.isVisible = IsEditing;
      CanvasPasswordInvisible.isVisible = !IsEditing;
      this.ButtonChangePwd.OnClick = new System.Action<Button>(this.OnChangePasswordClick);
      if (!IsEditing)
      {
        this.TextInputNickname.SetText(ServiceLocator.am<ProfileManager>().GetCurrentProfile().Player.Nickname);
        this.TextInputNickname.SetEnabled(false);
        this.LabelNicknameD.isVisible = false;
        this.LabelTitel.SetText(Localization.b(((Control) this.LabelTitel).GetQualifiedId() + ".Change"));
        ServiceLocator.am<StateNetworkTransfer>().EnqueueCommand(new RegisterDataRequest(null));
        this.aL<StateNetworkTransfer>();
      }
    }

    private void OnChangePasswordClick(Button m)
    {
      this.CanvasPasswordVisible.isVisible = this.TextInputPassword.isVisible = this.TextInputConfirm.isVisible = true;
      this.CanvasPasswordInvisible.isVisible = false;
      this.TextInputPassword.SetText(string.Empty);
      this.TextInputConfirm.SetText(string.Empty);
    }
  }
}
