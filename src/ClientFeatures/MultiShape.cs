using System.Collections.Generic;
using AssetStreaming;

namespace ClientFeatures
{
	/// <summary>
	/// A shape made of many convex parts (triangles of a mesh or terrain, children of a compound). Collision works on one part
	/// at a time: Prepare picks the parts near a box, SetCurrentShape makes one of them the shape's support mapping. Because the
	/// current part is state, collision code works on a copy from CloneWorkingCopy and hands it back with ReturnWorkingCopy.
	/// </summary>
	public abstract class MultiShape : Shape
	{
		protected readonly List<int> candidates = new List<int>();

		private MultiShape owner;

		private readonly Stack<MultiShape> workingCopies = new Stack<MultiShape>();

		/// <summary>
		/// Collects the parts that touch the box (in the shape's frame); returns their number.
		/// </summary>
		public abstract int Prepare(ref BoundingBox box);

		/// <summary>
		/// Makes the index-th part found by Prepare the current shape.
		/// </summary>
		public abstract void SetCurrentShape(int index);

		protected abstract MultiShape CreateWorkingCopy();

		public MultiShape CloneWorkingCopy()
		{
			MultiShape copy = null;
			lock (this.workingCopies)
			{
				if (this.workingCopies.Count > 0)
				{
					copy = this.workingCopies.Pop();
				}
			}
			if (copy == null)
			{
				copy = this.CreateWorkingCopy();
				copy.owner = this;
			}
			return copy;
		}

		public void ReturnWorkingCopy()
		{
			this.candidates.Clear();
			if (this.owner == null)
			{
				return;
			}
			lock (this.owner.workingCopies)
			{
				this.owner.workingCopies.Push(this);
			}
		}

		/// <summary>
		/// Parts near the segment from origin to origin + delta.
		/// </summary>
		public int Prepare(ref Vec3 origin, ref Vec3 delta)
		{
			BoundingBox box = BoundingBox.Empty;
			Vec3 end = origin + delta;
			box.AddPoint(ref origin);
			box.AddPoint(ref end);
			return this.Prepare(ref box);
		}

		/// <summary>
		/// The nearest hit over the parts along the ray.
		/// </summary>
		public override bool Raycast(ref Vec3 origin, ref Vec3 delta, out float fraction, out Vec3 normal)
		{
			MultiShape copy = this.CloneWorkingCopy();
			int count = copy.Prepare(ref origin, ref delta);
			bool hit = false;
			fraction = float.MaxValue;
			normal = Vec3.Zero;
			for (int i = 0; i < count; i++)
			{
				copy.SetCurrentShape(i);
				float partFraction;
				Vec3 partNormal;
				if (copy.RaycastCurrent(ref origin, ref delta, out partFraction, out partNormal) && partFraction < fraction)
				{
					fraction = partFraction;
					normal = partNormal;
					hit = true;
				}
			}
			copy.ReturnWorkingCopy();
			if (!hit)
			{
				fraction = 0f;
			}
			return hit;
		}

		protected abstract bool RaycastCurrent(ref Vec3 origin, ref Vec3 delta, out float fraction, out Vec3 normal);

		protected override void ComputeMassInertia(out float mass, out Vec3 centerOfMass, out Mat3 inertia)
		{
			mass = 1f;
			centerOfMass = Vec3.Zero;
			inertia = Mat3.Identity;
		}

		/// <summary>
		/// Ray against the triangle (both faces); the normal faces the ray.
		/// </summary>
		internal static bool RayTriangle(ref Vec3 origin, ref Vec3 delta, ref Vec3 a, ref Vec3 b, ref Vec3 c, out float fraction, out Vec3 normal)
		{
			fraction = 0f;
			Vec3 edge1 = b - a;
			Vec3 edge2 = c - a;
			normal = Vec3.Cross(edge1, edge2);
			Vec3 p = Vec3.Cross(delta, edge2);
			float determinant = Vec3.Dot(ref edge1, ref p);
			if (determinant > -1E-12f && determinant < 1E-12f)
			{
				return false;
			}
			float inverse = 1f / determinant;
			Vec3 s = origin - a;
			float u = Vec3.Dot(ref s, ref p) * inverse;
			if (u < 0f || u > 1f)
			{
				return false;
			}
			Vec3 q = Vec3.Cross(s, edge1);
			float v = Vec3.Dot(ref delta, ref q) * inverse;
			if (v < 0f || u + v > 1f)
			{
				return false;
			}
			float t = Vec3.Dot(ref edge2, ref q) * inverse;
			if (t < 0f || t > 1f)
			{
				return false;
			}
			fraction = t;
			normal.Normalize();
			if (Vec3.Dot(ref normal, ref delta) > 0f)
			{
				normal = -normal;
			}
			return true;
		}
	}
}
