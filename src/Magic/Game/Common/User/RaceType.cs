namespace Magic.Game.Common.User
{
	/// <summary>
	/// What a race counts for; training is 0, as the config and the server store it.
	/// </summary>
	public enum RaceType
	{
		UNDEFINED = -1,
		TRAINING = 0,
		QUALIFYING = 1,
		TOURNAMENT = 2,
		TOURNAMENT_CLOSED = 3,
		FRIENDMATCH = 4,
		CASH = 5,
		PRIVATETOURNAMENT = 6,
		DUEL_PUBLIC = 7,
		DUEL_FRIEND = 10,
		VIDEO = 9,
	}
}
