using System;
using System.IO;
using UnityEngine;

namespace App.Globals
{
	/// <summary>
	/// Appends the log lines to log.txt in the persistent data folder while enabled (runtime flag LogToFile).
	/// </summary>
	public static class LogWriter
	{
		public static bool Enabled;

		private static bool failed;

		public static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "log.txt"); }
		}

		public static void Write(string line)
		{
			if (!Enabled || failed)
			{
				return;
			}
			try
			{
				File.AppendAllText(FilePath, line + Environment.NewLine);
			}
			catch (IOException)
			{
				failed = true;
			}
			catch (UnauthorizedAccessException)
			{
				failed = true;
			}
		}
	}
}
