// Stand-in of the game server's in-app redemption (IabRedeem.php): there is no store to ask, so an order counts as paid only after a test marked its product paid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml.Linq;

namespace GameServerStandIn
{
	public partial class GameServer
	{
		/// <summary>What each product grants when its order is redeemed: item id (e.g. "c" for coins) and amount.</summary>
		public readonly Dictionary<string, Dictionary<string, int>> ProductVouchers = new Dictionary<string, Dictionary<string, int>>();

		private readonly Dictionary<string, int> paidProducts = new Dictionary<string, int>();

		private readonly HashSet<string> redeemedOrders = new HashSet<string>();

		/// <summary>
		/// Reads the products that the game sells from its data folder (AppConfig's InAppBilling.xml): a consumable
		/// grants the coins ("c") of the economy's item of the same id (Economy.xml), any other product no items.
		/// </summary>
		public void LoadProducts(string dataFolder)
		{
			string config = Path.Combine(dataFolder, "Resources", "__PRECACHED_BUNDLES__", "AppConfig");
			Dictionary<string, int> credits = new Dictionary<string, int>();
			if (File.Exists(Path.Combine(config, "Economy.xml")))
			{
				foreach (XElement item in XDocument.Load(Path.Combine(config, "Economy.xml")).Descendants("XmlEconomyItem"))
				{
					credits[(string)item.Attribute("Id")] = (int)item.Attribute("Credits");
				}
			}
			lock (sync)
			{
				foreach (XElement product in XDocument.Load(Path.Combine(config, "InAppBilling.xml")).Descendants("Product"))
				{
					string id = (string)product.Attribute("Id");
					int coins;
					ProductVouchers[id] = (string)product.Attribute("Type") == "CONSUMABLE" && credits.TryGetValue(id, out coins)
						? new Dictionary<string, int> { { "c", coins } }
						: new Dictionary<string, int>();
				}
			}
		}

		/// <summary>Test hook: the store reports the next order of this product as paid (once a call).</summary>
		public void MarkPaid(string productId)
		{
			lock (sync)
			{
				int count;
				paidProducts.TryGetValue(productId, out count);
				paidProducts[productId] = count + 1;
			}
		}

		/// <summary>
		/// Answers "?itemid=&amp;orderid=&amp;…" with a voucher (XML) of the product's items for a paid order not redeemed
		/// before; a redeemed order gets an empty voucher, an order that the store did not report paid a 402.
		/// </summary>
		private byte[] Redeem(string query, out int status)
		{
			Dictionary<string, string> args = (query ?? string.Empty).Split('&')
				.Where(p => p.Length > 0)
				.Select(p => p.Split(new[] { '=' }, 2))
				.GroupBy(p => Uri.UnescapeDataString(p[0]))
				.ToDictionary(g => g.Key, g => g.Last().Length > 1 ? Uri.UnescapeDataString(g.Last()[1].Replace('+', ' ')) : string.Empty);
			string product, order;
			args.TryGetValue("itemid", out product);
			args.TryGetValue("orderid", out order);
			StringBuilder voucher = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Voucher>\n\t<ConsumableItems>\n");
			lock (sync)
			{
				Dictionary<string, int> items;
				if (string.IsNullOrEmpty(product) || string.IsNullOrEmpty(order) || !ProductVouchers.TryGetValue(product, out items))
				{
					status = 404;
					return Encoding.ASCII.GetBytes("unknown product or order");
				}
				if (!redeemedOrders.Contains(order))
				{
					int paid;
					if (!paidProducts.TryGetValue(product, out paid) || paid == 0)
					{
						status = 402;
						if (Log != null)
						{
							Log("redeem " + product + " " + order + ": not paid");
						}
						return Encoding.ASCII.GetBytes("order not paid");
					}
					paidProducts[product] = paid - 1;
					redeemedOrders.Add(order);
					foreach (KeyValuePair<string, int> item in items)
					{
						voucher.Append("\t\t<ConsumableItem Id=\"" + SecurityElement.Escape(item.Key) + "\" Value=\"" + item.Value + "\" />\n");
					}
				}
				if (Log != null)
				{
					Log("redeem " + product + " " + order);
				}
			}
			voucher.Append("\t</ConsumableItems>\n</Voucher>\n");
			status = 200;
			return Encoding.UTF8.GetBytes(voucher.ToString());
		}
	}
}
