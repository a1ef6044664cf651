namespace Client.Network
{
	using App.Globals;
	using HasOffers;
	using LightmapTransfer;

	/// <summary>
	/// Waits for the state to open and adds the time it took, from the start of this check, to the report as the
	/// statistic statsName + "LoadingTime" (ms).
	/// </summary>
	public class LoadingTimeEntry : TimedCheck
	{
		private readonly string statsName;

		private float loadStart = -1f;

		public LoadingTimeEntry(System.Type targetType, string statsName, string name = "", float nextUpdate = 20)
			: base(targetType, nextUpdate, name)
		{
			this.statsName = statsName;
		}

		protected override void Check(out bool res, out bool stop, StepState times)
		{
			stop = false;
			res = false;
			if (loadStart < 0)
			{
				loadStart = Global.ElapsedTime;
			}

			ServiceLocator state = FindTarget();
			if (state != null)
			{
				int milliseconds = (int)((Global.ElapsedTime - loadStart) * 1000f);
				times.Add(FormatStatistic(statsName + "LoadingTime", System.Convert.ToString(milliseconds)));
				res = true;
			}
		}

		public override string ToString()
		{
			return GetType().Name + " (stats=" + statsName + ", state=" + TargetType.Name + ")";
		}
	}
}
