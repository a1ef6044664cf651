/*
 * Keeps five parameter sets, which Rebuild makes from ski settings divided by 100, and serves them
 * either by weather type or blended by a continuous amount. Rebuild must run before GetForWeather
 * or Build, since the array starts out holding nulls.
 */
using Magic.Game.Common.User;

namespace App.Replay
{
	public class WeatherParamTable
	{
		private ParamSet[] paramSets = new ParamSet[5];

		public WeatherParamTable()
		{
		}

		public ParamSet GetForWeather(Weather weather)
		{
			Weather selected = weather;
			// SUN and any unlisted weather give set 2, SNOW gives set 3 and ICE gives set 1.
			switch (selected)
			{
			case Weather.SUN:
				break;
			case Weather.SNOW:
				return this.paramSets[3];
			case Weather.ICE:
				return this.paramSets[1];
			default:
				return this.paramSets[2];
			}
			return this.paramSets[2];
		}

		public ParamSet Build(float amount)
		{
			// The amount is truncated to a level and split into four ranges of 64, each blending
			// two neighbouring sets: 0.5 gives level 127 and a weight of 63/64 toward set 2 over
			// set 1. The last range divides by 63 so that level 255 lands exactly on set 4, and
			// amounts outside 0 to 1 extrapolate.
			int level = (int)(amount * 255f);
			ParamSet result = new ParamSet();
			if (level < 64)
			{
				result.Lerp(this.paramSets[1], this.paramSets[0], (float)level / 64f);
			}
			else if (level < 128)
			{
				result.Lerp(this.paramSets[2], this.paramSets[1], (float)(level - 64) / 64f);
			}
			else if (level < 192)
			{
				result.Lerp(this.paramSets[3], this.paramSets[2], (float)(level - 128) / 64f);
			}
			else
			{
				result.Lerp(this.paramSets[4], this.paramSets[3], (float)(level - 192) / 63f);
			}
			return result;
		}

		public void Rebuild(App.Controls.SkiSettings settings, bool normalSpeed, float scale = 1f)
		{
			float divisor = scale;
			float jump = (float)settings.Jump / 100f;
			float speed = (float)settings.Speed / 100f;
			float stability = (float)settings.Stability / 100f;
			// Slow mode only doubles speed; jump and stability keep their values.
			if (!normalSpeed)
			{
				jump = (float)settings.Jump / 100f;
				speed = (float)settings.Speed / 100f * 2f;
				stability = (float)settings.Stability / 100f;
			}
			// Only sets 0 to 2 divide their decay and gain ranges by scale, and sets 3 and 4
			// differ only in the base-rate offset.
			this.paramSets[0] = this.CreateParams(jump, speed, stability, 0.65f, 0.013f, 0f, 1.1f, 28f, 160f, 37f, 220f, 150f, 230f, 0.7f, 0.15f / divisor, 1.5f / divisor, 0.25f / divisor, 2.1f / divisor, 0.05f / divisor, 2.1f / divisor, 0.05f / divisor, 0.3f / divisor, 0f / divisor, 0.6f / divisor, 0f / divisor, 0.75f / divisor);
			this.paramSets[1] = this.CreateParams(jump, speed, stability, 0.65f, 0.013f, 0f, 1.1f, 28f, 160f, 37f, 220f, 150f, 230f, 0.7f, 0.3f / divisor, 3f / divisor, 0.5f / divisor, 4.2f / divisor, 0.1f / divisor, 4.2f / divisor, 0.1f / divisor, 0.6f / divisor, 0f / divisor, 1.8f / divisor, 0f / divisor, 1.5f / divisor);
			this.paramSets[2] = this.CreateParams(jump, speed, stability, 0.5f, 0.015f, 0f, 1.1f, 28f, 160f, 37f, 220f, 150f, 230f, 0.5f, 1f / divisor, 4f / divisor, 3.1f / divisor, 6.2f / divisor, 1.5f / divisor, 5f / divisor, 0.2f / divisor, 0.6f / divisor, 0.2f / divisor, 1.8f / divisor, 0.2f / divisor, 1.5f / divisor);
			this.paramSets[3] = this.CreateParams(jump, speed, stability, 1f, 0.03f, 0.002f, 0.8f, 28f, 180f, 37f, 240f, 150f, 280f, 0.4f, 0.6f, 4f, 2.1f, 6.2f, 1.5f, 5f, 0.3f, 0.6f, 0f, 1.8f, 0f, 1.5f);
			this.paramSets[4] = this.CreateParams(jump, speed, stability, 1f, 0.03f, 0.015f, 0.8f, 28f, 180f, 37f, 240f, 150f, 280f, 0.4f, 0.6f, 4f, 2.1f, 6.2f, 1.5f, 5f, 0.3f, 0.6f, 0f, 1.8f, 0f, 1.5f);
			ParamSet[] sets = this.paramSets;
			for (int i = 0; i < sets.Length; i++)
			{
				ParamSet set = sets[i];
				// Revision raises every base rate by a thousandth of its value: 50 adds 0.05.
				set.BaseRate += 0.1f * settings.Revision / 100f;
			}
		}

		/// <summary>
		/// Each setting is raised to its exponent and then used as a weight between the low and
		/// high values: speed 0.5 with exponent 1.1 becomes 0.4665, which puts BandLimits[0] at
		/// about 89.6 between 28 and 160. Jump runs the other way, giving the full base-rate scale
		/// at 0 and only the offset at 1, and stability drives both decays and gains.
		/// </summary>
		private ParamSet CreateParams(float jump, float speed, float stability, float jumpExponent, float baseRateScale, float baseRateOffset, float speedExponent, float limit0Low, float limit0High, float limit1Low, float limit1High, float limit2Low, float limit2High, float stabilityExponent, float decay0Low, float decay0High, float decay1Low, float decay1High, float decay2Low, float decay2High, float gain0Low, float gain0High, float gain1Low, float gain1High, float gain2Low, float gain2High)
		{
			ParamSet result = new ParamSet();
			jump = AppControl.MathUtil.Pow(jump, jumpExponent);
			result.BaseRate = (1f - jump) * baseRateScale + baseRateOffset;
			speed = AppControl.MathUtil.Pow(speed, speedExponent);
			result.BandLimits[0] = (1f - speed) * limit0Low + speed * limit0High;
			result.BandLimits[1] = (1f - speed) * limit1Low + speed * limit1High;
			result.BandLimits[2] = (1f - speed) * limit2Low + speed * limit2High;
			stability = AppControl.MathUtil.Pow(stability, stabilityExponent);
			result.BandDecays[0] = (1f - stability) * decay0Low + stability * decay0High;
			result.BandDecays[1] = (1f - stability) * decay1Low + stability * decay1High;
			result.BandDecays[2] = (1f - stability) * decay2Low + stability * decay2High;
			result.BandGains[0] = (1f - stability) * gain0Low + stability * gain0High;
			result.BandGains[1] = (1f - stability) * gain1Low + stability * gain1High;
			result.BandGains[2] = (1f - stability) * gain2Low + stability * gain2High;
			return result;
		}
	}
}
