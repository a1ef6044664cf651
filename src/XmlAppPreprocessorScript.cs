using System.Xml.Serialization;

using ProtoBuf;

/// <summary>
/// A script run by a package's preprocessing (XmlAppPreprocessing) while a build is made.
/// </summary>
[ProtoContract, XmlType("Script")]
public class XmlAppPreprocessorScript
{
}
