/*
 * Top-level replacements section holding the per-edition groups, serialized as XML and protobuf.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;

[Serializable]
[XmlType("AppSectionReplacements")]
[ProtoContract(Name = "9")]
public class XmlAppSectionReplacements : XmlSection
{
	[XmlArray]
	[ProtoMember(1)]
	public XmlAppReplacementGroup[] Groups;

	public XmlAppSectionReplacements()
	{
	}
}
