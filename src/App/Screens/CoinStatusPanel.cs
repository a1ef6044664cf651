namespace App.Screens
{
  using App.Achievements;
  using App.Commands;
  using LightmapTransfer;
  using Magic.Gui.Unity.Controls;

  public class CoinStatusPanel
  {
    /// <summary> The control owner </summary>
    private Canvas owner;

    /// <summary> The in-app manager </summary>
    private InAppManager inAppManager;

    /// <summary> The image coin </summary>
    private Image imageCoin;

    /// <summary> The images progress </summary>
    private ImageSequence imagesProgress;

    /// <summary> The images warning </summary>
    private ImageSequence imagesWarning;

    /// <summary> The label coins </summary>
    private Label labelCoins;

    /// <summary> The activated </summary>
    private float activated;

    /// <summary>
    /// Initializes a new instance of the <see cref="CoinStatusPanel"/> class.
    /// </summary>
    /// <param name="canvas">The canvas</param>
    public CoinStatusPanel(Canvas canvas)
    {
      this.inAppManager = ServiceLocator.Get<InAppManager>();
      this.owner = canvas;

      this.imagesWarning = this.owner.GetControlById<ImageSequence>("ImageSequenceWarning");
      this.imagesProgress = this.owner.GetControlById<ImageSequence>("ImageSequenceProgress");
      this.imageCoin = this.owner.GetControlById<Image>("ImageCoin");
      this.labelCoins = this.owner.GetControlById<Label>("LabelCoins");
      this.RefreshCoins();
    }

    /// <summary> Gets a value indicating whether the panel is visible </summary>
    /// <returns>True if visible</returns>
    public bool IsVisible()
    {
      return this.owner.isVisible;
    }

    /// <summary> Sets a value indicating whether the panel is visible </summary>
    /// <param name="value">The visibility</param>
    public void SetVisible(bool value)
    {
      this.owner.isVisible = value;
    }

    /// <summary>
    /// Handles wallet events
    /// </summary>
    /// <param name="param">The parameter</param>
    public void OnWalletEvent(object param)
    {
      if (param is InAppManager.RedeemEvent || param is InAppManager.InventoryHolder || param is InAppManager.PurchaseStub)
      {
        this.RefreshCoins();
      }
    }

    /// <summary>
    /// Update the controller
    /// </summary>
    /// <param name="elapsed">The elapsed</param>
    public void Update(float elapsed)
    {
      this.activated += elapsed;

      InAppManager.InventoryState state = this.inAppManager.GetState();
      if (this.owner.isVisible && this.inAppManager != null)
      {
        this.imageCoin.isVisible = state == InAppManager.InventoryState.Empty || state == InAppManager.InventoryState.Failed;
        this.imagesWarning.isVisible = state == InAppManager.InventoryState.Failed;
        this.imagesProgress.isVisible = state == InAppManager.InventoryState.Ready;
      }
    }

    /// <summary>
    /// Updates the coins
    /// </summary>
    public void RefreshCoins()
    {
      if (this.inAppManager.GetInventory() != null)
      {
        int coins = this.inAppManager.GetInventory().GetConsumables().GetAmount("c");
        this.labelCoins.SetText(ServiceLocator.Get<SkiEconomy>().QueryName(coins, false));
      }
    }
  }
}
