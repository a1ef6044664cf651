/*
 * Holds the results of one race round: score, distance, final time, checkpoint times, key events,
 * lane, jump count, maximum jump distance and top speed. All of these are protobuf members, while
 * FinishFrame has no tag and is not serialized. The maximum jump distance and top speed are
 * protected and accessed only through getter and setter pairs.
 */
using Geometry;
using ProtoBuf;
using System.Collections.Generic;

namespace App.Controls
{
	[ProtoContract]
	public class RaceRound
	{
		public RaceRound()
		{
			// Both collections start out empty, so a new round can be filled in without null
			// checks.
			this.KeyEvents = new KeyEventStream();
			this.CheckPointTimes = new List<int>();
		}

		public int GetMaxJumpDistance()
		{
			return this.maxJumpDistance;
		}

		public void SetMaxJumpDistance(int value)
		{
			this.maxJumpDistance = value;
		}

		public int GetTopSpeed()
		{
			return this.topSpeed;
		}

		public void SetTopSpeed(int value)
		{
			this.topSpeed = value;
		}

		public override string ToString()
		{
			string text = "RaceGameDataSingleRound:";
			// The KeyEvents count falls back to 0 when the stream is null; only its state events
			// are counted.
			int num = (this.KeyEvents != null) ? this.KeyEvents.GetStateEvents().Count : 0;
			text = text + " KeyEventsCount=" + num;
			text = text + " LaneIdx=" + this.LaneIndex;
			text = text + " CheckPointTimes.Count=" + this.CheckPointTimes.Count;
			text = text + " Distance=" + this.Distance;
			text = text + " FinalTime=" + this.FinalTime;
			text = text + " TopSpeed=" + this.GetTopSpeed();
			return text + " MaxJumpDistance=" + this.GetMaxJumpDistance();
		}

		[ProtoMember(2)]
		public int Score;

		[ProtoMember(3)]
		public int Distance;

		[ProtoMember(4)]
		public int FinalTime;

		[ProtoMember(1)]
		public List<int> CheckPointTimes;

		[ProtoMember(5)]
		public KeyEventStream KeyEvents;

		[ProtoMember(6)]
		public int LaneIndex;

		/// <summary>
		/// Protobuf tags are the wire identifiers, so this field keeps tag 8 even though JumpCount,
		/// declared below it, uses tag 7.
		/// </summary>
		[ProtoMember(8)]
		protected int maxJumpDistance;

		[ProtoMember(7)]
		public int JumpCount;

		[ProtoMember(9)]
		protected int topSpeed;

		/// <summary>
		/// The physics step at which the skier crossed the finish; 0 while the round is not finished.
		/// </summary>
		public int FinishFrame;
	}
}
