/*
 * Scales the skier's jump, stability and speed by a performance value kept between 0 and a cap
 * that only shrinks, floored at 0.3. ResetState moves performance from slip angle and braking, and
 * Update applies it to the base settings and locks the stats.
 */
using App.Controls;
using AppControl;

namespace App.Replay
{
  public class AdaptiveSpeedMode : MiniModeBase
  {
    private const float Damping = 0.1f;
    private float performance;
    private float performanceCap;
    private int racingFrames;

    public AdaptiveSpeedMode()
    {
      this.performance = 1f;
      this.performanceCap = 1f;
    }

    public override void ResetState()
    {
      base.ResetState();
      float num1 = this.GameContext.SlipAngle();
      // With slip angle 2 the step is 0.001 - 2 * 0.0002 = 0.0006, and angles above 5 make it
      // negative.
      float num2 = 0.001f - num1 * 0.002f * 0.1f;
      if (!this.GameContext.IsBraking())
      {
        if (this.racingFrames > 0)
        {
          num2 -= (float) this.racingFrames * 0.001f;
          this.performanceCap = MathUtil.Max(0.3f, this.performanceCap - (float) this.racingFrames * 0.0001f);
          this.racingFrames = 0;
        }
      }
      else
        ++this.racingFrames;
      this.performanceCap = MathUtil.Max(0.3f, this.performanceCap - num1 * 1E-05f);
      this.performance = MathUtil.Clamp(this.performance + num2, 0.0f, this.performanceCap);
    }

    public override void Update()
    {
      base.Update();
      float num1 = 0.5f;
      float num2 = 0.1f;
      float num3 = 0.8f;
      SkiSettings settings = this.GameContext.Context.GetSettings();
      // Each stat keeps (1 - weight) of its setting and earns the rest from performance, so speed
      // with weight 0.8 at performance 0.5 gets 0.6 of its setting.
      this.SkiStats.Jump = (int) ((double) settings.Jump * (1.0 - (double) num1 + (double) this.performance * (double) num1));
      this.SkiStats.Stability = (int) ((double) settings.Stability * (1.0 - (double) num2 + (double) this.performance * (double) num2));
      this.SkiStats.Speed = (int) ((double) settings.Speed * (1.0 - (double) num3 + (double) this.performance * (double) num3));
      this.SetLocked(true);
    }
  }
}
