using System;
using App.Globals;
using HasOffers;
using LightmapTransfer;

/// <summary>
/// Base of the store plugins (Google Play, App Store): calls the billing methods of the Java plugin and hands each of
/// its answers ("name;value;...") to the billing listener.
/// </summary>
public abstract class InAppBillingPlugin : PluginManager
{
	protected const string ON_INITIALIZE = "init";
	protected const string ON_GET_PRODUCTS = "getProducts";
	protected const string ON_INVENTORY_LOAD = "restoreInventory";
	protected const string ON_PURCHASE = "purchase";
	protected const string ON_CONSUME_PURCHASE = "consumePurchase";
	protected const string ON_PURCHASE_ERROR = "error";
	protected const string ON_OPEN_PURCHASES = "openPurchases";

	protected IPurchaseStore billingListener;

	private string pendingProductId;

	/// <summary>
	/// Starts the store with the products of the configuration; the store answers with its product list.
	/// </summary>
	public abstract void Initialize(IPurchaseStore listener);

	/// <summary>
	/// "id;type;id;type..." of the products that the configuration lists for this application.
	/// </summary>
	protected abstract string GetProductSummary();

	protected override string GetJavaObjectName()
	{
		return "BillingPlugin";
	}

	/// <summary>
	/// Product of the purchase in progress.
	/// </summary>
	public virtual void SetProductId(string itemId)
	{
		this.pendingProductId = itemId;
	}

	/// <summary>
	/// Asks the store to buy a product; the store answers with the purchase or an error.
	/// </summary>
	public void Purchase(string productId)
	{
		this.SetProductId(productId);
		this.Invoke(ON_PURCHASE, productId, Guid.NewGuid().ToString("N").Substring(0, 16));
	}

	/// <summary>
	/// Marks the purchase in progress as kept by the game, so that the store may sell the product again.
	/// </summary>
	public void ConsumePendingPurchase()
	{
		if (!string.IsNullOrEmpty(this.pendingProductId))
		{
			this.ConsumePurchase(this.pendingProductId);
			this.pendingProductId = null;
		}
	}

	public void ConsumePurchase(string productId)
	{
		this.Invoke(ON_CONSUME_PURCHASE, productId);
	}

	public void RequestProducts()
	{
		this.Invoke(ON_GET_PRODUCTS);
	}

	/// <summary>
	/// Asks the store for the purchases that it holds and the game has not consumed.
	/// </summary>
	public void RequestOpenPurchases()
	{
		this.Invoke(ON_OPEN_PURCHASES);
	}

	public void RestoreInventory()
	{
		this.Invoke(ON_INVENTORY_LOAD);
	}

	/// <summary>
	/// Keeps a value in the store plugin's storage (the keychain on iOS).
	/// </summary>
	public void SetValue(string key, string value)
	{
		this.Invoke("setValue", key, value);
	}

	public string GetValue(string key)
	{
		return this.CallForResult("getValue", key);
	}

	protected override string InvokeWithOutput(string methodName, out string resultMessage, params string[] args)
	{
		return this.ExecuteCommand(methodName, out resultMessage, args);
	}

	/// <summary>
	/// Answers a call where there is no store plugin (editor, standalone).
	/// </summary>
	protected virtual string ExecuteCommand(string method, out string response, params string[] args)
	{
		response = null;
		return null;
	}

	protected override void Callback(string message)
	{
		if (string.IsNullOrEmpty(message))
		{
			return;
		}
		this.ReturnValues = message.Split(';');
		Global.LogCategory(LogCat.IN_APP_PURCHASE, "store answer: " + this.ReturnValues[0]);
		if (this.billingListener == null)
		{
			Global.LogErrorCategory(LogCat.IN_APP_PURCHASE, "store answer without listener: " + message, null);
			return;
		}
		switch (this.ReturnValues[0])
		{
		case ON_GET_PRODUCTS:
			this.billingListener.HandleInventory(this.ReturnValues);
			break;
		case ON_PURCHASE:
			this.billingListener.HandlePurchase(this.ReturnValues);
			break;
		case ON_OPEN_PURCHASES:
			this.billingListener.HandleOpenPurchases(this.ReturnValues);
			break;
		case "consumePurchases":
			this.billingListener.HandleSuccess(this.ReturnValues);
			break;
		case ON_PURCHASE_ERROR:
			this.billingListener.HandleError(this.ReturnValues);
			break;
		case "refresh":
			this.billingListener.HandleRefresh(this.ReturnValues);
			break;
		case ON_INVENTORY_LOAD:
		case "loadInventory":
		case "saveInventory":
			this.billingListener.HandleEmptyResponse(this.ReturnValues);
			break;
		default:
			this.billingListener.OnUnknownResponse(this.ReturnValues);
			break;
		}
	}
}
