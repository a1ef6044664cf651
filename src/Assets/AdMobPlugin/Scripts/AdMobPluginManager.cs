/*
 * Wraps a native ad plugin. Calls pass a method name and string arguments to the base Invoke, but
 * only after Init marks the manager loaded; Shutdown clears that flag, so later calls are dropped.
 * Visibility is reference-counted, and the native side hears only when the count crosses zero.
 */
using System;
using UnityEngine;

public class AdMobPluginManager : PluginManager
{
	public enum BannerState
	{
		Visible,
		Hidden
	}

	public enum HorizontalAlignment
	{
		Left,
		Right,
		Center
	}

	/// <summary>
	/// Count of outstanding show requests, never below zero.
	/// </summary>
	private int visibleRequests = 0;

	private bool loaded;

	public int ScreenHeight = 0;

	public AdMobPluginManager()
	{
	}

	[System.Runtime.CompilerServices.SpecialName]
	public bool IsLoaded()
	{
		return loaded;
	}

	[System.Runtime.CompilerServices.SpecialName]
	protected override string GetJavaObjectName()
	{
		return "AdMobPlugin";
	}

	protected void Callback(string message)
	{
		if (!string.IsNullOrEmpty(message))
		{
			ReturnValues = message.Split(';');
		}
		// An empty message keeps the previous ReturnValues. "height;50" sets ScreenHeight to 50;
		// an unparsable value sets it to 0.
		if (ReturnValues.Length > 1)
		{
			if (ReturnValues[0] == "height")
			{
				int.TryParse(ReturnValues[1], out ScreenHeight);
			}
		}
		else
		{
			global::App.Globals.Global.LogMessage("empty callback", null);
		}
	}

	public void Shutdown()
	{
		// Runs before loaded is cleared, or the guard would drop it.
		DestroyAd();
		loaded = false;
		visibleRequests = 0;
	}

	public void DestroyAd()
	{
		InvokeIfLoaded("DestroyAd");
	}

	public void Init(string publisherId, bool testMode)
	{
		// Set before invoking so the loaded guard lets Init through.
		loaded = true;
		visibleRequests = 0;
		InvokeIfLoaded("Init", new string[2]
		{
			publisherId,
			(!testMode) ? "false" : "true"
		});
	}

	public bool IsShowing()
	{
		return visibleRequests > 0;
	}

	public void RequestNewAd()
	{
		InvokeIfLoaded("RequestNewAd");
	}

	public void SetPosition(BannerState state, HorizontalAlignment alignment)
	{
		string text = ((state == BannerState.Visible) ? "true" : "false");
		// An unknown alignment logs an error and falls back to "right".
		string text2 = "right";
		switch (alignment)
		{
		case HorizontalAlignment.Left:
			text2 = "left";
			break;
		case HorizontalAlignment.Right:
			text2 = "right";
			break;
		case HorizontalAlignment.Center:
			text2 = "center";
			break;
		default:
			global::App.Globals.Global.LogErrorMessage("AdMobPluginManager.SetPosition: Error: alignmentH is wrong: " + alignment, null);
			break;
		}
		InvokeIfLoaded("SetPosition", text, text2);
	}

	public void SetVisible(bool visible)
	{
		int previous = visibleRequests;
		if (visible)
		{
			visibleRequests++;
		}
		else
		{
			visibleRequests--;
		}
		visibleRequests = Mathf.Max(0, visibleRequests);
		// Two shows then one hide: 2→1, no call; the next hide, 1→0, sends "false"; extra hides
		// send nothing.
		if ((previous == 0 && visibleRequests > 0) || (visibleRequests == 0 && previous > 0))
		{
			InvokeIfLoaded("SetVisible", (!visible) ? "false" : "true");
		}
	}

	private void InvokeIfLoaded(string method, params string[] args)
	{
		if (IsLoaded())
		{
			base.Invoke(method, args);
		}
	}
}
