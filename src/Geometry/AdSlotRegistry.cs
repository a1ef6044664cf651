using System.Collections.Generic;
using System.Linq;
using App.Globals;
using LightmapTransfer;
using UnityEngine;

namespace Geometry
{
	/// <summary>
	/// Knows the ad slots of the loaded scene (in-game ads, "DIGA") and the ad statistics of the local profiles.
	/// Primary slots show a campaign (an AdGroup), secondary slots have none.
	/// </summary>
	public class AdSlotRegistry : ServiceLocator
	{
		private readonly List<AdSlotBase> primarySlots = new List<AdSlotBase>();
		private readonly List<AdSlotBase> secondarySlots = new List<AdSlotBase>();
		private ProfileStatsManager statistics;
		private bool ready;

		public List<AdSlotBase> PrimarySlots
		{
			get { return primarySlots; }
		}

		public List<AdSlotBase> SecondarySlots
		{
			get { return secondarySlots; }
		}

		/// <summary>
		/// All slots, primary first.
		/// </summary>
		public IEnumerable<AdSlotBase> Slots
		{
			get { return primarySlots.Concat(secondarySlots); }
		}

		/// <summary>
		/// The ad statistics of the local profiles.
		/// </summary>
		public ProfileStatsManager Statistics
		{
			get { return statistics ?? (statistics = new ProfileStatsManager()); }
		}

		/// <summary>
		/// True once the slots of a scene were collected; a collection that found none (a menu, or a level not yet
		/// loaded) leaves it false, so that an AdImage waits for the collection of its scene's slots.
		/// </summary>
		public bool IsReady()
		{
			return ready;
		}

		/// <summary>
		/// Collects the ad slots of the scene now loaded.
		/// </summary>
		public void CollectSlots()
		{
			primarySlots.Clear();
			secondarySlots.Clear();
			foreach (AdSlotBase slot in Object.FindObjectsOfType(typeof(AdSlotBase)).OfType<AdSlotBase>())
			{
				if (slot.AdGroup != null)
				{
					primarySlots.Add(slot);
				}
				else
				{
					secondarySlots.Add(slot);
				}
			}
			ready = primarySlots.Count + secondarySlots.Count > 0;
			Global.LogCategoryMessage(LogCat.DIGA, "AdSlotRegistry: " + primarySlots.Count + " primary and " + secondarySlots.Count + " secondary slots", null);
		}

		/// <summary>
		/// Drops what the slots gathered since their data was last fetched.
		/// </summary>
		public void FlushSlots()
		{
			foreach (AdSlotBase slot in Slots)
			{
				slot.FlushAd();
			}
		}

		/// <summary>
		/// The statistics were sent to the server: clears them.
		/// </summary>
		public void ClearStatistics()
		{
			Statistics.ClearAllProfiles();
			Statistics.SaveProfiles();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			foreach (AdSlotBase slot in Slots)
			{
				if (slot != null)
				{
					slot.ResetVisibleArea();
				}
			}
		}
	}
}
