/*
 * Implements Android and iOS in-app billing on top of InAppManager. Initialize must run before
 * Refresh, because it sets Billing to the platform plugin taken from ServiceLocator, which Refresh
 * then initializes. LookupProduct turns an escaped product record from the store into an
 * InventoryProduct and takes its type from the XmlInAppBilling products configured for the current
 * application. On Android, a record that carries a signed purchase is checked with RSA over a
 * SHA-1 hash, using a public key split into modulus and exponent by ConsumeProduct. Inventory
 * state is persisted through Options under a fixed key per platform.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using App.Globals;
using Configuration;
using HasOffers;
using LightmapTransfer;
namespace App.Commands {
    public class IabAndroidManager : InAppManager {
        /// <summary>
        /// Holds the same value as the literal Options key that StartBilling, OnConsumed and
        /// LoadInventory use.
        /// </summary>
        public const string StoreKey = "b";
        /// <summary>
        /// Filled by ConsumeProduct during Refresh and read by ConfirmPurchase. Both arrays stay
        /// null until Refresh has run in an Android device build with a usable key.
        /// </summary>
        private byte[] keyExponent;
        private byte[] keyModulus;

        public IabAndroidManager () {
        }

        /// <summary>
        /// Needs at least five fields: product id, title, description, price and an owned flag
        /// (base-10, defaulting to 0, where 1 means owned). With exactly seven fields, the sixth is
        /// base64 purchase JSON and the seventh its signature. Ownership is then replaced by the
        /// verification result and forced false when the JSON productId differs. With six fields,
        /// the sixth is ignored. Unlike on iOS, an item with no configured type is still returned.
        /// </summary>
        protected override InAppManager.InventoryProduct LookupProduct(string m) {
            List<string> n;
            string o;
            XmlInAppProduct p;
            string s, t;
            JsonRecord u;
            string w;
            // The matcher carries the item so that its MatchesProduct method can serve as the Find
            // predicate, comparing each configured product id with ProductId.
            IabAndroidManager.InventoryItemMatcher q =new IabAndroidManager.InventoryItemMatcher();
            n = this.SplitEscaped(m);
            q.Item = new InAppManager.InventoryProduct();
            if (n.Count >= 5) {
                q.Item.ProductId = n[0];
                q.Item.Title = n[1];
                q.Item.Description = n[2];
                q.Item.Price = n[3];
                q.Item.Owned = Global.ParseIntOrDefault(n[4], 0, 10) == 1;
                o=ServiceLocator.Get<AssetStreaming.AppConfig>().Loader.ProductIdentifier;
                p = Configuration.AppConfig.GetSection<XmlInAppBilling>().GetProductsForApplication(o).Find(q.MatchesProduct);
                if (p != null) {
                    q.Item.ProductType = p.Type;
                }
                if (n.Count == 7) {
                    s = Encoding.UTF8.GetString (Convert.FromBase64String (n[5]));
                    t = n[6];
                    q.Item.Owned = this.VerifyPurchase (s, t);
                    if (!q.Item.Owned) {
                        Global.LogCategory(LogCat.IN_APP_PURCHASE, "purchase of product " + q.Item.ProductId + " could not be veryified");
                    }
                    u = JsonRecord.Parse(s);
                    if (u != null) {
                        u.Get("productId", out w);
                        if (q.Item.ProductId != w) {
                            Global.LogCategory(LogCat.IN_APP_PURCHASE, "productId of purchase does not match json data");
                            q.Item.Owned = false;
                        }
                    }
                }
                return q.Item;
            }
            Global.LogCategory(LogCat.IN_APP_PURCHASE, "27");
            return null;
        }

        /// <summary>
        /// Deletes the stored "b" entry and empties the current inventory if one is loaded.
        /// </summary>
        public override void StartBilling() {
            Options.Delete("b");
            if (GetInventory() != null) {
                GetInventory().Clear2();
            }
        }

        public override void Refresh () {
            // In Android device builds an empty public key ends Refresh here, so the inventory is
            // not loaded, billing is not initialized and base.Refresh is not called.
            if (!Application.isEditor && Global.BuildTarget == MagicBuildTarget.Android) {
                string m =RsaKeys.PublicKey;
                if (String.IsNullOrEmpty (m)) {
                    Global.LogErrorMessage ("IabAndroidManager: Android Public Key is null or empty", null);
                    return;
                }
                this.ConsumeProduct(m);
            }
            LoadInventory();
            Billing.Initialize(this);
            base.Refresh();
        }

        public override void Initialize () {
            base.Initialize();
            IabAndroidPlugin m = ServiceLocator.Get<IabAndroidPlugin>();
            this.AddChild(m);
            Billing = m;
        }

        /// <summary>
        /// m[1] is base64 purchase JSON and m[2] its signature. After verification, the array is
        /// rebuilt as "purchase", productId, orderId and purchaseTime text for the base handler.
        /// Each failure raises a result and returns false without reaching the base handler.
        /// </summary>
        public override bool HandlePurchase (string[] m) {
            string n = Encoding.UTF8.GetString (Convert.FromBase64String (m[1]));
            string o = m[2];
            Global.LogCategory(LogCat.IN_APP_PURCHASE, "purchaseInfo: " + n);
            Global.LogCategory(LogCat.IN_APP_PURCHASE, "signature: " + o);
            if (!this.VerifyPurchase (n, o)) {
                Global.LogErrorCategory (LogCat.IN_APP_PURCHASE, "verification failed", null);
                this.RaiseResult (InAppManager.IabResult.ERROR_PURCHASE_NOT_VERIFIED);
                return false;
            }
            Global.LogCategory(LogCat.IN_APP_PURCHASE, "28");
            JsonRecord p=JsonRecord.Parse(n);
            if (p == null) {
                Global.LogErrorCategory (LogCat.IN_APP_PURCHASE, "failed to parse " + n, null);
                this.RaiseResult (InAppManager.IabResult.ERROR_GENERAL);
                return false;
            }
            string q, s;
            long t;
            p.Get("productId", out q).Get("orderId", out s).Get("purchaseTime", out t);
            m = new string[]{ "purchase", q, s, t.ToString() };
            return base.HandlePurchase(m);
        }

        /// <summary>
        /// Stores the value under "b", the key LoadInventory reads back.
        /// </summary>
        public override void OnConsumed(string m) {
            Options.Write("b", m);
        }

        /// <summary>
        /// Decodes the base64 key, then copies 256 bytes starting at byte offset 33 as the modulus
        /// and the final 3 bytes as the exponent. A decoded key shorter than 289 bytes makes the
        /// modulus copy throw. A bad base64 key only logs an error and leaves both arrays
        /// unchanged.
        /// </summary>
        protected void ConsumeProduct(string m) {
            Byte[] n;
            try {
                n = Convert.FromBase64String (m);
            } catch (FormatException) {
                Global.LogErrorMessage ("IabAndroidManager: the public key is no base-64 key, purchases cannot be verified", null);
                return;
            }
            keyModulus = new Byte[256];
            keyExponent = new Byte[3];
            for (int o = 0; o < 256; o++) {
                keyModulus[o] = n[o + 33];
            }
            for (int p = 0; p < keyExponent.Length; p++) {
                keyExponent[p] = n[n.Length - keyExponent.Length + p];
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the signed data with SHA-1 and runs the base64-decoded
        /// signature through RSA with the stored exponent and modulus. It then compares the hash
        /// with the last hash-length bytes of the output (20 for SHA-1). The result stays true only
        /// if every byte matches.
        /// </summary>
        protected bool ConfirmPurchase(string m, string n) {
            Sha1Hash o=new Sha1Hash();
            byte[] p = o.ComputeHash (Encoding.UTF8.GetBytes (m));
            Byte[] q = Convert.FromBase64String (n);
            RsaCipher s =new RsaCipher(new BigNumber (keyExponent), new BigNumber (keyModulus), false);
            Byte[] t = new Byte[s.GetOutputSize()];
            s.ProcessBlock(q, 0, t, 0);
            bool u = true;
            for (int v = 0; v < p.Length; v++) {
                u = u && p[v] == t[t.Length - p.Length + v];
            }
            return u;
        }

        private void LoadInventory() {
            // Loads only once per manager. Later calls keep the existing inventory even if the "b"
            // entry has changed.
            if (Inventory == null) {
                Inventory = Geometry.Inventory.Load(this, Options.Read("b"));
            }
        }

        private bool VerifyPurchase(string m, string n) {
            // On any platform other than Android, this returns true without checking. On Android,
            // empty data or an empty signature fails before ConfirmPurchase is reached.
            if (Application.platform != RuntimePlatform.Android) {
                return true;
            }
            if (String.IsNullOrEmpty (m)) {
                Global.LogCategory(LogCat.IN_APP_PURCHASE, "signed data is empty");
                return false;
            }
            if (String.IsNullOrEmpty (n)) {
                Global.LogCategoryMessage (LogCat.IN_APP_PURCHASE, "Signature is empty. Check signing of the app and the public key", null);
                return false;
            }
            if (!this.ConfirmPurchase (m, n)) {
                Global.LogCategory(LogCat.IN_APP_PURCHASE, "could not verify signed purchase data");
                return false;
            }
            return true;
        }

        private sealed class InventoryItemMatcher {
            internal InAppManager.InventoryProduct Item;

            public InventoryItemMatcher () {
            }

            internal bool MatchesProduct(XmlInAppProduct m) {
                return m.Id.Equals(Item.ProductId);
            }
        }
    }
    /// <summary>
    /// iOS variant. Product records must have exactly five fields, and a product whose id is
    /// missing from the configuration yields null instead of an untyped item.
    /// </summary>
    public class IabIosManager : InAppManager {
        private const string InventoryKey = "inventory";

        public IabIosManager () {
        }

        protected override InAppManager.InventoryProduct LookupProduct(string m) {
            List<string> n;
            string o;
            XmlInAppProduct p;
            IabIosManager.InventoryItemMatcher q =new IabIosManager.InventoryItemMatcher();
            n = this.SplitEscaped(m);
            q.Item = new InAppManager.InventoryProduct();
            if (n.Count == 5) {
                q.Item.ProductId = n[0];
                q.Item.Title = n[1];
                q.Item.Description = n[2];
                q.Item.Price = n[3];
                q.Item.Owned = Global.ParseIntOrDefault(n[4], 0, 10) == 1;
                o=ServiceLocator.Get<AssetStreaming.AppConfig>().Loader.ProductIdentifier;
                p = Configuration.AppConfig.GetSection<XmlInAppBilling>().GetProductsForApplication(o).Find(q.MatchesProduct);
                if (p != null) {
                    q.Item.ProductType = p.Type;
                    return q.Item;
                }
                Global.LogCategoryMessage (LogCat.IN_APP_PURCHASE, "IabManager: can't create inventory item, type not found", null);
            } else {
                Global.LogCategoryMessage (LogCat.IN_APP_PURCHASE, "29", null);
            }
            return null;
        }

        public override void Refresh () {
            // Unlike the Android manager, this initializes billing before loading the inventory,
            // and it loads the inventory only when none is loaded yet.
            Billing.Initialize(this);
            if (Inventory == null) {
                string m = Options.Read(InventoryKey);
                Global.LogCategoryMessage (LogCat.IN_APP_PURCHASE, "29" + m, null);
                Inventory = Geometry.Inventory.Load(this, m);
            }
            base.Refresh();
        }

        public override void Initialize () {
            base.Initialize();
            IabIosPlugin m = ServiceLocator.Get<IabIosPlugin>();
            this.AddChild(m);
            Billing = m;
        }

        public override void OnConsumed(string m) {
            // Passes the "inventory" key together with the consumed value to ConfirmPurchase.
            this.ConfirmPurchase(InventoryKey, m);
        }

        private sealed class InventoryItemMatcher {
            internal InAppManager.InventoryProduct Item;

            public InventoryItemMatcher () {
            }

            internal bool MatchesProduct(XmlInAppProduct m) {
                return m.Id.Equals(Item.ProductId);
            }
        }
    }
}
