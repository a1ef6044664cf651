/*
 * Supplies the in-app billing plugin with the product list from configuration and answers billing
 * commands with fixed responses built in code. Initialize stores the purchase listener, builds a
 * product summary for the current store's product identifier and sends it with the RSA public key.
 * SetProductId records the item so that a later purchase response can name it.
 */
#region

using System.Collections.Generic;
using App.Globals;
using Configuration;
using HasOffers;
using LightmapTransfer;

#endregion

public class IabAndroidPlugin : InAppBillingPlugin
{
	private string ProductId;

	/// <summary>
	/// Builds id;type pairs joined by semicolons, writing the type enum as its integer. For
	/// example, products A (type 0) and B (type 1) give "A;0" after the first pass and "A;0;B;1"
	/// after the second. No products give an empty string.
	/// </summary>
	protected override string GetProductSummary()
	{
		string storeId = ServiceLocator.Get<AssetStreaming.AppConfig>().Loader.ProductIdentifier;
		List<XmlInAppProduct> products = Configuration.AppConfig.GetSection<XmlInAppBilling>().GetProductsForApplication(storeId);
		string itemsString = string.Empty;
		foreach (XmlInAppProduct item in products)
		{
			if (itemsString.Length > 0)
			{
				itemsString += ";";
			}
			itemsString = itemsString + item.Id + ";";
			itemsString = itemsString + (int) item.Type;
		}
		return itemsString;
	}

	
	/// <summary>
	/// Each handled command sets response and returns null. Anything else goes to the base
	/// implementation.
	/// </summary>
	protected override string ExecuteCommand(string method, out string response, params string[] args)
	{
		System.Random random = new System.Random();
		switch (method)
		{
		case "loadInventory":
			response = "loadInventory;";
			break;
		case ON_INVENTORY_LOAD:
			response = ON_INVENTORY_LOAD;
			break;
		case "saveInventory":
			response = "saveInventory";
			break;
		case ON_INITIALIZE:
		case ON_GET_PRODUCTS:
			string s10 = "credits_1;€ 0,89;Coins, coins, coins;10.000 coins;0";
			// Each product record keeps its own semicolon-separated fields and is Base64-encoded,
			// so those semicolons do not split the outer getProducts response.
			string s9 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s10));
			string s8 = "credits_2;€ 1,79;Stack of coins;25.000 coins;0";
			string s7 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s8));
			string s6 = "credits_3;€ 2,49;Pile of coins;40.000 coins;0";
			string s5 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s6));
			string s4 = "credits_4;€ 3,49;Chest of coins;60.000 coins;0";
			string s3 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s4));
			string s2 = "megapack;€ 5,50;Mega Pack;Unzerstörbarer Ski und alle Bonustracks!;0";
			string str = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s2));
			response = "getProducts;" + str + ";" + s3 + ";" + s5 + ";" + s7 + ";" + s9;
			break;
		case "openPurchases":
			response = "openPurchases";
			break;
		case ON_PURCHASE:
			// The upper bound of Random.Next is exclusive, so the order id runs from 0 to 9999998.
			// ProductId is null until SetProductId is called, and string concatenation writes null
			// as nothing.
			string offerId = string.Empty + random.Next(0, 9999999);
			string toBase64 = "{\"orderId\":\"" + offerId + "\",\"packageName\":\"com.bratenor.sc\",\"productId\":\"" + ProductId + "\",\"purchaseTime\":1363175396000,\"purchaseState\":0,\"developerPayload\":\"47e3b6d02ff773ac\",\"purchaseToken\":\"\"}";
			string c = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(toBase64));
			response = "purchase;" + c + ";";
			break;
		case ON_CONSUME_PURCHASE:
			response = "consumePurchases;test.consumable;" + random.Next(0, 9999999);
			break;
		case ON_PURCHASE_ERROR:
			response = ON_PURCHASE_ERROR;
			break;
		default:
			return base.ExecuteCommand(method, out response);
		}	
		return null;
	}

	public override void Initialize(IPurchaseStore tihc)
	{
		billingListener = tihc;
		
		string allItems = GetProductSummary();

		Global.LogCategory(LogCat.PLUGINS, "initializing with items: " + allItems);
		Invoke(ON_INITIALIZE, RsaKeys.PublicKey, allItems);
	}

	public override void SetProductId(string itemId)
	{
		// Stored before the base call so that the ON_PURCHASE response built later carries this
		// item id.
		ProductId = itemId;
		base.SetProductId(itemId);
	}
}
