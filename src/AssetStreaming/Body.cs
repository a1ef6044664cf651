using ClientFeatures;

namespace AssetStreaming
{
	/// <summary>
	/// Rigid body of the physics World: a shape with position, orientation, velocities, mass and surface.
	/// </summary>
	public class Body
	{
		/// <summary>
		/// Which velocities the World's damping factors slow down.
		/// </summary>
		public enum DampingType
		{
			None,
			All,
			Linear
		}

		public Vec3 Position = Vec3.Zero;

		public Mat3 Orientation = Mat3.Identity;

		public Mat3 InverseOrientation = Mat3.Identity;

		public BoundingBox Bounds;

		public float InactiveTime;

		public bool AffectedByGravity = true;

		public bool AllowDeactivation = true;

		internal Vec3 linearVelocity;

		internal Vec3 angularVelocity;

		internal float inverseMass = 1f;

		internal Mat3 inverseInertiaWorld = Mat3.Identity;

		private readonly Shape shape;

		private readonly SurfaceMaterial material = new SurfaceMaterial();

		private Vec3 force;

		private Vec3 torque;

		private Mat3 inertia = Mat3.Identity;

		private Mat3 inverseInertia = Mat3.Identity;

		private Vec3 centerOfMass;

		private bool isStatic;

		private bool isActive = true;

		public Body(Shape shape)
		{
			this.shape = shape;
			this.Damping = DampingType.None;
			this.SetMassProperties();
			this.Update();
		}

		public bool IsTrigger
		{
			get;
			set;
		}

		public DampingType Damping
		{
			get;
			set;
		}

		public bool IsStatic
		{
			get
			{
				return this.isStatic;
			}
			set
			{
				if (value && !this.isStatic)
				{
					this.linearVelocity = Vec3.Zero;
					this.angularVelocity = Vec3.Zero;
				}
				this.isStatic = value;
				this.isActive = true;
				this.Update();
			}
		}

		public Vec3 LinearVelocity
		{
			get
			{
				return this.linearVelocity;
			}
			set
			{
				if (this.isStatic)
				{
					return;
				}
				this.linearVelocity = value;
				this.WakeIf(!value.IsNearlyZero());
			}
		}

		public Vec3 AngularVelocity
		{
			get
			{
				return this.angularVelocity;
			}
			set
			{
				if (this.isStatic)
				{
					return;
				}
				this.angularVelocity = value;
				this.WakeIf(!value.IsNearlyZero());
			}
		}

		public float Mass
		{
			get
			{
				return (this.inverseMass > 0f) ? (1f / this.inverseMass) : float.PositiveInfinity;
			}
		}

		internal float InverseMass
		{
			get
			{
				return this.isStatic ? 0f : this.inverseMass;
			}
		}

		internal Mat3 InverseInertiaWorld
		{
			get
			{
				return this.isStatic ? Mat3.Zero : this.inverseInertiaWorld;
			}
		}

		public Shape GetShape()
		{
			return this.shape;
		}

		public BoundingBox GetBoundingBox()
		{
			return this.Bounds;
		}

		public SurfaceMaterial GetMaterial()
		{
			return this.material;
		}

		public bool IsActive()
		{
			return this.isActive;
		}

		public void SetActive(bool active)
		{
			if (active && !this.isActive)
			{
				this.InactiveTime = 0f;
			}
			else if (!active && this.isActive && !this.isStatic)
			{
				this.linearVelocity = Vec3.Zero;
				this.angularVelocity = Vec3.Zero;
			}
			this.isActive = active;
		}

		private void WakeIf(bool condition)
		{
			if (condition && !this.isActive)
			{
				this.SetActive(true);
			}
		}

		public void SetPosition(Vec3 position)
		{
			this.Position = position;
			this.Update();
		}

		public void SetOrientation(Mat3 orientation)
		{
			this.Orientation = orientation;
			this.Update();
		}

		/// <summary>
		/// Static and kinetic friction of the surface.
		/// </summary>
		public void SetFriction(float friction)
		{
			this.material.StaticFriction = friction;
			this.material.KineticFriction = friction;
		}

		/// <summary>
		/// Offset of the centre of mass from the body's origin, in the body's frame; forces and impulses at a point turn the body about it.
		/// </summary>
		public void SetCenterOfMass(Vec3 offset)
		{
			this.centerOfMass = offset;
		}

		public Vec3 GetWorldCenterOfMass()
		{
			Vec3 offset;
			Vec3.Transform(ref this.centerOfMass, ref this.Orientation, out offset);
			return this.Position + offset;
		}

