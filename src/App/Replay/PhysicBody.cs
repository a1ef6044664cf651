/*
 * Stores one rigid body's state and advances it in two steps: Integrate adds the accumulated force
 * and force moment to Momentum and Torque, and IntegrateBody then moves Position and rotates
 * Attitude. Torque is used as angular momentum and becomes angular velocity through
 * WorldInverseInertia. That matrix is rebuilt from Attitude and the inverse of Orientation
 * whenever either changes, and ClearForces empties the accumulators between steps.
 */
namespace App.Replay
{
	public class PhysicBody
	{
		public float ExtraScalar;

		public bool IsFrozen;

		public Geometry.Vector3Data Force;

		public Geometry.Vector3Data Momentum;

		public Matrix3x3 Orientation;

		public Matrix3x3 Inertia;

		public float InverseMass;

		public Matrix3x3 InverseSpin;

		public float Mass;

		public Geometry.Vector3Data Position;

		public Geometry.Vector3Data Torque;

		public Matrix3x3 Attitude;

		public Geometry.Vector3Data WorldInertia;

		public Matrix3x3 WorldInverseInertia;

		public PhysicBody(Matrix3x3 orientation, float mass, Geometry.Vector3Data position, Matrix3x3 attitude)
		{
			this.Orientation = orientation;
			this.Mass = mass;
			this.Attitude = attitude;
			this.Position = position;
			this.InverseMass = 1f / this.Mass;
			this.InverseSpin = this.Attitude.Transposed();
			// WorldInverseInertia is Attitude times the inverse of Orientation times Attitude
			// transposed, which carries the body-space inverse into world axes; a mass of zero
			// makes InverseMass infinite.
			this.Inertia = this.Orientation.Inverse();
			this.WorldInverseInertia = this.Attitude * this.Inertia * this.InverseSpin;
		}

		public PhysicBody(PhysicBody other)
		{
			this.CopyFrom(other);
		}

		public void ApplyForce(Geometry.Vector3Data force)
		{
			this.Force += force;
			float magnitude = this.Force.Magnitude();
			if (magnitude > 2000000f)
			{
				App.Globals.Global.Fail("HUGE FORCE");
			}
		}

		public void ApplyForceAt(Geometry.Vector3Data offset, Geometry.Vector3Data force)
		{
			// WorldInertia collects the moment offset × force, which Integrate later adds to
			// Torque.
			this.WorldInertia += Geometry.Vector3Data.Cross(offset, force);
			this.Force += force;
		}

		public void ApplyImpulse(Geometry.Vector3Data impulse)
		{
			this.Momentum += impulse;
		}

		public void ApplyImpulseAt(Geometry.Vector3Data offset, Geometry.Vector3Data impulse)
		{
			this.Torque += Geometry.Vector3Data.Cross(offset, impulse);
			this.Momentum += impulse;
		}

		public float ComputeResidual(Geometry.Vector3Data offset, Geometry.Vector3Data direction)
		{
			// Returns InverseMass plus direction · ((WorldInverseInertia (offset × direction)) ×
			// offset), the effective inverse mass that a unit impulse along direction meets at
			// offset.
			return Geometry.Vector3Data.Dot(direction, Geometry.Vector3Data.Cross(offset * -1f, this.WorldInverseInertia * Geometry.Vector3Data.Cross(offset, direction))) + this.InverseMass;
		}

		public Geometry.Vector3Data GetVelocity()
		{
			return this.Momentum * this.InverseMass;
		}

		public Geometry.Vector3Data PredictVelocity(Geometry.Vector3Data point)
		{
			// Angular velocity crossed with point, plus linear velocity, with point taken relative
			// to the body's center.
			return Geometry.Vector3Data.Cross(this.WorldInverseInertia * this.Torque, point) + this.Momentum * this.InverseMass;
		}

		public void ClearForces()
		{
			// Momentum and Torque are kept; only the per-step accumulators are reset.
			this.Force = Geometry.Vector3Data.Zero;
			this.WorldInertia = Geometry.Vector3Data.Zero;
		}

