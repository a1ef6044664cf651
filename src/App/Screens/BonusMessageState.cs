namespace App.Screens
{
  using App.Achievements;
  using App.Globals;
  using Configuration;
  using LightmapTransfer;
  using GUI = Magic.Gui.Unity.Controls;
  using Magic.Gui.Unity.Reader;

  public class BonusMessageState : ServiceLocator
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="BonusMessageState"/> class.
    /// </summary>
    public BonusMessageState()
    {
    }

    /// <summary> The button action </summary>
    public GUI.Button ButtonAction;

    /// <summary> The button cancel </summary>
    public GUI.Button ButtonCancel;

    /// <summary>
    /// The bonus type
    /// </summary>
    public string bonusType;

    /// <summary> The label action </summary>
    public GUI.Label LabelAction;

    /// <summary> The label coins </summary>
    [Platform(new MagicPlatform[] { })]
    public GUI.Label LabelCoins;

    /// <summary> The text </summary>
    public GUI.Text Text;

    /// <summary>
    /// The message
    /// </summary>
    public string message;

    /// <summary> The was action pressed </summary>
    private bool wasActionPressed;

    public bool IsAccepted()
    {
      return this.wasActionPressed;
    }

    private void SetActionPressed(bool value)
    {
      this.wasActionPressed = value;
    }

    /// <summary>
    /// Called when the state opens.
    /// </summary>
    public override void OnEnter()
    {
      base.OnEnter();
      this.BlocksInput = true;

      this.SetActionPressed(false);

      int coins = ServiceLocator.Get<SkiEconomy>().GetCreditsFor(this.bonusType);

      var restrictions = new System.Collections.Generic.List<string>()
      {
        coins <= 0 ? "nogift" : "gift"
      };

      this.SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateBonusMessage", restrictions));

      this.ButtonCancel.OnClick = this.OnCancelClick;
      this.ButtonAction.OnClick = this.OnActionClick;

      if (coins > 0)
      {
        this.LabelCoins.SetText(ServiceLocator.Get<SkiEconomy>().QueryName(coins, true));
      }

      if (this.bonusType == "gfc")
      {
        this.LabelAction.SetText(Localization.Get(((GUI.Control)this.LabelAction).GetQualifiedId() + ".FbConnect"));
      }
      else
      {
        this.LabelAction.SetText(Localization.Get(((GUI.Control)this.LabelAction).GetQualifiedId() + ".FbPost"));
      }

      string coinsText = coins <= 0 ? ".NoCoins" : ".Coins";
      string description = Localization.GetOrDefault("StateBonusMessage." + this.bonusType + coinsText, string.Empty);
      if (string.IsNullOrEmpty(description) == false)
      {
        this.message = this.message + " " + description;
      }

      this.Text.SetText(this.message);
    }

    /// <summary>
    /// Handles the Click event of the ButtonCancel control.
    /// </summary>
    /// <param name="sender">The sender</param>
    private void OnCancelClick(GUI.Button sender)
    {
      this.NextState();
    }

    /// <summary>
    /// Handles the Click event of the ButtonAction control.
    /// </summary>
    /// <param name="sender">The sender</param>
    private void OnActionClick(GUI.Button sender)
    {
      this.SetActionPressed(true);
      this.NextState();
    }
  }
}
