/*
 * Holds per-machine application and build settings that protobuf-net and XmlSerializer store, with
 * Bs fields for build options and Gs fields for runtime options. In the editor the constructor
 * swaps in different defaults. ApplyBuildConfig overwrites every field except
 * ObsoleteBsBuildBundles by merging a user config and a shared config through the CoalesceOrOlder
 * overloads. In that merge the shared value wins whenever it is set, then the user value, then a
 * false, zero or null default. SetRuntimeFlags rewrites GsRuntimeFlags as one bool per AdConfig
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using App.Globals;
using Configuration;
using LightmapTransfer;
using ProtoBuf;
using UnityEngine;

[ProtoContract, XmlType("ApplicationSettings")]
public class XmlLocalSettingsApp
{
    [ProtoMember(1, IsRequired = true)]
    public int BsBundleSelection;

    [ProtoMember(2)]
    public bool BsBuildCreateNewVersion;

    /// <summary>
    /// IsRequired makes protobuf-net write this value even when it is false, so reading it back
    /// does not leave the initializer's true in place; the other required members keep explicit
    /// zero and false values the same way against the editor constructor.
    /// </summary>
    [ProtoMember(3, IsRequired = true)]
    public bool BsBuildMandatoryVersion = true;

    [ProtoMember(4)]
    public bool BsBuildObfuscate;

    [ProtoMember(5)]
    public string BsBuildVersionPath;

    [ProtoMember(6)]
    public bool BsDevBuild;

    [ProtoMember(7)]
    public bool BsEmptyBundles;

    [ProtoMember(8)]
    public bool BsEmulationBuild;

    [ProtoMember(9)]
    public bool BsProfiling;

    [ProtoMember(10, IsRequired = true)]
    public bool BsVersionWithChangedMainPackage = true;

    [ProtoMember(11, IsRequired = true)]
    public bool GsEnableUpdateManager = true;

    /// <summary>
    /// Starts empty rather than null, but ApplyBuildConfig sets it to null when neither config has
    /// log categories.
    /// </summary>
    [ProtoMember(12)]
    public bool[] GsLogCategories = new bool[0];

    [ProtoMember(13)]
    public bool[] GsRuntimeFlags;

    [ProtoMember(14)]
    public int[] GsRuntimeGroups;

    [ProtoMember(15, IsRequired = true)]
    public int GsServer;

    [ProtoMember(16, IsRequired = true)]
    public int GsUpdateServer;

    [ProtoMember(17)]
    public int[] RuntimeFlagsGroup;

    [ProtoMember(18, IsRequired = true)]
    public int BsBundleLevel;

    //OBSOLETE
    [ProtoMember(19), XmlElement("BsBuildBundles")]
    public bool ObsoleteBsBuildBundles;

    /// <summary>
    /// In the editor, the update manager is off, GsServer becomes 1, GsUpdateServer 0 and the
    /// bundle level cap 99, replacing the field initializers; outside the editor those initializers
    /// stand.
    /// </summary>
    public XmlLocalSettingsApp()
    {
        if (Application.isEditor) {
            this.GsEnableUpdateManager = false;
            this.GsUpdateServer = 0;
            this.GsServer = 1;
            this.BsBundleLevel = 99;
        }
    }

    /// <summary>
    /// Both configs must be non-null; runtimeFlagsGroup is stored as given, without any merging.
    /// </summary>
    public void ApplyBuildConfig(XmlBuildConfigSettings settingsUser,
        XmlBuildConfigSettings settingsShared,
        int[] runtimeFlagsGroup)
    {
        this.RuntimeFlagsGroup = runtimeFlagsGroup;

        // settingsShared is always passed as the older value, so a shared setting overrides the
        // user's, and the user value applies only where the shared one is unset.
        this.BsBundleSelection = this.CoalesceOrOlder(settingsUser.BsBundleSelection, settingsShared.BsBundleSelection);
        this.BsBuildCreateNewVersion = this.CoalesceOrOlder(settingsUser.BsBuildCreateNewVersion, settingsShared.BsBuildCreateNewVersion);
        this.BsBuildMandatoryVersion = this.CoalesceOrOlder(settingsUser.BsBuildMandatoryVersion, settingsShared.BsBuildMandatoryVersion);
        this.BsBuildObfuscate = this.CoalesceOrOlder(settingsUser.BsBuildObfuscate, settingsShared.BsBuildObfuscate);
        this.BsEmulationBuild = this.CoalesceOrOlder(settingsUser.BsEmulationBuild, settingsShared.BsEmulationBuild);
        this.BsProfiling = this.CoalesceOrOlder(settingsUser.BsProfiling, settingsShared.BsProfiling);
        this.BsDevBuild = this.CoalesceOrOlder(settingsUser.BsDevBuild, settingsShared.BsDevBuild);
        this.BsVersionWithChangedMainPackage = this.CoalesceOrOlder(settingsUser.BsVersionWithChangedMainPackage, settingsShared.BsVersionWithChangedMainPackage);
        this.BsBuildVersionPath = this.CoalesceOrOlder(settingsUser.BsBuildVersionPath, settingsShared.BsBuildVersionPath);
        this.BsEmptyBundles = this.CoalesceOrOlder(settingsUser.BsEmptyBundles, settingsShared.BsEmptyBundles);
        this.BsBundleLevel = this.CoalesceOrOlder(settingsUser.BsBundleLevel, settingsShared.BsBundleLevel);

        this.GsEnableUpdateManager = this.CoalesceOrOlder(settingsUser.GsEnableUpdateManager, settingsShared.GsEnableUpdateManager);
        this.GsLogCategories = this.CoalesceOrOlder(settingsUser.GsLogCategories, settingsShared.GsLogCategories);
        this.GsRuntimeFlags = this.CoalesceOrOlder(settingsUser.GsRuntimeFlags, settingsShared.GsRuntimeFlags);
        this.GsRuntimeGroups = this.CoalesceOrOlder(settingsUser.GsRuntimeGroups, settingsShared.GsRuntimeGroups);
        this.GsServer = this.CoalesceOrOlder(settingsUser.GsServer, settingsShared.GsServer);
        this.GsUpdateServer = this.CoalesceOrOlder(settingsUser.GsUpdateServer, settingsShared.GsUpdateServer);
    }

    public void SetRuntimeFlags(
        IEnumerable<AdConfig> enabledFlags, bool disableAllOther = false)
    {
        // Enum.GetValues returns values sorted by their underlying numbers, so index k of
        // GsRuntimeFlags stands for the k-th AdConfig in that order.
        var flagValues = Enum.GetValues(typeof(AdConfig));
        // The array is rebuilt all false when asked, when it is missing, or when its length no
        // longer matches the enum, so flags laid out for a different enum size are not kept.
        if (disableAllOther || this.GsRuntimeFlags == null ||
            this.GsRuntimeFlags.Length != flagValues.Length)
        {
            this.GsRuntimeFlags = new bool[flagValues.Length];
        }
        for (int k = 0; k < flagValues.Length; k++) {
            var flag = (AdConfig)flagValues.GetValue(k);
            // Flags are only set here, never cleared, so without disableAllOther earlier true
            // entries remain; enabledFlags is searched once per enum value.
            if (enabledFlags.Contains(flag)) {
                this.GsRuntimeFlags[k] = true;
            }
        }
    }

    /// <summary>
    /// Unlike the value overloads there is no default: if both strings are null the result is null.
    /// </summary>
    private string CoalesceOrOlder(string newValue, string olderValue)
    {
        return olderValue != null ? olderValue : newValue;
    }

    private bool CoalesceOrOlder(OptionalValue<bool> newValue, OptionalValue<bool> olderValue)
    {
        return this.CoalesceOrOlder(newValue, olderValue, false);
    }

    private int CoalesceOrOlder(OptionalValue<int> newValue, OptionalValue<int> olderValue)
    {
        return this.CoalesceOrOlder(newValue, olderValue, 0);
    }

    private bool[] CoalesceOrOlder(OptionalValue<bool>[] newValues, OptionalValue<bool>[] olderValues)
    {
        return this.CoalesceOrOlder(newValues, olderValues, false);
    }

    private int[] CoalesceOrOlder(OptionalValue<int>[] newValues, OptionalValue<int>[] olderValues)
    {
        return this.CoalesceOrOlder(newValues, olderValues, 0);
    }

    private T[] CoalesceOrOlder<T>(OptionalValue<T>[] newValues, OptionalValue<T>[] olderValues,
        T defaultValue) where T : struct
    {
        // Returns null only when both arrays are null; a single empty array gives an empty result.
        if (newValues == null && olderValues == null) {
            return null;
        }
        // The result is as long as the longer input: a user length of 3 and a shared length of 2
        // give 3 entries, the first two merged pairwise and the third taken from the user array
        // alone.
        int maxLength;
        if (newValues != null && olderValues != null) {
            maxLength = newValues.Length > olderValues.Length
                ? newValues.Length : olderValues.Length;
        }
        else if (newValues != null) {
            maxLength = newValues.Length;
        }
        else {
            maxLength = olderValues.Length;
        }

        var returnValues = new T[maxLength];
        for (int k = 0; k < maxLength; k++) {
            if (newValues != null && olderValues != null && k < newValues.Length &&
                k < olderValues.Length) {
                returnValues[k] = this
                    .CoalesceOrOlder(newValues[k], olderValues[k], defaultValue);
            }
            else if (newValues != null && k < newValues.Length) {
                returnValues[k] = this
                    .CoalesceOrOlder(newValues[k], OptionalValue<T>.Empty(), defaultValue);
            }
            else {
                // Reaching this branch means newValues is null or k lies past its end, so the
                // entry can only come from olderValues.
                Global.Assert(olderValues != null);
                returnValues[k] = this
                    .CoalesceOrOlder(OptionalValue<T>.Empty(), olderValues[k],
                    defaultValue);
            }
        }
        return returnValues;
    }

    /// <summary>
    /// A value set in neither input falls to defaultValue, so gaps in the arrays become false or 0.
    /// </summary>
    private T CoalesceOrOlder<T>(OptionalValue<T> newValue, OptionalValue<T> olderValue, T defaultValue)
        where T : struct
    {
        if (olderValue.HasValue()) {
            return olderValue.GetValue();
        }
        if (newValue.HasValue()) {
            return newValue.GetValue();
        }
        return defaultValue;
    }

    /// <summary>
    /// Same precedence as the OptionalValue form, applied to nullable inputs.
    /// </summary>
    private T CoalesceOrOlder<T>(Nullable<T> newValue, Nullable<T> olderValue, T defaultValue)
        where T : struct
    {
        if (olderValue != null) {
            return (T)olderValue;
        }
        if (newValue != null) {
            return (T)newValue;
        }
        return defaultValue;
    }
}
