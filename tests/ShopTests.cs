using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using App.Achievements;
using App.Commands;
using App.Flow;
using App.Globals;
using Configuration;
using GameServerStandIn;
using Geometry;
using LightmapTransfer;
using UnityEngine;
using Xunit;

/// <summary>
/// The economy and the in-app billing as the application joins them: the game started by the host on a copy of data/
/// whose edition sells in-app, with an economy section, and the game server stand-in (whose redeem address is the
/// purchase check: an order counts as paid only after the test marked its product paid) on a free loopback port.
/// </summary>
[Collection("Engine")]
public class ShopTests : IDisposable
{
	private readonly string dataPath = Path.Combine(Path.GetTempPath(), "shoptests-" + Guid.NewGuid().ToString("N"));

	private GameServer server;

	private SkiEconomy economy;

	private InAppManager manager;

	public ShopTests()
	{
		EngineHost.Reset();
	}

	public void Dispose()
	{
		EngineHost.Reset();
		if (server != null)
		{
			server.Stop();
		}
		try
		{
			Directory.Delete(dataPath, true);
		}
		catch (IOException)
		{
		}
	}

	private void StartGame(RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
	{
		if (server == null)
		{
			server = new GameServer();
			server.Start(0);
			GameData.CopyFolder(dataPath, text => text.Replace("http://127.0.0.1:5080", server.BaseUrl));
			server.LoadProducts(dataPath);
		}

		Host.Program.Setup(dataPath, Path.Combine(dataPath, "persistent"), platform, 800, 480);
		ProjectConfig.Load();
		Host.Program.Boot();
		RunUntil(() => UnityEngine.Object.FindObjectOfType(typeof(SkiEconomy)) is SkiEconomy started && started.IsEnabled(), "the economy, enabled once the device is registered");
		economy = ServiceLocator.Get<SkiEconomy>();
		manager = ServiceLocator.Get<InAppManager>();
		RunUntil(() => manager.GetProducts() != null && manager.GetProducts().Any(p => p.ProductId == "credits_1"), "the store's products");
		Host.Program.Frames(45);
	}

	private static void Click(string text)
	{
		RunUntil(() => EngineHost.FindDrawn(text) != null, "a control that shows \"" + text + "\"", 300);
		ScreenTap.Text(text);
		Host.Program.Frames(28);
	}

	/// <summary>
	/// From the main menu (after the licence and location screens), the shop's products, a purchase of the coins and
	/// what the screen shows when the store's answer is not paid.
	/// </summary>
	private string BuyCoinsFromTheShop(RuntimePlatform platform)
	{
		StartGame(platform);
		Click("OK");
		Click("OK");
		Click("Shop");
		string shop = EngineHost.ScreenText();
		Assert.Contains("Mega Pack", shop);
		Assert.Contains("10,000 coins", shop);
		string title = manager.GetProducts().Single(p => p.ProductId == "credits_1").Title;
		RunUntil(() => EngineHost.ClickText(title), "the coins' buy button");
		// the store's answer; the server's answer to its redeem is in before the next frame, as on a real-time frame
		RunUntil(() => manager.GetInventory().GetPurchases().Count > 0 || EngineHost.ScreenText().Contains("The purchase failed."), "the store's answer");
		Thread.Sleep(500);
		RunUntil(() => manager.GetState() == InAppManager.InventoryState.Failed || EngineHost.ScreenText().Contains("The purchase failed."), "the store's answer");
		Host.Program.Frames(30);
		Assert.Equal(100, Coins());
		return EngineHost.ScreenText();
	}

	[Fact]
	public void The_shops_coins_bought_on_the_desktop_are_refused_as_unpaid_and_the_wallet_shows_the_open_purchase()
	{
		string refusal = BuyCoinsFromTheShop(RuntimePlatform.LinuxPlayer);

		Assert.Contains("The server did not confirm the purchase.", refusal);
		Click("OK");
		Click("Wallet");
		Assert.Contains("A purchase could not be delivered yet.", EngineHost.ScreenText());
		Assert.Equal(InAppManager.PurchaseState.NOT_REDEEMED, manager.GetInventory().GetPurchases().Single().State);
	}

	[Fact]
	public void The_shops_coins_bought_on_android_are_refused_by_the_store_and_nothing_is_owed()
	{
		string refusal = BuyCoinsFromTheShop(RuntimePlatform.Android);

		Assert.Contains("The purchase failed.", refusal);
		Assert.Empty(manager.GetInventory().GetPurchases());
	}

	/// <summary>
	/// Each start empties the device's store (MagicGame.InitializeServices): a registered device gets its counts back
	/// from the shop server, or a second start has no coins and a worn ski.
	/// </summary>
	[Fact]
	public void A_second_start_of_a_registered_device_gets_its_coins_and_ski_health_back_from_the_shop_server()
	{
		StartGame();
		Assert.Equal(100, Coins());
		// A crash wears the ski and a best rank wins the sponsored ski: the device uploads what it holds then, not after a race.
		economy.ApplyDamage();
		bool won, lost;
		economy.UpdateSponsorStatus(1, out won, out lost);
		RunUntil(() => { lock (server.Sync) { return server.State.Inventories.Values.Any(i => i.Contains("hf,70,") && i.Contains("ss,1,")); } }, "the upload of the worn and the sponsored ski");
		EngineHost.Reset();

		StartGame();
		Assert.Equal(100, Coins());
		Assert.Equal(70, manager.GetInventory().GetConsumables().GetAmount(SkiEconomy.FreeHealth));
		Assert.Equal(1, manager.GetInventory().GetConsumables().GetAmount(SkiEconomy.SponsoredKey));
	}

	private static void RunUntil(Func<bool> condition, string what, int maxFrames = 3000)
	{
		Stopwatch watch = Stopwatch.StartNew();
		for (int i = 0; i < maxFrames && !condition(); i++)
		{
			Host.Program.Frame();
			if (i > 60)
			{
				Thread.Sleep(2);
			}
			Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "timed out waiting for " + what);
		}
		Assert.True(condition(), "never reached: " + what);
	}

