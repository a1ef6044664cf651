using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// The asset bundles and scenes that ship inside the application (Assets/Resources/__PRECACHED_BUNDLES__).
/// </summary>
[XmlType("PrecachedBundles"), ProtoContract]
public class XmlPrecachedBundles
{
	[XmlArray, XmlArrayItem("Bundle")]
	[ProtoMember(1)]
	public string[] AssetBundles = new string[0];

	[XmlArray, XmlArrayItem("Scene")]
	[ProtoMember(2)]
	public XmlAppSceneImport[] Scenes = new XmlAppSceneImport[0];
}
