using System;
using AssetStreaming;

namespace ClientFeatures
{
	/// <summary>
	/// Capsule along the body's y axis: a segment of the given length with the given radius round it.
	/// </summary>
	public class CapsuleShape : Shape
	{
		private readonly float radius;

		private readonly float length;

		public CapsuleShape(float radius, float length)
		{
			this.radius = radius;
			this.length = length;
			Vec3 center;
			Mat3 inertia;
			Shape.CalculateMassInertia(this, out center, out inertia);
		}

		public override void SupportMapping(ref Vec3 direction, out Vec3 result)
		{
			Vec3 unit = direction;
			unit.Normalize();
			Vec3.Multiply(ref unit, this.radius, out result);
			result.Y += (direction.Y >= 0f) ? (this.length * 0.5f) : (-this.length * 0.5f);
		}

		protected override void ComputeMassInertia(out float mass, out Vec3 centerOfMass, out Mat3 inertia)
		{
			float r2 = this.radius * this.radius;
			float cylinder = (float)Math.PI * r2 * this.length;
			float sphere = 4f / 3f * (float)Math.PI * r2 * this.radius;
			mass = cylinder + sphere;
			centerOfMass = Vec3.Zero;
			float axial = cylinder * r2 * 0.5f + sphere * r2 * 0.4f;
			float half = this.length * 0.5f;
			float across = cylinder * (r2 / 4f + this.length * this.length / 12f) + sphere * (r2 * 0.4f + half * half + 0.375f * this.radius * this.length);
			inertia = new Mat3(across, 0f, 0f, 0f, axial, 0f, 0f, 0f, across);
		}

		public override bool Raycast(ref Vec3 origin, ref Vec3 delta, out float fraction, out Vec3 normal)
		{
			float half = this.length * 0.5f;
			bool hit = false;
			fraction = float.MaxValue;
			normal = Vec3.Zero;
			float t;
			Vec3 n;
			if (SphereShape.RaySphere(ref origin, ref delta, new Vec3(0f, half, 0f), this.radius, out t, out n) && t < fraction)
			{
				fraction = t;
				normal = n;
				hit = true;
			}
			if (SphereShape.RaySphere(ref origin, ref delta, new Vec3(0f, -half, 0f), this.radius, out t, out n) && t < fraction)
			{
				fraction = t;
				normal = n;
				hit = true;
			}
			float a = delta.X * delta.X + delta.Z * delta.Z;
			float b = 2f * (origin.X * delta.X + origin.Z * delta.Z);
			float c = origin.X * origin.X + origin.Z * origin.Z - this.radius * this.radius;
			float discriminant = b * b - 4f * a * c;
			if (a > 0f && c > 0f && discriminant >= 0f)
			{
				t = (-b - (float)Math.Sqrt(discriminant)) / (2f * a);
				float y = origin.Y + delta.Y * t;
				if (t >= 0f && t <= 1f && y >= -half && y <= half && t < fraction)
				{
					fraction = t;
					normal = new Vec3(origin.X + delta.X * t, 0f, origin.Z + delta.Z * t);
					normal.Normalize();
					hit = true;
				}
			}
			if (!hit)
			{
				fraction = 0f;
			}
			return hit;
		}
	}
}
