namespace Magic.Game.Common.User
{
	/// <summary>
	/// The rules of a run: the normal race or one of the mini-game modes. The values are the mode selection's
	/// (ModeChoice) and the server's race classes.
	/// </summary>
	public enum GameMode
	{
		DEFAULT = 1,
		MINIMODE_ROWDY = 4,
		MINIMODE_EXTREMEICE = 5,
		MINIMODE_TIMEATTACK = 6,
		MINIMODE_LASTDOWNSWING = 7,
		MINIMODE_ARCADE = 8,
		MINIMODE_EXTREME = 9,
	}
}
