using LightmapTransfer;

namespace App.Achievements
{
	/// <summary>
	/// Opens a screen in the place of the one it was got from.
	/// </summary>
	public class ScreenNavigator
	{
		private readonly ServiceLocator screen;

		public ScreenNavigator(ServiceLocator screen)
		{
			this.screen = screen;
		}

		public void Open(ServiceLocator next)
		{
			screen.ChangeState(next);
		}
	}
}
