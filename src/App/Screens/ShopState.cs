/*
 * A shop screen that lists store products bought with real money and configured items bought with
 * credits, four entries per page in a horizontal swipe view. OnEnter loads the layout and builds
 * the pages when store products are already known; otherwise it stops billing, and a later
 * InventoryEvent can build them. After each change, update walks the store products and the
 * configured items and resets each entry's buttons and owned or obsolete markers from the
 * inventory. Product buys go through a pushed PurchaseState. Item buys go through
 * ShopConfirmState, whose answer reaches HandleMessage and then buyItem.
 */
namespace App.Screens
{
  using App.Achievements;
  using App.Commands;
  using App.Flow;
  using App.Globals;
  using AssetStreaming;
  using Client.Network;
  using Configuration;
  using Geometry;
  using HasOffers;
  using LightmapTransfer;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Magic.Gui.Unity.Controls;
  using Magic.Gui.Unity.Reader;

  public class ShopState : ServiceLocator
  {
    /// <summary>
    /// Entry slots per page; createPages looks up child canvases CanvasEntry0 to CanvasEntry3 on
    /// each page.
    /// </summary>
    protected const int ItemsPerPage = 4;
    public Button ButtonDelete;
    /// <summary>
    /// Invoked when a child PurchaseState ends without success; cleared in OnExit.
    /// </summary>
    public Action CloseCallback;
    public Canvas CanvasContent;
    public Canvas CanvasPage;
    public Canvas CanvasSwipe;
    public Canvas CanvasSwipeContent;
    public Canvas CanvasViewport;
    public Image ImageSpinner;
    /// <summary>
    /// When true, layoutPages starts on the first page holding a tiered entry instead of page 0;
    /// reset in OnExit.
    /// </summary>
    public bool ShowUnownedFirst;
    private SkiEconomy economy;
    private Inventory inventory;
    private List<Page> pages;
    private SpinnerAnimator spinner;
    private SwipeAnimator swipe;
    /// <summary>
    /// Set when a megapack purchase completes; OnUpdate then waits for consumable "mp" to become
    /// positive before refreshing once.
    /// </summary>
    private bool megapackPurchased;
    /// <summary>
    /// Store products from the billing manager; while null or empty, no pages are built.
    /// </summary>
    private List<InAppManager.InventoryProduct> products = new List<InAppManager.InventoryProduct>();

    public override void HandleMessage(GameMessage child)
    {
      base.HandleMessage(child);
      if (child is PurchaseState)
      {
        PurchaseState purchaseState = child as PurchaseState;
        // A failed purchase closes the shop through CloseCallback, if one is set.
        if (!purchaseState.IsSuccessful() && this.CloseCallback != null)
        {
          this.CloseCallback();
        }
      }
      else if (child is ShopConfirmState)
      {
        ShopConfirmState confirmState = child as ShopConfirmState;
        // Only a confirmed dialog buys, one unit of the item it was shown for.
        if (confirmState.IsConfirmed)
        {
          this.buyItem(confirmState.Item, 1);
        }
      }
    }

    public override void OnExit()
    {
      Scheduler.Cancel();
      this.CloseCallback = null;
      // Clearing swipe and pages makes the next OnEnter build fresh ones, since initialize creates
      // a SwipeAnimator only when swipe is null.
      this.swipe = null;
      if (this.pages != null)
      {
        this.pages.Clear();
        this.pages = null;
      }
      this.ShowUnownedFirst = false;
      base.OnExit();
    }

    public override void OnEnter()
    {
      base.OnEnter();
      TrackEvent("shop", null);
      this.megapackPurchased = false;
      // Purchases are redeemed before the inventory and product list are read below.
      Get<InAppManager>().RedeemPurchases();
      this.economy = Get<SkiEconomy>();
      this.inventory = Get<Game>().IabManager.GetInventory();
      this.products = Get<Game>().IabManager.GetProducts();
      this.initialize();
      // Pages need store products; without them the spinner keeps running until an InventoryEvent
      // arrives.
      if (this.checkDataExist())
      {
        this.preparePage();
      }
      else
      {
        Get<InAppManager>().StopBilling();
      }
    }

