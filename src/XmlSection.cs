/*
 * Base type of every configuration section the manager loads.
 */
using System.Xml.Serialization;

[XmlType("Section")]
public class XmlSection 
{
	[XmlAttribute("noNamespaceSchemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
	public string IgnoreThisSchemaLocation;
}
