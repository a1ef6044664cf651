/*
 * Serialized as an XML "Group" element and by protobuf, tying an edition name to the material and
 * texture replacements for it.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;

[Serializable]
[ProtoContract]
[XmlType("Group")]
public class XmlAppReplacementGroup : XmlSection
{
	[XmlAttribute]
	[ProtoMember(1)]
	public string Edition;

	[XmlArray]
	[ProtoMember(2)]
	public XmlAppReplacementMaterial[] Materials;

	[XmlArray]
	[ProtoMember(3)]
	public XmlAppReplacementTexture[] Textures;

	public XmlAppReplacementGroup()
	{
	}
}