    public override void HandleEvent(object data, ref bool handled)
    {
      base.HandleEvent(data, ref handled);
      if (data is InAppManager.InventoryEvent)
      {
        Global.LogCategory(LogCat.IN_APP_PURCHASE, "StateGameShop: received products");
        this.products = Get<Game>().IabManager.GetProducts();
        // Pages are built only when none exist yet, after which the swipe layout is refreshed and
        // the pages are positioned.
        if (this.checkDataExist() && this.pages.Count == 0)
        {
          this.preparePage();
          this.CanvasSwipe.RefreshLayout();
          this.layoutPages();
        }
      }
      else if (data is InAppManager.PurchaseEvent)
      {
        InAppManager.PurchaseEvent purchaseEvent = data as InAppManager.PurchaseEvent;
        Global.LogCategory(LogCat.IN_APP_PURCHASE, "StateGameShop: purchase successful: " + purchaseEvent.CompletedPurchase);
        // The tracking parameters from SkiEconomy get the product id and the parent screen's name
        // added before the purchase is tracked.
        Dictionary<string, string> parameters = Get<SkiEconomy>().GetTrackingParameters();
        parameters.Add("product", purchaseEvent.CompletedPurchase.ProductId);
        parameters.Add("parent", this.getParentName());
        TrackEvent("purchase", parameters);
        Get<HasOffersPluginManager>().ReportFirstDeposit();
        this.products = Get<Game>().IabManager.GetProducts();
        // For megapack, a further refresh waits in OnUpdate until consumable "mp" is positive.
        if (purchaseEvent.CompletedPurchase.ProductId == "megapack")
        {
          this.megapackPurchased = true;
        }
        this.update();
      }
      else if (data is InAppManager.RedeemEvent)
      {
        InAppManager.RedeemEvent redeemEvent = data as InAppManager.RedeemEvent;
        Global.LogCategory(LogCat.IN_APP_PURCHASE, "StateGameShop: consumed an product: " + redeemEvent.RedeemedPurchase);
        this.update();
      }
      else if (data is InAppManager.BillingResultEvent)
      {
        InAppManager.BillingResultEvent resultEvent = data as InAppManager.BillingResultEvent;
        // While a PurchaseState is active, billing results are left to it; only ERROR_GET_PRODUCTS
        // is logged here.
        if (Get<PurchaseState>().IsActive())
        {
          if (resultEvent.Result == InAppManager.IabResult.ERROR_GET_PRODUCTS)
          {
            Global.LogCategory(LogCat.IN_APP_PURCHASE, "StateGameShop: error get products");
          }

          return;
        }

        // Otherwise any failure is shown in an ErrorState, with text from
        // PurchaseState.ResultToString.
        if (resultEvent.IsFailure())
        {
          string message = PurchaseState.ResultToString(resultEvent.Result);
          this.PushState<ErrorState>().Text.SetText(message);
        }
      }
    }

    public override void OnUpdate()
    {
      base.OnUpdate();
      // Swipe input is handled only outside transitions and while the content canvas is visible.
      if (!IsTransitioning() && this.swipe != null && this.CanvasContent != null && this.CanvasContent.isVisible)
      {
        this.swipe.Update();
      }

      if (this.spinner != null)
      {
        this.spinner.Update();
      }

      // Refreshes once when "mp" shows up, then clears the flag so the refresh does not repeat.
      if (this.megapackPurchased && this.inventory != null && this.inventory.GetConsumables().GetAmount("mp") > 0)
      {
        this.update();
        this.megapackPurchased = false;
      }
    }

    private void confirmItemPurchase(XmlInAppItem s)
    {
      int price = this.economy.GetItemCredits(s.Id, string.Empty, 0, true);
      int coins = this.inventory.GetConsumables().GetAmount("c");
      // Credits are checked before the dialog opens. For example, a price of 300 against 200 coins
      // of "c" shows NotEnoughCredits and no dialog.
      if (price > coins)
      {
        this.PushState<ErrorState>().Text.SetText(Localization.Get("StateGameShop.NotEnoughCredits"));
        return;
      }

      // Item is set before the push because ShopConfirmState leaves at once when Item is null.
      Get<ShopConfirmState>().Item = s;
      this.PushState<ShopConfirmState>();
    }

    private void onDeleteClicked(Button button)
    {
      // ButtonDelete is visible only when the Cheats runtime flag is enabled, as set in
      // initialize.
      if (button == this.ButtonDelete)
      {
        Get<Game>().IabManager.StartBilling();
        this.update();
      }
    }

