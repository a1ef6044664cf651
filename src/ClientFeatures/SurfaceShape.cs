using System;
using AssetStreaming;

namespace ClientFeatures
{
	/// <summary>
	/// Terrain: a grid of heights over the x/z plane (spacing scaleX, scaleZ); its parts are the two triangles of each cell,
	/// wound so that their normal points into the ground, as the collision normal of a mesh does.
	/// </summary>
	public class SurfaceShape : MultiShape
	{
		public float SphericalExpansion = 0.05f;

		private readonly float[,] heights;

		private readonly float scaleX;

		private readonly float scaleZ;

		private Vec3 currentA;

		private Vec3 currentB;

		private Vec3 currentC;

		private Vec3 currentNormal;

		public SurfaceShape(float[,] heights, float scaleX, float scaleZ)
		{
			this.heights = heights;
			this.scaleX = scaleX;
			this.scaleZ = scaleZ;
		}

		public override int Prepare(ref BoundingBox box)
		{
			this.candidates.Clear();
			int columns = this.heights.GetLength(0) - 1;
			int rows = this.heights.GetLength(1) - 1;
			int minX = Math.Max((int)Math.Floor(box.Min.X / this.scaleX), 0);
			int maxX = Math.Min((int)Math.Floor(box.Max.X / this.scaleX), columns - 1);
			int minZ = Math.Max((int)Math.Floor(box.Min.Z / this.scaleZ), 0);
			int maxZ = Math.Min((int)Math.Floor(box.Max.Z / this.scaleZ), rows - 1);
			for (int x = minX; x <= maxX; x++)
			{
				for (int z = minZ; z <= maxZ; z++)
				{
					this.candidates.Add((x * rows + z) * 2);
					this.candidates.Add((x * rows + z) * 2 + 1);
				}
			}
			return this.candidates.Count;
		}

		public override void SetCurrentShape(int index)
		{
			int rows = this.heights.GetLength(1) - 1;
			int part = this.candidates[index];
			int cell = part / 2;
			int x = cell / rows;
			int z = cell % rows;
			Vec3 p00 = new Vec3(x * this.scaleX, this.heights[x, z], z * this.scaleZ);
			Vec3 p10 = new Vec3((x + 1) * this.scaleX, this.heights[x + 1, z], z * this.scaleZ);
			Vec3 p01 = new Vec3(x * this.scaleX, this.heights[x, z + 1], (z + 1) * this.scaleZ);
			Vec3 p11 = new Vec3((x + 1) * this.scaleX, this.heights[x + 1, z + 1], (z + 1) * this.scaleZ);
			if (part % 2 == 0)
			{
				this.currentA = p00;
				this.currentB = p10;
				this.currentC = p01;
			}
			else
			{
				this.currentA = p10;
				this.currentB = p11;
				this.currentC = p01;
			}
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

		public override void SupportMapping(ref Vec3 direction, out Vec3 result)
		{
			float a = Vec3.Dot(ref this.currentA, ref direction);
			float b = Vec3.Dot(ref this.currentB, ref direction);
			float c = Vec3.Dot(ref this.currentC, ref direction);
			result = (a >= b && a >= c) ? this.currentA : ((b >= c) ? this.currentB : this.currentC);
			Vec3 expansion = direction;
			expansion.Normalize();
			result += expansion * this.SphericalExpansion;
		}

		public override void GetBoundingBox(ref Mat3 orientation, out BoundingBox box)
		{
			float min = float.MaxValue;
			float max = float.MinValue;
			foreach (float height in this.heights)
			{
				min = Math.Min(min, height);
				max = Math.Max(max, height);
			}
			BoundingBox local = new BoundingBox(new Vec3(-this.SphericalExpansion, min - this.SphericalExpansion, -this.SphericalExpansion), new Vec3((this.heights.GetLength(0) - 1) * this.scaleX + this.SphericalExpansion, max + this.SphericalExpansion, (this.heights.GetLength(1) - 1) * this.scaleZ + this.SphericalExpansion));
			Vec3 origin = Vec3.Zero;
			box = local.Transformed(ref orientation, ref origin);
		}

		protected override MultiShape CreateWorkingCopy()
		{
			SurfaceShape copy = new SurfaceShape(this.heights, this.scaleX, this.scaleZ);
			copy.SphericalExpansion = this.SphericalExpansion;
			return copy;
		}

		protected override bool RaycastCurrent(ref Vec3 origin, ref Vec3 delta, out float fraction, out Vec3 normal)
		{
			return MultiShape.RayTriangle(ref origin, ref delta, ref this.currentA, ref this.currentB, ref this.currentC, out fraction, out normal);
		}
	}
}
