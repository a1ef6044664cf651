/*
 * Holds three per-band limits, gains and decays plus one base rate, and blends two such sets
 * component by component.
 */
namespace App.Replay
{
	public class ParamSet
	{
		public float[] BandLimits = new float[]
		{
			30f,
			100f,
			150f
		};

		public float BaseRate = 0.01f;

		public float[] BandGains = new float[]
		{
			0.4f,
			1f,
			3f
		};

		public float[] BandDecays = new float[]
		{
			100f,
			10f,
			1f
		};

		/// <summary>
		/// The weight applies to from: 1 yields from, 0 yields to, and 0.25 blends limits 30 and
		/// 100 into 82.5.
		/// </summary>
		public void Lerp(ParamSet from, ParamSet to, float weight)
		{
			for (int i = 0; i < 3; i++)
			{
				this.BandLimits[i] = weight * from.BandLimits[i] + (1f - weight) * to.BandLimits[i];
				this.BandDecays[i] = weight * from.BandDecays[i] + (1f - weight) * to.BandDecays[i];
				this.BandGains[i] = weight * from.BandGains[i] + (1f - weight) * to.BandGains[i];
			}
			this.BaseRate = weight * from.BaseRate + (1f - weight) * to.BaseRate;
		}
	}
}
