// Stand-in of the Java HasOffersPlugin: no HasOffers tracking; it records the session and the actions it is sent.
using System.Collections.Generic;

namespace AndroidPlugins
{
	public class HasOffersPlugin : JavaPlugin
	{
		public readonly List<string> Actions = new List<string>();

		public HasOffersPlugin() : base("HasOffersPluginManager") { }

		public bool DebugMode { get; private set; }
		public string Url { get; private set; }
		public string Key { get; private set; }

		public void EnableDebugMode()
		{
			Record("EnableDebugMode");
			DebugMode = true;
		}

		public void StartSession(string url, string key)
		{
			Record("StartSession", url, key);
			Url = url;
			Key = key;
		}

		public void TrackAction(string action)
		{
			Record("TrackAction", action);
			Actions.Add(action);
		}
	}
}
