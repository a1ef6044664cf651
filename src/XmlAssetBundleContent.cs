using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// Index of an asset bundle or of a configuration folder: the asset paths it holds.
/// </summary>
[XmlType("AssetBundleContent"), ProtoContract]
public class XmlAssetBundleContent
{
	[XmlArray, XmlArrayItem("Name")]
	[ProtoMember(1)]
	public string[] Names = new string[0];
}
