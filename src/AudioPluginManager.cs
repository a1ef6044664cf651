/*
 * Bridges a native audio plugin to the game: Callback splits a semicolon-separated message and,
 * for a "sound" message whose second field is "muted" or "unmuted", sets the mute state of the
 * audio service from the service locator.
 */
using System;
using UnityEngine;

public class AudioPluginManager : PluginManager
{
	public AudioPluginManager()
	{
	}

	[System.Runtime.CompilerServices.SpecialName]
	protected override string GetJavaObjectName()
	{
		return "AudioPlugin";
	}

	protected void Callback(string message)
	{
		if (!string.IsNullOrEmpty(message))
		{
			ReturnValues = message.Split(';');
		}
		if (ReturnValues.Length > 0)
		{
			switch (ReturnValues[0])
			{
			case "sound":
				if (LightmapTransfer.ServiceLocator.Get<LightmapTransfer.AudioService>() != null)
				{
					if (ReturnValues[1].Equals("muted"))
					{
						LightmapTransfer.ServiceLocator.Get<LightmapTransfer.AudioService>().SetMuted(true);
					}
					else if (ReturnValues[1].Equals("unmuted"))
					{
						LightmapTransfer.ServiceLocator.Get<LightmapTransfer.AudioService>().SetMuted(false);
					}
				}
				break;
			}
		}
		else
		{
			global::App.Globals.Global.LogMessage("empty callback", null);
		}
	}

	public bool Initialize(int parameter)
	{
		// Sends "Init" with the parameter as its only string argument; the method returns false
		// whatever the call does.
		Invoke("Init", new string[] { parameter.ToString() });
		return false;
	}
}
