namespace App.Achievements
{
	/// <summary>
	/// A service that can show a debug view over the game.
	/// </summary>
	public interface IDebugPanel
	{
	}
}
