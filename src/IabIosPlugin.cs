/*
 * Passes the app's bundle identifier, a product summary and the store listener's public key to the
 * native iOS billing plugin on initialization.
 */
#region

using System.Collections.Generic;
using App.Globals;
using HasOffers;
using LightmapTransfer;

#endregion

public class IabIosPlugin : InAppBillingPlugin
{
	protected override string GetProductSummary()
	{
		string storeId = ServiceLocator.Get<AssetStreaming.AppConfig>().Loader.ProductIdentifier;
		List<XmlInAppProduct> products = Configuration.AppConfig.GetSection<XmlInAppBilling>().GetProductsForApplication(storeId);
		string itemsString = string.Empty;
		foreach (XmlInAppProduct item in products)
		{
			// The separator goes between items only, so the string has no trailing semicolon.
			if (itemsString.Length > 0)
			{
				itemsString += ";";
			}
			// Each product adds its id and its numeric type, for example ids A (type 0) and B
			// (type 2) give "A;0;B;2".
			itemsString = itemsString + item.Id + ";";
			itemsString = itemsString + (int) item.Type;
		}
		return itemsString;
	}

	public override void Initialize(IPurchaseStore tihc)
	{
		// The listener is kept in the inherited field before the native call is made.
		billingListener = tihc;
		string bundleId = ServiceLocator.Get<AssetStreaming.AppConfig>().Loader.ProductIdentifier;
		
		string appsString = GetProductSummary();

		Global.LogCategory(LogCat.PLUGINS, "initializing with items: " + appsString);
		Invoke(ON_INITIALIZE, bundleId, appsString, tihc.getPublicKey());
	}
}
