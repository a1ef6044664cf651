using System.Collections.Generic;

namespace Circuits
{
	/// <summary>
	/// Ratios of a gearbox: gear 0 is neutral, gears 1 to GearCount() drive.
	/// </summary>
	public class GearRatios
	{
		/// <summary>
		/// One forward gear.
		/// </summary>
		public class Entry
		{
			public float Ratio;
		}

		public List<Entry> Gears = new List<Entry>();

		public int GearCount()
		{
			return this.Gears.Count;
		}

		/// <summary>
		/// Ratio of the gear; 0 for neutral and for gears the box does not have.
		/// </summary>
		public float GetRatio(int gear)
		{
			if (gear <= 0 || gear > this.Gears.Count)
			{
				return 0f;
			}
			return this.Gears[gear - 1].Ratio;
		}
	}
}
