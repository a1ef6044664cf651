/*
 * When LoadingStatus is not already active, this pushes LoadingStatus, deletes unused asset
 * bundles, forces a garbage collection and then invokes LoadCompleted. When LoadingStatus is
 * active, it does nothing.
 */
using App.Flow;
using AssetStreaming;
using LightmapTransfer;
using System;

#pragma warning disable 108, 114

namespace App.Registration
{
	public class LoadingState : ServiceLocator
	{
		public LoadingState()
		{
		}

		public virtual void WaitUntilReady()
		{
			if (!Get<LoadingStatus>().IsActive())
			{
				this.PushState<LoadingStatus>();
				AssetBundleManager.DeleteUnusedAssets();
				GC.Collect();
				this.LoadCompleted();
			}
		}

		public Action LoadCompleted;
	}
}
