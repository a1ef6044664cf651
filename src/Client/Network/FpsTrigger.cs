/*
 * Samples the frame rate across successive checks and succeeds once more than averageDuration
 * seconds have been sampled. It then adds the average and worst FPS as statistics on that and
 * every later check. In batch mode it succeeds at once.
 */
namespace Client.Network
{
	using App.Globals;
	using HasOffers;
	using UnityEngine;

	public class FpsTrigger : TimedCheck
	{
		private float worstFps = 1000;
		private int totalFrames;
		private readonly float averageDuration = 5;
		private int lastFrame = -1;
		private readonly string statsName;
		private float lastTime;
		private float totalTime;

		public FpsTrigger(System.Type targetType, float average, string statsName, string name = "", float nextUpdate = 20)
			: base(targetType, nextUpdate, name)
		{
			averageDuration = average;
			this.statsName = statsName;
		}

		protected override void Check(out bool res, out bool stop, StepState times)
		{
			if (Global.IsBatchMode)
			{
				res = true;
				stop = false;
				return;
			}

			res = false;
			stop = false;
			// The first check only records the baseline time and frame count. Later checks add the
			// frames and time elapsed since the previous check.
			if (lastFrame == -1)
			{
				StartTime = Global.ElapsedTime;
				lastFrame = Time.frameCount;
				lastTime = Global.ElapsedTime;
			}
			else
			{
				var lastTick = Global.ElapsedTime - lastTime;
				var lastFrames = (Time.frameCount - lastFrame);
				totalFrames += lastFrames;
				totalTime += lastTick;
				var fps = lastFrames / lastTick;

				if (fps < worstFps)
				{
					worstFps = fps;
				}

				lastTime += lastTick;
				lastFrame += lastFrames;
			}

			if (totalTime > averageDuration)
			{
				res = true;
				// Both statistics are stored multiplied by 10. Example: 300 frames over 5.0 s
				// gives an average of 60, recorded as 600.
				var averageFPS = totalFrames / totalTime * 10;
				times.Add(FormatStatistic(statsName + "FPS", System.Convert.ToString(averageFPS)));
				times.Add(FormatStatistic(statsName + "FPSWorst", System.Convert.ToString(worstFps * 10)));
			}
		}
	}
}
