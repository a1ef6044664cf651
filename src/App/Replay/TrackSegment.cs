/*
 * Line segment on the track, stored for protobuf-net by index, length and end points, that tests
 * whether a skier's last move crossed it. Intersect works in the XZ plane. It compares which side
 * of the segment's line the previous and current positions lie on, then finds where the move meets
 * that line. It reports whether that point lies before, inside or after the segment and whether it
 * is near an end.
 */
using System;
using ProtoBuf;
namespace App.Replay
{
	[ProtoBuf.ProtoContract]
	public class TrackSegment
	{
		public enum Crossing
		{
			Miss,
			BeforeStart,
			NearStart,
			Inside,
			NearEnd,
			AfterEnd
		}
		/// <summary>
		/// Within SnapMargin of an end a crossing counts as NearStart or NearEnd when snapping is
		/// requested; within EndMargin it is flagged as near an edge.
		/// </summary>
		protected const float SnapMargin = 0.55f;
		
		protected const float EndMargin = 0.75f;
		
		[ProtoBuf.ProtoMember(1)]
		public int Index;
		
		[ProtoBuf.ProtoMember(2)]
		public float Length;
		
		[ProtoBuf.ProtoMember(3)]
		protected Geometry.Vector3Data StartPoint;
		
		[ProtoBuf.ProtoMember(4)]
		protected Geometry.Vector3Data EndPoint;
		
		public TrackSegment()
		{
		}
		
		public TrackSegment(int index, Geometry.Vector3Data startPoint, Geometry.Vector3Data endPoint)
		{
			Index = index;
			StartPoint = startPoint;
			EndPoint = endPoint;
		}
		
		public Geometry.Vector3Data GetStartPoint()
		{
			return StartPoint;
		}
		
		public Geometry.Vector3Data GetEndPoint()
		{
			return EndPoint;
		}
		
		public bool Intersect(AmbientAudio.SkierPhysicsController skier, bool snapToEnds, out TrackSegment.Crossing crossing, out bool nearEdge)
		{
			nearEdge = false;
			Geometry.Vector3Data direction = EndPoint - StartPoint;
			// Perpendicular to the segment in the XZ plane; Y is ignored throughout.
			Geometry.FloatVector2 normal = new Geometry.FloatVector2(direction.Z, -direction.X);
			Geometry.Vector3Data current = skier.Position();
			Geometry.Vector3Data previous = skier.PreviousPosition();
			Geometry.Vector3Data movement = current - previous;
			Plane2 plane = new Plane2(normal, Geometry.FloatVector2.Dot(normal, new Geometry.FloatVector2(StartPoint.X, StartPoint.Z)));
			// A crossing needs the previous and current positions on different sides of the
			// segment's infinite line; otherwise the result is Miss and false.
			if (AppControl.MathUtil.Sign(plane.GetSignedDistance(new Geometry.FloatVector2(previous.X, previous.Z))) != AppControl.MathUtil.Sign(plane.GetSignedDistance(new Geometry.FloatVector2(current.X, current.Z))))
			{
				// num3 is the fraction t along the segment where the move's line meets it, 0 at
				// the start and 1 at the end; num5 scales t by direction.Magnitude() to a distance
				// from the start.
				float num = movement.X * direction.Z - direction.X * movement.Z;
				float num2 = -((previous.X - StartPoint.X) * movement.Z - (previous.Z - StartPoint.Z) * movement.X);
				float num3 = num2 / num;
				float num4 = direction.Magnitude();
				float num5 = num4 * num3;
				// Example: start (0,0,0), end (10,0,0) and a move from (9.6,0,-1) to (9.6,0,1)
				// give num -20, num2 -19.2, t 0.96 and num5 9.6. With snapping that is within 0.55
				// of 10, so NearEnd; without it, Inside with nearEdge set.
				if (snapToEnds)
				{
					if (num5 > -0.55f && num5 < 0.55f)
					{
						crossing = TrackSegment.Crossing.NearStart;
						nearEdge = true;
						return true;
					}
					if (num5 > num4 - 0.55f && num5 < num4 + 0.55f)
					{
						crossing = TrackSegment.Crossing.NearEnd;
						nearEdge = true;
						return true;
					}
				}
				// Crossings off the segment still return true, as BeforeStart or AfterEnd, with
				// nearEdge set when they are within 0.75 of the nearer end.
				if (num3 < 0f)
				{
					crossing = TrackSegment.Crossing.BeforeStart;
					if (num5 > -0.75f)
					{
						nearEdge = true;
					}
				}
				else if (num3 <= 1f)
				{
					crossing = TrackSegment.Crossing.Inside;
					if (num5 < 0.75f || num5 > num4 - 0.75f)
					{
						nearEdge = true;
					}
				}
				else
				{
					crossing = TrackSegment.Crossing.AfterEnd;
					if (num5 < num4 + 0.75f)
					{
						nearEdge = true;
					}
				}
				return true;
			}
			crossing = TrackSegment.Crossing.Miss;
			return false;
		}
	}
}
