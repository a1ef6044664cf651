/*
 * Application package section; packages are matched by build target and template id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using App.Globals;
using Configuration;

[XmlType("AppSectionPackages")]
[ProtoBuf.ProtoContract( Name = "5" )]
public class XmlAppSectionPackages : XmlSection
{
	[XmlArray]
	[ProtoBuf.ProtoMember( 1 )] public
	XmlAppPackage[]  	Packages;
		
	public XmlAppPackage GetPackageTemplate( MagicBuildTarget buildTarget, string packageId ) {
		// Removes the last dot-suffix, so "base.extra" looks up "base"; a dot at index 0 is kept,
		// so ".x" stays as it is.
		int sep = packageId.LastIndexOf('.');
		if ( sep > 0 )
			packageId = packageId.Remove(sep);
		
		return Packages.Where( (k) => BuildTargetExtensions.ContainsTarget(k.Platforms, buildTarget) && k.TemplateId.Equals(packageId) ).FirstOrDefault(); 
	}
}
