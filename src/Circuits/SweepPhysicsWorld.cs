/*
 * Runs the physics world on a backend World and a brute-force collision resolver created by
 * Initialize. Objects with a ShapeBody are registered in the space and in a body-to-object map;
 * ghost bodies go only into a separate map and never into the space. Step writes buffered poses to
 * bodies, advances the space by timeStep and reads poses back. UpdateObject runs its own contact
 * pass for one object. Sweep casts a ray through the resolver, filtered by the base mask and
 * callback. PhysicsObject and CollisionShape define the object and shape contracts used
 * throughout.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Circuits
{
	/// <summary>
	/// Concrete world; Initialize must run before objects are added, created, updated or swept,
	/// since all of these read the space or resolver.
	/// </summary>
	public class SweepPhysicsWorld : PhysicsWorld
	{
		public SweepPhysicsWorld() : base()
		{
			this.shapeFactory = new DefaultShapeFactory();
		}
		
		public AssetStreaming.World GetSpace()
		{
			return this.space;
		}
		
		protected void SetSpace(AssetStreaming.World newSpace)
		{
			this.space = newSpace;
		}
		
		public override void AddObject(PhysicsObject physicsObject)
		{
			base.AddObject(physicsObject);
			// The base list always receives the object, but backend registration needs a space, a
			// ShapeBody and a Body. Objects added before Initialize stay only in the base list.
			if (this.GetSpace() != null && physicsObject is ShapeBody)
			{
				ShapeBody shapeBody = physicsObject as ShapeBody;
				if (shapeBody.Body != null)
				{
					if (shapeBody.IsGhost())
					{
						this.ghostBodies.Add(shapeBody.Body, shapeBody);
					}
					else
					{
						this.GetSpace().AddBody(shapeBody.Body);
						this.bodies.Add(shapeBody.Body, shapeBody);
					}
				}
			}
		}
		
		/// <summary>
		/// Rebuilds this object's contact list against every non-static body in the space except
		/// its own. The space must exist, and every such body must have been added through
		/// AddObject, because the owner is looked up in bodies.
		/// </summary>
		public override void UpdateObject(PhysicsObject physicsObject)
		{
			base.UpdateObject(physicsObject);
			if (physicsObject is ShapeBody)
			{
				AssetStreaming.Body body = (physicsObject as ShapeBody).Body;
				physicsObject.hasContacts = false;
				physicsObject.contacts.Clear();
				foreach (AssetStreaming.Body other in this.GetSpace().GetBodies())
				{
					if (!other.IsStatic && other != body)
					{
						AssetStreaming.Vec3 point;
						AssetStreaming.Vec3 normal;
						float depth;
						// Pairs of primitive shapes are tested directly; when either body is a
						// MultiShape, the pair is tested triangle by triangle instead.
						bool bodyIsMesh = body.GetShape() is ClientFeatures.MultiShape;
						bool otherIsMesh = other.GetShape() is ClientFeatures.MultiShape;
						if (!bodyIsMesh && !otherIsMesh)
						{
							AssetStreaming.Vec3 bodyPosition = body.Position;
							AssetStreaming.Mat3 bodyOrientation = body.Orientation;
							AssetStreaming.Vec3 otherPosition = other.Position;
							AssetStreaming.Mat3 otherOrientation = other.Orientation;
							if (global::ClientFeatures.ContactDetector.Detect((ClientFeatures.Shape)body.GetShape(), (ClientFeatures.Shape)other.GetShape(), ref bodyOrientation, ref otherOrientation, ref bodyPosition, ref otherPosition, out point, out normal, out depth))
							{
								physicsObject.hasContacts = true;
								PhysicsObject owner = this.bodies[other];
								ContactInterval contact = new ContactInterval(depth, VectorConverter.ToFc(point), VectorConverter.ToFc(normal), owner, owner.GetSurface() ?? owner.shape.surface);
								physicsObject.contacts.Add(contact);
							}
						}
						else
						{
							AssetStreaming.Body meshBody;
							AssetStreaming.Body otherBody;
							// If both bodies are MultiShape, the other body is treated as the
							// mesh.
							if (other.GetShape() is ClientFeatures.MultiShape)
							{
								meshBody = other;
								otherBody = body;
							}
							else
							{
								otherBody = other;
								meshBody = body;
							}
							ClientFeatures.MultiShape mesh = meshBody.GetShape() as ClientFeatures.MultiShape;
							// The working copy, like the rented corner array, is handed back on
							// both branches below; both must be returned whatever the triangle
							// count.
							mesh = mesh.CloneWorkingCopy();
							AssetStreaming.Vec3 meshPosition = meshBody.Position;
							AssetStreaming.Mat3 meshOrientation = meshBody.Orientation;
							AssetStreaming.Mat3 inverseOrientation = AssetStreaming.Mat3.Transpose(meshOrientation);
							AssetStreaming.Vec3 otherPosition = otherBody.Position;
							AssetStreaming.Mat3 otherOrientation = otherBody.Orientation;
							AssetStreaming.Vec3[] corners = AssetStreaming.BoundingBox.CornerPool.Rent();
							otherBody.GetBoundingBox().GetCorners(corners);
							// Moves the other body's world bounding-box corners into the mesh's
							// local frame: subtract the mesh position, then rotate by the
							// transpose, which inverts a rotation matrix. The box built from them
							// may be larger than the original, and Prepare returns how many
							// triangles fall in it.
							for (int i = 0; i < 8; i++)
							{
								AssetStreaming.Vec3.Subtract(ref corners[i], ref meshPosition, out corners[i]);
								AssetStreaming.Vec3.Transform(ref corners[i], ref inverseOrientation, out corners[i]);
							}
							AssetStreaming.BoundingBox localBounds = AssetStreaming.BoundingBox.FromPoints(corners);
							int triangleCount = mesh.Prepare(ref localBounds);
							if (triangleCount == 0)
							{
								AssetStreaming.BoundingBox.CornerPool.Return(corners);
								mesh.ReturnWorkingCopy();
							}
							else
							{
								for (int j = 0; j < triangleCount; j++)
								{
									mesh.SetCurrentShape(j);
									if (global::ClientFeatures.ContactDetector.Detect(mesh, (ClientFeatures.Shape)otherBody.GetShape(), ref meshOrientation, ref otherOrientation, ref meshPosition, ref otherPosition, out point, out normal, out depth))
									{
										physicsObject.hasContacts = true;
										// The owner is always the other body's object, whichever
										// of the pair is the mesh. Its own surface is used first,
										// falling back to its shape's surface.
										PhysicsObject owner = this.bodies[other];
										ContactInterval contact = new ContactInterval(depth, VectorConverter.ToFc(point), VectorConverter.ToFc(normal), owner, owner.GetSurface() ?? owner.shape.surface);
										physicsObject.contacts.Add(contact);
									}
								}
								AssetStreaming.BoundingBox.CornerPool.Return(corners);
								mesh.ReturnWorkingCopy();
							}
						}
					}
				}
			}
		}
		
		public override bool ClearObjects()
		{
			// The base call removes every body from the space and maps while the space still
			// exists; afterwards space and resolver are dropped, so Initialize is needed again.
			base.ClearObjects();
			this.SetSpace(null);
			this.collisionResolver = null;
			return true;
		}
		
		public override PhysicsObject CreateObject(CollisionShape shape, bool isTrigger, bool isGhost = false)
		{
			// Only creates the object bound to the current space; the caller must still call
			// AddObject to register it.
			return new ShapeBody(shape, isTrigger, this.GetSpace(), isGhost);
		}
		
		public override bool Initialize()
		{
			base.Initialize();
			this.collisionResolver = new ClientFeatures.BruteForceCollisionResolver();
			// This resolver also answers Sweep, and the space is built around it with an allowed
			// penetration of 0.1.
			this.collisionResolver.Enabled = false;
			this.SetSpace(new AssetStreaming.World(this.collisionResolver));
			this.GetSpace().GetContactSettings().SetAllowedPenetration(0.1f);
			return true;
		}
		
		public override void RemoveObject(PhysicsObject physicsObject)
		{
			// Backend removal runs first; a null object fails the type test, skips it, and is
			// reported by the base call.
			if (this.GetSpace() != null && physicsObject is ShapeBody)
			{
				ShapeBody shapeBody = physicsObject as ShapeBody;
				if (shapeBody.Body != null)
				{
					if (shapeBody.IsGhost())
					{
						this.ghostBodies.Remove(shapeBody.Body);
					}
					else
					{
						this.GetSpace().RemoveBody(shapeBody.Body);
						this.bodies.Remove(shapeBody.Body);
					}
				}
			}
			base.RemoveObject(physicsObject);
		}
		
		/// <summary>
		/// Leaves an empty new space; stepCount is not touched, so elapsed time continues.
		/// </summary>
		public override bool Reset()
		{
			base.Reset();
			this.ClearObjects();
			this.Initialize();
			return true;
		}
		
		public override void Step()
		{
			// Applying before the step makes poses written between steps reach the bodies;
			// capturing afterwards records the simulated result for the next frame.
			this.ApplyAll();
			if (this.GetSpace() != null)
			{
				this.GetSpace().Step(this.timeStep, false);
			}
			base.Step();
			this.CaptureAll();
		}
		
		public override bool Sweep(out SweepHit hit, Geometry.Vector3Data from, Geometry.Vector3Data to, uint mask, PhysicsWorld.ObjectFilter filter)
		{
			// Mask and filter are stored in shared fields because the resolver calls back into
			// FilterBody, which reads them through PassesFilter.
			this.queryMask = mask;
			AssetStreaming.Vec3 origin = VectorConverter.ToDO(from);
			// Direction is the whole segment, so fraction 0 to 1 lies between from and to: from
			// (0,0,0) to (0,0,10) with fraction 0.3 gives point (0,0,3).
			AssetStreaming.Vec3 direction = VectorConverter.ToDO(to - from);
			this.filter = filter;
            AssetStreaming.Body hitBody;
			AssetStreaming.Vec3 hitNormal;
            float fraction;

			bool hasHit = this.collisionResolver.ComputeContact(origin, direction, new Json.RaycastFilter(this.FilterBody), out hitBody, out hitNormal, out fraction);
			hit = default(SweepHit);
			if (hasHit && hitBody != null && fraction <= 1f)
			{
				hit.fraction = fraction;
				hit.normal = VectorConverter.ToFc(hitNormal);
				hit.normal.NormalizeInPlace();
				hit.point = VectorConverter.ToFc(origin + direction * fraction);
				hit.hitObject = this.bodies[hitBody];
				hit.hitSurface = (hit.hitObject.GetSurface() ?? hit.hitObject.shape.surface);
				return true;
			}
			return false;
		}
		
		private bool FilterBody(AssetStreaming.Body body, AssetStreaming.Vec3 normal, float fraction)
		{
			PhysicsObject physicsObject = this.bodies[body];
			return this.PassesFilter(physicsObject, VectorConverter.ToFc(normal), fraction);
		}
		
		private ClientFeatures.CollisionResolver collisionResolver;
		
		private Dictionary<AssetStreaming.Body, PhysicsObject> bodies = new Dictionary<AssetStreaming.Body, PhysicsObject>();
		
		private Dictionary<AssetStreaming.Body, PhysicsObject> ghostBodies = new Dictionary<AssetStreaming.Body, PhysicsObject>();
		
		private AssetStreaming.World space;
	}
	
	/// <summary>
	/// Abstract physics object: shape, collision masks, contact list, and a double-buffered pose
	/// that the world applies before and captures after each step. Subclasses supply body access.
	/// </summary>
	public abstract class PhysicsObject
	{
		protected PhysicsObject(CollisionShape shape, bool isTrigger, bool isGhost) : base()
		{
			this.shape = shape;
			this.SetTrigger(isTrigger);
			this.SetGhost(isGhost);
			// Ghosts are always triggers and start active.
			if (this.IsGhost())
			{
				this.SetTrigger(true);
				this.isActive = true;
			}
			// Uses the isTrigger argument, so a ghost created with isTrigger false still passes
			// true here even though its trigger flag is now set.
			this.motion = new Geometry.DoubleBufferedPose(!isTrigger);
		}
		
		public bool IsActive()
		{
			return this.isActive;
		}
		
		public bool IsGhost()
		{
			return this.ghost;
		}
		
		private void SetGhost(bool value)
		{
			this.ghost = value;
		}
		
		public bool IsTrigger()
		{
			return this.trigger;
		}
		
		private void SetTrigger(bool value)
		{
			this.trigger = value;
		}
		
		public SurfaceData GetSurface()
		{
			return this.surface;
		}
		
		private void SetSurface(SurfaceData value)
		{
			this.surface = value;
		}
		
		protected virtual void GetState(out Geometry.Vector3Data position, out Geometry.RotationData rotation)
		{
			position = this.GetPosition();
			rotation = this.GetOrientation();
		}
		
		/// <summary>
		/// Sleeping bodies push nothing, so their buffered pose stays as it was.
		/// </summary>
		public virtual void CaptureState()
		{
			if (this.IsAwake())
			{
				this.motion.Push(this.GetPosition(), this.GetOrientation());
			}
		}
		
		/// <summary>
		/// Position is written only when the buffer reports a change and orientation only when it
		/// is locked; the buffer is reset on every call.
		/// </summary>
		public virtual void ApplyState()
		{
			if (this.motion.HasChanged)
			{
				this.SetPosition(this.motion.CurrentVector());
			}
			if (this.motion.IsLocked)
			{
				this.SetOrientation(this.motion.CurrentRotation());
			}
			this.motion.Reset();
		}
		
		public virtual void SetActive(bool active)
		{
			// Ghosts ignore this, so they stay active.
			if (this.IsGhost())
			{
				return;
			}
			this.isActive = active;
		}
		
		public virtual void AssignSurface(SurfaceData surfaceData)
		{
			this.SetSurface(surfaceData);
		}
		
		protected virtual void ApplyTransform(Geometry.Vector3Data position, Geometry.RotationData rotation)
		{
			this.SetPosition(position);
			this.SetOrientation(rotation);
		}
		
		public abstract void ResetForces();
		
		public abstract void AddForce(Geometry.Vector3Data force);
		
		public abstract void AddForceAtPosition(Geometry.Vector3Data force, Geometry.Vector3Data position);
		
		public abstract void AddImpulseAtPosition(Geometry.Vector3Data impulse, Geometry.Vector3Data position);
		
		public abstract Geometry.Vector3Data GetVelocity();
		
		public abstract float GetMass();
		
		public abstract Geometry.Vector3Data GetPointVelocity(Geometry.Vector3Data point);
		
		protected abstract Geometry.Vector3Data GetPosition();
		
		protected abstract Geometry.RotationData GetOrientation();
		
		public abstract Geometry.Vector3Data GetAngularVelocity();
		
		public abstract bool IsAwake();
		
		public abstract void SetImmovable(bool immovable);
		
		public abstract void SetVelocity(Geometry.Vector3Data velocity);
		
		public abstract void SetMass(float mass);
		
		public abstract void SetAngularVelocity(Geometry.Vector3Data angularVelocity);
		
		public abstract void SetDamping(float linear, float angular);
		
		public abstract void SetRestitution(float restitution);
		
		public abstract void SetMassProperties(float mass, Geometry.Vector3Data inertia);
		
		protected abstract void SetPosition(Geometry.Vector3Data position);

        public abstract void SetFriction(float friction);

        protected abstract void SetOrientation(Geometry.RotationData rotation);

        public abstract void SetCenterOfMass(Geometry.Vector3Data centerOfMass);
		
		/// <summary>
		/// All 32 low bits are set by default, so the object matches any nonzero query mask.
		/// </summary>
		public long collisionGroup = (long)uint.MaxValue;
		
		public CollisionShape shape;
		
		/// <summary>
		/// Cleared and refilled by SweepPhysicsWorld.UpdateObject; hasContacts is true when the
		/// list is non-empty after that pass.
		/// </summary>
		public List<ContactInterval> contacts = new List<ContactInterval>();
		
		public bool hasContacts;
		
		public long collisionMask = (long)uint.MaxValue;
		
		public Geometry.DoubleBufferedPose motion;
		
		protected bool isActive;
		
		private bool ghost;
		
		private bool trigger;
		
		private SurfaceData surface;
	}
	
	/// <summary>
	/// The surface here is the fallback used when an object has no surface of its own.
	/// </summary>
	public class CollisionShape
	{
		public SurfaceData surface;
		
		public CollisionShape()
		{
		}
		
		public virtual Geometry.Vector3Data GetSupportPoint(float direction)
		{
			// The base shape returns the origin for any direction.
			return Geometry.Vector3Data.Zero;
		}
	}
	
	/// <summary>
	/// Implemented by DefaultShapeFactory, which SweepPhysicsWorld installs in its constructor.
	/// </summary>
	public abstract class ShapeFactoryBase
	{
		protected ShapeFactoryBase()
		{
		}
		
		public abstract CollisionShape CreatePoint(Geometry.Vector3Data point);
		
		public abstract CollisionShape CreateCompound(CollisionShape child, Geometry.Vector3Data position, Geometry.RotationData rotation);
		
		public abstract CollisionShape CreateMeshPoints(UnityEngine.Mesh mesh, UnityEngine.Transform transform);
		
		public abstract CollisionShape CreateCapsule(float radius, float length);
		
		public abstract CollisionShape CreateSphere(float radius);
		
		public abstract CollisionShape CreateMeshOctree(UnityEngine.Mesh mesh, UnityEngine.Transform transform);
		
		public abstract CollisionShape CreateBox(Geometry.Vector3Data halfExtents);
	}
}
