namespace Magic.Game.Common.User
{
	/// <summary>
	/// The weather of a track.
	/// </summary>
	public enum Weather
	{
		SUN,
		SNOW,
		ICE,
	}
}
