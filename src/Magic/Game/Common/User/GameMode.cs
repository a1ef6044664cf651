namespace Magic.Game.Common.User
{
	/// <summary>
	/// The rules of a run: the normal race or one of the mini-game modes.
	/// </summary>
	public enum GameMode
	{
		DEFAULT,
		MINIMODE_ARCADE,
		MINIMODE_TIMEATTACK,
		MINIMODE_EXTREME,
		MINIMODE_EXTREMEICE,
		MINIMODE_ROWDY,
		MINIMODE_LASTDOWNSWING,
	}
}
