/*
 * Protobuf message for the race entry carried in RaceData. Its strings default to empty and
 * EntryVersion defaults to 1.
 */
using ProtoBuf;

#pragma warning disable 108, 114

namespace App.Registration
{
	[ProtoContract()]
	public class RaceEntryInfo
	{
		public RaceEntryInfo()
		{
		}

		[ProtoMember(1)]
		public string EntryId = string.Empty;

		[ProtoMember(3)]
		public int EntryVersion = 1;

		[ProtoMember(2)]
		public string EntryName = string.Empty;
	}
}
