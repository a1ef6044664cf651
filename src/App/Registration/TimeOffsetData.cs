/*
 * Protobuf message holding one float offset under tag 2, carried in RaceData's Timing field.
 */
using ProtoBuf;

#pragma warning disable 108, 114

namespace App.Registration
{
	[ProtoContract()]
	public class TimeOffsetData
	{
		public TimeOffsetData()
		{
		}

		[ProtoMember(2)]
		public float TimeOffset;
	}
}
