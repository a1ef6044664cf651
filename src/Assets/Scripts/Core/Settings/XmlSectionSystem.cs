/*
 * Settings section that groups in-app billing data by app id and looks up an app's items, its
 * products and the contents of a bundle. Product lookups go through a list cached on the first
 * call, which bundle resolution reuses for each reference.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract(Name = "1")]
[XmlType("InAppBilling")]
public class XmlInAppBilling : XmlSection
{
	[ProtoMember(1)]
	[XmlArray(IsNullable = false)]
	public XmlIabApp[] Apps;

	private List<XmlInAppProduct> cachedProducts;

	public XmlInAppBilling()
	{
	}

	public List<XmlInAppItem> GetItemsForApplication(string appId)
	{
		XmlIabApp app = Apps.FirstOrDefault((a) => a.Id.Equals(appId));

		// Callers get an empty list, not null, when no app has this id.
		List<XmlInAppItem> items = new List<XmlInAppItem>();
		if (null != app)
		{
			items = app.Items.ToList();
		}
		return items;
	}

	public List<XmlInAppProduct> GetProductsForApplication(string appId)
	{
		if (null != cachedProducts)
		{
			return cachedProducts;
		}

		cachedProducts = new List<XmlInAppProduct>();
		XmlIabApp app = Apps.FirstOrDefault((a) => a.Id.Equals(appId));

		if (null != app)
		{
			cachedProducts = app.Products.ToList();
		}
		return cachedProducts;
	}

	/// <summary>
	/// Return all items that combined to bundle.
	/// </summary>
	/// <param name="productId"></param>
	/// <returns></returns>
	public List<XmlInAppProduct> GetProductsForBundle (string appId, string productId)
	{
		// A product with this id but another type counts as no bundle, which gives an empty list.
		XmlInAppProduct product = GetProductsForApplication(appId)
			.Find(p => p.Type == XmlInAppProduct.InAppType.BUNDLE_NON_CONSUMABLE && p.Id.Equals(productId));

		List<XmlInAppProduct> products = new List<XmlInAppProduct>();
		if (null != product)
		{
			// References whose id matches no product of the app are dropped rather than added as
			// null.
			products.AddRange(product.References
				.Select(r => GetProductsForApplication(appId).Find(p => p.Id.Equals(r.Id)))
				.Where(p => null != p));
		}

		return products;
	}
}
