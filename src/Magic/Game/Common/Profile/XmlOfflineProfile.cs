/*
 * Holds per-nickname offline data, made up of achievements and a received flag, for protobuf
 * serialization.
 */
namespace Magic.Game.Common.Profile {

	using ProtoBuf;
	using System.Xml.Serialization;

	[XmlType("OfflineProfile")]
	[ProtoContract]
	public class XmlOfflineProfile {
		[ProtoMember(1)] public XmlAchievements Achievements = new XmlAchievements();
		[ProtoMember(2)] public string Nickname = null;
		[ProtoMember(3)] public bool ReceivedAchievements = false;

		[XmlIgnore]
		public bool IsDefaultProfile
		{
			get
			{
				// A profile counts as default only when the nickname is exactly "DefaultUser". The
				// property has no ProtoMember and is marked XmlIgnore, so it is never stored.
				return this.Nickname == "DefaultUser";
			}
		}

		public XmlOfflineProfile () {

		}
		public XmlOfflineProfile (string nickname) {
			Nickname = nickname;
		}
	}
}