    private void buyItem(XmlInAppItem s, int t)
    {
      // Either outcome pushes a dialog, and the refresh afterwards updates the owned, obsolete and
      // required states.
      bool purchased = Get<SkiEconomy>().PurchaseItem(s, t, this.getParentName());
      if (purchased)
      {
        this.PushState<ActiveResultDialog>().Text.SetText(Localization.Get("StateGameShop.Purchased"));
      }
      else
      {
        this.PushState<ErrorState>().Text.SetText(Localization.Get("StateGameShop.NotEnoughCredits"));
      }

      this.update();
    }

    private void createPages()
    {
      if (!this.checkDataExist())
      {
        return;
      }

      // Slots are filled with configured products first, then items. Each slot takes the head of
      // appProducts while any remain, then the head of items, and leftover slots are hidden.
      this.pages = new List<Page>();
      string appId = Get<global::AssetStreaming.AppConfig>().Loader.ProductIdentifier;
      List<InAppManager.InventoryProduct> storeProducts = Get<Game>().IabManager.GetProducts();
      List<XmlInAppProduct> appProducts = global::Configuration.AppConfig.GetSection<XmlInAppBilling>().GetProductsForApplication(appId).ToList();
      List<XmlInAppItem> items = global::Configuration.AppConfig.GetSection<XmlInAppBilling>().GetItemsForApplication(appId);
      Inventory purchases = Get<Game>().IabManager.GetInventory();
      int entryCount = items.Count + appProducts.Count;
      // The page count covers every configured entry; for example, 3 products plus 6 items make 9
      // entries, and ceil(9/4) gives 3 pages.
      int pageCount = UnityEngine.Mathf.CeilToInt(entryCount / (float)ItemsPerPage);
      for (int pageIndex = 0; pageIndex < pageCount; pageIndex++)
      {
        // Each page is a clone of the hidden template CanvasPage, kept hidden while its slots are
        // filled and shown at the end.
        Canvas pageCanvas = (Canvas)this.CanvasPage.Clone(true);
        pageCanvas.isVisible = false;
        pageCanvas.SetId("CanvasContent" + pageIndex);
        this.CanvasSwipeContent.AddChild(pageCanvas);
        Page page = new Page(pageCanvas);
        for (int entryIndex = 0; entryIndex < ItemsPerPage; entryIndex++)
        {
          Canvas entryCanvas = pageCanvas.GetControlById<Canvas>("CanvasEntry" + entryIndex);
          if (appProducts.Count > 0)
          {
            XmlInAppProduct appProduct = appProducts[0];
            // A configured product is matched to a store product by id. When the store lacks it,
            // no Entry is made and the slot stays neither filled nor hidden, yet the product is
            // still removed from the list.
            InAppManager.InventoryProduct product = storeProducts.Find(q =>
            {
              return q.ProductId == appProduct.Id;
            });

            if (product != null)
            {
              bool purchased = purchases.HasPurchase(product.ProductId);
              Entry entry = new Entry(entryCanvas);
              entry.ProductIdentifier = product.ProductId;
              // The title is looked up by the title control's qualified id plus the product id;
              // when missing, the store description up to its first '(' is used, so "Pack (extra)"
              // becomes "Pack".
              string title = Localization.GetOrDefault(entry.TextTitle.GetQualifiedId() + "." + entry.ProductIdentifier, string.Empty);
              if (string.IsNullOrEmpty(title))
              {
                title = product.Description;
                int bracket = title.IndexOf('(');
                if (bracket > -1)
                {
                  title = title.Substring(0, bracket);
                  title = title.Trim();
                }
              }

              entry.TextTitle.SetText(title);
              entry.Text.SetText(product.Price);
              entry.TextRequired.isVisible = false;
              entry.CanvasCredits.isVisible = false;
              entry.ButtonBuyItem.isVisible = false;
              entry.ButtonBuy.SetText(product.Title);
              // Non-consumables show Buy until purchased; consumables show it until
              // HasUnlockedSkis is true.
              entry.ButtonBuy.isVisible = !product.IsConsumable() ? !purchased : !this.economy.HasUnlockedSkis();
              entry.ButtonBuy.OnClick = new Action<Button>(s1 =>
              {
                this.PushState<PurchaseState>().BeginPurchase(product.ProductId);
              });

              string imageName = "Item_" + product.ProductId + ".png";
              // This finds the same configured product, because RemoveAt runs only after the entry
              // is built.
              XmlInAppProduct configuredProduct = appProducts.Find(p =>
              {
                return p.Id == product.ProductId;
              });

              if (configuredProduct != null && !string.IsNullOrEmpty(configuredProduct.Image))
              {
                imageName = configuredProduct.Image;
              }

              entry.Image.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/" + imageName) as UnityEngine.Texture2D);
              // The owned mark is the inverse of Buy, except for consumables once HasUnlockedSkis
              // is true, where both are hidden.
              entry.ImageOwned.isVisible = !product.IsConsumable() || !this.economy.HasUnlockedSkis() ? !entry.ButtonBuy.isVisible : false;
              entry.ImageObsolete.isVisible = false;
              entry.Image.RefreshLayout();
              page.Add(entry);
            }

            // Removed even when unmatched, so the next slot moves on to the next product.
            appProducts.RemoveAt(0);
          }
          else if (items.Count > 0)
          {
            XmlInAppItem item = items[0];
            Entry itemEntry = new Entry(entryCanvas);
            itemEntry.ProductIdentifier = item.Id;
            itemEntry.ButtonBuyItem.OnClick = new Action<Button>(s2 =>
            {
              this.confirmItemPurchase(item);
            });

            // Items get price, title, text and image here; the visibility of their buttons and
            // markers is left to updateItem.
            int credits = this.economy.GetItemCredits(item.Id, string.Empty, 0, true);
            itemEntry.LabelCoinValue.SetText(this.economy.QueryName(credits, false));
            itemEntry.TextTitle.SetText(Localization.Get(itemEntry.TextTitle.GetQualifiedId() + "." + item.Id));
            itemEntry.Text.SetText(Localization.Get(itemEntry.Text.GetQualifiedId() + "." + item.Id));
            string itemImageName = "Item_" + item.Id + ".png";
            if (!string.IsNullOrEmpty(item.Image))
            {
              itemImageName = item.Image;
            }

            itemEntry.Image.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/" + itemImageName) as UnityEngine.Texture2D);
            items.RemoveAt(0);
            page.Add(itemEntry);
          }
          else
          {
            entryCanvas.isVisible = false;
          }
        }

        this.pages.Add(page);
        pageCanvas.isVisible = true;
      }
    }

