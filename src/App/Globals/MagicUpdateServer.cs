namespace App.Globals
{
	/// <summary>
	/// The update server that the build settings choose (GsUpdateServer); NONE turns the update manager off.
	/// </summary>
	public enum MagicUpdateServer
	{
		NONE,
		LIVE,
		STAGING,
		LOCAL,
	}
}
