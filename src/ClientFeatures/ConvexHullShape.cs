using System.Collections.Generic;
using AssetStreaming;

namespace ClientFeatures
{
	/// <summary>
	/// The convex hull of a cloud of points.
	/// </summary>
	public class ConvexHullShape : Shape
	{
		private readonly Vec3[] points;

		public ConvexHullShape(List<Vec3> points)
		{
			this.points = points.ToArray();
			Vec3 sum = Vec3.Zero;
			for (int i = 0; i < this.points.Length; i++)
			{
				sum += this.points[i];
			}
			this.geometricCenter = (this.points.Length > 0) ? sum * (1f / this.points.Length) : Vec3.Zero;
			Vec3 center;
			Mat3 inertia;
			Shape.CalculateMassInertia(this, out center, out inertia);
		}

		public override void SupportMapping(ref Vec3 direction, out Vec3 result)
		{
			result = this.geometricCenter;
			float best = float.MinValue;
			for (int i = 0; i < this.points.Length; i++)
			{
				float dot = Vec3.Dot(ref this.points[i], ref direction);
				if (dot > best)
				{
					best = dot;
					result = this.points[i];
				}
			}
		}
	}
}
