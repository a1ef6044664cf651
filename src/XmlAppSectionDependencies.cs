/*
 * Application section listing dependency names as an array of strings.
 */
using System.Xml.Serialization;
using UnityEngine;
using Configuration;

[XmlType("AppSectionDependencies")]
[ProtoBuf.ProtoContract( Name = "6" )]
public class XmlAppSectionDependencies : XmlSection
{
	[XmlArray]
	[XmlArrayItem("Dependency")]
	[ProtoBuf.ProtoMember( 1 )] public
	string[]  Dependencies;
}
