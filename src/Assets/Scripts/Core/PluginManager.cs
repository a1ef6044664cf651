using System;
using App.Globals;
using Configuration;
using LightmapTransfer;
using UnityEngine;

/// <summary>
/// Base for managers that call methods of an Android Java plugin.
/// Results from the plugin arrive asynchronously as a message sent back to the Unity scene.
/// </summary>
public abstract class PluginManager : ServiceLocator
{
	#region contants from AndroidPlugin.jar can be extended - see one of the other plugin managers.

	private const string ANDROID_PLUGIN = "AndroidPlugin";

	#endregion

	/// <summary>
	/// This array receives string parameters that were sent from plugin to Unity.
	/// </summary>
	public string[] ReturnValues;

	/// <summary>
	/// This variable determines the moment when value from Android plugin should be returned for tests.
	/// </summary>
	private double _avalableTime;

	/// <summary>
	/// This field used in Editor to return value when it is ready.
	/// </summary>
	private string _result;

	/// <summary>
	/// Reference to java plugin AndroidPlugin
	/// </summary>
	protected AndroidJavaObject JavaPlugin;

	public override void OnUpdate()
	{
		if (_avalableTime > Global.ElapsedTime)
			// Ignoring answer from plugin to pass auto-tests.
			return;

		if (!string.IsNullOrEmpty(_result))
		{
			string result = _result;
			_result = null;
			Callback(result);
		}
		base.OnUpdate();
	}

	/// <summary>
	/// Execute special action for auto-tests.
	/// </summary>
	/// <param name="methodName"></param>
	/// <param name="args"></param>
	public virtual void Invoke(string methodName, params string[] args)
	{
		// Create delay for receive message to pass auto-tests.
		// Time is determined from game settings.
		// All points of interactions with plugin should set this variable to start timer in Update function
		// and ignore results from plugin until this time will expire.
		_avalableTime = Global.ElapsedTime + Global.SettingsDialog.GsSimulateNetworkDelay;

		ReturnValues = null;

		if (ApplicationPlatform.MOBILE != Global.CurrentPlatform)
		{
			InvokeWithOutput(methodName, out _result, args);
		}
		else
		{
			ForgeCallMobile(methodName, args);
		}
    }

	/// <summary>
	/// Call mothod from plugin in editor.
	/// </summary>
	/// <param name="methodName"></param>
	/// <param name="args"></param>
	/// <returns>
	/// Result from plugin that is not available in real time. It arrives later.
	/// </returns>
	public string CallForResult(string methodName, params string[] args)
	{
		ReturnValues = null;
		return Application.isEditor ? InvokeWithOutput(methodName, out _result) : ForgeCallPrevideo(methodName, args);
	}

	/// <summary>
	/// Handle message returned from plugin.
	/// </summary>
	/// <param name="message">Contains separated by symbol ";" parameters that filled with value returned by plugin.</param>
	protected virtual void Callback(string message)
	{
		if (!string.IsNullOrEmpty(message))
			ReturnValues = message.Split(';');
		
		if (IsActive())
			NextState();
	}
        
	/// <summary>
	/// Handle call in editor or in plugin-disabled mobile version.
	/// </summary>
	/// <param name="methodName">Plugin method name.</param>
	/// <param name="resultMessage">Message read from method result. It is returned from "empty" methods.</param>
	/// <param name="args">Passed to plugin parameters.</param>
	protected virtual string InvokeWithOutput(string methodName, out string resultMessage, params string[] args)
	{
		string result = null;
		resultMessage = null;
		return result;
	}

	#region Helpers
    
	/// <summary>
	/// Check if answer from plugin is ready to handle.
	/// </summary>
	/// <returns></returns>
	public bool HasReturnValues()
	{
		return ReturnValues != null && ReturnValues.Length > 0;
	}
        
	/// <summary>
	/// Read result to log file.
	/// </summary>
	public void LogReturnValues()
	{
		string result = string.Empty;
		foreach (string r in ReturnValues)
		{
			result += r + " ";
		}
		Global.LogCategory(LogCat.PLUGINS, ("return params: " + result));
	}
        
	private void ForgeCallMobile(string methodName, string[] args)
	{
		AndroidJavaObject pluginObject = GetPluginObject();
		if (null != pluginObject)
		{
			pluginObject.Call(methodName, args);
		}
	}
        
	private string ForgeCallPrevideo(string methodName, string[] args)
	{
		AndroidJavaObject pluginObject = GetPluginObject();
		return null == pluginObject ? string.Empty : pluginObject.Call<String>(methodName, args);
	}
	#endregion

	#region Mobile plugin helpers

	/// <summary>
	/// Return name of the static field of the java plugin class that holds the plugin object.
	/// </summary>
	/// <returns></returns>
	protected abstract string GetJavaObjectName();

	/// <summary>
	/// Return plugin object.
	/// </summary>
	/// <returns>
	/// Reference to plugin
	/// </returns>
	private AndroidJavaObject GetPluginObject()
	{
		if (null == JavaPlugin)
		{
			XmlLocalSettingsDialogApp localSettings = ProjectConfig.GetOrCreate<XmlLocalSettingsDialogApp>();
			XmlAppSectionPackages packages = AppConfig.GetSection<XmlAppSectionPackages>();
			XmlAppPackage package = packages.GetPackageTemplate(Global.BuildTarget, localSettings.BsSelectedPackage);
			if (null != package)
			{
				int thr = AndroidJNI.AttachCurrentThread();
				if (thr == 0)
				{
					string className = package.ProductIdentifier + "." + ANDROID_PLUGIN;
					if (AndroidJNI.FindClass(className).ToInt64() != 0)
					{
						using (AndroidJavaClass activityClass = new AndroidJavaClass(className))
						{
							if (null != activityClass)
							{
								JavaPlugin = activityClass.GetStatic<AndroidJavaObject>(GetJavaObjectName());
								if (null == JavaPlugin)
								{
									Global.LogErrorMessage("PluginManager: failed to get java object for class '" + GetJavaObjectName() + "'", null);
								}
							}
							else
							{
								Global.LogErrorMessage("PluginManager: failed to get java class '" + package.ProductIdentifier + ".AndroidPlugin'", null);
							}
						}
					}
					else
					{
						AndroidJNI.ExceptionClear();
						Global.LogErrorMessage("PluginManager: failed to find java class '" + package.ProductIdentifier + ".AndroidPlugin'", null);
					}
				}
				else
				{
					Global.LogErrorMessage("PluginManager: failed to attach to current thread.", null);
				}
			}
		}
		return JavaPlugin;
	}
	#endregion
}
