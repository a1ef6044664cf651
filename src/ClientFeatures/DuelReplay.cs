/*
 * Stores one duel replay: an id, the recorded result, a name, a seed, a slot and a tick. Protobuf
 * field numbers and short XML names fix the stored layout, so changing them breaks data already
 * saved.
 */
using System.Xml.Serialization;
using App.Commands;
using ProtoBuf;

namespace ClientFeatures
{
	[ProtoContract]
	[XmlType("cC")]
	public class DuelReplay
	{
		[ProtoMember(1)]
		[XmlAttribute("Rh")]
		public int Id;

		[ProtoMember(2)]
		[XmlElement("Ri")]
		public FriendDuelResult Recording;

		[ProtoMember(3)]
		[XmlAttribute("RI")]
		public string Name;

		[ProtoMember(4)]
		[XmlAttribute("RJ")]
		public int Seed;

		[XmlAttribute("Rj")]
		[ProtoMember(5)]
		public int Slot;

		[XmlAttribute("RK")]
		[ProtoMember(6)]
		public int Tick;
	}
}
