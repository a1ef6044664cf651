/*
 * Holds a player's in-app purchases, consumable counts and a log of consumable grants, serialized
 * with protobuf-net through the manager given to Load. Load must run first, because it sets the
 * static manager that Save uses. Save serializes the whole inventory and passes the text to the
 * manager's OnConsumed. Purchases are de-duplicated by order id, and a bundle expands into one
 * child purchase per configured product. Vouchers turn into consumables through GrantConsumable,
 * which adds to the counts, appends a TransactionRecord, marks IsDirty and broadcasts the record.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using App.Commands;
using App.Globals;
using Configuration;
using LightmapTransfer;

namespace Geometry
{
		[ProtoContract]
		public class Inventory
		{
			/// <summary>
			/// Source recorded on grants made by MergeConsumables.
			/// </summary>
			private const string ITEM_KEY_PLAYER = "admin";

			/// <summary>
			/// Source recorded on grants made by RedeemVoucher.
			/// </summary>
			private const string ITEM_KEY_BILLING = "store";

			/// <summary>
			/// ProtoMember numbers are the wire tags, so changing one stops stored inventories from
			/// reading back into that field.
			/// </summary>
			[ProtoMember(2)]
			private InventoryCounts m_items = new InventoryCounts();

			[ProtoMember(1)]
			private List<InAppManager.Purchase> m_purchases;

            [ProtoContract]
            public class TransactionRecord
            {
                [ProtoMember(1)]
                public int Quantity;

                [ProtoMember(2)]
                public string ItemId;

                [ProtoMember(3)]
                public int Amount;

                [ProtoMember(4)]
                public string Source;

                [ProtoMember(5)]
                public long TimestampMs;
            }

			/// <summary>
			/// Appended by AddTransaction on each successful GrantConsumable; created lazily by
			/// GetTransactions.
			/// </summary>
			[ProtoMember(3)]
			private List<Inventory.TransactionRecord> m_inventoryLog;

			/// <summary>
			/// Set only by AddTransaction here, and nothing in this class clears it; it is
			/// serialized with the rest.
			/// </summary>
			[ProtoMember(4)]
			public bool IsDirty = false;

			/// <summary>
			/// Static, so every instance saves through the manager passed to the most recent Load.
			/// A Save before any Load fails inside Save's try block and is only logged.
			/// </summary>
			private static InAppManager m_inAppManager = null;

			public InventoryCounts GetConsumables()
			{
				return this.m_items;
			}

			/// <summary>
			/// Created on demand because a deserialized inventory may carry no purchase list.
			/// </summary>
			public List<InAppManager.Purchase> GetPurchases()
			{
				if (this.m_purchases == null)
				{
					this.m_purchases = new List<InAppManager.Purchase>();
				}
				return this.m_purchases;
			}

			public List<Inventory.TransactionRecord> GetTransactions()
			{
				if (this.m_inventoryLog == null)
				{
					this.m_inventoryLog = new List<Inventory.TransactionRecord>();
				}
				return this.m_inventoryLog;
			}

			/// <summary>
			/// One line per purchase, then one "Key = k Value = n" line per consumable;
			/// LogInventory prints this text.
			/// </summary>
			public override string ToString()
			{
				string @string = string.Empty;
				using (List<InAppManager.Purchase>.Enumerator enumerator = this.GetPurchases().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						InAppManager.Purchase current = enumerator.Current;
						@string = string.Concat(new object[]
						{
							@string,
							current,
							"\n"
						});
					}
				}
				using (Dictionary<string, int>.KeyCollection.Enumerator enumerator2 = this.GetConsumables().Dictionary.Keys.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						string text = enumerator2.Current;
						@string = string.Concat(new object[]
						{
							@string,
							"Key = ",
							text,
							" Value = ",
							this.GetConsumables()[text],
							"\n"
						});
					}
				}
				return @string;
			}

			/// <summary>
			/// Returns false and changes nothing when a stored purchase has the same non-empty
			/// order id. Purchases with an empty order id never match as duplicates.
			/// </summary>
			public bool AddPurchase(InAppManager.Purchase p, bool saveChanges = true)
			{
				InAppManager.Purchase inAppPurchase = this.GetPurchases().Find((InAppManager.Purchase x) => !string.IsNullOrEmpty(x.OrderId) && x.OrderId.Equals(p.OrderId));
				if (inAppPurchase != null)
				{
					Global.LogCategory(LogCat.IN_APP_PURCHASE, "InAppInventory: can't add purchase " + p + " because orderId already exists. This should never happen");
					return false;
				}
				Global.LogCategory(LogCat.IN_APP_PURCHASE, "adding to inventory: " + p);
				this.GetPurchases().Add(p);
				// Children get order ids "<parent>_0", "<parent>_1" and so on; e.g. parent "A1"
				// with two products yields "A1_0" and "A1_1". Each child is added recursively and
				// saved.
				if (p.IsBundle())
				{
					// The bundle's products are looked up in the XmlInAppBilling config section,
					// by the loader's product identifier and the bundle's product id.
					string productIdentifier = ServiceLocator.Get<AssetStreaming.AppConfig>().Loader.ProductIdentifier;
					List<XmlInAppProduct> productsForBundle = Configuration.AppConfig.GetSection<XmlInAppBilling>().GetProductsForBundle(productIdentifier, p.ProductId);
					for (int i = 0; i < productsForBundle.Count; i++)
					{
						XmlInAppProduct xmlInAppProduct = productsForBundle[i];
						string orderId = p.OrderId + "_" + i;
						InAppManager.Purchase p2 = new InAppManager.Purchase(xmlInAppProduct.Id, orderId, p.Timestamp)
						{
							ProductType = xmlInAppProduct.Type,
							State = InAppManager.PurchaseState.NOT_REDEEMED
						};
						this.AddPurchase(p2, true);
					}
				}
				if (saveChanges)
				{
					this.Save();
				}
				return true;
			}

			/// <summary>
			/// Each key in items is granted at price 0 under the admin source, which adds the
			/// amount, records a transaction and saves. After that, MergeFrom is applied with the
			/// same items.
			/// </summary>
			public void MergeConsumables(InventoryCounts items)
			{
				foreach (string current in items.Dictionary.Keys)
				{
					int num = items[current];
					this.GrantConsumable(ITEM_KEY_PLAYER, 0, current, num);
				}
				this.GetConsumables().MergeFrom(items);
			}

			/// <summary>
			/// Restores owned, non-consumable products that have no stored purchase with the same
			/// product id. They are added with an empty order id and timestamp, without saving each
			/// one, and a single Save at the end covers them all.
			/// </summary>
			public void AddNewPurchases(List<InAppManager.InventoryProduct> products)
			{
				bool flag = false;
				foreach (InAppManager.InventoryProduct current in products)
				{
					InAppManager.Purchase inAppPurchase = this.GetPurchases().Find((InAppManager.Purchase x) => x.ProductId.Equals(current.ProductId));
					if (inAppPurchase == null && current.Owned && !current.IsConsumable())
					{
						Global.LogCategory(LogCat.IN_APP_PURCHASE, "missing subscription in inventory: " + current.ProductId + " " + current.ProductType);
						flag = true;
						this.AddPurchase(string.Empty, current.ProductType, current.ProductId, string.Empty, false);
					}
				}
				if (flag)
				{
					this.Save();
				}
			}

			/// <summary>
			/// Adds each purchase whose product id is not stored yet. Matching is by product id, so
			/// a repeat purchase of a stored product is skipped. Each AddPurchase call already
			/// saves, and a final Save follows when anything was added.
			/// </summary>
			public void AddNewPurchases(List<InAppManager.Purchase> items)
			{
				bool flag = false;
				foreach (InAppManager.Purchase current in items)
				{
					InAppManager.Purchase inAppPurchase = this.GetPurchases().Find((InAppManager.Purchase x) => x.ProductId.Equals(current.ProductId));
					if (inAppPurchase == null)
					{
						Global.LogCategory(LogCat.IN_APP_PURCHASE, "missing item in inventory: " + current);
						flag = true;
						this.AddPurchase(current, true);
					}
				}
				if (flag)
				{
					this.Save();
				}
			}

			/// <summary>
			/// Empties consumables and purchases but keeps the transaction log, and does not save.
			/// </summary>
			public void Clear2()
			{
				this.GetConsumables().ClearAll();
				this.GetPurchases().Clear();
			}

			public List<InAppManager.Purchase> GetUnredeemed()
			{
                // Consumable purchases still in NOT_REDEEMED state.
                return this.GetPurchases().FindAll(Inventory.IsConsumableNotRedeemed);
			}

			public bool HasPurchase(string productId)
			{
                return this.GetPurchases().Find(delegate(InAppManager.Purchase p)
					{
						// Consumable purchases are excluded, so this only answers for permanent
						// products.
						return p.ProductId.Equals(productId) && !p.IsConsumable();
					}) != null;
			}

			public bool IsEmpty()
			{
				// Reads m_purchases directly so the check does not create the list. The
				// transaction log is not considered.
				return (this.m_purchases == null || this.m_purchases.Count == 0) && this.GetConsumables().Dictionary.Count == 0;
			}

			/// <summary>
			/// The static manager is set before anything else, so Save works even without stored
			/// data. Empty params_data, or a null result from the manager's Load, yields a new
			/// empty inventory.
			/// </summary>
			public static Inventory Load(InAppManager manager, string params_data = "")
			{
				Inventory.m_inAppManager = manager;
				Global.LogCategory(LogCat.IN_APP_PURCHASE, "loading in app inventory");
				Inventory inAppInventory = (!string.IsNullOrEmpty(params_data)) ? manager.Options.Load<Inventory>(params_data) : null;
				if (inAppInventory == null)
				{
					Global.LogCategory(LogCat.IN_APP_PURCHASE, "no inventory found - creating new one");
					return new Inventory();
				}
				using (List<InAppManager.Purchase>.Enumerator enumerator = inAppInventory.GetPurchases().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						InAppManager.Purchase current = enumerator.Current;
						Global.LogCategory(LogCat.IN_APP_PURCHASE, "loaded purchase: " + current);
					}
				}
				inAppInventory.LogInventory();
				return inAppInventory;
			}

			public void LogInventory()
			{
				Global.LogCategory(LogCat.IN_APP_PURCHASE, "----- Inventory -----");
				Global.LogCategory(LogCat.IN_APP_PURCHASE, this.ToString());
			}

			/// <summary>
			/// The purchase must already be stored under the same order id. If it is, the passed
			/// iap (not the stored match) is marked REDEEMED, each voucher item with a positive
			/// value is granted under the store source, and everything is saved.
			/// </summary>
			public bool RedeemVoucher(XmlInAppVoucher voucher, InAppManager.Purchase iap)
			{
                InAppManager.Purchase inAppPurchase = GetPurchases().Find((InAppManager.Purchase x) => x.OrderId.Equals(iap.OrderId));
				if (inAppPurchase != null)
				{
					iap.State = InAppManager.PurchaseState.REDEEMED;
					Global.LogCategory(LogCat.IN_APP_PURCHASE, "adding vouchers to inventory: " + voucher.ConsumableItems.Length + " items");
					foreach (XmlInAppConsumableItem item in voucher.ConsumableItems)
					{
						int num = Global.ParseIntOrDefault(item.Value, 0, 10);
						if (num > 0)
						{
							this.GrantConsumable(ITEM_KEY_BILLING, 0, item.Id, num);
						}
					}
					this.Save();
					return true;
				}
				Global.LogCategory(LogCat.IN_APP_PURCHASE, "vouching failed for " + iap + " because transactionId was not found");
				return false;
			}

			/// <summary>
			/// Removes only the first match and does not save.
			/// </summary>
			public bool RemovePurchase(string orderId)
			{
                InAppManager.Purchase inAppPurchase = GetPurchases().Find((InAppManager.Purchase x) => x.OrderId.Equals(orderId));
                if (inAppPurchase != null)
				{
					this.GetPurchases().Remove(inAppPurchase);
					return true;
				}
				return false;
			}

			/// <summary>
			/// Failures in serializing or in OnConsumed are caught and logged, including an inner
			/// exception's message, and are not rethrown; the inventory then stays unsaved.
			/// </summary>
			public void Save()
			{
				try
				{
					string text = Inventory.m_inAppManager.Options.Save<Inventory>(this);
					Inventory.m_inAppManager.OnConsumed(text);
				}
				catch (Exception ex)
				{
					Global.LogErrorWithException(LogCat.IN_APP_PURCHASE, "InAppInventory: save failed", ex, null);
					if (ex.InnerException != null)
					{
						Global.LogErrorCategory(LogCat.IN_APP_PURCHASE, "InnerException:\n" + ex.InnerException.Message, null);
					}
				}
			}

			/// <summary>
			/// A non-zero price is first taken from the stock named by key through CheckItem, which
			/// saves on its own; a price of 0 skips that check. On success the amount is added to
			/// itemId and a transaction is logged with key as source and price as amount. E.g. key
			/// "gem", price 5 and 8 in stock leaves 3 gems.
			/// </summary>
			public bool GrantConsumable(string key, int price, string itemId, int amount, bool saveChanges = true)
			{
				if (price == 0 || this.CheckItem(key, price))
				{
					this.AddItem(itemId, amount);
					this.AddTransaction(key, price, itemId, amount);
					if (saveChanges)
					{
						this.Save();
					}
					return true;
				}
				return false;
			}

			/// <summary>
			/// Wraps the fields into a NOT_REDEEMED purchase and sends it through the duplicate
			/// check of the public overload.
			/// </summary>
			private bool AddPurchase(string orderId, XmlInAppProduct.InAppType type, string productId, string timestamp, bool saveChanges = true)
			{
				InAppManager.Purchase p = new InAppManager.Purchase(productId, orderId, timestamp)
				{
					ProductType = type,
					State = InAppManager.PurchaseState.NOT_REDEEMED
				};
				return this.AddPurchase(p, saveChanges);
			}

			/// <summary>
			/// AddAmount clamps at zero, so the logged new amount is never negative.
			/// </summary>
			private void AddItem(string key, int amount)
			{
				this.GetConsumables().AddAmount(key, amount);
				Global.LogCategory(LogCat.IN_APP_PURCHASE, string.Concat(new object[]
				{
					"item ",
					key,
					": adding ",
					amount,
					" new amount: ",
					this.GetConsumables().Dictionary[key]
				}));
			}

			/// <summary>
			/// Parameter names differ from the record fields: amount holds the price and quantity
			/// the granted count. TimestampMs is UTC milliseconds since 1970, computed as ticks
			/// divided by 10000. The broadcast gives listeners each record as it is made.
			/// </summary>
			private void AddTransaction(string source, int amount, string itemId, int quantity)
			{
				DateTime d = new DateTime(1970, 1, 1);
				TransactionRecord transactionRecord = new TransactionRecord
				{
					Source = source,
					Amount = amount,
					ItemId = itemId,
					Quantity = quantity,
					TimestampMs = (DateTime.UtcNow.Ticks - d.Ticks) / 10000L
				};
				this.GetTransactions().Add(transactionRecord);
				this.IsDirty = true;
				GameMessage.Broadcast(new InAppManager.InventoryHolder
				{
					Item = transactionRecord
				}, true);
			}

			/// <summary>
			/// Takes offset units of key when the stock covers them, then saves. E.g. with stock 3,
			/// offset 3 leaves 0 and succeeds, while offset 4 fails and leaves the stock unchanged.
			/// A missing key always fails.
			/// </summary>
			private bool CheckItem(string key, int offset = 1)
			{
				if (this.GetConsumables().Dictionary.ContainsKey(key))
				{
					if (this.GetConsumables()[key] - offset >= 0)
					{
						InventoryCounts items;
						(items = this.GetConsumables())[key] = items[key] - offset;
						Global.LogCategory(LogCat.IN_APP_PURCHASE, string.Concat(new object[]
						{
							"removing ",
							key,
							"', new amount = ",
							this.GetConsumables()[key]
						}));
						this.Save();
						return true;
					}
					Global.LogCategory(LogCat.IN_APP_PURCHASE, string.Concat(new object[]
					{
						"cannot remove ",
						offset,
						" of '",
						key,
						"'. Only ",
						this.GetConsumables()[key],
						" available in stock"
					}));
					return false;
				}
				Global.LogCategory(LogCat.IN_APP_PURCHASE, "item '" + key + "' was not found");
				return false;
			}

			private static bool IsConsumableNotRedeemed(InAppManager.Purchase p)
			{
				return p.IsConsumable() && p.State == InAppManager.PurchaseState.NOT_REDEEMED;
			}
		}
}
