/*
 * Forwards attribution tracking to the native HasOffers plugin object. StartSession must run
 * before events are sent, and it sets the flag that ReportFirstDeposit checks.
 */
#region

using App.Globals;
using UnityEngine;

#endregion

namespace HasOffers
{
	public class HasOffersPluginManager : PluginManager
	{
		/// <summary>
		/// Whether we called start session already
		/// </summary>
		private bool ReportEvents;

		protected override string GetJavaObjectName()
		{
			return "HasOffersPlugin";
		}

		public override void Initialize()
		{
		}

		public void StartSession(string HasOffers_url, string HasOffers_key)
		{
			// Debug mode is switched on before the session starts, and only when tracking logs are
			// enabled.
			if (Global.IsCategoryEnabled(LogCat.TRACKING))
			{
				Invoke("EnableDebugMode");
			}

			Invoke("StartSession", HasOffers_url, HasOffers_key);

			ReportEvents = true;
		}

		public void ReportFirstDeposit()
		{
			if (PlayerPrefs.HasKey("HasOffers-FirstDeposit"))
			{
				return;
			}

			// The flag is stored before the session check, so a deposit seen before StartSession
			// is marked done and never sent later.
			PlayerPrefs.SetInt("HasOffers-FirstDeposit", 1);
			Global.LogInfo("first deposit");

			if (!ReportEvents)
			{
				Global.LogWarning("hasoffers session not started", null);
				return;
			}

			Invoke("TrackAction", "First Deposit");
		}
	}
}
