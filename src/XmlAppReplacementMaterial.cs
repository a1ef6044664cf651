/*
 * One material replacement: an Id mapped to a NewId, serialized as XML attributes and protobuf
 * fields 1 and 2.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;

[Serializable]
[ProtoContract]
[XmlType("Material")]
public class XmlAppReplacementMaterial : XmlSection
{
	[XmlAttribute]
	[ProtoMember(1)]
	public string Id;

	[XmlAttribute]
	[ProtoMember(2)]
	public string NewId;

	public XmlAppReplacementMaterial()
	{
	}
}
