/*
 * Tracks in-app purchases reported by a native billing plugin and redeems them against a server.
 * Plugin responses arrive as string arrays at the Handle* methods. HandleInventory decodes the
 * product list, HandlePurchase and HandleOpenPurchases turn responses into Purchase records in the
 * shared Inventory, and RedeemPurchases queues one HTTP redeem request per unredeemed purchase.
 * OnUpdate polls those requests, credits vouchers that come back, and broadcasts a RedeemEvent,
 * which HandleEvent turns into notification popups. Outcomes reach listeners as GameMessage
 * broadcasts, and m_status records whether redemption is pending, finished or failed.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using ProtoBuf;
using App.Flow;
using App.Globals;
using Configuration;
using Geometry;
using HasOffers;
using LightmapTransfer;

namespace App.Commands
{
    /// <summary>
    /// Subclasses must implement LookupProduct, which turns one decoded product string into an
    /// InventoryProduct, or into null to drop it.
    /// </summary>
    public abstract class InAppManager : ServiceLocator, IPurchaseStore
    {
        //Inner Classes

        //Properties
        public Geometry.Inventory GetInventory()
        {
            return this.Inventory;
        }

        public List<InAppManager.InventoryProduct> GetProducts()
        {
            return this.Products;
        }

        public InventoryState GetState()
        {
            return this.m_status;
        }

        public string getPublicKey()
        {
            return RsaKeys.PublicKey;
        }

        #region members
        public PrefsFileStorage Options = new PrefsFileStorage();
        protected Geometry.Inventory Inventory;
        protected InAppBillingPlugin Billing;
        /// <summary>
        /// HandleInventory replaces this list as a whole. AddPurchase, CreatePurchaseFromParams and
        /// MarkBundleContents all search it, so a product list must arrive before any purchase is
        /// handled.
        /// </summary>
        protected List<InAppManager.InventoryProduct> Products;
        /// <summary>
        /// HandlePurchase assigns this through an out parameter, so it is overwritten even when the
        /// purchase cannot be created.
        /// </summary>
        protected InAppManager.Purchase PendingPurchase;
        /// <summary>
        /// Holds at most one request per purchase instance. RedeemPurchases adds to it, and
        /// OnUpdate removes entries or clears it.
        /// </summary>
        List<InAppManager.RedeemRequest> m_redeemRequests = new List<InAppManager.RedeemRequest>();
        /// <summary>
        /// Ready while redemptions are queued and Empty when none are. Failed follows a redeem
        /// error, or a ResetState call that leaves unredeemed purchases behind.
        /// </summary>
        private InventoryState m_status;
        #endregion
        /// <summary>
        /// The protobuf tag numbers, not the declaration order, fix the serialized layout, so
        /// changing a tag makes previously stored purchases unreadable.
        /// </summary>
        [ProtoContract()]
        public class Purchase
        {
            [ProtoMember((4))]
            public InAppManager.PurchaseState State;
            [ProtoMember((5))]
            public string Timestamp;
            [ProtoMember((3))]
            public string ProductId;
            [ProtoMember((1))]
            public string OrderId;
            [ProtoMember((2))]
            public XmlInAppProduct.InAppType ProductType;

            public Purchase()
            {
            }

            public Purchase(string product, string orderid, string timestamp)
            {
                this.ProductId = product;
                this.OrderId = orderid;
                this.Timestamp = timestamp;
            }

            /// <summary>
            /// Requires the exact type Purchase, so an instance of a subclass never equals a plain
            /// Purchase.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (object.ReferenceEquals(null, obj)) return false;
                if (object.ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != typeof(Purchase)) return false;
                return IsSamePurchase((Purchase)obj);
            }

            /// <summary>
            /// Hashes the same four fields that IsSamePurchase compares and leaves State out, so
            /// equal purchases share a hash. The multiplier 397 spreads the fields, and unchecked
            /// lets the products wrap instead of throwing.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    var result = (ProductId != null ? ProductId.GetHashCode() : 0);
                    result = (result * 397) ^ (Timestamp != null ? Timestamp.GetHashCode() : 0);
                    result = (result * 397) ^ (OrderId != null ? OrderId.GetHashCode() : 0);
                    result = (result * 397) ^ ProductType.GetHashCode();
                    return result;
                }
            }

            public override string ToString()
            {
                return ProductId + " - " + OrderId + " - " + Timestamp + " - " + ProductType + " - " + State;
            }

            /// <summary>
            /// The two-argument Equals is the static object.Equals, which accepts nulls on either
            /// side. State is ignored, so a redeemed copy and an unredeemed copy of the same order
            /// compare equal.
            /// </summary>
            public bool IsSamePurchase(InAppManager.Purchase other)
            {
                if (object.ReferenceEquals(null, other)) return false;
                if (object.ReferenceEquals(this, other)) return true;

                return Equals(other.ProductId, ProductId) && Equals(other.Timestamp, Timestamp) && Equals(other.OrderId, OrderId) && Equals(other.ProductType, ProductType);
            }

            public bool IsBundle()
            {
                return (ProductType == XmlInAppProduct.InAppType.BUNDLE_NON_CONSUMABLE);
            }

            public bool IsConsumable()
            {
                return (ProductType == XmlInAppProduct.InAppType.CONSUMABLE);
            }
        }

        /// <summary>
        /// Wraps one HTTP GET that starts as soon as the object is constructed.
        /// </summary>
        public class RedeemRequest
        {
            //members
            public InAppManager.Purchase TargetPurchase;
            public InAppManager.RedeemRequest.RedeemResult Result;
            public XmlInAppVoucher Voucher;
            public WWW Request;

            public RedeemRequest(string url, InAppManager.Purchase purchase)
            {
                Request = new WWW(url);
                TargetPurchase = purchase;
                Result = RedeemResult.IN_PROGRESS;
            }

            /// <summary>
            /// Polled by OnUpdate. Once the download is done, Result is set exactly once and
            /// Request is cleared, so later calls do nothing. A body that does not parse as a
            /// voucher gives ERROR_XML, and any WWW error gives ERROR_CONNECTION.
            /// </summary>
            public void Update()
            {
                if (Request != null && Request.isDone == true)
                {
                    if (Request.error == null)
                    {
                        Global.LogCategory(LogCat.IN_APP_PURCHASE, "31");
                        Voucher = (XmlInAppVoucher)XmlTools.LoadXmlFromString(Request.text, null, true, null);

                        if (Voucher == null)
                        {
                            Global.LogCategory(LogCat.IN_APP_PURCHASE, "InAppRedeem: error reading voucher xml from redeem");
                            Result = RedeemResult.ERROR_XML;
                        }
                        else
                        {
                            Result = RedeemResult.SUCCESS;
                        }
                    }
                    else
                    {
                        Global.LogCategory(LogCat.IN_APP_PURCHASE, "32" + Request.error + ")");
                        Result = RedeemResult.ERROR_CONNECTION;
                    }

                    Request = null;
                }
            }

            /// <summary>
            /// OnUpdate treats every value other than IN_PROGRESS as final.
            /// </summary>
            public enum RedeemResult
            {
                IN_PROGRESS = 0,
                SUCCESS,
                ERROR_XML,
                ERROR_CONNECTION,
            }
        }
        
        public class InventoryEvent
        {
            public List<InAppManager.InventoryProduct> Products;
        }

        public class PurchaseEvent { public InAppManager.Purchase CompletedPurchase; }

        public class BillingResultEvent
        {
            public IabResult Result;

            /// <summary>
            /// Result defaults to SUCCESS, the zero value, so an event created without a Result
            /// counts as a success. HandleSuccess depends on this.
            /// </summary>
            public bool IsSuccess() { return (this.Result == IabResult.SUCCESS); }
            public bool IsFailure() { return !IsSuccess(); }
        }
        
        public class PurchaseStub { }
        public class InventoryHolder
        { 
            public Geometry.Inventory.TransactionRecord Item; 
        }
        public class RedeemEvent
        {
            public InAppManager.Purchase RedeemedPurchase;
            public XmlInAppVoucher Voucher;
        }

        public class ProductLabelHolder
        {
            public string Label;
        }

        public class InventoryProduct
        {
            public string Price;
            public string Title;
            public string Description;
            public XmlInAppProduct.InAppType ProductType;
            public string ProductId;
            public bool Owned;

            public override string ToString()
            {
                return this.ProductId + " - " + ProductType + " - " + Title + " - " + Description + " - " + Price + " - " + Owned;
            }

            public bool IsBundle()
            {
                return ProductType == XmlInAppProduct.InAppType.BUNDLE_NON_CONSUMABLE;
            }

            public bool IsConsumable()
            {
                return ProductType == XmlInAppProduct.InAppType.CONSUMABLE;
            }
        }

        //Functions

        public override void HandleEvent(object data, ref bool bPropagateToSubcomponents)
        {
            base.HandleEvent(data, ref bPropagateToSubcomponents);

            if(data is RedeemEvent)
            {
                RedeemEvent e = data as RedeemEvent;
                ShowRedeemNotifications(e);
            }
        }

        /// <summary>
        /// Walks backwards so that RemoveAt(i) does not shift entries that have not been visited
        /// yet.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();

            for (int i = this.m_redeemRequests.Count - 1; i >= 0; i--)
            {
                InAppManager.RedeemRequest redeem = this.m_redeemRequests[i];
                redeem.Update();

                if (redeem.Result != InAppManager.RedeemRequest.RedeemResult.IN_PROGRESS)
                {
                    // A successful request is removed whether or not the inventory accepts the
                    // voucher, but the RedeemEvent is broadcast only when it does.
                    if (redeem.Result == InAppManager.RedeemRequest.RedeemResult.SUCCESS)
                    {
                        if (Inventory.RedeemVoucher(redeem.Voucher, redeem.TargetPurchase))
                        {
                            InAppManager.RedeemEvent msg = new InAppManager.RedeemEvent();
                            msg.RedeemedPurchase = redeem.TargetPurchase;
                            msg.Voucher = redeem.Voucher;

                            GameMessage.Broadcast(msg, true);
                        }

                        this.m_redeemRequests.RemoveAt(i);
                    }
                    else
                    {
                        // A single failure fails the whole batch: the error is broadcast, the
                        // status becomes Failed, the remaining requests are dropped, and the early
                        // return skips the Ready-to-Empty check. For example, if three requests
                        // are queued and the second one fails, the third is discarded unpolled.
                        RaiseResult(redeem.Result == InAppManager.RedeemRequest.RedeemResult.ERROR_CONNECTION ? InAppManager.IabResult.ERROR_REDEEM_CONNECTION : InAppManager.IabResult.ERROR_REDEEM_XML);
                        this.m_status = InventoryState.Failed;
                        this.m_redeemRequests.Clear();
                        return;
                    }
                }
            }

            // Moves to Empty once the last queued request has finished successfully.
            if (this.m_status == InventoryState.Ready && this.m_redeemRequests.Count == 0)
            {
                this.m_status = InventoryState.Empty;
            }
        }

        /// <summary>
        /// Inventory.AddPurchase returning false means the purchase is already recorded. A
        /// non-consumable also marks its product Owned. The product must be present in Products,
        /// because the Find result is dereferenced without a null check.
        /// </summary>
        protected bool AddPurchase(InAppManager.Purchase purchase)
        {
            if (Inventory.AddPurchase(purchase, true))
            {
                InAppManager.InventoryProduct ip = Products.Find(p => p.ProductId.Equals(purchase.ProductId));

                if (purchase.IsConsumable() == false)
                {
                    ip.Owned = true;
                }
                return true;
            }

            Global.LogCategory(LogCat.IN_APP_PURCHASE, "could not add " + purchase + " to invenotry because it already exists");
            return false;
        }

        /// <summary>
        /// Drops all in-flight requests. The status becomes Failed if unredeemed purchases remain,
        /// so they are not reported as settled.
        /// </summary>
        public void ResetState()
        {
            this.m_redeemRequests.Clear();

            List<InAppManager.Purchase> purchases = Inventory.GetUnredeemed();

            if (purchases.Count > 0)
            {
                this.m_status = InventoryState.Failed;
            }
            else
            {
                this.m_status = InventoryState.Empty;
            }
        }

        /// <summary>
        /// Forwards to Billing.ConsumePendingPurchase. The callers run it only after the purchase
        /// has been stored in Inventory.
        /// </summary>
        public void Persist()
        {
            this.Billing.ConsumePendingPurchase();
        }

        /// <summary>
        /// Always outputs a new NOT_REDEEMED purchase. It returns false when the product is not in
        /// Products, and in that case ProductType keeps its enum default.
        /// </summary>
        protected bool CreatePurchaseFromParams(string product, string orderId, string timestamp, out InAppManager.Purchase purchase)
        {
            InAppManager.InventoryProduct products = Products.Find(k => k.ProductId.Equals(product));

            purchase = new InAppManager.Purchase(product, orderId, timestamp);
            purchase.State = PurchaseState.NOT_REDEEMED;

            if (products == null)
            {
                Global.LogCategory(LogCat.IN_APP_PURCHASE, "CreatePurchaseFromParams: could not find currently bought product '" + purchase.ProductId + "' in ProductList");
                return false;
            }

            purchase.ProductType = products.ProductType;

            return true;
        }

        /// <summary>
        /// args must be laid out as [response tag, product id, order id, timestamp].
        /// </summary>
        protected bool CreatePurchase(string[] args, out InAppManager.Purchase purchase)
        {
            return CreatePurchaseFromParams(args[1], args[2], args[3], out purchase);
        }

        public virtual void StartBilling()
        {
            this.Billing.RestoreInventory();
        }

        /// <summary>
        /// Every billing outcome reaches listeners through this broadcast.
        /// </summary>
        protected void RaiseResult(InAppManager.IabResult result)
        {
            BillingResultEvent resultMsg = new BillingResultEvent();
            resultMsg.Result = result;
            GameMessage.Broadcast(resultMsg, true);
        }

        public void StopBilling()
        {
            this.Billing.RequestProducts();
        }

        public virtual void Refresh()
        {
            RedeemPurchases();
        }

        public virtual void ConsumeProduct(string productId)
        {
            this.Billing.ConsumePurchase(productId);
        }

        public void ReportConsumption(string productId)
        {
            this.Billing.Purchase(productId);
        }


        public enum IabResult
        {
            SUCCESS = 0,
            ERROR_GENERAL,
            ERROR_INITIALIZING_FAILED,
            ERROR_ITEM_ALREADY_OWNED,
            ERROR_PAYMENT_DISABLED,
            ERROR_PAYMENT_NOT_AVAILABLE,
            ERROR_ITEMS_ALREADY_RECEIVED,
            ERROR_PURCHASE_NOT_VERIFIED,
            ERROR_CONSUME,
            ERROR_GET_PRODUCTS,
            ERROR_REDEEM_CONNECTION,
            ERROR_REDEEM_XML,
        }

        public enum InventoryState
        {
            Ready = 0,
            Empty,
            Failed,
        }

        public enum PurchaseState
        {
            NOT_REDEEMED = 0,
            REDEEMED,
        }

        /// <summary>
        /// The steps run in order: record the purchase, announce it, queue the server redemption,
        /// then call Persist. The result of AddPurchase is ignored, so a duplicate purchase is
        /// still announced and redeemed.
        /// </summary>
        public virtual bool HandlePurchase(string[] args)
        {
            bool success = CreatePurchase(args, out PendingPurchase);
            if (success == false)
            {
                RaiseResult(InAppManager.IabResult.ERROR_GENERAL);
                return false;
            }
  
            AddPurchase(PendingPurchase);

            PurchaseEvent dataMsg = new PurchaseEvent();
            dataMsg.CompletedPurchase = PendingPurchase;
            GameMessage.Broadcast(dataMsg, true);

            RedeemPurchases();
            Persist();

            return true;
        }

        /// <summary>
        /// Products is assigned before MarkBundleContents reads it, so the Owned flags are already
        /// set when the list is passed to Inventory and broadcast.
        /// </summary>
        public void HandleInventory(string[] args)
        {
            List<InAppManager.InventoryProduct> productList = DecodeProducts(args);
            
            Products = productList;

            MarkBundleContents();

            Inventory.AddNewPurchases(productList);

            InventoryEvent dataMsg = new InventoryEvent();
            dataMsg.Products = productList;
            GameMessage.Broadcast(dataMsg, true);
        }

        /// <summary>
        /// For each owned bundle, the configuration lists the products that bundle contains for
        /// this application, and every matching entry in Products is marked Owned. For example, if
        /// owned bundle B contains X and Y and Products holds X and Z, only X becomes Owned; Y is
        /// skipped because it is not in Products.
        /// </summary>
        private void MarkBundleContents()
        {
            string product_id = ServiceLocator.Get<AssetStreaming.AppConfig>().Loader.ProductIdentifier;

            List<InAppManager.InventoryProduct> special_offers = Products.FindAll(delegate(InventoryProduct product)
            {
                return product.IsBundle() && product.Owned;
            });

            foreach (InAppManager.InventoryProduct so in special_offers)
            {
                List<XmlInAppProduct> bundles = Configuration.AppConfig.GetSection<XmlInAppBilling>().GetProductsForBundle(product_id, so.ProductId);

                IEnumerable<InAppManager.InventoryProduct> result = Products.Select(
                                        product => new
                                        {
                                            LocalProduct = product,
                                            RemoteProduct = bundles.Find(p => p.Id.Equals(product.ProductId))
                                        })
                                        .Where(pair => pair.RemoteProduct != null)
                                        .Select(pair => pair.LocalProduct);

                foreach (InAppManager.InventoryProduct p in result)
                {
                    p.Owned = true;
                }
            }
        }

        public void HandleEmptyResponse(string[] args)
        {
        }

        /// <summary>
        /// RedeemPurchases runs even when no new purchase arrived, so unredeemed purchases already
        /// in Inventory are queued again.
        /// </summary>
        public void HandleOpenPurchases(string[] args)
        {
            List<InAppManager.Purchase> purchases = ParsePurchases(args);

            Global.LogCategory(LogCat.IN_APP_PURCHASE, "open purchases: " + purchases.Count + " non redeemed consumables from inventory");
            if(purchases.Count > 0)
            {
                Inventory.AddNewPurchases(purchases);
                Persist();
            }

            RedeemPurchases();
        }

        public void HandleSuccess(string[] args)
        {
            // The event's Result is left at its default of SUCCESS.
            GameMessage.Broadcast(new InAppManager.BillingResultEvent(), true);
        }

        /// <summary>
        /// args[1] carries the error code. Any code not listed here becomes ERROR_GENERAL.
        /// </summary>
        public void HandleError(string[] args)
        {
            switch (args[1])
            {
                case "init":
                    RaiseResult(IabResult.ERROR_INITIALIZING_FAILED);
                    break;
                case "itemalreadyowned":
                    RaiseResult(IabResult.ERROR_ITEM_ALREADY_OWNED);
                    break;
                case "paymentdisabled":
                    RaiseResult(IabResult.ERROR_PAYMENT_DISABLED);
                    break;
                case "paymentnotavailable":
                    RaiseResult(IabResult.ERROR_PAYMENT_NOT_AVAILABLE);
                    break;
                case "itemsalreadyreceived":
                    RaiseResult(IabResult.ERROR_ITEMS_ALREADY_RECEIVED);
                    break;
                case "consume":
                    RaiseResult(IabResult.ERROR_CONSUME);
                    break;
                case "products":
                    RaiseResult(IabResult.ERROR_GET_PRODUCTS);
                    break;
                default:
                    RaiseResult(IabResult.ERROR_GENERAL);
                    break;
            }
        }

        public void HandleRefresh(string[] args)
        {
            if (GetInventory() != null)
            {
                GetInventory().Clear2();
            }
        }

        /// <summary>
        /// The status is set from the unredeemed count before queuing, so it reads Ready while any
        /// redemption is pending.
        /// </summary>
        public void RedeemPurchases()
        {
            List<InAppManager.Purchase> purchases = Inventory.GetUnredeemed();
            this.m_status = (purchases.Count > 0 ? InventoryState.Ready : InventoryState.Empty);

            foreach (InAppManager.Purchase pc in purchases)
            {
                // The == here compares references, because Purchase does not overload the
                // operator. A purchase counts as already scheduled only if it is the very instance
                // that is queued.
                if(this.m_redeemRequests.Find(p => p.TargetPurchase == pc) != null)
                {
                    Global.LogCategory(LogCat.IN_APP_PURCHASE, "skip adding of " + pc + " because it's already scheduled for redemption");
                    continue;
                }

                Global.LogCategory(LogCat.IN_APP_PURCHASE, "30" + pc);

                TrackCatalog cl = ServiceLocator.Get<TrackCatalog>();
                string url = cl.GetServerUrl(2);

                // Builds a query such as
                // ?devicehash=D&edition=E&installationid=I&itemid=P&orderid=O&quantity=1&timestamp=T.
                // Only the order id and the nickname are URL-escaped, and quantity is always 1.
                StringBuilder parameters = new StringBuilder("?");
                parameters.Append("devicehash=" + Global.DialogState.GetDeviceId());
                parameters.Append("&edition=" + ServiceLocator.Get<TrackCatalog>().Edition.Id);
                parameters.Append("&installationid=" + Global.InstallationId);
                parameters.Append("&itemid=" + pc.ProductId);
                parameters.Append("&orderid=" + WWW.EscapeURL(pc.OrderId));
                parameters.Append("&quantity=1");
                parameters.Append("&timestamp=" + pc.Timestamp);
                // playerid is sent only when the current profile is not the default one.
                if (!ServiceLocator.Get<ProfileManager>().GetCurrentProfile().IsDefaultProfile)
                {
                    parameters.Append("&playerid=" + WWW.EscapeURL(ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.Nickname));
                }

                this.m_redeemRequests.Add(new RedeemRequest(url + "IabRedeem.php" + parameters, pc));
            }
        }

        /// <summary>
        /// Queues one popup for each consumable item on the voucher. Localization keys are built
        /// from item.Id, and %x% in the title is replaced with the name returned by QueryName for
        /// the item's Value, parsed as base 10, or for 0 if it does not parse.
        /// </summary>
        void ShowRedeemNotifications(InAppManager.RedeemEvent msg)
        {
            NotificationPopup npm = ServiceLocator.Get<NotificationPopup>();

            foreach (XmlInAppConsumableItem item in msg.Voucher.ConsumableItems)
            {
                int soft_h_currency = Global.ParseIntOrDefault(item.Value, 0, 10);

                NotificationPopup.Notification npd = new NotificationPopup.Notification();
                npd.Title = Localization.Get("StateNotificationPopup.LabelTitle.Redeem." + item.Id);
                npd.Title = npd.Title.Replace("%x%", ServiceLocator.Get<ProfileServiceBase>().QueryName(soft_h_currency, false));
                npd.Description = Localization.Get("StateNotificationPopup.TextDesc.Redeem." + item.Id);
                npd.IconPath = Localization.Get("StateNotificationPopup.IconPath.Redeem." + item.Id);

                npm.QueueNotification(npd);
            }
        }


        public virtual void ConfirmPurchase(string productId, string devPayload)
        {
            this.Billing.SetValue(productId, devPayload);
        }

        public virtual void OnConsumed(string error)
        {
        }

        public void SaveState()
        {
            this.Billing.RequestOpenPurchases();
        }



        /// <summary>
        /// Tokenize a spilt string. The ';' character is not seen as a delmiter if it is quoted by
        /// a '\' character. This task is not handled by the String split function so it is done in this function.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        protected List<string> SplitEscaped(string input)
        {
            List<string> chunks = new List<string>();
            int chunkStartIdx = 0;

            // Only the single character just before a ';' is checked for escaping. For example,
            // a\;b;c yields the chunks a;b and c, with the escaped separator restored to a plain
            // ';'.
            for (int i = 0; i < input.Length; ++i)
            {
                char charAt = input[i];
                bool wasEscaped = false;

                if (i > 0)
                {
                    wasEscaped = input[(i - 1)].Equals('\\');
                }

                if (charAt == ';' && wasEscaped == false)
                {
                    string chunk = input.Substring(chunkStartIdx, (i - chunkStartIdx));
                    chunk = chunk.Replace("\\;", ";");

                    chunks.Add(chunk);
                    chunkStartIdx = (i + 1);
                }

            }

            // A trailing ';' adds no empty final chunk, and an empty input gives an empty list. A
            // leading ';' does produce an empty first chunk.
            if (chunkStartIdx < input.Length)
            {
                string chunk = input.Substring(chunkStartIdx, (input.Length - chunkStartIdx));
                chunk = chunk.Replace("\\;", ";");

                chunks.Add(chunk);
            }

            return chunks;
        }

        public virtual void OnUnknownResponse(string[] args)
        {
        }

        /// <summary>
        /// Returns the same base URL that RedeemPurchases uses, without the IabRedeem.php script
        /// name.
        /// </summary>
        public string GetRedeemBaseUrl()
        {
            TrackCatalog cl = ServiceLocator.Get<TrackCatalog>();
            string resultUrl = cl.GetServerUrl(2);
            return resultUrl;
        }

        /// <summary>
        /// reads purchases (in apps) from a list of product ids
        /// </summary>
        /// <param name="inputs"></param>
        /// <returns></returns>
        private List<InAppManager.Purchase> ParsePurchases(string[] inputs)
        {
            string product_id = ServiceLocator.Get<AssetStreaming.AppConfig>().Loader.ProductIdentifier;
            List<InAppManager.Purchase> purchases = new List<InAppManager.Purchase>();

            // After the response tag, the args form (product, order, timestamp) triples. For
            // example, [tag, p1, o1, t1, p2, o2, t2] gives two purchases. The length must be 1 +
            // 3n, and every product id must exist in the application's billing configuration, or
            // the Type lookup throws.
            for (int i = 1; i < inputs.Length; i += 3)
            {
                string product = inputs[i];
                string orderId = inputs[i + 1];
                string timestamp = inputs[i + 2];

                InAppManager.Purchase purchase = new InAppManager.Purchase(product, orderId, timestamp);

                XmlInAppProduct remoteProducts = Configuration.AppConfig.GetSection<XmlInAppBilling>().GetProductsForApplication(product_id).Find(p => p.Id.Equals(product));

                purchase.ProductType = remoteProducts.Type;
                purchase.State = PurchaseState.NOT_REDEEMED;

                purchases.Add(purchase);
            }

            return purchases;
        }

        protected List<InAppManager.InventoryProduct> DecodeProducts(string[] inputs)
        {
            List<InAppManager.InventoryProduct> products = new List<InAppManager.InventoryProduct>();
            // args[0] is skipped. Each remaining entry is Base64-decoded to a UTF-8 string, and
            // invalid Base64 throws a FormatException from Convert.FromBase64String. Products that
            // LookupProduct rejects are dropped silently.
            for (int i = 1; i < inputs.Length; i++)
            {
                string meta = inputs[i];

                string productData = Encoding.UTF8.GetString(Convert.FromBase64String(meta));

                InAppManager.InventoryProduct product = LookupProduct(productData);
                if (product != null)
                {
                    products.Add(product);
                }
            }

            return products;
        }

        protected abstract InAppManager.InventoryProduct LookupProduct(string productData);
    }
}
