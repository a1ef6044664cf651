/*
 * Settings section holding the consumable items of an in-app voucher.
 */
using System.Xml.Serialization;

[XmlType("Voucher")]
public class XmlInAppVoucher : XmlSection
{
	[XmlArray(IsNullable = false)]
	public XmlInAppConsumableItem[] ConsumableItems;
}
