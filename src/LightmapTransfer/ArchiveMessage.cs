using System;
using System.Collections.Generic;
using App.Globals;
using Configuration;

namespace LightmapTransfer
{
	/// <summary>
	/// Synchronizes the local state with the servers: on each Synchronize the registered handlers queue their transfer
	/// states, which then run one after another as children of this state.
	/// </summary>
	public class ArchiveMessage : ServiceLocator
	{
		private event Action<ArchiveMessage> SyncHandlers;

		private List<ServiceLocator> pendingTransfers = new List<ServiceLocator>();

		private ServiceLocator runningTransfer;

		public void AddSyncHandler(Action<ArchiveMessage> handler)
		{
			SyncHandlers += handler;
		}

		public void RemoveSyncHandler(Action<ArchiveMessage> handler)
		{
			SyncHandlers -= handler;
		}

		/// <summary>
		/// Queues a transfer state (once) and starts it if none runs.
		/// </summary>
		public void EnqueueTransfer(ServiceLocator transfer)
		{
			if (transfer != runningTransfer && !pendingTransfers.Contains(transfer))
			{
				pendingTransfers.Add(transfer);
			}
			StartNextTransfer();
		}

		/// <summary>
		/// Lets every handler queue its transfers and starts them.
		/// </summary>
		public void Synchronize()
		{
			if (SyncHandlers != null)
			{
				SyncHandlers(this);
			}
			StartNextTransfer();
		}

		public override void HandleMessage(GameMessage child)
		{
			base.HandleMessage(child);
			if (child == runningTransfer)
			{
				runningTransfer = null;
				StartNextTransfer();
			}
		}

		private void StartNextTransfer()
		{
			if (runningTransfer != null || pendingTransfers.Count == 0)
			{
				return;
			}
			runningTransfer = pendingTransfers[0];
			pendingTransfers.RemoveAt(0);
			Global.LogCategoryMessage(LogCat.NETWORK, "ArchiveMessage: starting transfer " + runningTransfer.GetType().Name, null);
			AddChild(runningTransfer);
		}
	}
}