	private int Coins()
	{
		return manager.GetInventory().GetConsumables().GetAmount("c");
	}

	private void Buy(string productId)
	{
		PurchaseState purchase = AppRestarter.GetInstance().PushState<PurchaseState>();
		purchase.BeginPurchase(productId);
	}

	[Fact]
	public void A_crash_takes_the_skis_crash_points_and_a_repair_paid_in_coins_restores_them()
	{
		StartGame();
		economy.ResetHealth();
		manager.GetInventory().GetConsumables().SetAmount("c", 40);
		Assert.Equal(100, economy.GetCurrentHealth());

		economy.ApplyDamage();

		Assert.Equal(70, economy.GetCurrentHealth());
		Assert.Equal(15, economy.GetRepairCost());
		Assert.True(economy.CanRepairFully());

		economy.Repair();

		Assert.Equal(100, economy.GetCurrentHealth());
		Assert.Equal(25, Coins());
		Assert.Equal(0, economy.GetRepairCost());
	}

	[Fact]
	public void Worn_skis_regain_health_while_the_menus_run()
	{
		StartGame();
		Host.Program.SetTestMode(true);
		try
		{
			// the test build's time slider, at 600 times: each second of menus is ten minutes on the ski's clock
			typeof(SkiEconomy).GetField("mTimeScale", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(economy, 600f);
			economy.ResetHealth();
			economy.ApplyDamage();
			Assert.Equal(70, economy.GetCurrentHealth());

			Host.Program.Frames(30 * 20);

			Assert.True(economy.GetCurrentHealth() > 70);
		}
		finally
		{
			Host.Program.SetTestMode(false);
		}
	}

	[Fact]
	public void A_repair_that_costs_more_than_the_coins_restores_what_the_coins_pay_and_takes_them_all()
	{
		StartGame();
		economy.ResetHealth();
		economy.ApplyDamage();
		economy.ApplyDamage();
		manager.GetInventory().GetConsumables().SetAmount("c", 10);
		Assert.Equal(40, economy.GetCurrentHealth());
		Assert.False(economy.CanRepairFully());

		economy.Repair();

		Assert.Equal(0, Coins());
		Assert.Equal(60, economy.GetCurrentHealth());
	}

	[Fact]
	public void A_second_inventory_answer_leaves_each_product_once_in_the_open_shop()
	{
		StartGame();
		Click("OK");
		Click("OK");
		Click("Shop");

		GameMessage.Broadcast(new InAppManager.InventoryEvent(), true);
		Host.Program.Frames(10);

		Assert.Single(EngineHost.Drawn, item => item.Text == "Mega Pack");
	}

	[Fact]
	public void A_purchase_the_store_does_not_report_paid_adds_no_coins()
	{
		StartGame();
		int before = Coins();

		Buy("credits_1");
		RunUntil(() => manager.GetInventory().GetPurchases().Count == 1 && manager.GetState() == InAppManager.InventoryState.Failed, "the refused redemption");

		Assert.Equal(before, Coins());
		Assert.Equal(InAppManager.PurchaseState.NOT_REDEEMED, manager.GetInventory().GetPurchases()[0].State);
	}

	[Fact]
	public void A_paid_purchase_adds_the_products_coins_once_and_a_second_delivery_of_the_order_adds_nothing()
	{
		StartGame();
		int before = Coins();
		server.MarkPaid("credits_1");

		Buy("credits_1");
		RunUntil(() => Coins() == before + 10000, "the coins of the paid order");
		InAppManager.Purchase bought = manager.GetInventory().GetPurchases().Single();
		Assert.Equal(InAppManager.PurchaseState.REDEEMED, bought.State);

		server.MarkPaid("credits_1");
		string json = "{\"orderId\":\"" + bought.OrderId + "\",\"productId\":\"credits_1\",\"purchaseTime\":" + bought.Timestamp + ",\"purchaseState\":0}";
		ServiceLocator.Get<IabAndroidPlugin>().gameObject.SendMessage("Callback", "purchase;" + Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) + ";");
		Host.Program.Frames(120);

		Assert.Equal(before + 10000, Coins());
		Assert.Single(manager.GetInventory().GetPurchases());
	}

	[Fact]
	public void The_shop_refuses_an_item_the_player_cannot_afford_and_sells_it_once_the_coins_suffice()
	{
		StartGame();
		XmlInAppItem ski = new XmlInAppItem { Id = "s2", Type = XmlInAppProduct.InAppType.NON_CONSUMABLE };
		manager.GetInventory().GetConsumables().SetAmount("c", 499);

		Assert.False(economy.PurchaseItem(ski, 1, "test"));
		Assert.Equal(499, Coins());
		Assert.Equal(0, manager.GetInventory().GetConsumables().GetAmount("s2"));

		manager.GetInventory().GetConsumables().SetAmount("c", 500);
		Assert.True(economy.PurchaseItem(ski, 1, "test"));
		Assert.Equal(0, Coins());
		Assert.Equal(1, manager.GetInventory().GetConsumables().GetAmount("s2"));
	}
}
