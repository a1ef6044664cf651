using ProtoBuf;

namespace App.Requests
{
	/// <summary>
	/// An achievement that an event of the game triggers once.
	/// </summary>
	[ProtoContract]
	public class TriggeredAchievementRecord : AchievementRecord
	{
		public TriggeredAchievementRecord()
		{
		}

		public TriggeredAchievementRecord(int id, int appId)
		{
			this.id = id;
			this.appId = appId;
		}

		public override string ToString()
		{
			return this.id + " " + this.appId;
		}
	}
}
