using System.Collections.Generic;
using UnityEngine;

namespace App.Replay
{
	/// <summary>
	/// Spline of a track scene: its control points are the child transforms, in order; the curve passes through them
	/// (Catmull-Rom). Start gathers the points.
	/// </summary>
	public class DSplineController : MonoBehaviour
	{
		private readonly List<Transform> nodes = new List<Transform>();

		public void Start()
		{
			this.nodes.Clear();
			foreach (Transform child in base.transform)
			{
				this.nodes.Add(child);
			}
		}

		/// <summary>
		/// The control points, in world coordinates or relative to this object.
		/// </summary>
		public List<Vector3> GetPoints(bool worldSpace)
		{
			List<Vector3> points = new List<Vector3>(this.nodes.Count);
			foreach (Transform node in this.nodes)
			{
				points.Add(worldSpace ? node.position : node.localPosition);
			}
			return points;
		}

		/// <summary>
		/// Point of the Catmull-Rom curve between control points index and index + 1, at t (0 to 1).
		/// </summary>
		public static Vector3 Interpolate(List<Vector3> points, int index, float t)
		{
			Vector3 p0 = points[Mathf.Max(index - 1, 0)];
			Vector3 p1 = points[index];
			Vector3 p2 = points[Mathf.Min(index + 1, points.Count - 1)];
			Vector3 p3 = points[Mathf.Min(index + 2, points.Count - 1)];
			float t2 = t * t;
			float t3 = t2 * t;
			return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
		}
	}
}
