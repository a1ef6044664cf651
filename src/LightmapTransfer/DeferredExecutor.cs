using System;
using System.Collections.Generic;

namespace LightmapTransfer
{
	/// <summary>
	/// Runs an action of a state at the state's next update instead of during the GUI event that asked for it; the
	/// action is dropped if the state has been closed by then.
	/// </summary>
	public static class DeferredExecutor
	{
		private static readonly List<KeyValuePair<ServiceLocator, Action>> pending = new List<KeyValuePair<ServiceLocator, Action>>();

		public static void Run(ServiceLocator owner, Action action)
		{
			pending.Add(new KeyValuePair<ServiceLocator, Action>(owner, action));
		}

		/// <summary>
		/// True while no deferred action waits.
		/// </summary>
		public static bool IsIdle()
		{
			pending.RemoveAll(entry => entry.Key == null);
			return pending.Count == 0;
		}

		/// <summary>
		/// Runs, in order, the actions deferred by the owner.
		/// </summary>
		public static void RunPending(ServiceLocator owner)
		{
			foreach (KeyValuePair<ServiceLocator, Action> entry in pending.ToArray())
			{
				if (entry.Key != owner || !pending.Remove(entry))
				{
					continue;
				}
				if (owner.IsActive())
				{
					entry.Value();
				}
			}
		}
	}
}
