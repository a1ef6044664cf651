/*
 * Full registration form. On top of the base nickname, password and email fields it adds name,
 * birth date, gender, address, postcode and country. The country list comes from localization
 * entries keyed CountryN, sorted by display name, and countryIndex points into it. That index
 * changes through the prev/next buttons, through CountrySelectMenu calling CycleCountry, and
 * through loaded data. SaveRegistration and HandleMessage follow the same network path as the
 * basic form. A dev mode, gated by the Cheats runtime flag, can fill empty inputs.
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
  using Magic.Game.Common.User;
  using Magic.Gui.Unity.Controls;
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Text.RegularExpressions;
  using ProfileManager = App.Flow.ProfileManager;

  public class FullRegistrationMenu : RegistrationMenu
  {
    public Button ButtonChooseCountry;

    public Button ButtonCountryNext;

    public Button ButtonCountryPrev;

    public Button ButtonDevFill;

    public Label LabelBirthDate;

    public Label LabelGender;

    public Label LabelLastNameD;

    public Label LabelNameD;

    public Label LabelNrD;

    public Label LabelPlaceD;

    public Label LabelPostcodeD;

    public Label LabelSelCountry;

    public Label LabelStreetD;

    public RadioButton RadioButtonGenderF;

    public RadioButton RadioButtonGenderM;

    public Text TextHint;

    public TextInput TextInputBirthDay;

    public TextInput TextInputBirthMonth;

    public TextInput TextInputBirthYear;

    public TextInput TextInputLastName;

    public TextInput TextInputName;

    public TextInput TextInputNr;

    public TextInput TextInputPlace;

    public TextInput TextInputPostcode;

    public TextInput TextInputStreet;

    /// <summary>
    /// Sorted country entries, key such as "Country12" and localized name as value. Rebuilt on
    /// every OnEnter and shared with CountrySelectMenu.
    /// </summary>
    private List<KeyValuePair<string, string>> countries;

    /// <summary>
    /// Position in countries, not the numeric country id; SaveRegistration converts it through the
    /// entry's key.
    /// </summary>
    private int countryIndex;

    public FullRegistrationMenu()
    {
    }

    /// <summary>
    /// Fixed culture used to parse the composed birth date, so parsing does not depend on the
    /// device culture.
    /// </summary>
    private static CultureInfo culture = new CultureInfo("de-DE");

    /// <summary>
    /// Exclusive lower bound: a birth date must be later than this to pass IsFormValid.
    /// </summary>
    private static DateTime minBirthDate = new DateTime(1900, 1, 1);

    protected override void SaveRegistration()
    {
      base.SaveRegistration();
      XmlUserConfig a = ServiceLocator.Get<UserConfigSection>().GetConfig();
      Magic.Game.Common.Profile.XmlProfile profile = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();
      RegistrationData b = new RegistrationData();
      b.Nick = this.TextInputNickname.GetText();
      b.Password = base.GetPassword();
      b.Email = this.TextInputEmail.GetText();
      b.FirstName = this.TextInputName.GetText();
      b.LastName = this.TextInputLastName.GetText();
      // The birth date is sent as three raw strings, the same text IsFormValid parsed.
      b.BirthDay = this.TextInputBirthDay.GetText();
      b.BirthMonth = this.TextInputBirthMonth.GetText();
      b.BirthYear = this.TextInputBirthYear.GetText();
      // Derives the id from the selected key, for example "Country12" becomes 12.
      b.CountryId = new int?(Convert.ToInt32(this.countries[this.countryIndex].Key.Replace("Country", string.Empty)));
      b.Street = this.TextInputStreet.GetText();
      b.StreetNumber = this.TextInputNr.GetText();
      b.Place = this.TextInputPlace.GetText();
      b.ZipCode = this.TextInputPostcode.GetText();
      // Only the male button's state is sent; an unselected male button means false.
      b.IsMale = new bool?(this.RadioButtonGenderM.IsSelected());
      b.LocationId = new int?(profile.Player.Location);
      b.ClientEdition = ServiceLocator.Get<TrackCatalog>().Edition.Id;
      b.Language = a.Language;
      b.InfoMode = base.GetCheckedInfoIds();
      RegistrationData m = b;
      if (base.IsEditing)
      {
        ServiceLocator.Get<StateNetworkTransfer>().RegisterAccount(m);
      }
      else
      {
        ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new SetRegisterDataRequest(null, m));
      }
      this.PushState<StateNetworkTransfer>();
    }

    public override void HandleMessage(GameMessage m)
    {
      base.HandleMessage(m);
      StateNetworkTransfer n = m as StateNetworkTransfer;
      if (n != null && !n.IsTransferring)
      {
        // The reply to the RegisterDataRequest queued in OnEnter; absent for other transfers.
        RegisterDataRequest o = n.FindCommand<RegisterDataRequest>();
        if (o != null)
        {
          this.TextInputName.SetText(o.Email);
          this.TextInputLastName.SetText(o.Password);
          this.TextInputEmail.SetText(o.Nick);
          this.RadioButtonGenderM.SetEnabled(o.IsMale);
          this.RadioButtonGenderF.SetEnabled(!o.IsMale);
          this.TextInputBirthDay.SetText(o.Birthday.Day.ToString());
          this.TextInputBirthMonth.SetText(o.Birthday.Month.ToString());
          this.TextInputBirthYear.SetText(o.Birthday.Year.ToString());
          this.TextInputStreet.SetText(o.InfoMode);
          this.TextInputNr.SetText(o.ClientEdition);
          this.TextInputPlace.SetText(o.LocationId);
          this.TextInputPostcode.SetText(o.Place);
          this.SetCheckedInfoIds(o.CountryId);
          // Selects the entry whose key matches the stored value. If none matches, the current
          // selection stays.
          for (int i = 0; i < this.countries.Count; i++)
          {
            KeyValuePair<string, string> keyValuePair = this.countries[i];
            if (keyValuePair.Key == "Country" + o.StreetNumber)
            {
              this.LabelSelCountry.SetText(this.countries[i = (this.countryIndex = i)].Value);
              break;
            }
          }
        }
      }
    }

    public override void OnEnter()
    {
      base.OnEnter();
      // Keys must be "Country" followed by digits only, because SaveRegistration and
      // CountrySelectMenu rely on that shape.
      this.countries = Localization.FindEntries("^Country\\d+$");
      this.countries.Sort(new Comparison<KeyValuePair<string, string>>(FullRegistrationMenu.CompareCountries));
      for (int i = 0; i < this.countries.Count; i++)
      {
        KeyValuePair<string, string> keyValuePair = this.countries[i];
        // The default selection is the Country1 entry, wherever sorting placed it. If it is
        // missing, countryIndex keeps its prior value.
        if (keyValuePair.Key == "Country1")
        {
          this.LabelSelCountry.SetText(this.countries[this.countryIndex = i].Value);
          break;
        }
      }
      this.ButtonCountryPrev.OnClick = new System.Action<Button>(this.OnCountryPrevClick);
      this.ButtonCountryNext.OnClick = new System.Action<Button>(this.OnCountryNextClick);
      this.ButtonChooseCountry.OnClick = new System.Action<Button>(this.OnChooseCountryClick);
      CanvasPasswordVisible.isVisible = TextInputPassword.isVisible = TextInputConfirm.isVisible = IsEditing;
      CanvasPasswordInvisible.isVisible = !IsEditing;
      this.ButtonChangePwd.OnClick = new System.Action<Button>(this.OnChangePasswordClick);
      // The dev button and hint exist only while the Cheats runtime flag is on.
      ButtonDevFill.isVisible = TextHint.isVisible = Global.IsRuntimeFlagEnabled(AdConfig.Cheats);
      TextHint.SetText("Dev-Mode: press '#' or use button below to fill inputs.");
      ButtonDevFill.OnClick = new System.Action<Button>(this.OnDevFillClick);
      if (!IsEditing)
      {
        this.TextInputNickname.SetText(ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.Nickname);
        this.TextInputNickname.SetEnabled(false);
        this.LabelNicknameD.isVisible = false;
        this.LabelTitel.SetText(Localization.Get(this.LabelTitel.GetQualifiedId() + ".Change"));
        // Requests the stored registration data; HandleMessage fills the form when the pushed
        // transfer ends.
        ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new RegisterDataRequest(null));
        this.PushState<StateNetworkTransfer>();
      }
    }

    public override void CycleCountry(int m)
    {
      // Wraps any index into range. With 10 countries, -1 becomes (-1+10)%10 = 9, and 10 becomes
      // 0.
      this.countryIndex = (m + this.countries.Count) % this.countries.Count;
      this.LabelSelCountry.SetText(this.countries[this.countryIndex].Value);
    }

    public override void OnUpdate()
    {
      base.OnUpdate();
      // Dev shortcut: typing '#' fills empty inputs, but only when the Cheats flag is on and
      // Input2.B() is true.
      if (Global.IsRuntimeFlagEnabled(AdConfig.Cheats) && Input2.B() && UnityEngine.Input.inputString == "#")
      {
        this.FillDevInputs();
      }
    }

    /// <summary>
    /// Evaluates every field, even after a failure, so that all labels are recolored each frame
    /// from OnUpdate.
    /// </summary>
    protected override bool IsFormValid()
    {
      bool flag = this.TextInputName.HasValidLength();
      this.LabelNameD.SetTextColor(!flag ? RegistrationMenu.ErrorColor : RegistrationMenu.OkColor);
      bool flag2 = this.TextInputLastName.HasValidLength();
      this.LabelLastNameD.SetTextColor(!flag2 ? RegistrationMenu.ErrorColor : RegistrationMenu.OkColor);
      DateTime date;
      // Joins the fields as "d.M.yyyy", for example "7.3.1985". The date must parse exactly and
      // fall strictly between minBirthDate and now, so "31.2.1990" fails.
      bool flag3 = this.TextInputBirthDay.HasValidLength() && this.TextInputBirthMonth.HasValidLength() && this.TextInputBirthYear.HasValidLength() && DateTime.TryParseExact(this.TextInputBirthDay.GetText() + "." + this.TextInputBirthMonth.GetText() + "." + this.TextInputBirthYear.GetText(), "d.M.yyyy", FullRegistrationMenu.culture, DateTimeStyles.None, out date) && date < DateTime.Now && date > FullRegistrationMenu.minBirthDate;
      this.LabelBirthDate.SetTextColor(!flag3 ? RegistrationMenu.ErrorColor : RegistrationMenu.OkColor);
      bool num = this.RadioButtonGenderF.IsSelected() || this.RadioButtonGenderM.IsSelected();
      this.LabelGender.SetTextColor(!num ? RegistrationMenu.ErrorColor : RegistrationMenu.OkColor);
      bool flag4 = this.TextInputStreet.HasValidLength();
      this.LabelStreetD.SetTextColor(!flag4 ? RegistrationMenu.ErrorColor : RegistrationMenu.OkColor);
      bool flag5 = this.TextInputNr.HasValidLength();
      this.LabelNrD.SetTextColor(!flag5 ? RegistrationMenu.ErrorColor : RegistrationMenu.OkColor);
      bool flag6 = this.TextInputPlace.HasValidLength();
      this.LabelPlaceD.SetTextColor(!flag6 ? RegistrationMenu.ErrorColor : RegistrationMenu.OkColor);
      bool flag7 = this.IsPostcodeValid();
      this.LabelPostcodeD.SetTextColor(!flag7 ? RegistrationMenu.ErrorColor : RegistrationMenu.OkColor);
      // True only when the base checks and every field here pass, with the postcode check deciding
      // last.
      if (!base.IsFormValid() || !flag || (!flag2 || !flag3 || (!num || (!flag4 || (!flag5 || !flag6)))))
      {
        return false;
      }
      else
      {
        return flag7;
      }
    }

    private static int CompareCountries(KeyValuePair<string, string> m, KeyValuePair<string, string> n)
    {
      // Sorts by localized name but moves the Country5 entry behind all others: -1 when only the
      // right side is Country5, 1 when the left is.
      if (m.Key != "Country5")
      {
        if (n.Key != "Country5")
        {
          return m.Value.CompareTo(n.Value);
        }
        else
        {
          return -1;
        }
      }
      else
      {
        return 1;
      }
    }

    private void FillDevInputs()
    {
      // Fills only empty fields, so values typed earlier survive. The password text is then made
      // readable.
      this.SetIfEmpty(this.TextInputPassword, "123456");
      this.SetIfEmpty(this.TextInputConfirm, "123456");
      this.TextInputPassword.displayAsPassword = false;
      this.TextInputConfirm.displayAsPassword = false;
      this.SetIfEmpty(this.TextInputName, "123456");
      this.SetIfEmpty(this.TextInputLastName, "123456");
      this.SetIfEmpty(this.TextInputEmail, "123456@devfill.example");
      // Picks a gender only when neither is selected, so IsFormValid's gender check passes.
      if (!this.RadioButtonGenderM.IsSelected() && !this.RadioButtonGenderF.IsSelected())
      {
        this.RadioButtonGenderM.SetEnabled(true);
      }
      this.SetIfEmpty(this.TextInputBirthDay, "1");
      this.SetIfEmpty(this.TextInputBirthMonth, "1");
      this.SetIfEmpty(this.TextInputBirthYear, "1980");
      this.SetIfEmpty(this.TextInputStreet, "123456");
      this.SetIfEmpty(this.TextInputNr, "123456");
      this.SetIfEmpty(this.TextInputPlace, "123456");
      this.SetIfEmpty(this.TextInputPostcode, "123456");
    }

    private void SetIfEmpty(TextControl m, string n)
    {
      // Treats both null and "" as empty.
      if (string.IsNullOrEmpty(m.GetText()))
      {
        m.SetText(n);
      }
    }

    private bool IsPostcodeValid()
    {
      string input = this.TextInputPostcode.GetText();
      bool flag = false;
      if (input != null)
      {
        // Requires the text to start with 3 to 12 letters, digits, whitespace or hyphens.
        // HasValidLength then applies the input's own length limit.
        flag = Regex.IsMatch(input, "^[A-Za-z0-9\\s\\-]{3,12}");
      }
      if (!flag)
      {
        return false;
      }
      else
      {
        return this.TextInputPostcode.HasValidLength();
      }
    }

    private void OnCountryPrevClick(Button m)
    {
      // The wrap happens in CycleCountry, so stepping back from 0 lands on the last entry.
      this.CycleCountry(this.countryIndex = this.countryIndex - 1);
    }

    private void OnCountryNextClick(Button m)
    {
      this.CycleCountry(this.countryIndex = this.countryIndex + 1);
    }

    private void OnChooseCountryClick(Button m)
    {
      // Passes the same sorted list, so the index CountrySelectMenu returns matches countryIndex
      // positions.
      ServiceLocator.Get<CountrySelectMenu>().Countries = this.countries;
      this.PushState<CountrySelectMenu>();
    }

    private void OnChangePasswordClick(Button m)
    {
      this.CanvasPasswordVisible.isVisible = this.TextInputPassword.isVisible = this.TextInputConfirm.isVisible = true;
      this.CanvasPasswordInvisible.isVisible = false;
      this.TextInputPassword.SetText(string.Empty);
      this.TextInputConfirm.SetText(string.Empty);
    }

    private void OnDevFillClick(Button m)
    {
      this.FillDevInputs();
    }
  }
}