		public void AddForce(Vec3 force)
		{
			this.force += force;
			this.WakeIf(!force.IsNearlyZero());
		}

		public void AddTorque(Vec3 torque)
		{
			this.torque += torque;
			this.WakeIf(!torque.IsNearlyZero());
		}

		/// <summary>
		/// Forgets the accumulated force, and the torque too when asked.
		/// </summary>
		public void ClearForces(bool includeTorque)
		{
			this.force = Vec3.Zero;
			if (includeTorque)
			{
				this.torque = Vec3.Zero;
			}
		}

		/// <summary>
		/// Impulse at a point given in world coordinates.
		/// </summary>
		public void ApplyImpulseAt(Vec3 impulse, Vec3 point)
		{
			this.ApplyImpulse(impulse, point - this.GetWorldCenterOfMass());
			this.WakeIf(!impulse.IsNearlyZero());
		}

		/// <summary>
		/// Impulse at a point given relative to the body's position (used by the solver).
		/// </summary>
		internal void ApplyImpulse(Vec3 impulse, Vec3 relativePosition)
		{
			if (this.isStatic)
			{
				return;
			}
			this.linearVelocity += impulse * this.inverseMass;
			Vec3 angular = Vec3.Cross(relativePosition, impulse);
			Vec3.Transform(ref angular, ref this.inverseInertiaWorld, out angular);
			this.angularVelocity += angular;
		}

		/// <summary>
		/// Mass and inertia from the shape (unit density).
		/// </summary>
		public void SetMassProperties()
		{
			if (this.shape == null)
			{
				return;
			}
			Vec3 center;
			Mat3 shapeInertia;
			float shapeMass = Shape.CalculateMassInertia(this.shape, out center, out shapeInertia);
			this.SetMassProperties(shapeInertia, shapeMass, false);
		}

		/// <summary>
		/// Sets inertia (in the body's frame) and mass, or their inverses.
		/// </summary>
		public void SetMassProperties(Mat3 inertia, float mass, bool setAsInverseValues)
		{
			if (setAsInverseValues)
			{
				this.inverseInertia = inertia;
				this.inertia = Mat3.Inverse(inertia);
				this.inverseMass = mass;
			}
			else
			{
				this.inertia = inertia;
				this.inverseInertia = Mat3.Inverse(inertia);
				this.inverseMass = (mass > 0f) ? (1f / mass) : 0f;
			}
			this.Update();
		}

		/// <summary>
		/// Recomputes what follows from position and orientation: the inverse orientation, the world inertia and the bounds.
		/// </summary>
		public void Update()
		{
			this.InverseOrientation = Mat3.Transpose(this.Orientation);
			this.inverseInertiaWorld = this.InverseOrientation * this.inverseInertia * this.Orientation;
			if (this.shape != null)
			{
				BoundingBox box;
				this.shape.GetBoundingBox(ref this.Orientation, out box);
				box.Min += this.Position;
				box.Max += this.Position;
				this.Bounds = box;
			}
			else
			{
				this.Bounds = new BoundingBox(this.Position, this.Position);
			}
		}

		/// <summary>
		/// Turns the accumulated force, torque and gravity into velocity over the time step, and clears them.
		/// </summary>
		internal void IntegrateForces(float timeStep, Vec3 gravity)
		{
			if (!this.isStatic && this.isActive)
			{
				this.linearVelocity += this.force * (this.inverseMass * timeStep);
				if (this.AffectedByGravity)
				{
					this.linearVelocity += gravity * timeStep;
				}
				Vec3 angular;
				Vec3.Transform(ref this.torque, ref this.inverseInertiaWorld, out angular);
				this.angularVelocity += angular * timeStep;
			}
			this.force = Vec3.Zero;
			this.torque = Vec3.Zero;
		}

		/// <summary>
		/// Moves and turns the body by its velocities over the time step.
		/// </summary>
		internal void IntegrateVelocities(float timeStep)
		{
			if (this.isStatic || !this.isActive)
			{
				return;
			}
			this.Position += this.linearVelocity * timeStep;
			float speed = this.angularVelocity.Length();
			if (speed > 1E-07f)
			{
				float angle = speed * timeStep;
				float sin = (float)System.Math.Sin(angle * 0.5f) / speed;
				Quat rotation = new Quat(this.angularVelocity.X * sin, this.angularVelocity.Y * sin, this.angularVelocity.Z * sin, (float)System.Math.Cos(angle * 0.5f));
				this.Orientation = Mat3.Orthonormalize(this.Orientation * Mat3.CreateFromQuaternion(rotation));
			}
			this.Update();
		}
	}
}
