/*
 * Forwards analytics tracking calls to the native Flurry plugin object and logs each one under the
 * TRACKING category first. Initialize registers the instance as the ServiceLocator tracking
 * listener and closes the logToFlurry gate. StartSession opens the gate, so event, error,
 * page-view and user-property calls made before it are dropped with no native call and no log
 * line. Event parameters are flattened into one comma-separated string before they are passed to
 * the native call.
 */
using System.Collections.Generic;
using System.IO;
using App.Globals;
using Configuration;
using LightmapTransfer;

/// <summary>
/// This class handles the communication to the native FlurryPlugin.
/// </summary>
public class FlurryPluginManager : PluginManager, ITrackingListener
{
	/// <summary>
	/// Every tracking method checks this gate. It is false from Initialize until StartSession, and
	/// only another Initialize sets it back to false.
	/// </summary>
	bool logToFlurry;

	public void OnLifecycleMessage(GameMessage message)
	{
	}

	public void OnSessionMessage(GameMessage message)
	{
	}

	public void EndTimedEvent(string eventName)
	{
		if (logToFlurry == true)
		{
			Global.LogCategoryMessage(LogCat.TRACKING, "FlurryPluginManager.EndTimedEvent(" + eventName + ")", null);
			Invoke("endTimedEvent", eventName);
		}
	}

	public void LogEvent(
		string eventName,
		Dictionary<string, string> parameters = null)
	{
		if (logToFlurry == true)
		{
			string parametersAsString = CreateParametersAsString(parameters);
			Global.LogCategoryMessage(LogCat.TRACKING, "FlurryPluginManager.LogEvent(" + eventName + "," + parametersAsString + ")", null);
			Invoke("logEvent", eventName, parametersAsString);
		}
	}

	public void LogTimedEvent(
		string eventName,
		Dictionary<string, string> parameters = null)
	{
		if (logToFlurry == true)
		{
			string parametersAsString = CreateParametersAsString(parameters);
			Global.LogCategoryMessage(LogCat.TRACKING, "FlurryPluginManager.LogTimedEvent(" + eventName + "," + parametersAsString + ")", null);
			Invoke("logTimedEvent", eventName, parametersAsString);
		}
	}

	protected override string GetJavaObjectName()
	{
		return "FlurryPlugin";
	}

	public override void Initialize()
	{
		logToFlurry = false;
		
		// An existing listener is left in place and only an error is logged, so a second tracking
		// manager does not replace the first.
		if (ServiceLocator.TrackingListener != null)
		{
			Global.LogErrorCategory(LogCat.TRACKING, "FlurryPluginManager: ControlNode.TrackingListener already set", null);
		}
		else
		{
			ServiceLocator.TrackingListener = this;
		}
	}

	public void ReportError(string errorId, string message, string exceptionClass)
	{
		if (logToFlurry == true)
		{
			Global.LogCategoryMessage(LogCat.TRACKING, "FlurryPluginManager.OnError(" + errorId + ", " + message + ", " + exceptionClass + ")", null);
			Invoke("onError", errorId, message, exceptionClass);
		}
	}

	public void LogPageView()
	{
		if (logToFlurry == true)
		{
			Global.LogCategoryMessage(LogCat.TRACKING, "FlurryPluginManager.onPageView()", null);
			Invoke("onPageView");
		}
	}

	public void StartSession(string apiKey)
	{
		// The gate opens unconditionally here, before the native session call is made.
		logToFlurry = true;
		Global.LogCategoryMessage(LogCat.TRACKING, "FlurryPluginManager.OnStartSession(" + apiKey + ")", null);
		Invoke("onStartSession", apiKey);
	}

	public void SetAge(int age)
	{
		if (logToFlurry == true)
		{
			Global.LogCategoryMessage(LogCat.TRACKING, "FlurryPluginManager.SetAge(" + age + ")", null);
			// The age goes to the native side as its decimal string, so 25 becomes "25".
			Invoke("setAge", age.ToString());
		}
	}

	public void SetGender(string gender)
	{
		if (logToFlurry == true)
		{
			Global.LogCategoryMessage(LogCat.TRACKING, "FlurryPluginManager.SetGender(" + gender + ")", null);
			Invoke("setGender", gender);
		}
	}

	public void SetUserId(string userId)
	{
		if (logToFlurry == true)
		{
			Global.LogCategoryMessage(LogCat.TRACKING, "FlurryPluginManager.SetUserId(" + userId + ")", null);
			Invoke("setUserId", userId);
		}
	}

	/// <summary>
	/// Flattens the dictionary in key,value,key,value order, and a null dictionary gives an empty
	/// string. For example, {a:1, b:2} gives "a,1" for the first pair, then a separating comma and
	/// "b,2", ending as "a,1,b,2".
	/// </summary>
	private string CreateParametersAsString(Dictionary<string, string> dictionary)
	{
		if (dictionary == null)
		{
			return string.Empty;
		}
		using (TextWriter textWriter = new StringWriter())
		{
			// True only while no pair has been written, which keeps a leading comma off. Every
			// later pair gets a separating comma first.
			bool notFirstIteration = true;
			foreach (var pair in dictionary)
			{
				if (!notFirstIteration)
				{
					textWriter.Write(",");
				}
				textWriter.Write(pair.Key);
				textWriter.Write(",");
				textWriter.Write(pair.Value);
				notFirstIteration = false;
			}
			return textWriter.ToString();
		}
	}

}
