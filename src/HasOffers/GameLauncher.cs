using System;
using App.Globals;
using LightmapTransfer;
using UnityEngine;

namespace HasOffers
{
	/// <summary>
	/// Runs the game's UI autotest: the checks of the registered provider one after another, one step a frame, each
	/// until it passes, fails or runs out of its time. It runs only when the TestMode runtime flag is on. The report
	/// (StepState) collects the statistics the checks measure; at the end it is written to the log with the result,
	/// and a run in batch mode quits the application.
	/// </summary>
	public class GameLauncher : MonoBehaviour
	{
		private static GameLauncher instance;

		private TimedCheck[] checks;

		private StepState report;

		private Predicate<string> previousLogFilter;

		/// <summary>
		/// The report of the running or last autotest; null when none was started.
		/// </summary>
		public static StepState Report
		{
			get { return instance != null ? instance.report : null; }
		}

		/// <summary>
		/// Starts the autotest of the provider if the TestMode runtime flag is on; errors that the provider knows do
		/// not count as errors of the run.
		/// </summary>
		public static void Register(ScreenButtonProvider provider, ButtonContext context)
		{
			if (!Global.IsRuntimeFlagEnabled(AdConfig.TestMode))
			{
				return;
			}

			if (instance != null)
			{
				Destroy(instance.gameObject);
			}

			GameObject gameObject = new GameObject("GameLauncher");
			DontDestroyOnLoad(gameObject);
			instance = gameObject.AddComponent<GameLauncher>();
			instance.checks = provider.CreateButtons(context);
			instance.report = new StepState();
			instance.previousLogFilter = Global.logFilter;
			Global.logFilter = provider.IsKnownError;
			Global.LogMessage("Autotest started with " + instance.checks.Length + " checks", null);
		}

		public void Update()
		{
			if (report == null || report.IsFinished)
			{
				return;
			}

			if (report.Step >= checks.Length)
			{
				Finish();
				return;
			}

			TimedCheck check = checks[report.Step];
			bool passed;
			bool failed;
			check.Run(out passed, out failed, report);
			if (failed)
			{
				report.FailedCheck = check;
				Finish();
			}
			else if (passed)
			{
				Global.LogMessage("Autotest step " + (report.Step + 1) + "/" + checks.Length + " passed: " + check + Describe(check), null);
				report.Step++;
				if (report.Step >= checks.Length)
				{
					Finish();
				}
			}
		}

		private void Finish()
		{
			report.IsFinished = true;
			Global.logFilter = previousLogFilter;
			foreach (string line in report.Lines)
			{
				Global.LogMessage(line, null);
			}

			if (report.FailedCheck != null)
			{
				Global.LogErrorMessage("Autotest failed at step " + (report.Step + 1) + "/" + checks.Length + ": " + report.FailedCheck + Describe(report.FailedCheck), null);
			}
			else
			{
				Global.LogMessage("Autotest passed all " + checks.Length + " checks", null);
			}

			if (Global.IsBatchMode)
			{
				Global.Quit();
			}
		}

		private static string Describe(TimedCheck check)
		{
			return string.IsNullOrEmpty(check.Description) ? string.Empty : " (" + check.Description.Trim() + ")";
		}
	}
}
