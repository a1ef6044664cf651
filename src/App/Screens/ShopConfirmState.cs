/*
 * A confirmation dialog for buying a shop item with in-game currency. The caller sets Item, pushes
 * this state and reads IsConfirmed once it ends. OnEnter loads the layout, picks the item's image,
 * title and cost, and wires both buttons to closeWithButton, which records which button was
 * pressed and leaves the state. The item with Id "sr" is handled apart: its texture, title and
 * cost depend on SkiEconomy.CanRepairFully, and OnUpdate recomputes that cost every frame.
 */
namespace App.Screens
{
  using App.Achievements;
  using App.Commands;
  using App.Globals;
  using AssetStreaming;
  using Geometry;
  using LightmapTransfer;
  using Magic.Gui.Unity.Controls;
  using Magic.Gui.Unity.Reader;

  public class ShopConfirmState : ServiceLocator
  {
    /// <summary>
    /// Set true only when OK closes the dialog; the parent reads it after NextState.
    /// </summary>
    public bool IsConfirmed { get; private set; }

    public XmlInAppItem Item;
    private SkiEconomy economy;
    public Image ImageItem;
    public Label LabelCoins;
    public Text TextItem;
    public Text TextTitle;
    public Button ButtonOk;
    public Button ButtonCancel;

    public override void OnExit()
    {
      // Pops the entry pushed onto MenuStack in OnEnter, keeping the stack balanced.
      Get<MenuStack>().Pop(this);
      base.OnExit();
    }

    public override void OnEnter()
    {
      base.OnEnter();
      this.BlocksInput = true;
      Get<MenuStack>().Push(this);
      // Without an item there is nothing to show, so the state logs and leaves before any layout
      // is loaded.
      if (this.Item == null)
      {
        Global.LogErrorMessage("0", null);
        this.NextState();
        return;
      }

      base.SetScreenState(GuiReader.LoadGui(this, "StateGameShopConfirm", null));
      this.economy = Get<SkiEconomy>();
      // The default texture name comes from the item Id, for example Id "x" gives Item_x.png; a
      // configured Image replaces it.
      string imageName = "Item_" + this.Item.Id + ".png";
      if (!string.IsNullOrEmpty(this.Item.Image))
      {
        imageName = this.Item.Image;
      }

      int cost;
      if (this.Item.Id == "sr")
      {
        cost = this.getCost();
        bool fullRepair = this.economy.CanRepairFully();
        // The repair key picks both the texture and the localized title, overriding the default
        // image chosen above.
        string repairKey = !fullRepair ? "partialrepair" : "fullrepair";
        imageName = "Item_" + repairKey + ".png";
        this.TextItem.SetText(Localization.Get("StateGameShop.TextTitle." + repairKey));
      }
      else
      {
        cost = this.economy.GetItemCredits(this.Item.Id, string.Empty, 0, true);
        this.TextItem.SetText(Localization.Get("StateGameShop.TextTitle." + this.Item.Id));
      }

      this.ImageItem.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/" + imageName) as UnityEngine.Texture2D);
      this.LabelCoins.SetText(this.economy.QueryName(cost, false));
      // Both buttons share one handler, which compares the sender with ButtonOk.
      this.ButtonOk.OnClick = delegate(Button button)
      {
        this.closeWithButton(button);
      };

      this.ButtonCancel.OnClick = delegate(Button button)
      {
        this.closeWithButton(button);
      };
    }

    private int getCost()
    {
      // A full repair costs GetRepairCost; otherwise the cost shown is the current inventory
      // amount of consumable "c".
      bool fullRepair = this.economy.CanRepairFully();
      if (fullRepair)
      {
        return this.economy.GetRepairCost();
      }

      return Get<InAppManager>().GetInventory().GetConsumables().GetAmount("c");
    }

    private void closeWithButton(Button button)
    {
      this.IsConfirmed = button == this.ButtonOk;
      this.NextState();
    }

    public override void OnUpdate()
    {
      base.OnUpdate();
      // Only the "sr" item refreshes each frame; OK is disabled while its cost is zero or less.
      if (this.LabelCoins != null && this.Item != null && this.Item.Id == "sr")
      {
        int cost = this.getCost();
        this.LabelCoins.SetText(this.economy.QueryName(cost, false));
        this.ButtonOk.SetEnabled(cost > 0);
      }
    }
  }
}
