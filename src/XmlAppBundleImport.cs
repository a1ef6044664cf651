/*
 * Refers to an application bundle by Id, together with a bundle level and a deploy type. It can be
 * serialized as XML or protobuf. It resolves the bundle through the loaded AppConfig bundles
 * section and picks a deploy type per build target.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using Configuration;

[ProtoBuf.ProtoContract]
public class XmlAppBundleImport
{
    [XmlAttribute("BundleLevel")]
    [ProtoBuf.ProtoMember( 3 )] public
    int BundleLevel;

    [XmlText]
    [ProtoBuf.ProtoMember( 1 )] public
    string Id;

    [XmlAttribute("DeployType")]
    [ProtoBuf.ProtoMember( 2 )] public
    XmlAppBundleImport.DeployType Type;

    /// <summary>
    /// Get referenced bundle from app configuration
    /// </summary>
    /// <returns></returns>
    public XmlAppBundle GetBundle( MagicBuildTarget buildTarget ) {
    	// Needs AppConfig to be loaded with an AppSectionBundles section.
    	XmlAppSectionBundles apps = AppConfig.GetSection<XmlAppSectionBundles>();
    	return apps.GetBundle(buildTarget,Id);
    }
    
    /// <summary>
    /// Determine deploy type for given buildtarget
    /// </summary>
    /// <returns></returns>
    public XmlAppBundleImport.DeployType GetDeployType( MagicBuildTarget buildTarget )
    {
        // An explicit type wins. DEFAULT falls back by target, so DEFAULT with StandaloneWindows
        // gives LOCALFILE and with WebPlayer gives ONDEMAND.
        if (Type != DeployType.DEFAULT)
            return Type;

        if (buildTarget == MagicBuildTarget.WebPlayer || 
            buildTarget == MagicBuildTarget.WebPlayerStreamed)
            return XmlAppBundleImport.DeployType.ONDEMAND;
        if (buildTarget == MagicBuildTarget.StandaloneWindows ||
            buildTarget == MagicBuildTarget.StandaloneOSXIntel)
            return XmlAppBundleImport.DeployType.LOCALFILE;

        return XmlAppBundleImport.DeployType.PRECACHED;
    }

    public enum DeployType
    {
        /// <summary>
        /// DEFAULT is 0, so an import whose deploy type was never set is resolved by build target.
        /// </summary>
        DEFAULT = 0,
        PRECACHED,
        ONDEMAND,
        LOCALFILE
    }
}
