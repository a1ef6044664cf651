using System.Collections.Generic;
using App.Replay;
using AppControl;
using MathUtil = AppControl.MathUtil;
using Circuits;
using Geometry;

namespace HasOffers
{
	/// <summary>
	/// Wheeled vehicle: a rigid body on four tyres, driven by engine, gearbox and two differentials (all four wheels),
	/// steered by the front differential. Each step it finds the ground under each wheel by sweeping the physics world,
	/// pushes the body up on the springs, and applies the tyre forces.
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

		/// <summary>
		/// Accelerator, 0 to 1.
		/// </summary>
		public float Throttle;

		/// <summary>
		/// Brake pedal, 0 to 1.
		/// </summary>
		public float Brake;

		public Engine Engine = new Engine();

		public Gearbox Gearbox = new Gearbox();

		public Differential RearDifferential = new Differential();

		public Differential FrontDifferential = new Differential();

		public List<TireModel> Wheels = new List<TireModel>();

		private readonly PhysicsWorld world;

		private readonly PhysicBody body;

		private readonly float[] springLengths = new float[4];

		public Vehicle(VehicleConfig config, PhysicsWorld world, Vector3Data position)
		{
			this.Config = config;
			this.world = world;
			Vector3Data inertia = Circuits.MathUtil.ComputeInertia(config.BodySize, config.VehicleMass);
			this.body = new PhysicBody(new Matrix3x3(inertia.X, inertia.Y, inertia.Z), config.VehicleMass, position, Matrix3x3.Identity());
			this.Engine.TryConnect(this);
			this.Engine.ConnectOutput(0, this.Gearbox);
			this.Gearbox.TryConnect(this);
			this.Gearbox.ConnectOutput(0, this.RearDifferential);
			this.Gearbox.ConnectOutput(1, this.FrontDifferential);
			this.RearDifferential.TryConnect(this);
			this.FrontDifferential.TryConnect(this);
			this.FrontDifferential.ratio = 1f;
			for (int i = 0; i < 4; i++)
			{
				this.Wheels.Add(new TireModel());
				this.springLengths[i] = config.WheelRadius;
			}
			this.FrontDifferential.ConnectWheels(this.Wheels[0], this.Wheels[1]);
			this.RearDifferential.ConnectWheels(this.Wheels[2], this.Wheels[3]);
			for (int i = 0; i < 4; i++)
			{
				this.Wheels[i].Attach((i < 2) ? this.FrontDifferential : this.RearDifferential, config.Tuning);
			}
		}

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

		public void Step(float deltaTime)
		{
			this.body.ClearForces();
			this.Engine.demand = this.Throttle;
			for (int i = 0; i < this.Wheels.Count; i++)
			{
				this.Wheels[i].Voltage = 0f;
				this.UpdateSuspension(i, deltaTime);
			}
			this.Engine.Voltage = 0f;
			this.Engine.Update(deltaTime);
			this.Engine.GetAttenuation(deltaTime);
			for (int i = 0; i < this.Wheels.Count; i++)
			{
				TireModel wheel = this.Wheels[i];
				Vector3Data point;
				Vector3Data force;
				if (wheel.ComputeForces(deltaTime, out point, out force))
				{
					wheel.AddWork(point, force);
				}
				this.ApplyBrake(wheel, deltaTime);
				wheel.Integrate(deltaTime);
			}
			this.body.ApplyForce(new Vector3Data(0f, -9.81f * this.body.Mass, 0f));
			this.body.Integrate(deltaTime);
			this.body.IntegrateBody(deltaTime);
		}

		private void UpdateSuspension(int index, float deltaTime)
		{
			TireModel wheel = this.Wheels[index];
			Matrix3x3 attitude = this.body.Attitude;
			Vector3Data up = attitude.GetColumn(1);
			Vector3Data mount = attitude * this.Config.Corners[index];
			Vector3Data top = this.body.Position + mount;
			float restLength = this.Config.WheelRadius;
			float reach = restLength + this.Config.WheelRadius;
			SweepHit hit;
			bool grounded = this.world.Sweep(out hit, top, top - up * reach);
			wheel.IsGrounded = grounded;
			if (!grounded)
			{
				this.springLengths[index] = restLength;
				wheel.NormalLoad = 0f;
				return;
			}
			float length = hit.fraction * reach - this.Config.WheelRadius;
			float compression = restLength - length;
			float velocity = (this.springLengths[index] - length) / deltaTime;
			this.springLengths[index] = length;
			float stiffness = this.Config.SpringStiffness * 10f;
			float damping = this.Config.DampingRatio * 2f * MathUtil.Sqrt(stiffness * this.body.Mass / 4f);
			float load = compression * stiffness + velocity * damping;
			load = MathUtil.Max(load, 0f);
			wheel.NormalLoad = load;
			wheel.IsGrounded = load > 0f;
			Vector3Data contact = hit.point - this.body.Position;
			wheel.Hub = hit;
			wheel.Hub.point = contact;
			wheel.ContactOffset = contact;
			wheel.PreviousPosition = mount - up * length;
			this.body.ApplyForceAt(contact, hit.normal * load);
		}

		private void ApplyBrake(TireModel wheel, float deltaTime)
		{
			if (this.Brake <= 0f)
			{
				return;
			}
			PoweredNode node = wheel;
			float change = this.Config.BrakeTorque * this.Brake * node.Conductance() * node.Susceptance() * deltaTime;
			if (MathUtil.Abs(wheel.AngularVelocity) <= change)
			{
				wheel.AngularVelocity = 0f;
			}
			else
			{
				wheel.AngularVelocity -= ((wheel.AngularVelocity > 0f) ? change : -change);
			}
		}
	}
}
