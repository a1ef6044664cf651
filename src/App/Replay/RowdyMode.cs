/*
 * Lenient mode: crash map limit 0.4, no flag crashes, Update only records time, and the position
 * search covers the whole spline.
 */
namespace App.Replay
{
  public class RowdyMode : MiniModeBase
  {
    public RowdyMode()
    {
      this.CrashLimit = 0.4f;
    }

    public override bool CheckSkiCrash()
    {
      return false;
    }

    public override void Update()
    {
      this.RecordTime();
    }

    public override float EstimateSpeed()
    {
      return this.GameContext.PathSpline.FindNearestPosition(this.GameContext.Position(), false);
    }
  }
}
