using System.Collections.Generic;
using System.Text;

namespace App.Globals
{
	/// <summary>
	/// The messages of the log as the in-game console shows them, the latest ones kept.
	/// </summary>
	public static class ConsoleLog
	{
		private const int MaxMessages = 500;

		private static readonly List<string> messages = new List<string>();

		/// <summary>
		/// Counts every message added since the last Clear, so that a viewer sees a change.
		/// </summary>
		public static int MessageCount { get; private set; }

		public static void AddMessage(string text)
		{
			Add(text);
		}

		public static void AddWarning(string text)
		{
			Add("Warning: " + text);
		}

		public static void AddError(string text)
		{
			Add("Error: " + text);
		}

		public static void Clear()
		{
			messages.Clear();
			MessageCount = 0;
		}

		/// <summary>
		/// The messages one a line; collapsed, a run of equal messages shows once with its count.
		/// </summary>
		public static string GetText(bool collapsed)
		{
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < messages.Count; i++)
			{
				int repeats = 1;
				while (collapsed && i + 1 < messages.Count && messages[i + 1] == messages[i])
				{
					repeats++;
					i++;
				}
				builder.Append(messages[i]);
				if (repeats > 1)
				{
					builder.Append(" (x").Append(repeats).Append(')');
				}
				builder.Append('\n');
			}
			return builder.ToString();
		}

		private static void Add(string text)
		{
			lock (messages)
			{
				messages.Add(text);
				if (messages.Count > MaxMessages)
				{
					messages.RemoveAt(0);
				}
				MessageCount++;
			}
		}
	}
}
