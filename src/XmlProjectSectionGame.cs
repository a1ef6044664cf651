/*
 * Defines an XML and protobuf section holding a startup edition string and an override toggle.
 * Both are written as XML attributes and protobuf members 1 and 2, under contract name "c".
 */
using System.Xml.Serialization;
using ProtoBuf;

#region SectionGame

/// <summary>
/// GameConstants.xml
/// </summary>
[ProtoContract(Name = "c")]
[XmlType("ProjectSectionGame")]
public class XmlProjectSectionGame : XmlSection
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string BsStartupEdition;
	[ProtoMember(2)]
	[XmlAttribute]
	public bool BsToggleOverrideEdition;

	public XmlProjectSectionGame() : base()
	{
	}
}
#endregion