		public void SetForce(Geometry.Vector3Data force)
		{
			this.Force = force;
			float magnitude = this.Force.Magnitude();
			if (magnitude > 2000000f)
			{
				App.Globals.Global.Fail("HUGE FORCE");
			}
		}

		public void SetMomentum(Geometry.Vector3Data momentum)
		{
			this.Momentum = momentum;
		}

		public void SetOrientation(Matrix3x3 orientation)
		{
			this.Orientation = orientation;
			this.Inertia = this.Orientation.Inverse();
			this.WorldInverseInertia = this.Attitude * this.Inertia * this.InverseSpin;
		}

		public void SetVelocity(Geometry.Vector3Data velocity)
		{
			this.Momentum = velocity * this.Mass;
		}

		public void CopyFrom(PhysicBody other)
		{
			this.Orientation = other.Orientation;
			this.Mass = other.Mass;
			this.Attitude = other.Attitude;
			this.Position = other.Position;
			this.InverseMass = other.InverseMass;
			this.InverseSpin = other.InverseSpin;
			this.Inertia = other.Inertia;
			this.WorldInverseInertia = other.WorldInverseInertia;
			this.ExtraScalar = other.ExtraScalar;
			this.Force = other.Force;
			this.Momentum = other.Momentum;
			this.Torque = other.Torque;
			this.WorldInertia = other.WorldInertia;
			this.IsFrozen = other.IsFrozen;
		}

		public void Integrate(float deltaTime)
		{
			// Neither accumulator is reset here, so without ClearForces the same force is added
			// again on the next step.
			this.ApplyImpulse(this.Force * deltaTime);
			this.Torque += this.WorldInertia * deltaTime;
		}

		public void IntegrateBody(float deltaTime)
		{
			Geometry.Vector3Data previousPosition = this.Position;
			this.Position += this.Momentum * this.InverseMass * deltaTime;
			Geometry.Vector3Data delta = previousPosition - this.Position;
			// Logs when a single step moves the body more than 100 units.
			if (delta.Magnitude() > 100f)
			{
				App.Globals.Global.LogMessage("HUGE BODY TRANSLATION DELTA - SIM ERROR", null);
			}
			Geometry.Vector3Data angularVelocity = this.WorldInverseInertia * this.Torque;
			float squaredAngle = angularVelocity.SqrMagnitude() * deltaTime * deltaTime;
			// 9.869605 is π², so a step that would turn the body more than π radians drops all
			// angular momentum and leaves Attitude unchanged. At 10 rad/s, a 0.5 s step gives 25
			// and is dropped, while a 0.02 s step gives 0.04 and turns 0.2 radians.
			if (squaredAngle > 9.869605f)
			{
				this.Torque = Geometry.Vector3Data.Zero;
			}
			else if (squaredAngle > 0f)
			{
				// NormalizeInPlace leaves the unit axis in angularVelocity and returns the speed
				// that scales the angle.
				float angle = angularVelocity.NormalizeInPlace() * deltaTime;
				Matrix3x3 lhs = Matrix3x3.FromAxisAngle(angularVelocity, angle);
				this.Attitude = lhs * this.Attitude;
				// Orthonormalize runs only once drift pushes the determinant more than 0.03 away
				// from 1.
				if (AppControl.MathUtil.Abs(this.Attitude.Determinant() - 1f) > 0.03f)
				{
					this.Attitude.Orthonormalize();
				}
			}
			this.InverseSpin = this.Attitude.Transposed();
			this.WorldInverseInertia = this.Attitude * this.Inertia * this.InverseSpin;
			Geometry.Vector3Data position = this.Position;
			float distance = position.Magnitude();
			if (distance >= 2000000f)
			{
				App.Globals.Global.LogMessage("HUGE BODY TRANSLATION - SIM ERROR", null);
			}
		}
	}
}
