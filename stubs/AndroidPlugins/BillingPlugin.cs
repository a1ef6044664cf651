// Stand-in of the Java BillingPlugin (Google Play in-app billing): there is no store, so it lists the configured products and answers every purchase as not paid, unless a test marks a product paid.
using System;
using System.Collections.Generic;
using System.Text;

namespace AndroidPlugins
{
	/// <summary>
	/// Answers (to the game's billing plugin manager, "name;field;..."):
	/// init/getProducts: "getProducts;base64(id;price;title;description;owned);..." for each product the game configured
	/// (the fields in the order of the game's own desktop simulation, IabAndroidPlugin), from the store's listing;
	/// purchase: "error;purchase" (not paid) or, for a product a test marked paid, "purchase;base64(order json);" once;
	/// consumePurchase: "consumePurchases;productId;orderId"; openPurchases: "openPurchases;productId;orderId;timestamp;...";
	/// restoreInventory: "restoreInventory". setValue/getValue keep values in the plugin's storage.
	/// </summary>
	public class BillingPlugin : JavaPlugin
	{
		private class Product
		{
			public string Id;
			public string Type;
		}

		/// <summary>
		/// The store's listing of the products (what the developer enters in the store's console): price, title and
		/// description. A product that is not listed shows its id on its buy button.
		/// </summary>
		private static readonly Dictionary<string, string[]> Listing = new Dictionary<string, string[]>
		{
			{ "credits_1", new[] { "€ 0,89", "10,000 coins", "A bag of 10,000 coins for your wallet" } },
			{ "megapack", new[] { "€ 5,50", "Mega Pack", "An unbreakable ski and all bonus tracks" } },
		};

		private readonly List<Product> products = new List<Product>();
		private readonly HashSet<string> paidProducts = new HashSet<string>();
		private readonly List<string[]> ownedPurchases = new List<string[]>();
		private readonly Dictionary<string, string> storage = new Dictionary<string, string>();
		private int nextOrder = 1;

		public BillingPlugin() : base("IabAndroidPlugin") { }

		/// <summary>The developer key the game passed to init.</summary>
		public string PublicKey { get; private set; }

		/// <summary>Test hook: the next purchase of this product is answered paid (once).</summary>
		public void MarkPaid(string productId)
		{
			paidProducts.Add(productId);
		}

		/// <summary>items: "id;type;id;type..." of the products the game's configuration lists.</summary>
		public void init(string publicKey, string items)
		{
			Record("init", publicKey, items);
			PublicKey = publicKey;
			products.Clear();
			string[] fields = (items ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.None);
			for (int i = 0; i + 1 < fields.Length; i += 2)
			{
				products.Add(new Product { Id = fields[i], Type = fields[i + 1] });
			}
			AnswerProducts();
		}

		public void getProducts()
		{
			Record("getProducts");
			AnswerProducts();
		}

		public void purchase(string productId, string developerPayload)
		{
			Record("purchase", productId, developerPayload);
			if (!paidProducts.Remove(productId) || products.TrueForAll(p => p.Id != productId))
			{
				Answer("error", "purchase");
				return;
			}
			string orderId = "standin-order-" + (nextOrder++);
			long purchaseTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
			ownedPurchases.Add(new[] { productId, orderId, purchaseTime.ToString() });
			string json = "{\"orderId\":\"" + orderId + "\",\"productId\":\"" + productId + "\",\"purchaseTime\":" + purchaseTime + ",\"purchaseState\":0,\"developerPayload\":\"" + developerPayload + "\",\"purchaseToken\":\"" + orderId + "\"}";
			Answer("purchase", ToBase64(json), string.Empty);
		}

		public void consumePurchase(string productId)
		{
			Record("consumePurchase", productId);
			string[] owned = ownedPurchases.Find(p => p[0] == productId);
			if (owned == null)
			{
				Answer("error", "consume");
				return;
			}
			ownedPurchases.Remove(owned);
			Answer("consumePurchases", owned[0], owned[1]);
		}

		public void openPurchases()
		{
			Record("openPurchases");
			List<string> fields = new List<string> { "openPurchases" };
			foreach (string[] owned in ownedPurchases)
			{
				fields.AddRange(owned);
			}
			Answer(fields.ToArray());
		}

		public void restoreInventory()
		{
			Record("restoreInventory");
			Answer("restoreInventory");
		}

		public void setValue(string key, string value)
		{
			Record("setValue", key, value);
			storage[key] = value;
		}

		public string getValue(string key)
		{
			Record("getValue", key);
			string value;
			return storage.TryGetValue(key, out value) ? value : string.Empty;
		}

		private void AnswerProducts()
		{
			List<string> fields = new List<string> { "getProducts" };
			foreach (Product product in products)
			{
				string[] listed;
				fields.Add(ToBase64(Listing.TryGetValue(product.Id, out listed) ? product.Id + ";" + string.Join(";", listed) + ";0" : product.Id + ";" + product.Id + ";;;0"));
			}
			Answer(fields.ToArray());
		}

		private static string ToBase64(string text)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
		}
	}
}
