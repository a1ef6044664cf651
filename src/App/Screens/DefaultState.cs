/*
 * Screen state whose entry does nothing beyond the base class entry.
 */
namespace App.Screens
{
  using LightmapTransfer;

  public class DefaultState : ServiceLocator
  {
    public override void OnEnter()
    {
      base.OnEnter();
    }
  }
}
