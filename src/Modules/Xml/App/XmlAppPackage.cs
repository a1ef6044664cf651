/*
 * Holds one app package definition that protobuf-net and XmlSerializer both read and write. It
 * carries settings, build constants, bundle and scene imports, servers and target platforms.
 * GetBundles turns the package's bundle imports into bundle definitions: it filters them with a
 * caller predicate and a level cap, then looks up each id in the bundles section of the app
 * configuration.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using ProtoBuf;

using App.Globals;
using Configuration;

[ProtoContract, XmlType("Package")]
public class XmlAppPackage
{
    [ProtoMember(1)]
    public XmlAppAndroidSettings AndroidSettings;
    
    [ProtoMember(2), XmlArray, XmlArrayItem("BuildConstant")]
    public XmlBuildConstant[] BuildConstants;

    [ProtoMember(3), XmlAttribute]
    public string BundleUrlLive;

    [ProtoMember(4), XmlAttribute]
    public string BundleUrlTest;

    [ProtoMember(5), XmlArray, XmlArrayItem("Bundle")]
    public XmlAppBundleImport[] Bundles;

    [ProtoMember(6)]
    public XmlGameSettingsBase GameSettings;

    [ProtoMember(7), XmlArray, XmlArrayItem("Platform")]
    public MagicBuildTarget[] Platforms;

    [ProtoMember(8)]
    public XmlAppPreprocessing Preprocessing;

    [ProtoMember(9)]
    public string ProductIdentifier;
    
    [ProtoMember(10)]
    public string ProductName;

    [ProtoMember(11), XmlArray, XmlArrayItem("Scene")]
    public XmlAppSceneImport[] Scenes;

    [ProtoMember(12), XmlArray, XmlArrayItem("Server")]
    public XmlAppServer[] Servers;

    /// <summary>
    /// Reads from GameSettings, so that field must be filled before this is read.
    /// </summary>
    public string TemplateId {
        get {
            return GameSettings.PackageId;
        }
    }

    /// <summary>
    /// Builds a new list on each call; the predicate gets each import's deploy type for the given
    /// build target.
    /// </summary>
    public IEnumerable<XmlAppBundle> GetBundles(MagicBuildTarget buildTarget,
        System.Predicate<XmlAppBundleImport.DeployType> predicate, int bundleLevel)
    {
        var resultBundles = new List<XmlAppBundle>();
        if (this.Bundles == null) {
            return resultBundles;
        }

        var sectionBundles = AppConfig.GetSection<XmlAppSectionBundles>();
        // Keeps only imports at or below the cap: with bundleLevel 1, levels 0 and 1 pass and
        // level 2 is dropped.
        var enabledBundles = this.Bundles.Where(
            k => predicate(k.GetDeployType(buildTarget)) && k.BundleLevel <= bundleLevel);
        foreach (var bundleImport in enabledBundles) {
            var bundle = sectionBundles.GetBundle(buildTarget, bundleImport.Id);
            // An import with no definition for this target is logged and skipped, so the result
            // can be shorter than the filtered imports.
            if (bundle == null) {
                Global.LogErrorCategory(
                    LogCat.BUILD,
                    "bundle " + bundleImport.Id + " not defined in SectionBundles",
                    null);
                continue;
            }
            resultBundles.Add(bundle);
        }

        return resultBundles;
    }
}
