/*
 * Adapts the app's physics-object interface onto a Body from the Geometry library, converting
 * vectors and rotations through VectorConverter. The Body exists only when the collision shape is
 * a MeshShape with a mesh present, and compound and octree meshes are built first when needed.
 * Without a Body, every getter returns zero or a default and every setter does nothing. Damping
 * settings go both to the Body and to the World given at construction.
 */
using AssetStreaming;
using App.Globals;
using Geometry;

namespace Circuits
{
	public class ShapeBody : PhysicsObject
	{
		public Body Body;
		
		private World bodyController;
		
		/// <summary>
		/// Compound and octree shapes build their mesh on demand, so it is built here if still
		/// null, before the Body is made from it.
		/// </summary>
		public ShapeBody(CollisionShape k, bool flag, World dqVar, bool flag2) : base(k, flag, flag2)
		{
			this.bodyController = dqVar;
            if (k is MeshShape)
            {
                MeshShape obj = k as MeshShape;
                if (obj is CompoundShape)
                {
                    CompoundShape obj1 = obj as CompoundShape;
                    if (obj1.Mesh == null)
                    {
                        obj1.Build();
                    }
                }
                if (obj is MeshOctreeShape)
                {
                    MeshOctreeShape obj2 = obj as MeshOctreeShape;
                    if (obj2.Mesh == null)
                    {
                        obj2.Build();
                    }
                }
                if (obj.Mesh != null)
                {
                    this.Body = new Body(obj.Mesh);
                    this.Body.IsTrigger = base.IsTrigger();
                    this.Body.Damping = Body.DampingType.None;
                    // Friction comes from this object's own surface when set, otherwise from the
                    // shape's surface.
                    if (this.GetSurface() != null || this.shape.surface != null)
                    {
                        this.Body.GetMaterial().StaticFriction = (this.GetSurface() == null) ? this.shape.surface.Friction : this.GetSurface().Friction;
                    }
                }
                else
                {
                    Global.LogErrorMessage("jShape.mShape is null");
                }
            }
		}
		
		public override void ResetForces()
		{
			if (this.Body != null)
			{
				this.Body.ClearForces(true);
			}
		}

		public override void AddForce(Vector3Data fcVar)
		{
			if (this.Body != null)
			{
                this.Body.AddForce(VectorConverter.ToDO(fcVar));
			}
		}

		/// <summary>
		/// A force at a point is applied as the same force at the centre plus the torque r × F,
		/// where r is the point minus Body.Position. Example: F = (0,0,1) at r = (1,0,0) gives
		/// torque (0,-1,0).
		/// </summary>
		public override void AddForceAtPosition(Vector3Data fcVar2, Vector3Data fcVar)
		{
			if (this.Body != null)
			{
                Vec3 n = VectorConverter.ToDO(fcVar);
                Vec3 n2 = n - this.Body.Position;
                this.AddForce(fcVar2);
                this.Body.AddTorque(Vec3.Cross(n2, VectorConverter.ToDO(fcVar2)));
			}
		}
		
		public override void AddImpulseAtPosition(Vector3Data fcVar, Vector3Data fcVar2)
		{
			if (this.Body != null)
			{
                this.Body.ApplyImpulseAt(VectorConverter.ToDO(fcVar), VectorConverter.ToDO(fcVar2));
			}
		}

		public override Vector3Data GetAngularVelocity()
		{
			if (this.Body != null)
			{
                return VectorConverter.ToFc(this.Body.AngularVelocity);
			}
			return Vector3Data.Zero;
		}

		public override float GetMass()
		{
			if (this.Body != null)
			{
				return this.Body.Mass;
			}
			return 0f;
		}

		/// <summary>
		/// The velocity of a world point is v + ω × r, with r the point minus Body.Position.
		/// Example: v = 0, ω = (0,0,1) and r = (1,0,0) give (0,1,0).
		/// </summary>
		public override Vector3Data GetPointVelocity(Vector3Data fcVar)
		{
			if (this.Body != null)
			{
                Vector3Data a = fcVar - VectorConverter.ToFc(this.Body.Position);
                Vector3Data a2 = VectorConverter.ToFc(this.Body.LinearVelocity);
                Vector3Data a3 = VectorConverter.ToFc(this.Body.AngularVelocity);
                return a2 + Vector3Data.Cross(a3, a);
			}
			return Vector3Data.Zero;
		}
		
		protected override Vector3Data GetPosition()
		{
			if (this.Body != null)
			{
                return VectorConverter.ToFc(this.Body.Position);
			}
			return Vector3Data.Zero;
		}

