namespace Client.Network
{
	using HasOffers;
	using LightmapTransfer;
	using UnityEngine;

	/// <summary>
	/// Once the state is open, adds the memory in use to the report, as the statistic statsName + "Memory" (kB).
	/// </summary>
	public class MemoryEntry : TimedCheck
	{
		private readonly string statsName;

		public MemoryEntry(System.Type targetType, string statsName, string name = "", float nextUpdate = 20)
			: base(targetType, nextUpdate, name)
		{
			this.statsName = statsName;
		}

		protected override void Check(out bool res, out bool stop, StepState times)
		{
			stop = false;
			res = false;
			ServiceLocator state = FindTarget();
			if (state != null)
			{
				times.Add(FormatStatistic(statsName + "Memory", System.Convert.ToString(Profiler.usedHeapSize / 1024)));
				res = true;
			}
		}

		public override string ToString()
		{
			return GetType().Name + " (stats=" + statsName + ", state=" + TargetType.Name + ")";
		}
	}
}
