/*
 * Connects logging to the native NativeToolsPlugin and answers memory queries. Initialize sets
 * Global.logDetails to the memory-total query only when the LogDebug runtime flag is on, and tells
 * the native side whether plugin logging is enabled. The static helpers reach the instance through
 * a cached ServiceLocator lookup.
 */
using App.Globals;
using LightmapTransfer;
using UnityEngine;

/// <summary>
/// This class handles the communication to the native NativeToolsPlugin.
/// </summary>
public class NativeToolsPluginManager : PluginManager
{
	private static NativeToolsPluginManager instance;

	protected override string GetJavaObjectName()
	{
		return "NativeToolsPlugin";
	}

	public override void Initialize()
	{
		if (Global.IsRuntimeFlagEnabled(AdConfig.LogDebug))
		{
			Global.logDetails = GetTotalMemoryConsumption;
		}
		else
		{
			Global.logDetails = null;
		}

		Invoke("EnableLog", !Global.IsCategoryEnabled(LogCat.PLUGINS) ? "0" : "1");
	}

	public static NativeToolsPluginManager HasReturnValues()
	{
		// The lookup runs once, and later calls reuse the cached instance.
		return instance ?? (instance = ServiceLocator.Get<NativeToolsPluginManager>());
	}

	public static string LogReturnValues()
	{
		return HasReturnValues().sendMemoryRequest("GetMemoryInfo");
	}

	public static string GetTotalMemoryConsumption()
	{
		return HasReturnValues().sendMemoryRequest("GetTotalMemoryConsumption");
	}

	private string sendMemoryRequest(string request)
	{
		switch (Application.platform)
		{
		case RuntimePlatform.OSXEditor:
		case RuntimePlatform.OSXPlayer:
		case RuntimePlatform.WindowsPlayer:
		case RuntimePlatform.OSXWebPlayer:
		case RuntimePlatform.WindowsWebPlayer:
		case RuntimePlatform.WindowsEditor:
		case RuntimePlatform.LinuxPlayer:
			// Desktop and editor platforms ignore the request name and return the used heap in
			// whole KiB, so 5,000,000 bytes gives "4882". Every other platform asks the native
			// plugin.
			return (UnityEngine.Profiler.usedHeapSize / 1024) + string.Empty;
		case RuntimePlatform.OSXDashboardPlayer:
		case RuntimePlatform.IPhonePlayer:
		case RuntimePlatform.XBOX360:
		case RuntimePlatform.Android:
		case RuntimePlatform.NaCl:
		default:
			return CallForResult(request);
		}
	}
}
