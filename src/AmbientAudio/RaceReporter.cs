namespace AmbientAudio
{
	using App.Globals;
	using LightmapTransfer;

	/// <summary>
	/// The state that runs while a race is on: it ends the race, either finished or disqualified (crash, missed flag, or
	/// the time limit of a duel running out).
	/// </summary>
	public class RaceReporter : ServiceLocator
	{
		/// <summary>
		/// The race reacts to the player (false while a finished duel's replay runs).
		/// </summary>
		public bool IsEnabled = true;

		/// <summary>
		/// The race was restarted rather than started from the menu.
		/// </summary>
		public bool IsRestart;

		private float timeLimit;

		private bool raceOver;

		/// <summary>
		/// Sets the time (Global.ElapsedTime) at which the race is over as a timeout; 0 for none.
		/// </summary>
		public void SetTimeLimit(float endTime)
		{
			timeLimit = endTime;
		}

		/// <summary>
		/// Ends the race as disqualified, showing the reason.
		/// </summary>
		public void Disqualify(DisqualifiedScreen.DisqualifiedReason reason)
		{
			if (raceOver)
			{
				return;
			}
			raceOver = true;
			Global.LogMessage("race disqualified: " + reason, null);
			DisqualifiedScreen screen = Get<DisqualifiedScreen>();
			screen.Reason = reason;
			PushState<DisqualifiedScreen>();
		}

		/// <summary>
		/// Ends the race as finished.
		/// </summary>
		public void FinishRace()
		{
			if (raceOver)
			{
				return;
			}
			raceOver = true;
			OnRaceCompleted();
		}

		protected virtual void OnRaceCompleted()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();
			raceOver = false;
		}

		public override void OnExit()
		{
			base.OnExit();
			timeLimit = 0f;
			IsEnabled = true;
			IsRestart = false;
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			if (IsEnabled && timeLimit > 0f && Global.ElapsedTime > timeLimit)
			{
				Disqualify(DisqualifiedScreen.DisqualifiedReason.REASON_TIMEOUT);
			}
		}
	}
}