		/// <summary>
		/// The Body keeps orientation as a matrix, which is converted through a quaternion into
		/// RotationData.
		/// </summary>
		protected override RotationData GetOrientation()
		{
			if (this.Body != null)
			{
                return VectorConverter.ToFbFromDk(this.Body.Orientation);
			}
			return default(RotationData);
		}

		public override Vector3Data GetVelocity()
		{
			if (this.Body != null)
			{
                return VectorConverter.ToFc(this.Body.LinearVelocity);
			}
			return Vector3Data.Zero;
		}

		public override bool IsAwake()
		{
			return this.Body != null && this.Body.IsActive();
		}

		public override void SetImmovable(bool flag)
		{
			if (this.Body != null)
			{
				this.Body.IsStatic = flag;
			}
		}

		public override void SetVelocity(Vector3Data fcVar)
		{
			if (this.Body != null)
			{
                this.Body.LinearVelocity = VectorConverter.ToDO(fcVar);
			}
		}
		
		public override void SetFriction(float f)
		{
			if (this.Body != null)
			{
				this.Body.SetFriction(f);
			}
		}

		public override void SetAngularVelocity(Vector3Data fcVar)
		{
			if (this.Body != null)
			{
                this.Body.AngularVelocity = VectorConverter.ToDO(fcVar);
			}
		}
		
		/// <summary>
		/// A positive second argument selects All; otherwise a positive first argument selects
		/// Linear; otherwise the mode is None. The World then receives the two arguments in swapped
		/// order. Example: (0.5, 0) gives Linear, and the World gets (0, 0.5).
		/// </summary>
		public override void SetDamping(float f, float f2)
		{
			if (this.Body != null)
			{
				this.Body.Damping = Body.DampingType.None;
				if (f2 > 0f)
				{
					this.Body.Damping = Body.DampingType.All;
				}
				else if (f > 0f)
				{
					this.Body.Damping = Body.DampingType.Linear;
				}
				this.bodyController.SetDampingFactors(f2, f);
			}
		}

		public override void SetActive(bool flag)
		{
			base.SetActive(flag);
			if (this.Body != null)
			{
				this.Body.SetActive(flag);
			}
		}
		
		/// <summary>
		/// The shape's GetSupportPoint result becomes the diagonal of the inertia tensor, with
		/// zeros elsewhere; for a MeshShape that is the mesh's own inertia diagonal, independent of
		/// the mass passed in.
		/// </summary>
		public override void SetMass(float f)
		{
			if (this.Body != null)
			{
				Vector3Data a = this.shape.GetSupportPoint(f);
                Mat3 k = VectorConverter.ToDk(VectorConverter.ToDO(a));
                this.Body.SetMassProperties(k, f, false);
			}
		}
		
		/// <summary>
		/// fcVar supplies the inertia tensor's diagonal, and the off-diagonal terms are zero.
		/// </summary>
		public override void SetMassProperties(float f, Vector3Data fcVar)
		{
			if (this.Body != null)
			{
                Mat3 k = VectorConverter.ToDk(VectorConverter.ToDO(fcVar));
                this.Body.SetMassProperties(k, f, false);
			}
		}

		/// <summary>
		/// The surface's single friction value is used for both static and kinetic friction.
		/// </summary>
		public override void AssignSurface(SurfaceData ilVar)
		{
			if (this.Body != null)
			{
				this.Body.GetMaterial().StaticFriction = ilVar.Friction;
				this.Body.GetMaterial().KineticFriction = ilVar.Friction;
			}
			base.AssignSurface(ilVar);
		}

		/// <summary>
		/// Position and orientation are set one after the other; with no Body, nothing changes.
		/// </summary>
		protected override void ApplyTransform(Vector3Data fcVar, RotationData fbVar)
		{
			if (this.Body == null)
			{
				return;
			}
            this.Body.SetPosition(VectorConverter.ToDO(fcVar));
            this.Body.SetOrientation(VectorConverter.ToDkFromFb(fbVar));
		}

		protected override void SetPosition(Vector3Data fcVar)
		{
			if (this.Body != null)
			{
                this.Body.SetPosition(VectorConverter.ToDO(fcVar));
			}
		}

		public override void SetRestitution(float f)
		{
			if (this.Body != null)
			{
				this.Body.GetMaterial().Restitution = f;
			}
		}

		protected override void SetOrientation(RotationData fbVar)
		{
			if (this.Body != null)
			{
                this.Body.SetOrientation(VectorConverter.ToDkFromFb(fbVar));
			}
		}

		public override void SetCenterOfMass(Vector3Data fcVar)
		{
			if (this.Body != null)
			{
                this.Body.SetCenterOfMass(VectorConverter.ToDO(fcVar));
			}
		}
	}
}
