// Stand-in of the Java PushMessagePlugin (cloud messaging and local notifications): records the registrations and the scheduled messages.
using System;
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

		private readonly string token = "standin-" + Guid.NewGuid().ToString("N");

		private int nextId = 1;

		public PushMessagePlugin() : base("PushMessageAndroidManager") { }

		/// <summary>The registration token that register answers.</summary>
		public string Token { get { return token; } }

		public void register(string senderId)
		{
			Record("register", senderId);
			Registrations.Add(senderId);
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
