using LightmapTransfer;

namespace Geometry
{
	/// <summary>
	/// A screen with a header of its own, which the MenuStack shows and hides together with the screen's menu bar.
	/// </summary>
	public abstract class HeaderScreen : ServiceLocator
	{
		public abstract void showHeader(bool visible);
	}
}
