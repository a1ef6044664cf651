/*
 * Registration form with nickname, password, email and info consent only. SaveRegistration packs
 * the inputs into a RegistrationData along with the current profile's location, the catalog
 * edition id, the configured language and the accepted info ids. It hands that record to
 * StateNetworkTransfer and pushes that state. When IsEditing is false, OnEnter requests the stored
 * data, and HandleMessage copies the reply into the form once the transfer finishes.
 */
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
  using ProfileManager = App.Flow.ProfileManager;

  public class BasicRegistrationMenu : RegistrationMenu
  {
    public BasicRegistrationMenu()
    {
    }

    protected override void SaveRegistration()
    {
      base.SaveRegistration();
      XmlUserConfig a = ServiceLocator.Get<UserConfigSection>().GetConfig();
      XmlProfile profile = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();
      RegistrationData m = new RegistrationData();
      m.Nick = this.TextInputNickname.GetText();
      m.Password = this.GetPassword();
      m.Email = this.TextInputEmail.GetText();
      // The location comes from the current profile's player, not from anything typed in the form.
      m.LocationId = new int?(profile.Player.Location);
      m.ClientEdition = ServiceLocator.Get<TrackCatalog>().Edition.Id;
      m.Language = a.Language;
      // A comma-separated list of zero-based info indices, for example "0,2" when the first and
      // third boxes are ticked.
      m.InfoMode = base.GetCheckedInfoIds();
      RegistrationData n = m;
      // IsEditing decides the route: RegisterAccount when set, a queued SetRegisterDataRequest
      // otherwise. Either way the transfer state pushed below does the work, and
      // RegistrationMenu.HandleMessage reacts once it returns.
      if (base.IsEditing)
      {
        ServiceLocator.Get<StateNetworkTransfer>().RegisterAccount(n);
      }
      else
      {
        ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new SetRegisterDataRequest(null, n));
      }
      this.PushState<StateNetworkTransfer>();
    }

    public override void HandleMessage(GameMessage m)
    {
      base.HandleMessage(m);
      StateNetworkTransfer n = m as StateNetworkTransfer;
      // Only a finished transfer is read, so the queued RegisterDataRequest already holds its
      // reply.
      if (n != null && !n.IsTransferring)
      {
        RegisterDataRequest a = n.FindCommand<RegisterDataRequest>();
        if (a != null)
        {
          this.TextInputEmail.SetText(a.Nick);
          this.SetCheckedInfoIds(a.CountryId);
        }
      }
    }

    public override void OnEnter()
    {
      base.OnEnter();
      // The password inputs start visible only when IsEditing is set. Otherwise GetPassword reuses
      // the profile's stored password until the change-password button reveals the fields.
      CanvasPasswordVisible.isVisible = TextInputPassword.isVisible = TextInputConfirm.isVisible = IsEditing;
      CanvasPasswordInvisible.isVisible = !IsEditing;
      this.ButtonChangePwd.OnClick = new System.Action<Button>(this.OnChangePasswordClick);
      if (!IsEditing)
      {
        this.TextInputNickname.SetText(ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.Nickname);
        this.TextInputNickname.SetEnabled(false);
        this.LabelNicknameD.isVisible = false;
        this.LabelTitel.SetText(Localization.Get(this.LabelTitel.GetQualifiedId() + ".Change"));
        // Queues the fetch of existing registration data; the reply is applied in HandleMessage
        // when the pushed transfer state ends.
        ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new RegisterDataRequest(null));
        this.PushState<StateNetworkTransfer>();
      }
    }

    private void OnChangePasswordClick(Button m)
    {
      this.CanvasPasswordVisible.isVisible = this.TextInputPassword.isVisible = this.TextInputConfirm.isVisible = true;
      this.CanvasPasswordInvisible.isVisible = false;
      // Both fields are cleared so a new value must be typed, and IsFormValid then requires them
      // to match.
      this.TextInputPassword.SetText(string.Empty);
      this.TextInputConfirm.SetText(string.Empty);
    }
  }
}
