/*
 * Shared project settings hold an array of named build configurations, which GetBuildConfig looks
 * up by name or appends to. XmlBuildConfigSettings carries optional per-build values as protobuf
 * fields 1 to 18. SetRuntimeFlags rebuilds the runtime-flag array so that each position matches
 * one AdConfig value, in the order Enum.GetValues returns them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Configuration;
using LightmapTransfer;
using ProtoBuf;

[XmlType("BuildConfigArray"), ProtoContract]
public class XmlBuildConfigArray
{
    /// <summary>
    /// Starts empty rather than null, so the lookup in GetBuildConfig can run on a freshly
    /// constructed instance.
    /// </summary>
    [ProtoMember(1)]
    public XmlBuildConfig[] Configs = new XmlBuildConfig[0];

    public XmlBuildConfig GetBuildConfig(string name, bool createIfNotExisting = false)
    {
        XmlBuildConfig config;
        // Matching is an exact, case-sensitive string comparison, and when names repeat, the
        // earliest entry wins.
        config = this.Configs
            .Where(k => k.Name.Equals(name))
            .FirstOrDefault();
        // Returns the match, or null when nothing matches and creation was not requested.
        if (!createIfNotExisting || config != null) {
            return config;
        }
        var newConfig = new XmlBuildConfig {Name = name};
        config = newConfig;
        // Arrays cannot grow, so the array is copied to a list, extended and replaced. For
        // example, two configs become three, with the new one last.
        var configList = this.Configs.ToList();
        configList.Add(config);
        this.Configs = configList.ToArray();
        return config;
    }
}

[XmlType("BuildConfigSettings"), ProtoContract]
public class XmlBuildConfigSettings
{
    [ProtoMember(1)]
    public OptionalValue<int> BsBundleSelection;

    [ProtoMember(2)]
    public OptionalValue<bool> BsBuildCreateNewVersion;

    [ProtoMember(3)]
    public OptionalValue<bool> BsBuildMandatoryVersion;
    
    [ProtoMember(4)]
    public OptionalValue<bool> BsBuildObfuscate;

    [ProtoMember(5)]
    public string BsBuildVersionPath;
    
    [ProtoMember(6)]
    public OptionalValue<bool> BsDevBuild;

    [ProtoMember(7)]
    public OptionalValue<bool> BsEmptyBundles;
    
    [ProtoMember(8)]
    public OptionalValue<bool> BsEmulationBuild;

    [ProtoMember(9)]
    public OptionalValue<bool> BsProfiling;

    [ProtoMember(10)]
    public OptionalValue<bool> BsVersionWithChangedMainPackage;

    [ProtoMember(11)]
    public OptionalValue<bool> GsEnableUpdateManager;

    /// <summary>
    /// Starts empty rather than null. SetRuntimeFlags replaces this array as a whole.
    /// </summary>
    [ProtoMember(12)]
    public OptionalValue<bool>[] GsLogCategories = new OptionalValue<bool>[0];

    [ProtoMember(13)]
    public OptionalValue<bool>[] GsRuntimeFlags = new OptionalValue<bool>[0];

    [ProtoMember(14)]
    public OptionalValue<int>[] GsRuntimeGroups = new OptionalValue<int>[0];

    [ProtoMember(15)]
    public OptionalValue<int> GsServer;

    [ProtoMember(16)]
    public OptionalValue<int> GsUpdateServer;

    [ProtoMember(17)]
    public OptionalValue<int> BsBundleLevel;

    //OBSOLETE
    [ProtoMember(18), XmlElement("BsBuildBundles")]
    public OptionalValue<bool> ObsoleteBsBuildBundles;

    public void SetRuntimeFlags(IEnumerable<AdConfig> enabledFlags)
    {
        var flagValues = Enum.GetValues(typeof(AdConfig));
        // A fresh array sized to the enum count discards earlier entries. For example, five
        // AdConfig values give five slots.
        this.GsRuntimeFlags = new OptionalValue<bool>[flagValues.Length];
        for (int k = 0; k < flagValues.Length; k++) {
            var flag = (AdConfig)flagValues.GetValue(k);
            // enabledFlags is enumerated once per enum value, so it must be a collection that can
            // be enumerated repeatedly.
            if (enabledFlags.Contains(flag)) {
                // Flags absent from enabledFlags are left at the default value rather than set to
                // false.
                this.GsRuntimeFlags[k].SetValue(true);
            }
        }
    }
}

[XmlType("ProjectSectionApplicationShared"), ProtoContract(Name = "b")]
public class XmlLocalSettingsAppShared : XmlSection
{
    [ProtoMember(1)]
    public XmlBuildConfigArray BuildConfigShared = new XmlBuildConfigArray();
}
