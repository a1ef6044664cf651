/*
 * Waits until every sync URL from AppConfig answers, with a 30-second limit set by TimedCheck.
 * Requests start on the first Check after AppConfig is inited. A single error sets timeFinish, and
 * checkFaild becomes true once all requests have finished.
 */
using System.Collections.Generic;
using System.Linq;
using AssetStreaming;
using LightmapTransfer;
using UnityEngine;

namespace HasOffers
{
    public class ServerAvailabilityCheck : TimedCheck
    {
		private List<WWW> urls;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ServerAvailabilityCheck()
			: base(null, 30f, "check server availability")
		{
		}

		protected override void Check(out bool checkFaild, out bool timeFinish, StepState request)
		{
			timeFinish = false;

			if (urls == null)
			{
				AppConfig pool = ServiceLocator.Get<AppConfig>();
				if(!pool.IsInited)
				{
					checkFaild = false;
					return;
				}

				// Created only once; later calls poll these same WWW objects.
				urls = pool.SyncUrls().Select(x => new WWW(x)).ToList();
			}

			if (urls.Any(x => x.error != null))
			{
				timeFinish = true;
				checkFaild = false;
                return;
            }
            
			if (urls.All(x => x.isDone)) 
                checkFaild = true;
            else
                checkFaild = false;
        }
    }    
}
