using AssetStreaming;

namespace ClientFeatures
{
	/// <summary>
	/// A single point: a probe that touches whatever it is inside of.
	/// </summary>
	public class PointShape : Shape
	{
		private readonly Vec3 point;

		public PointShape(Vec3 point)
		{
			this.point = point;
			this.geometricCenter = point;
			this.mass = 1f;
			this.inertia = Mat3.Identity;
		}

		public override void SupportMapping(ref Vec3 direction, out Vec3 result)
		{
			result = this.point;
		}

		protected override void ComputeMassInertia(out float mass, out Vec3 centerOfMass, out Mat3 inertia)
		{
			mass = 1f;
			centerOfMass = this.point;
			inertia = Mat3.Identity;
		}

		public override bool Raycast(ref Vec3 origin, ref Vec3 delta, out float fraction, out Vec3 normal)
		{
			fraction = 0f;
			normal = Vec3.Zero;
			return false;
		}
	}
}
