/*
 * Holds two integer counts and a timestamp, serialized through protobuf-net contract tags.
 */
using System;
using ProtoBuf;

namespace App.Achievements
{
	[ProtoContract]
	public class StampedCounts
	{
		[ProtoMember(2)]
		public int FirstValue;

		[ProtoMember(3)]
		public int SecondValue;

		[ProtoMember(1)]
		public DateTime Timestamp;
	}
}
