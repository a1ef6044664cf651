// Stand-in of the Java PushMessagePlugin (cloud messaging and local notifications): records the registrations and the
// scheduled messages, and hands the game a message that the start program says has arrived.
using System.Collections.Generic;

namespace AndroidPlugins
{
	public class PushMessagePlugin : JavaPlugin
	{
		public class ScheduledMessage
		{
			public string Id;
			public string Title;
			public string Text;
			public string Ticker;
			public string Sound;
			public int Seconds;
		}

		/// <summary>The sender ids the game registered with.</summary>
		public readonly List<string> Registrations = new List<string>();

		public readonly List<ScheduledMessage> Schedules = new List<ScheduledMessage>();

		private string token;

		private int nextId = 1;

		public PushMessagePlugin() : base("PushMessageAndroidManager") { }

		/// <summary>The registration token that register answers.</summary>
		public string Token { get { return token; } }

		/// <summary>Like the cloud's, the token stays the same for one sender on one device.</summary>
		public void register(string senderId)
		{
			Record("register", senderId);
			Registrations.Add(senderId);
			token = "standin-" + senderId + "-" + UnityEngine.SystemInfo.deviceUniqueIdentifier.Substring(0, 16);
			Answer("register", token);
		}

		public void schedule(string title, string text, string ticker, string sound, string seconds)
		{
			Record("schedule", title, text, ticker, sound, seconds);
			int delay;
			int.TryParse(seconds, out delay);
			Schedules.Add(new ScheduledMessage { Id = (nextId++).ToString(), Title = title, Text = text, Ticker = ticker, Sound = sound, Seconds = delay });
			Answer("schedule");
		}

		/// <summary>A push message arrives from the cloud (the start program's `push` command): it is handed to the game.</summary>
		public void Receive(string title, string text)
		{
			Answer("receive", (nextId++).ToString(), title, text);
		}

		public void cancelSchedule(string id)
		{
			Record("cancelSchedule", id);
			Schedules.RemoveAll(s => s.Id == id);
		}

		public void cancelAllSchedules()
		{
			Record("cancelAllSchedules");
			Schedules.Clear();
		}
	}
}
