namespace App.Requests
{
	/// <summary>
	/// The player's standing in one tournament, as the server's rank info gives it.
	/// </summary>
	public class ProgressValue
	{
		public int Id;
		public int Rank;
		public int Points;
		public bool IsUnlocked;
		public bool IsActive;

		/// <summary>
		/// Whether the player has qualified for the tournament, that is, it is unlocked for them.
		/// </summary>
		public bool IsQualified
		{
			get { return IsUnlocked; }
		}
	}
}
