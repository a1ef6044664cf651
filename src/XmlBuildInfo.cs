/*
 * Plain data holder whose public fields carry build details, which VersionInfo reads and writes as
 * XML.
 */
using System;
using System.Xml.Serialization;
using System.Security.Cryptography;

using UnityEngine;

public class XmlBuildInfo
{
	public Guid BuildId;
	public string DefaultEdition;
	public int MainBundleVersion;
	public string ProductIdentifier;
	public string SubBuildTarget;
	public string SvnRevision;
}
