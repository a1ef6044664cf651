namespace App.Flow
{
	using System.Collections.Generic;
	using App.Commands;
	using App.Requests;
	using LightmapTransfer;

	/// <summary>
	/// Keeps the player's tournament progress (rank infos, by tournament id) and the video modes, once the server has sent them.
	/// </summary>
	public class ProgressStore : ServiceLocator
	{
		private Dictionary<int, ProgressValue> rankInfos;

		public List<VideoModeEntry> VideoModes;

		/// <summary>
		/// The progress by tournament id, or null while no rank info has been received.
		/// </summary>
		public Dictionary<int, ProgressValue> GetProgress()
		{
			return rankInfos;
		}

		public void SetRankInfos(Dictionary<int, ProgressValue> infos)
		{
			rankInfos = infos;
		}
	}
}
