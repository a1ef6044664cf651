/*
 * Application bundle section: a list of scene bundles and asset bundles, each with an Id, an
 * optional dependency and an optional platform list. XML tells the subtypes apart by element name,
 * and protobuf by the ProtoInclude tags on XmlAppBundle. Lookups return the first match: a bundle
 * by Id and platform, or a scene by its resolved id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using App.Globals;

[XmlType("AppSectionBundles")]
[ProtoBuf.ProtoContract( Name = "3" )]
public class XmlAppSectionBundles : XmlSection
{
	[XmlArray]
	[XmlArrayItem( typeof(XmlAppSceneBundle), ElementName = "SceneBundle" )]
	[XmlArrayItem( typeof(XmlAppAssetBundle), ElementName = "AssetBundle" )]
	[ProtoBuf.ProtoMember( 1 )] public
	XmlAppBundle[]  Bundles;
		
	public XmlAppBundle GetBundle( MagicBuildTarget buildTarget, string bundleId ) {
		// OfType also drops null array elements. Ids are compared with string.Equals, which is
		// ordinal and case-sensitive.
		return Bundles.OfType<XmlAppBundle>().Where( (k) => k.Id.Equals(bundleId) &&  k.IsPlatformSupported(buildTarget) ).FirstOrDefault(); 
	}
}

[ProtoBuf.ProtoContract]
[ProtoBuf.ProtoInclude( 4, typeof(XmlAppSceneBundle) )]
[ProtoBuf.ProtoInclude( 5, typeof(XmlAppAssetBundle) )]
public abstract class XmlAppBundle
{
	[XmlAttribute( "Dependency" )]
	[ProtoBuf.ProtoMember( 1 )] public
	string  Dependency;
	
	[ProtoBuf.ProtoMember( 2 )]
	[XmlAttribute]
	public string Id;
	
	/// <summary>
	/// Not written by either serializer.
	/// </summary>
	[XmlIgnore]
	public List<XmlAppBundle> Dependents;
	
	[XmlArray("Platforms")]
	[XmlArrayItem("Platform")]
	[ProtoBuf.ProtoMember( 3 )] public
	MagicBuildTarget[] 	Platforms;
		
	/// <summary>
	/// Is bundle supported on platform?
	/// </summary>
	/// <param name="buildTarget"></param>
	/// <returns></returns>
	public bool IsPlatformSupported( MagicBuildTarget buildTarget ) {
		// A null list means the bundle applies to every platform.
		if ( Platforms == null )
			return true;
			
		return BuildTargetExtensions.ContainsTarget(Platforms, buildTarget);
	}
}

[ProtoBuf.ProtoContract]
[XmlType("SceneBundle")]
public class XmlAppSceneBundle : XmlAppBundle
{
	[XmlArray]
	[XmlArrayItem(ElementName="Scene")]
	[ProtoBuf.ProtoMember( 1 )] public
	XmlAppSceneImport[] Scenes;
		
	public XmlAppSceneImport GetSceneImport( string sceneId ) {
		// Matches on GetSceneId, so an import with no Id attribute is found by its resource path.
		return Scenes.Where( (k) => k.GetSceneId().Equals(sceneId) ).FirstOrDefault(); 
	}
}

[ProtoBuf.ProtoContract]
public class XmlAppAssetBundleDirectory
{
	[XmlText]
	[ProtoBuf.ProtoMember( 1 )] public
	string  Directory;
	
	[XmlAttribute]
	[ProtoBuf.ProtoMember( 2 )] public
	bool 	NoSubdirectories;  
}

[XmlType("AssetBundle")]
[ProtoBuf.ProtoContract]
public class XmlAppAssetBundle : XmlAppBundle
{
	[XmlArray("Files")]
	[XmlArrayItem("Directory")]
	[ProtoBuf.ProtoMember( 1 )] public
	XmlAppAssetBundleDirectory[]    Directories;
}

[ProtoBuf.ProtoContract]
public class XmlAppSceneImport 
{	
	[XmlAttribute("Id")]
	[ProtoBuf.ProtoMember( 2 )] public
	string  SceneId;

	[XmlText]
	[ProtoBuf.ProtoMember( 1 )] public
	string  ResourcePath;
		
	/// <summary>
	/// Returns the part after the last slash: "Scenes/Intro" gives "Intro", and "Intro" stays
	/// "Intro".
	/// </summary>
	public string GetResourceId() {
		string path = GetResourcePath();
		int sep = path.LastIndexOf('/');
		if ( sep < 0 )
			return path;
			
		return path.Substring(sep+1);
	}
	
	public string GetResourcePath() {
		// Each of these two getters falls back on the other field, so an import with only one of
		// them set still has both.
		return ResourcePath ?? SceneId;
	}

	public string GetSceneId() {
		return SceneId ?? ResourcePath;
	}

}
