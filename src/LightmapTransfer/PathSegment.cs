using System.Collections.Generic;
using App.Replay;
using AppControl;
using Geometry;
using ProtoBuf;

namespace LightmapTransfer
{
	/// <summary>
	/// A track curve sampled into a polyline with its running length, as baked into PhysicTrackCurves.bytes. Positions along
	/// it are given as a distance from the start or as a parameter from 0 (start) to 1 (end) proportional to the distance.
	/// </summary>
	[ProtoContract]
	public class PathSegment
	{
		[ProtoMember(1, IsPacked = true)]
		public float[] Points = new float[0];

		[ProtoMember(2, IsPacked = true)]
		public float[] Distances = new float[0];

		public PathSegment()
		{
		}

		/// <summary>
		/// Samples the controller's curve every sampleDistance metres (at least), optionally from its end to its start.
		/// </summary>
		public PathSegment(DSplineController spline, float sampleDistance, bool reversed, bool worldSpace)
		{
			List<UnityEngine.Vector3> nodes = spline.GetPoints(worldSpace);
			if (reversed)
			{
				nodes.Reverse();
			}
			List<Vector3Data> samples = new List<Vector3Data>();
			for (int i = 0; i + 1 < nodes.Count; i++)
			{
				float span = UnityEngine.Vector3.Distance(nodes[i], nodes[i + 1]);
				int steps = System.Math.Max(1, (int)System.Math.Ceiling(span / System.Math.Max(sampleDistance, 0.001f)));
				for (int j = 0; j < steps; j++)
				{
					samples.Add(new Vector3Data(DSplineController.Interpolate(nodes, i, (float)j / steps)));
				}
			}
			if (nodes.Count > 0)
			{
				samples.Add(new Vector3Data(nodes[nodes.Count - 1]));
			}
			this.SetSamples(samples);
		}

		private void SetSamples(List<Vector3Data> samples)
		{
			this.Points = new float[samples.Count * 3];
			this.Distances = new float[samples.Count];
			float distance = 0f;
			for (int i = 0; i < samples.Count; i++)
			{
				if (i > 0)
				{
					distance += (samples[i] - samples[i - 1]).Magnitude();
				}
				this.Points[i * 3] = samples[i].X;
				this.Points[i * 3 + 1] = samples[i].Y;
				this.Points[i * 3 + 2] = samples[i].Z;
				this.Distances[i] = distance;
			}
		}

		private int Count
		{
			get
			{
				return this.Distances.Length;
			}
		}

		private Vector3Data Sample(int index)
		{
			return new Vector3Data(this.Points[index * 3], this.Points[index * 3 + 1], this.Points[index * 3 + 2]);
		}

		public float GetLength()
		{
			return (this.Count == 0) ? 0f : this.Distances[this.Count - 1];
		}

		/// <summary>
		/// Parameter (0 to 1) of the position at the distance from the start.
		/// </summary>
		public float GetParameter(float distance)
		{
			float length = this.GetLength();
			return (length > 0f) ? MathUtil.Clamp(distance / length, 0f, 1f) : 0f;
		}

		public Vector3Data GetPoint(float parameter)
		{
			return this.GetPointAtDistance(MathUtil.Clamp(parameter, 0f, 1f) * this.GetLength());
		}

		public Vector3Data GetPointAtDistance(float distance)
		{
			if (this.Count == 0)
			{
				return Vector3Data.Zero;
			}
			int index = this.FindSpan(distance);
			if (index >= this.Count - 1)
			{
				return this.Sample(this.Count - 1);
			}
			float span = this.Distances[index + 1] - this.Distances[index];
			float t = (span > 0f) ? MathUtil.Clamp((distance - this.Distances[index]) / span, 0f, 1f) : 0f;
			return Vector3Data.Lerp(this.Sample(index), this.Sample(index + 1), t);
		}

		/// <summary>
		/// Unit direction of the curve at the parameter.
		/// </summary>
		public void GetTangent(out Vector3Data tangent, float parameter)
		{
			tangent = Vector3Data.Forward;
			if (this.Count < 2)
			{
				return;
			}
			int index = System.Math.Min(this.FindSpan(MathUtil.Clamp(parameter, 0f, 1f) * this.GetLength()), this.Count - 2);
			tangent = this.Sample(index + 1) - this.Sample(index);
			tangent.NormalizeInPlace();
		}

		/// <summary>
		/// Distance from the start of the curve's point nearest to the point (flat: measured in the ground plane only).
		/// </summary>
		public float FindNearestPosition(Vector3Data point, bool flat)
		{
			return this.FindNearestPosition(point, 0f, this.GetLength(), flat);
		}

		/// <summary>
		/// As FindNearestPosition, looking only between the distances from and to.
		/// </summary>
		public float FindNearestPosition(Vector3Data point, float from, float to, bool flat)
		{
			float best = from;
			float bestDistance = float.MaxValue;
			for (int i = 0; i + 1 < this.Count; i++)
			{
				if (this.Distances[i + 1] < from || this.Distances[i] > to)
				{
					continue;
				}
				Vector3Data a = this.Sample(i);
				Vector3Data b = this.Sample(i + 1);
				Vector3Data p = point;
				if (flat)
				{
					a.Y = 0f;
					b.Y = 0f;
					p.Y = 0f;
				}
				Vector3Data segment = b - a;
				float lengthSquared = segment.SqrMagnitude();
				float t = (lengthSquared > 0f) ? MathUtil.Clamp(Vector3Data.Dot(p - a, segment) / lengthSquared, 0f, 1f) : 0f;
				float squared = (a + segment * t - p).SqrMagnitude();
				float position = MathUtil.Clamp(this.Distances[i] + (this.Distances[i + 1] - this.Distances[i]) * t, from, to);
				if (squared < bestDistance)
				{
					bestDistance = squared;
					best = position;
				}
			}
			return best;
		}

		private int FindSpan(float distance)
		{
			int low = 0;
			int high = this.Count - 1;
			while (low < high)
			{
				int middle = (low + high + 1) / 2;
				if (this.Distances[middle] <= distance)
				{
					low = middle;
				}
				else
				{
					high = middle - 1;
				}
			}
			return low;
		}
	}
}
