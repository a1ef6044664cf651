/*
 * Variant that triples SpeedScale and lowers any positive ground rewind value by 0.25, never below
 * zero.
 */
using AppControl;

namespace App.Replay
{
  public class IceMode : MiniModeBase
  {
    public IceMode()
    {
      this.SpeedScale = 3f;
    }

    public override float SampleRewindValue()
    {
      float num = base.SampleRewindValue();
      if ((double) num > 0.0)
        num = MathUtil.Max(0.0f, num - 0.25f);
      return num;
    }
  }
}
