using System.Collections.Generic;
using AssetStreaming;

namespace ClientFeatures
{
	/// <summary>
	/// Static triangle mesh; its parts are the triangles, found through an octree.
	/// </summary>
	public class MeshShape : MultiShape
	{
		/// <summary>
		/// Thickness added round each triangle, so that a flat triangle has a volume to collide with.
		/// </summary>
		public float SphericalExpansion = 0.05f;

		protected Vec3[] vertices;

		protected Octree.TriangleVertexIndices[] triangles;

		private readonly Octree octree;

		private Vec3 currentA;

		private Vec3 currentB;

		private Vec3 currentC;

		private Vec3 currentNormal;

		public MeshShape(Octree octree)
		{
			this.octree = octree;
			this.vertices = octree.Vertices;
			this.triangles = octree.Triangles;
		}

		protected MeshShape()
		{
		}

		public override int Prepare(ref BoundingBox box)
		{
			this.candidates.Clear();
			return this.QueryTriangles(ref box, this.candidates);
		}

		protected virtual int QueryTriangles(ref BoundingBox box, List<int> result)
		{
			return this.octree.Query(ref box, result);
		}

		protected override MultiShape CreateWorkingCopy()
		{
			MeshShape copy = new MeshShape(this.octree);
			copy.SphericalExpansion = this.SphericalExpansion;
			return copy;
		}

		public override void SetCurrentShape(int index)
		{
			Octree.TriangleVertexIndices triangle = this.triangles[this.candidates[index]];
			this.currentA = this.vertices[triangle.I0];
			this.currentB = this.vertices[triangle.I1];
			this.currentC = this.vertices[triangle.I2];
			this.geometricCenter = (this.currentA + this.currentB + this.currentC) * (1f / 3f);
			this.currentNormal = Vec3.Cross(this.currentB - this.currentA, this.currentC - this.currentA);
			this.currentNormal.Normalize();
		}

		/// <summary>
		/// Normal of the current triangle.
		/// </summary>
		public void GetCollisionNormal(out Vec3 normal)
		{
			normal = this.currentNormal;
		}

		/// <summary>
		/// The point of the current triangle nearest to the point (both in the shape's frame).
		/// </summary>
		public void ClosestPoint(ref Vec3 point, out Vec3 result)
		{
			Vec3 ab = this.currentB - this.currentA;
			Vec3 ac = this.currentC - this.currentA;
			float d1 = Vec3.Dot(ab, point - this.currentA);
			float d2 = Vec3.Dot(ac, point - this.currentA);
			float d3 = Vec3.Dot(ab, point - this.currentB);
			float d4 = Vec3.Dot(ac, point - this.currentB);
			float d5 = Vec3.Dot(ab, point - this.currentC);
			float d6 = Vec3.Dot(ac, point - this.currentC);
			float va = d3 * d6 - d5 * d4;
			float vb = d5 * d2 - d1 * d6;
			float vc = d1 * d4 - d3 * d2;
			if (d1 <= 0f && d2 <= 0f)
			{
				result = this.currentA;
			}
			else if (d3 >= 0f && d4 <= d3)
			{
				result = this.currentB;
			}
			else if (d6 >= 0f && d5 <= d6)
			{
				result = this.currentC;
			}
			else if (vc <= 0f && d1 >= 0f && d3 <= 0f)
			{
				result = this.currentA + ab * (d1 / (d1 - d3));
			}
			else if (vb <= 0f && d2 >= 0f && d6 <= 0f)
			{
				result = this.currentA + ac * (d2 / (d2 - d6));
			}
			else if (va <= 0f && d4 >= d3 && d5 >= d6)
			{
				result = this.currentB + (this.currentC - this.currentB) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
			}
			else
			{
				float inverse = 1f / (va + vb + vc);
				result = this.currentA + ab * (vb * inverse) + ac * (vc * inverse);
			}
		}

		public override void SupportMapping(ref Vec3 direction, out Vec3 result)
		{
			float a = Vec3.Dot(ref this.currentA, ref direction);
			float b = Vec3.Dot(ref this.currentB, ref direction);
			float c = Vec3.Dot(ref this.currentC, ref direction);
			if (a >= b && a >= c)
			{
				result = this.currentA;
			}
			else if (b >= c)
			{
				result = this.currentB;
			}
			else
			{
				result = this.currentC;
			}
			Vec3 expansion = direction;
			expansion.Normalize();
			result += expansion * this.SphericalExpansion;
		}

		public override void GetBoundingBox(ref Mat3 orientation, out BoundingBox box)
		{
			box = BoundingBox.Empty;
			for (int i = 0; i < this.vertices.Length; i++)
			{
				Vec3 point;
				Vec3.Transform(ref this.vertices[i], ref orientation, out point);
				box.AddPoint(ref point);
			}
			Vec3 margin = new Vec3(this.SphericalExpansion, this.SphericalExpansion, this.SphericalExpansion);
			box.Min -= margin;
			box.Max += margin;
		}

		protected override bool RaycastCurrent(ref Vec3 origin, ref Vec3 delta, out float fraction, out Vec3 normal)
		{
			return MultiShape.RayTriangle(ref origin, ref delta, ref this.currentA, ref this.currentB, ref this.currentC, out fraction, out normal);
		}
	}
}
