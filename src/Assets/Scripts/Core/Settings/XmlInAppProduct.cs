/*
 * Data classes for in-app billing settings, where each app lists its products and items, and a
 * product may point to other products by id through its references. Every field carries both XML
 * and protobuf attributes, so the same data can be read from either form.
 */
using ProtoBuf;
using System.Xml.Serialization;

[ProtoContract]
[XmlType("App")]
public class XmlIabApp
{
	[ProtoMember(1)]
	[XmlAttribute("Id")]
	public string Id;

	[ProtoMember(2)]
	[XmlArray(IsNullable = false)]
	public XmlInAppProduct[] Products;

	[XmlArray(IsNullable = false)]
	[ProtoMember(3)]
	public XmlInAppItem[] Items;
}

[XmlType("Product")]
[ProtoContract]
public class XmlInAppProduct
{
	/// <summary>
	/// XML stores these values by member name, so renaming a member breaks files that are already
	/// written.
	/// </summary>
	public enum InAppType
	{
		NON_CONSUMABLE,
		CONSUMABLE,
		BUNDLE_NON_CONSUMABLE
	}
		
	[ProtoMember(1)]
	[XmlAttribute("Id")]
	public string Id;

	[ProtoMember(2)]
	[XmlAttribute("Type")]
	public InAppType Type;

	[ProtoMember(3)]
	[XmlArray]
	public XmlProductReference[] References;

	[ProtoMember(4)]
	[XmlAttribute("Image")]
	public string Image;
}

[XmlType("Item")]
[ProtoContract]
public class XmlInAppItem
{
	[ProtoMember(1)]
	[XmlAttribute("Id")]
	public string Id;

	[ProtoMember(2)]
	[XmlAttribute("Image")]
	public string Image;

	[ProtoMember(3)]
	[XmlAttribute("Type")]
	public XmlInAppProduct.InAppType Type;
}

[XmlType("Reference")]
[ProtoContract]
public class XmlProductReference
{
	[ProtoMember(1)]
	[XmlAttribute("Id")]
	public string Id;
}
