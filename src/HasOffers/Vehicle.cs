using App.Replay;
using AppControl;
using Circuits;
using Geometry;

namespace HasOffers
{
	/// <summary>
	/// Wheeled vehicle: a rigid body on four tyres, driven by engine, gearbox and two differentials (all four wheels),
	/// steered by the front differential.
	/// </summary>
	public class Vehicle
	{
		public VehicleConfig Config;

		/// <summary>
		/// Steering angle of the front wheels, in degrees.
		/// </summary>
		public float SteerAngle;

		public bool LogTireDetails;

		public bool LogTireForces;

		private readonly PhysicBody body;

		public PhysicBody Body()
		{
			return this.body;
		}

		/// <summary>
		/// The body's orientation, rows being its axes (x right, y up, z forward).
		/// </summary>
		public DMatrix3 Orientation()
		{
			return this.body.Attitude.ToMatrix();
		}

		/// <summary>
		/// Speed along the vehicle's forward axis (negative when reversing), in metres per second.
		/// </summary>
		public float Speed()
		{
			return Vector3Data.Dot(this.body.GetVelocity(), this.body.Attitude.GetColumn(2));
		}
	}
}
