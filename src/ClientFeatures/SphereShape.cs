using System;
using AssetStreaming;

namespace ClientFeatures
{
	/// <summary>
	/// Sphere about the body's origin.
	/// </summary>
	public class SphereShape : Shape
	{
		private readonly float radius;

		public SphereShape(float radius)
		{
			this.radius = radius;
			Vec3 center;
			Mat3 inertia;
			Shape.CalculateMassInertia(this, out center, out inertia);
		}

		public override void SupportMapping(ref Vec3 direction, out Vec3 result)
		{
			result = direction;
			result.Normalize();
			Vec3.Multiply(ref result, this.radius, out result);
		}

		protected override void ComputeMassInertia(out float mass, out Vec3 centerOfMass, out Mat3 inertia)
		{
			mass = 4f / 3f * (float)Math.PI * this.radius * this.radius * this.radius;
			centerOfMass = Vec3.Zero;
			float moment = 0.4f * mass * this.radius * this.radius;
			inertia = new Mat3(moment, 0f, 0f, 0f, moment, 0f, 0f, 0f, moment);
		}

		public override bool Raycast(ref Vec3 origin, ref Vec3 delta, out float fraction, out Vec3 normal)
		{
			return SphereShape.RaySphere(ref origin, ref delta, Vec3.Zero, this.radius, out fraction, out normal);
		}

		internal static bool RaySphere(ref Vec3 origin, ref Vec3 delta, Vec3 center, float radius, out float fraction, out Vec3 normal)
		{
			fraction = 0f;
			normal = Vec3.Zero;
			Vec3 offset = origin - center;
			float a = delta.LengthSquared();
			float b = 2f * Vec3.Dot(ref offset, ref delta);
			float c = offset.LengthSquared() - radius * radius;
			if (a <= 0f || c <= 0f)
			{
				return false;
			}
			float discriminant = b * b - 4f * a * c;
			if (discriminant < 0f)
			{
				return false;
			}
			float t = (-b - (float)Math.Sqrt(discriminant)) / (2f * a);
			if (t < 0f || t > 1f)
			{
				return false;
			}
			fraction = t;
			normal = offset + delta * t;
			normal.Normalize();
			return true;
		}
	}
}
