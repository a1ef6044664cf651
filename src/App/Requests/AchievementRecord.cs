using ProtoBuf;

namespace App.Requests
{
	/// <summary>
	/// An achievement of the player, as the server lists it and the profile stores it (the subtypes are registered in
	/// AchievementContainer's type model).
	/// </summary>
	[ProtoContract]
	public class AchievementRecord
	{
		[ProtoMember(1)]
		public int id;

		[ProtoMember(2)]
		public int appId;
	}
}
