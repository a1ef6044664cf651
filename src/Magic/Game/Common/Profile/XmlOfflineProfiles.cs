namespace Magic.Game.Common.Profile {
	using ProtoBuf;
	using System.Collections.Generic;
	using System.Xml.Serialization;

	/// <summary>
	/// The offline profiles of this device: one per nickname, created from the default profile.
	/// </summary>
	[XmlType("OfflineProfiles"), ProtoContract]
	public class XmlOfflineProfiles : XmlSection {
		[ProtoMember(1)] public XmlOfflineProfile DefaultProfile = null;
		[ProtoMember(2)] public List<XmlOfflineProfile> ProfilList = new List<XmlOfflineProfile>();
	}
}
