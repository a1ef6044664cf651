using System;
using System.Collections.Generic;
using App.Globals;

namespace AppControl
{
	/// <summary>
	/// Calls actions after a delay; the owner drives it by calling Update once a frame.
	/// </summary>
	public class CoroutineRepeater
	{
		private class PendingCall
		{
			public Action Action;
			public double DueTime;
		}

		private readonly List<PendingCall> pending = new List<PendingCall>();

		/// <summary>
		/// Calls the action once, the given number of seconds from now.
		/// </summary>
		public void DelayedCall(Action action, double seconds)
		{
			pending.Add(new PendingCall { Action = action, DueTime = Global.ElapsedTime + seconds });
		}

		/// <summary>
		/// Drops every call that is still pending.
		/// </summary>
		public void Reset()
		{
			pending.Clear();
		}

		/// <summary>
		/// Runs the calls whose time has come.
		/// </summary>
		public void Update()
		{
			double now = Global.ElapsedTime;
			List<PendingCall> due = pending.FindAll(c => c.DueTime <= now);
			foreach (PendingCall call in due)
			{
				if (pending.Remove(call))
				{
					call.Action();
				}
			}
		}
	}
}
