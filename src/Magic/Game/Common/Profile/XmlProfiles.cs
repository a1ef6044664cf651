/*
 * Holds the serialized profile list together with CurrentProfile, the index into ProfilList that
 * ProfileManager clamps and updates.
 */
namespace Magic.Game.Common.Profile {
	using ProtoBuf;
	using System.Xml.Serialization;
	using System.Collections.Generic;

	[XmlType("Profiles"), ProtoContract(Name = "e")]
	public class XmlProfiles : XmlSection {
		[XmlAttribute, ProtoMember(1)] public int CurrentProfile = 0;
		[ProtoMember(2)] public List<XmlProfile> ProfilList = null;
	}
}