    private string getParentName()
    {
      // Uses the parent's screen-state control id when there is one, otherwise the parent's type
      // name; used in tracking.
      ScreenState screenState = ((ServiceLocator)((GameMessage)this).GetParentNode()).GetScreenState();
      if (screenState != null)
      {
        return ((Control) screenState).GetId();
      }

      return ((GameMessage)this).GetParentNode().GetType().Name;
    }

    private Entry findEntry(string productId)
    {
      Predicate<Entry> match = delegate(Entry entry)
      {
        return entry.ProductIdentifier == productId;
      };

      // Returns the first entry with the id, scanning pages in order, or null; pages must not be
      // null.
      foreach (Page page in this.pages)
      {
        Entry found = page.Entries.Find(match);
        if (found != null)
        {
          return found;
        }
      }

      return null;
    }

    private Page getStartPage()
    {
      foreach (Page page in this.pages)
      {
        // The first page holding a tiered entry wins; the fallback to page 0 relies on at least
        // one page existing.
        if (page.Entries.Any(isTieredEntry))
        {
          return page;
        }
      }

      return this.pages[0];
    }

    private bool checkDataExist()
    {
      return this.products != null && this.products.Count > 0;
    }

    private bool isObsolete(XmlInAppItem s)
    {
      Inventory t = Get<Game>().IabManager.GetInventory();
      // s1 is obsolete once s2 or s3 is held, and s2 once s3 is held; any other id, s3 included,
      // never is.
      if (s.Id == "s1")
      {
        return t.GetConsumables().GetAmount("s2") > 0 || t.GetConsumables().GetAmount("s3") > 0;
      }

      return s.Id == "s2" && t.GetConsumables().GetAmount("s3") > 0;
    }

