/*
 * One texture replacement: an Id mapped to a NewId, serialized as XML attributes and protobuf
 * fields 1 and 2.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;

[Serializable]
[ProtoContract]
[XmlType("Texture")]
public class XmlAppReplacementTexture : XmlSection
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string Id;

	[ProtoMember(2)]
	[XmlAttribute]
	public string NewId;

	public XmlAppReplacementTexture()
	{
	}
}
