using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A Catmull-Rom spline through control points, parameterized by arc length: 0 at the first point, 1 at the last.
/// </summary>
public class SplineInterpolator
{
	private const int StepsPerSegment = 16;

	private readonly List<Vector3> samples = new List<Vector3>();

	private readonly List<float> distances = new List<float>();

	public SplineInterpolator(IList<Vector3> points)
	{
		for (int i = 0; i + 1 < points.Count; i++)
		{
			Vector3 p0 = points[Mathf.Max(i - 1, 0)];
			Vector3 p1 = points[i];
			Vector3 p2 = points[i + 1];
			Vector3 p3 = points[Mathf.Min(i + 2, points.Count - 1)];
			for (int step = 0; step < StepsPerSegment; step++)
			{
				this.AddSample(CatmullRom(p0, p1, p2, p3, (float)step / StepsPerSegment));
			}
		}
		if (points.Count > 0)
		{
			this.AddSample(points[points.Count - 1]);
		}
	}

	/// <summary>
	/// Length of the spline.
	/// </summary>
	public float Length
	{
		get { return this.distances.Count > 0 ? this.distances[this.distances.Count - 1] : 0f; }
	}

	/// <summary>
	/// The point at the given parameter (0..1).
	/// </summary>
	public Vector3 GetValue(float param)
	{
		if (this.samples.Count == 0)
		{
			return Vector3.zero;
		}
		float distance = Mathf.Clamp01(param) * this.Length;
		for (int i = 1; i < this.samples.Count; i++)
		{
			if (distance <= this.distances[i])
			{
				float span = this.distances[i] - this.distances[i - 1];
				float t = span > 0f ? (distance - this.distances[i - 1]) / span : 0f;
				return Vector3.Lerp(this.samples[i - 1], this.samples[i], t);
			}
		}
		return this.samples[this.samples.Count - 1];
	}

	/// <summary>
	/// The parameter (0..1) of the spline point closest to the position; normal is the unit direction from that point to the position.
	/// </summary>
	public float GetClosestParam(Vector3 position, out Vector3 normal)
	{
		normal = Vector3.up;
		if (this.samples.Count == 0 || this.Length <= 0f)
		{
			return 0f;
		}
		float bestDistance = float.MaxValue;
		float bestParam = 0f;
		Vector3 bestPoint = this.samples[0];
		for (int i = 1; i < this.samples.Count; i++)
		{
			Vector3 a = this.samples[i - 1];
			Vector3 ab = this.samples[i] - a;
			float lengthSquared = ab.sqrMagnitude;
			float t = lengthSquared > 0f ? Mathf.Clamp01(Vector3.Dot(position - a, ab) / lengthSquared) : 0f;
			Vector3 point = a + ab * t;
			float distance = (position - point).sqrMagnitude;
			if (distance < bestDistance)
			{
				bestDistance = distance;
				bestPoint = point;
				bestParam = Mathf.Lerp(this.distances[i - 1], this.distances[i], t) / this.Length;
			}
		}
		Vector3 offset = position - bestPoint;
		if (offset.sqrMagnitude > 0f)
		{
			normal = offset.normalized;
		}
		return bestParam;
	}

	private void AddSample(Vector3 point)
	{
		float distance = this.samples.Count == 0 ? 0f : this.distances[this.distances.Count - 1] + Vector3.Distance(this.samples[this.samples.Count - 1], point);
		this.samples.Add(point);
		this.distances.Add(distance);
	}

	private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float t2 = t * t;
		float t3 = t2 * t;
		return 0.5f * ((2f * p1) + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
	}
}
