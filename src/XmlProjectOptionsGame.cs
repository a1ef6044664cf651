/*
 * Defines the XML section ProjectOptionsGame, which carries one Edition attribute.
 */
using System.Xml.Serialization;

[XmlType("ProjectOptionsGame")]
public class XmlProjectOptionsGame : XmlSection
{
	[XmlAttribute]
	public string Edition;
}
