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
		/// <summary>The weather of a mini mode's track without an activation of its own (RaceTrackController.OnEnter; Black ice takes ICE).</summary>
		MINIMODE,
	}
}
