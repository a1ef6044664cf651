/*
 * Root object listing a scene's ad groups for XML and protobuf.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("XmlAdScene")]
[ProtoContract]
public class XmlAdScene {
	[ProtoMember(1)]
    [XmlArray]
    public List<XmlAdGroup> Groups = new List<XmlAdGroup>();
}
