/*
 * Reads key events 30 level steps behind the current level index. It builds wind from two sine
 * waves of the index and adds any wind carried by the events.
 */
using App.Globals;
using AppControl;
using LightmapTransfer;

namespace App.Replay
{
  public class LastDownswingMode : MiniModeBase
  {
    private const int EventDelay = 30;

    protected override void ProcessEvents()
    {
      // At level index 314 the signal is 3.14: sin(3.14) ≈ 0 and sin(0.669) ≈ 0.62 average 0.31,
      // ease to about 0.47, and times 0.3 give about 0.14; the result always lies in [-0.3, 0.3].
      float signal = (float) ((SkierBase) this.GameContext).GetLevelIndex() / 100f;
      this.WindStrength = this.Ease((MathUtil.Sin(signal) + MathUtil.Sin(signal * 0.213f)) * 0.5f) * 0.3f;
      float num1 = 0.0f;
      bool flag;
      int num2;
      float num3;
      for (flag = this.GameContext.Context.GetCurrentRound().KeyEvents.ReadKeyEvent(((SkierBase) this.GameContext).GetLevelIndex() - 30, out num2, out num3); flag; flag = this.GameContext.Context.GetCurrentRound().KeyEvents.ReadKeyEvent(((SkierBase) this.GameContext).GetLevelIndex() - 30, out num2, out num3))
      {
        switch (num2)
        {
          case 0:
            this.SpeedBonus = num3;
            continue;
          case 1:
            // Wind from events is gathered here and added after the loop on top of the sine wind,
            // not used in its place.
            num1 = num3;
            continue;
          case 4:
            this.PenaltyTime = num3;
            continue;
          case 2:
            this.TrickScore = num3;
            continue;
          case 3:
            if (Global.IsRuntimeFlagEnabled(AdConfig.Cheats))
            {
              this.SecondaryScore = num3;
              continue;
            }
            continue;
          case (int) byte.MaxValue:
            if (!this.AllowRewind)
            {
              this.SetCrashed(true);
              Global.LogErrorMessage("Crash triggerd: found rewind char, but it is not allowed");
              continue;
            }
            continue;
          default:
            continue;
        }
      }
      this.WindStrength += num1;
    }

    private float Ease(float q)
    {
      // Clamps to [-1, 1], then maps through a quarter sine, so ±1 stays ±1.
      return MathUtil.Sin(MathUtil.Clamp(q, -1f, 1f) * 3.1415927f * 0.5f);
    }
  }
}
