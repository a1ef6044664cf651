// Stand-in of the Java FlurryPlugin: no Flurry analytics; it records the session and the events it is sent.
using System.Collections.Generic;

namespace AndroidPlugins
{
	public class FlurryPlugin : JavaPlugin
	{
		public class TrackedEvent
		{
			public string Name;
			public Dictionary<string, string> Parameters;
			public bool Timed;
			public bool Ended;
		}

		public readonly List<TrackedEvent> Events = new List<TrackedEvent>();

		/// <summary>Errors reported: "id: message (exception class)".</summary>
		public readonly List<string> Errors = new List<string>();

		public FlurryPlugin() : base("FlurryPluginManager") { }

		public string ApiKey { get; private set; }
		public int PageViews { get; private set; }
		public string Age { get; private set; }
		public string Gender { get; private set; }
		public string UserId { get; private set; }

		public void onStartSession(string apiKey)
		{
			Record("onStartSession", apiKey);
			ApiKey = apiKey;
		}

		public void logEvent(string eventName, string parameters)
		{
			Record("logEvent", eventName, parameters);
			Events.Add(new TrackedEvent { Name = eventName, Parameters = ParseParameters(parameters) });
		}

		public void logTimedEvent(string eventName, string parameters)
		{
			Record("logTimedEvent", eventName, parameters);
			Events.Add(new TrackedEvent { Name = eventName, Parameters = ParseParameters(parameters), Timed = true });
		}

		public void endTimedEvent(string eventName)
		{
			Record("endTimedEvent", eventName);
			TrackedEvent timed = Events.FindLast(e => e.Timed && !e.Ended && e.Name == eventName);
			if (timed != null)
			{
				timed.Ended = true;
			}
		}

		public void onError(string errorId, string message, string exceptionClass)
		{
			Record("onError", errorId, message, exceptionClass);
			Errors.Add(errorId + ": " + message + " (" + exceptionClass + ")");
		}

		public void onPageView()
		{
			Record("onPageView");
			PageViews++;
		}

		public void setAge(string age)
		{
			Record("setAge", age);
			Age = age;
		}

		public void setGender(string gender)
		{
			Record("setGender", gender);
			Gender = gender;
		}

		public void setUserId(string userId)
		{
			Record("setUserId", userId);
			UserId = userId;
		}

		/// <summary>The game sends the parameters as "key,value,key,value".</summary>
		private static Dictionary<string, string> ParseParameters(string parameters)
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			if (string.IsNullOrEmpty(parameters))
			{
				return result;
			}
			string[] parts = parameters.Split(',');
			for (int i = 0; i + 1 < parts.Length; i += 2)
			{
				result[parts[i]] = parts[i + 1];
			}
			return result;
		}
	}
}
