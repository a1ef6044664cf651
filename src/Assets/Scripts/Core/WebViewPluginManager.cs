using App.Globals;
using UnityEngine;

/// <summary>
/// Plugin manager for the web view plugin.
/// </summary>
public class WebViewPluginManager : PluginManager
{
	protected override string GetJavaObjectName()
	{
		return "WebViewPlugin";
	}

	/// <summary>
	/// Forgets the login that the web view's pages hold.
	/// </summary>
	public void ResetAuthToken()
	{
		Invoke("ResetAuthToken");
	}

	protected override string InvokeWithOutput(string methodName, out string resultMessage, params string[] args)
	{
		switch (methodName)
		{
			case "Open":
				Application.OpenURL(args[0]);
				resultMessage = "close";
				return null;
		}

		Global.LogCategoryMessage(LogCat.PLUGINS, "WebViewPluginManager.ForgeCall(" + methodName + ")", null);
		return base.InvokeWithOutput(methodName, out resultMessage, new string[0]);
	}
}