    private void layoutPages()
    {
      // Also runs as the LayoutChanged handler, so it may fire before any page exists.
      if (this.pages == null || this.pages.Count == 0)
      {
        return;
      }

      for (int pageIndex = 0; pageIndex < this.pages.Count; pageIndex++)
      {
        Canvas pageCanvas = this.pages[pageIndex].Canvas;
        // Each page moves right by its index times its width from its own x; for example, width
        // 800 puts page 2 at x+1600.
        pageCanvas.SetX(pageCanvas.GetBounds().x + pageCanvas.GetBounds().width * pageIndex);
      }

      this.swipe.Activate();
      Page startPage = this.pages[0];
      if (this.ShowUnownedFirst)
      {
        startPage = this.getStartPage();
      }

      // Snaps to the chosen page after the positions above are set.
      this.swipe.SnapToContent(startPage.Canvas);
    }

    private void initialize()
    {
      base.SetScreenState(GuiReader.LoadGui(this, "StateGameShop", null));
      // Reruns layoutPages whenever the screen layout changes.
      GetScreenState().LayoutChanged = this.layoutPages;
      // CanvasPage is only a template for createPages; CanvasSwipe stays hidden until preparePage
      // shows it.
      this.CanvasPage.isVisible = false;
      this.CanvasSwipe.isVisible = false;
      this.ButtonDelete.OnClick = new Action<Button>(this.onDeleteClicked);
      this.ButtonDelete.isVisible = Global.IsRuntimeFlagEnabled(AdConfig.Cheats);
      this.spinner = new SpinnerAnimator(this.ImageSpinner);
      // The spinner runs until preparePage stops it.
      this.spinner.Start();
      if (this.swipe == null)
      {
        this.swipe = new SwipeAnimator(this.CanvasSwipe, SwipeBase.SwipeAxis.Horizontal, SwipeAnimator.SnapAlignment.Center);
        this.swipe.AutoSnap = false;
        this.swipe.ScaleOnDrag = false;
      }

      // An empty list lets HandleEvent's Count check build the pages later.
      this.pages = new List<Page>();
    }

    private string getRequiredItem(XmlInAppItem s)
    {
      Inventory t = Get<Game>().IabManager.GetInventory();
      // s2 requires s1 and s3 requires s2 while none of the lower one is held; an empty string
      // means no requirement.
      if (s.Id == "s2" && t.GetConsumables().GetAmount("s1") == 0)
      {
        return "s1";
      }

      if (s.Id == "s3" && t.GetConsumables().GetAmount("s2") == 0)
      {
        return "s2";
      }

      return string.Empty;
    }

    private void preparePage()
    {
      // Pages must exist before RefreshContents so the swipe sees them; update then fills in each
      // entry's state.
      this.createPages();
      this.swipe.RefreshContents();
      this.CanvasSwipe.isVisible = true;
      this.spinner.Stop();
      this.update();
    }

    private void update()
    {
      // With a null product list, nothing is refreshed, not even the items.
      if (this.products == null)
      {
        Global.LogCategory(LogCat.IN_APP_PURCHASE, "StateGameShop: updategui: products null");
        return;
      }

      if (this.products.Count > 0)
      {
        foreach (InAppManager.InventoryProduct product in this.products)
        {
          this.updateProduct(product);
        }
      }

      // Items are re-read from configuration for the app identifier and matched to entries by id.
      string appId = Get<global::AssetStreaming.AppConfig>().Loader.ProductIdentifier;
      List<XmlInAppItem> items = global::Configuration.AppConfig.GetSection<XmlInAppBilling>().GetItemsForApplication(appId);
      foreach (XmlInAppItem item in items)
      {
        this.updateItem(item);
      }
    }

    private void updateItem(XmlInAppItem s)
    {
      Entry t = this.findEntry(s.Id);
      if (t != null)
      {
        // Owned applies only to NON_CONSUMABLE items with a positive inventory amount under the
        // item's own id.
        bool owned = s.Type == XmlInAppProduct.InAppType.NON_CONSUMABLE && this.inventory.GetConsumables().GetAmount(s.Id) > 0;
        bool obsolete = this.isObsolete(s);
        t.ButtonBuy.isVisible = false;
        t.ImageObsolete.isVisible = obsolete;
        // Obsolete takes precedence over owned, and Buy shows only when neither marker does.
        t.ImageOwned.isVisible = owned && !obsolete;
        t.ButtonBuyItem.isVisible = !t.ImageObsolete.isVisible && !t.ImageOwned.isVisible;
        t.CanvasCredits.isVisible = !owned;
        t.CanvasCredits.SetEnabled(true);
        // A missing prerequisite replaces the price area: the text names the required item through
        // %item%, credits are disabled and Buy is hidden. For example, s3 without any s2 names
        // s2's title.
        string requiredItem = this.getRequiredItem(s);
        if (string.IsNullOrEmpty(requiredItem))
        {
          t.TextRequired.isVisible = false;
        }
        else
        {
          string requiredText = Localization.Get(t.TextRequired.GetQualifiedId());
          requiredText = requiredText.Replace("%item%", Localization.Get("StateGameShop.TextTitle." + requiredItem));
          t.TextRequired.SetText(requiredText);
          t.TextRequired.isVisible = true;
          t.CanvasCredits.SetEnabled(false);
          t.ButtonBuyItem.isVisible = false;
        }

        // The coin is dimmed to 0.65 alpha whenever the credits canvas is not effectively enabled.
        t.ImageCoin.tintColor.a = !t.CanvasCredits.IsEffectivelyEnabled() ? 0.65f : 1f;
      }
    }

