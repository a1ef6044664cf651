using System.Xml.Serialization;

/// <summary>
/// A consumable that a voucher (XmlInAppVoucher) grants: the item's id and the amount, as text.
/// </summary>
[XmlType("ConsumableItem")]
public class XmlInAppConsumableItem
{
	[XmlAttribute("Id")]
	public string Id;

	[XmlAttribute("Value")]
	public string Value;
}