    private void updateProduct(InAppManager.InventoryProduct s)
    {
      foreach (Page t in this.pages)
      {
        // Applies the same Buy and owned rules as createPages to each matching entry on every
        // page.
        Entry u = t.Entries.Find(delegate(Entry entry)
        {
          return entry.ProductIdentifier == s.ProductId;
        });

        if (u != null)
        {
          Inventory purchases = Get<Game>().IabManager.GetInventory();
          bool purchased = purchases.HasPurchase(s.ProductId);
          u.ButtonBuy.isVisible = !s.IsConsumable() ? !purchased : !this.economy.HasUnlockedSkis();
          u.ImageOwned.isVisible = !s.IsConsumable() || !this.economy.HasUnlockedSkis() ? !u.ButtonBuy.isVisible : false;
        }
      }
    }

    private static bool isTieredEntry(Entry entry)
    {
      // Predicate used by getStartPage with Any.
      return entry.IsTieredItem();
    }

    /// <summary>
    /// A broadcast asking the screen on top to open the shop; the shop returns to ReturnState when it closes.
    /// </summary>
    public class OpenRequest
    {
      public ServiceLocator ReturnState;
    }

    /// <summary>
    /// Binds one slot's controls by fixed child ids, once, at construction.
    /// </summary>
    public class Entry
    {
      public Button ButtonBuy;
      public Button ButtonBuyItem;
      public Canvas Canvas;
      public Canvas CanvasCredits;
      public Label LabelCoinValue;
      public string ProductIdentifier;
      public Image Image;
      public Image ImageCoin;
      public Image ImageObsolete;
      public Image ImageOwned;
      public Text Text;
      public Text TextRequired;
      public Text TextTitle;

      public Entry(Canvas canvas)
      {
        this.Canvas = canvas;
        this.ButtonBuy = this.Canvas.GetControlById<Button>("ButtonBuy");
        this.ButtonBuyItem = this.Canvas.GetControlById<Button>("ButtonBuyItem");
        this.CanvasCredits = this.Canvas.GetControlById<Canvas>("CanvasCredits");
        this.LabelCoinValue = this.Canvas.GetControlById<Label>("LabelCoinValue");
        this.TextTitle = this.Canvas.GetControlById<Text>("TextTitle");
        this.ImageOwned = this.Canvas.GetControlById<Image>("ImageOwned");
        this.ImageObsolete = this.Canvas.GetControlById<Image>("ImageObsolete");
        this.Image = this.Canvas.GetControlById<Image>("Image");
        this.Text = this.Canvas.GetControlById<Text>("Text");
        this.TextRequired = this.Canvas.GetControlById<Text>("TextRequired");
        this.ImageCoin = this.Canvas.GetControlById<Image>("ImageCoin");
      }

      public bool IsTieredItem()
      {
        // The tiered ids are exactly s1, s2 and s3, the chain used by isObsolete and
        // getRequiredItem.
        return this.ProductIdentifier == "s1" || this.ProductIdentifier == "s2" || this.ProductIdentifier == "s3";
      }
    }

    /// <summary>
    /// One page canvas plus its entries in slot order; unfilled slots have no Entry.
    /// </summary>
    public class Page
    {
      public Canvas Canvas;
      public List<Entry> Entries;

      public Page(Canvas canvas)
      {
        this.Canvas = canvas;
        this.Entries = new List<Entry>();
      }

      public void Add(Entry entry)
      {
        this.Entries.Add(entry);
      }
    }
  }
}
