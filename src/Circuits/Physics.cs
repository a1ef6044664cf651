/*
 * Builds the collision shapes and the drivetrain used by the physics code. Shapes come from Unity
 * meshes, points, boxes, spheres, capsules and compounds, and each keeps its backend shape in the
 * Mesh property inherited from MeshShape; DefaultShapeFactory creates and configures them.
 * PhysicsWorld keeps the object list, fixed-step timing and sweep filtering for its subclasses.
 * Drivetrain nodes pass Voltage and Current between a parent and up to two outputs: Update pushes
 * values down scaled by a ratio, and GetAttenuation pulls averaged values back up. Engine torque
 * comes from the rpm-to-torque curve in EngineData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Circuits
{
	/// <summary>
	/// Gathers vertices and triangles from one or more meshes into flat arrays, then Build turns
	/// them into a backend triangle grid or octree and drops the arrays. Because Build nulls both
	/// arrays, a later AddMesh starts a new set from offset zero.
	/// </summary>
	public class MeshOctreeShape : MeshShape, IMeshOctreeShape
	{
		/// <summary>
		/// Passed as the cell size to TriangleGrid in Build's grid branch, so it must be set before
		/// Build is called.
		/// </summary>
		public float GridBoxSize = 5f;
		
		private AssetStreaming.Octree.TriangleVertexIndices[] triangles;
		
		private AssetStreaming.Vec3[] vertices;
		
		/// <summary>
		/// Private and only read in Build, so with this initial value Build takes the grid branch.
		/// </summary>
		private bool useGrid = true;

        public MeshOctreeShape()
        {

        }

        public bool AddMesh(UnityEngine.Mesh mesh, UnityEngine.Transform transform)
        {
            // A missing or destroyed mesh (Unity's bool conversion) or one with no vertices or
            // indices returns false and leaves the collected arrays as they were.
            if ((!mesh) || (mesh.vertices.Length <= 0) || (mesh.triangles.Length <= 0)) { return false; }

            // Number of vertices already collected; the new mesh's triangle indices are shifted by
            // this amount so they point at its own vertices in the shared array.
            int vertexOffset = vertices == null ? 0 : vertices.Length;
            AssetStreaming.Vec3[] newVertices = new AssetStreaming.Vec3[vertexOffset + mesh.vertices.Length];
            if (vertices != null)
            {
                vertices.CopyTo(newVertices, 0);
            }
            vertices = newVertices;
            App.Globals.Global.LogCategoryMessage(LogCat.PHYSICS, "convert vertices(" + mesh.vertices.Length + ")", null);
            var index = 0;
            foreach (var vertex in mesh.vertices)
            {
                var transformed = vertex;
                // Local to world space: scale first, then rotate, then translate, the same order
                // Unity applies; with no transform the vertices stay in mesh space.
                if (transform != null)
                {
                    transformed.Scale(transform.lossyScale);
                    transformed = transform.rotation * transformed;
                    transformed += transform.position;
                }

                var point = VectorConverter.FromVector3(transformed);
                vertices[vertexOffset + index] = point;
                index++;
            }
            App.Globals.Global.LogCategoryMessage(LogCat.PHYSICS, "convert triangles(" + mesh.triangles.Length + ")", null);
            int[] indices = mesh.triangles;
            int triangleOffset = triangles == null ? 0 : triangles.Length;
            // Every three indices form one triangle, appended after the triangles already
            // collected.
            AssetStreaming.Octree.TriangleVertexIndices[] newTriangles = new AssetStreaming.Octree.TriangleVertexIndices[triangleOffset + (indices.Length / 3)];
            if (triangles != null)
            {
                triangles.CopyTo(newTriangles, 0);
            }
            triangles = newTriangles;
            for (int i = 0; i < indices.Length; i += 3)
            {
                // The second and third indices are swapped, which reverses each triangle's
                // winding. For example, Unity triangle (0,1,2) added at vertexOffset 4 becomes
                // (4,6,5).
                AssetStreaming.Octree.TriangleVertexIndices triangle = new AssetStreaming.Octree.TriangleVertexIndices(indices[i] + vertexOffset, indices[i + 2] + vertexOffset, indices[i + 1] + vertexOffset);
                triangles[triangleOffset + (i / 3)] = triangle;
            }
            return true;
        }
		
		/// <summary>
		/// Expects AddMesh to have filled both arrays first. Build sets Mesh and then releases the
		/// source data, so it is called once per set of added meshes.
		/// </summary>
		public void Build()
		{
			if (!useGrid)
			{
                App.Globals.Global.LogCategoryMessage(LogCat.PHYSICS, "Warning: using normal JOctree instead of JGrid -> could lead to problems on big meshes.", null);
				List<AssetStreaming.Vec3> vertexList = new List<AssetStreaming.Vec3>(vertices);
				List<AssetStreaming.Octree.TriangleVertexIndices> triangleList = new List<AssetStreaming.Octree.TriangleVertexIndices>(triangles);
				AssetStreaming.Octree octree = new AssetStreaming.Octree(vertexList, triangleList);
				this.Mesh = new ClientFeatures.MeshShape(octree);
			}
			else
			{
                App.Globals.Global.LogMessage("vertices: " + vertices.Length + " triangles: " + triangles.Length, null);
				AssetStreaming.TriangleGrid grid = new AssetStreaming.TriangleGrid(vertices, triangles, this.GridBoxSize);
				this.Mesh = new ClientFeatures.PhysicShapeData(grid);
			}
			// Clearing the arrays frees the copied geometry now held by the grid or octree, and
			// resets the offsets used by the next AddMesh.
			vertices = null;
			triangles = null;
		}
	}
	
	public class PointShape : MeshShape, IPointShape
	{
		public PointShape() : base()
		{
		}
		
		public void SetPoint(Geometry.Vector3Data point)
		{
			this.Mesh = new ClientFeatures.PointShape(VectorConverter.ToDO(point));
		}
	}
	
	/// <summary>
	/// Each Create method builds the matching shape and configures it in one call. CreateMeshOctree
	/// and CreateCompound do not call Build, so their Mesh is only set once the caller builds them.
	/// </summary>
	public class DefaultShapeFactory : ShapeFactoryBase
	{
		public DefaultShapeFactory() : base()
		{
		}
		
		public override CollisionShape CreatePoint(Geometry.Vector3Data point)
		{
			PointShape shape = new PointShape();
			shape.SetPoint(point);
			return shape;
		}
		
		public override CollisionShape CreateCompound(CollisionShape child, Geometry.Vector3Data position, Geometry.RotationData rotation)
		{
			CompoundShape shape = new CompoundShape();
			shape.AddChild(child, position, rotation);
			return shape;
		}
		
        public override CollisionShape CreateMeshPoints(UnityEngine.Mesh mesh, UnityEngine.Transform transform)
        {
            MeshPointShape shape = new MeshPointShape();
            shape.SetFromMesh(mesh, transform);
            return shape;
        }
		
		public override CollisionShape CreateCapsule(float radius, float length)
		{
			CapsuleShape shape = new CapsuleShape();
			shape.SetDimensions(radius, length);
			return shape;
		}
		
		public override CollisionShape CreateBox(Geometry.Vector3Data halfExtents)
		{
			List<AssetStreaming.Vec3> corners = new List<AssetStreaming.Vec3>();
			// The three low bits of i choose the sign on each axis: bit 0 for X, bit 1 for Y, bit
			// 2 for Z. For example, i = 5 (binary 101) gives (+X, -Y, +Z), and i from 0 to 7
			// covers all eight corners.
			for (int i = 0; i < 8; i++)
			{
				Geometry.Vector3Data corner = new Geometry.Vector3Data(((i & 1) != 0) ? halfExtents.X : -halfExtents.X, ((i & 2) != 0) ? halfExtents.Y : -halfExtents.Y, ((i & 4) != 0) ? halfExtents.Z : -halfExtents.Z);
				corners.Add(VectorConverter.ToDO(corner));
			}
			MeshPointShape shape = new MeshPointShape();
			// The box is stored as the convex hull of its eight corners in a MeshPointShape, not
			// as a dedicated box shape.
			shape.Mesh = new ClientFeatures.ConvexHullShape(corners);
			return shape;
		}
		
		public override CollisionShape CreateSphere(float radius)
		{
			SphereShape shape = new SphereShape();
			shape.SetRadius(radius);
			return shape;
		}
		
		public override CollisionShape CreateMeshOctree(UnityEngine.Mesh mesh, UnityEngine.Transform transform)
		{
			MeshOctreeShape shape = new MeshOctreeShape();
			shape.AddMesh(mesh, transform);
			return shape;
		}
	}
	
	/// <summary>
	/// Collects child shapes with their offsets and rotations; Build wraps them in one backend
	/// compound. Each child's Mesh is read when it is added, so a child must already be built when
	/// AddChild runs.
	/// </summary>
	public class CompoundShape : MeshShape, ICompoundShape
	{
        private List<ClientFeatures.CompoundShape.TransformedShape> children = new List<ClientFeatures.CompoundShape.TransformedShape>();

        public CompoundShape() : base()
        {
        }

        public void AddChild(CollisionShape shape, Geometry.Vector3Data position, Geometry.RotationData rotation)
        {
            // Children that are not MeshShape are ignored without any message.
            if (!(shape is MeshShape)) { return; }
			
            MeshShape meshShape = shape as MeshShape;
            AssetStreaming.Vec3 offset = VectorConverter.ToDO(position);
            AssetStreaming.Mat3 orientation = VectorConverter.ToDkFromFb(rotation);
            ClientFeatures.CompoundShape.TransformedShape child = new ClientFeatures.CompoundShape.TransformedShape(meshShape.Mesh, orientation, offset);
            children.Add(child);
        }

        public void RemoveChild(CollisionShape shape)
        {
            if (!(shape is MeshShape)) { return; }
			
			MeshShape target = shape as MeshShape;
			// Matches children by reference to the target's current Mesh, so every entry with that
			// backend shape is removed, duplicates included. ToList copies the matches first, so
			// the Remove calls do not change the sequence being enumerated. The change shows in
			// Mesh only after the next Build.
			foreach (ClientFeatures.CompoundShape.TransformedShape child in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where<ClientFeatures.CompoundShape.TransformedShape>(this.children, entry => object.ReferenceEquals(entry.Shape, target.Mesh))))
			{
				this.children.Remove(child);
			}
		}
		
		public void Build()
		{
			// With no children, Mesh keeps whatever value it had before.
			if (children.Count > 0)
			{
				this.Mesh = new ClientFeatures.CompoundShape(children);
			}
		}
	}
	
	/// <summary>
	/// Turns a mesh into the convex hull of its transformed vertices; triangles are not read, so
	/// concave meshes become filled hulls.
	/// </summary>
	public class MeshPointShape : MeshShape, IMeshShape
	{
		public MeshPointShape() : base()
		{
		}
		
		public bool SetFromMesh(UnityEngine.Mesh mesh, UnityEngine.Transform transform)
		{
			// Only vertices are required here, unlike AddMesh, which also rejects meshes without
			// triangles.
			if ((!mesh) || (mesh.vertices.Length <= 0)) { return false; }
			
			List<AssetStreaming.Vec3> points = new List<AssetStreaming.Vec3>();
			foreach (var vertex in mesh.vertices)
			{
				var transformed = vertex;
				if (transform != null)
				{
					transformed.Scale(transform.lossyScale);
					transformed = transform.rotation * transformed;
					transformed += transform.position;
				}
				
				AssetStreaming.Vec3 point = VectorConverter.FromVector3(transformed);
				points.Add(point);
			}
			this.Mesh = new ClientFeatures.ConvexHullShape(points);
			return true;
		}
	}
	
	public class SurfaceData
	{
		public SurfaceData(int materialId, float friction)
		{
			MaterialId = materialId;
			Friction = friction;
		}
		
		public int MaterialId;
		
		public float Friction;
	}
	
	public class CapsuleShape : MeshShape, ICapsuleShape
	{
		public CapsuleShape() : base()
		{
		}
		
		public void SetDimensions(float radius, float length)
		{
            this.Mesh = new ClientFeatures.CapsuleShape(radius, length);
        }
	}
	
	public class SphereShape : MeshShape, ISphereShape
	{
		public SphereShape() : base()
		{
		}
		
		public void SetRadius(float radius)
		{
			this.Mesh = new ClientFeatures.SphereShape(radius);
		}
	}
	
	/// <summary>
	/// Read by Clutch.Transfer: torque scales the result, and friction sets the grip factor.
	/// </summary>
	public class ClutchSettings
	{
		public float friction = 0.6f;
		
		public float torque = 4000f;
	}
	
	public class MathUtil
	{
		public MathUtil()
		{
		}
		
		/// <summary>
		/// Solid-box inertia about each axis, using the full side lengths: the two other sides
		/// squared, summed, times mass divided by 12. For example, size (2,2,2) with mass 3 gives
		/// (8·3/12) = 2 on every axis.
		/// </summary>
		public static Geometry.Vector3Data ComputeInertia(Geometry.Vector3Data size, float mass)
		{
			float xx = size.X * size.X;
			float yy = size.Y * size.Y;
			float zz = size.Z * size.Z;
			Geometry.Vector3Data inertia = new Geometry.Vector3Data((yy + zz) * mass / 12f, (xx + zz) * mass / 12f, (xx + yy) * mass / 12f);
			return inertia;
		}
		
		public static Geometry.Vector3Data ToFixed(UnityEngine.Vector3 vector)
		{
			return new Geometry.Vector3Data(vector.x, vector.y, vector.z);
		}
		
		public static UnityEngine.Vector3 ToVector3(Geometry.Vector3Data vector)
		{
			return new UnityEngine.Vector3(vector.X, vector.Y, vector.Z);
		}
		
		/// <summary>
		/// Components are copied in x, y, z, w order both ways, so the conversions here round-trip
		/// without reordering.
		/// </summary>
		public static Geometry.RotationData ToFixedQuaternion(UnityEngine.Quaternion rotation)
		{
			return new Geometry.RotationData(rotation.x, rotation.y, rotation.z, rotation.w);
		}
		
		public static UnityEngine.Quaternion ToQuaternion(Geometry.RotationData rotation)
		{
			return new UnityEngine.Quaternion(rotation.X, rotation.Y, rotation.Z, rotation.W);
		}
		
		public static UnityEngine.Quaternion ToQuaternionFromRotation(Geometry.DMatrix3 matrix)
		{
			Geometry.RotationData rotation = Geometry.RotationData.FromMatrix(matrix);
			return new UnityEngine.Quaternion(rotation.X, rotation.Y, rotation.Z, rotation.W);
		}
		
		public static Geometry.DMatrix3 ToRotation(UnityEngine.Quaternion quaternion)
		{
			Geometry.RotationData rotation = new Geometry.RotationData(quaternion.x, quaternion.y, quaternion.z, quaternion.w);
			return Geometry.DMatrix3.FromQuaternion(rotation);
		}
	}
	
	public class VehicleParameters
	{
		public float maxSteer = 6f;
		
		public float damping = 0.1f;
		
		public float mass = 1.8f;
		
		public float brakeForce = 0.3f;
		
		public float reverseLimit = -0.2f;
		
		public Geometry.Vector3Data centerOfMass = Geometry.Vector3Data.Zero;
		
		public Geometry.Vector3Data inertiaOffset = Geometry.Vector3Data.Zero;
		
		public VehicleParameters()
		{
		}
	}
	
	public class Clutch
	{
		public Clutch()
		{
		}
		
		/// <summary>
		/// Returns 0 while no settings are held, which is the state after Disengage. Otherwise grip
		/// is friction when engaged and 1 - friction when not. With the defaults and slip 0.5:
		/// engaged gives 4000·2·0.6·0.5 = 2400, and not engaged gives 1600.
		/// </summary>
		public float Transfer(float slip, float deltaTime)
		{
			if (settings != null)
			{
				float grip = (!engaged) ? (1f - settings.friction) : settings.friction;
				float transferred = settings.torque * 2f * grip * slip;
				return transferred;
			}
			return 0f;
		}
		
		/// <summary>
		/// Only drops the settings; the engaged flag is left unchanged, so Transfer returns 0 until
		/// Engage supplies settings again.
		/// </summary>
		public bool Disengage()
		{
			settings = null;
			return true;
		}
		
		public bool Engage(ClutchSettings clutchSettings)
		{
			settings = clutchSettings;
			return true;
		}
		
		public bool engaged = true;
		
		private ClutchSettings settings;
	}
	
	public class EngineData
	{
		public EngineData()
		{
		}
		
		/// <summary>
		/// Linear scan with a strict comparison, so the first of several equal peaks wins. If the
		/// curve is empty or no torque is above 0, the result is 0. torqueValues must have at least
		/// as many entries as torqueRpms.
		/// </summary>
		public float PeakTorqueRpm()
		{
			float peakTorque = 0f;
			float peakRpm = 0f;
			int i = 0;
			int count = torqueRpms.Count;
			while (i < count)
			{
				if (peakTorque < torqueValues[i])
				{
					peakTorque = torqueValues[i];
					peakRpm = torqueRpms[i];
				}
				i++;
			}
			return peakRpm;
		}
		
		/// <summary>
		/// Needs at least one curve point. Below the first rpm or above the last, the bracket
		/// collapses to one index and that endpoint's torque is returned unchanged. Otherwise the
		/// torque is blended linearly: rpms [1000,3000] with torques [100,150] at rpm 2000 gives
		/// blend 0.5 and torque 125.
		/// </summary>
		public float InterpolateTorque(float rpm)
		{
			int lower;
			int upper;
			FindBracket(out lower, out upper, rpm);
			if (lower == upper)
			{
				return torqueValues[lower];
			}
			lower = ((lower >= torqueRpms.Count) ? (torqueRpms.Count - 1) : lower);
			upper = ((upper >= torqueRpms.Count) ? (torqueRpms.Count - 1) : upper);
			float lowerRpm = torqueRpms[lower];
			float upperRpm = torqueRpms[upper];
			float lowerTorque = torqueValues[lower];
			float upperTorque = torqueValues[upper];
			float blend;
			if (lowerRpm == upperRpm)
			{
				blend = 0f;
			}
			else
			{
				blend = (rpm - lowerRpm) / (upperRpm - lowerRpm);
				// Keeps the blend within 0 to 1, so the result never goes beyond the two
				// bracketing torques.
				blend = AppControl.MathUtil.Min(1f, blend);
				blend = AppControl.MathUtil.Max(0f, blend);
			}
			float torque = lowerTorque * (1f - blend) + (upperTorque * blend);
			return torque;
		}
		
		/// <summary>
		/// Finds the first curve point whose rpm is above the input, so torqueRpms must be in
		/// ascending order. For rpms [1000,3000], an input of 2000 stops at index 1 and gives lower
		/// 0, upper 1. The return value is true in every case.
		/// </summary>
		public bool FindBracket(out int lower, out int upper, float rpm)
		{
			int index = 0;
			int count = torqueRpms.Count;
			while (index < count)
			{
				if (rpm < torqueRpms[index])
				{
					break;
				}
				index++;
			}
			if (index == 0)
			{
				lower = index;
				upper = index;
			}
			else if (index >= count)
			{
				lower = count - 1;
				upper = count - 1;
			}
			else
			{
				lower = index - 1;
				upper = index;
			}
			return true;
		}
		
		/// <summary>
		/// Engine.Update compares curve torque against this value: below it the engine slows down,
		/// and above it the engine speeds up.
		/// </summary>
		public float maxTorque = 160f;
		
		/// <summary>
		/// Divides each speed change in Engine.Update; Gearbox uses its own ratio table for gear
		/// selection.
		/// </summary>
		public float gearCount = 4f;
		
		public float dragCoefficient = 0.08f;
		
		public float massFactor = 1f;
		
		public float idleRpm = 500f;
		
		public float redline = 6000f;
		
		/// <summary>
		/// Paired by index with torqueValues to form the torque curve that InterpolateTorque and
		/// PeakTorqueRpm read.
		/// </summary>
		public List<float> torqueRpms = new List<float>();
		
		/// <summary>
		/// Engine clamps speed to this value while ramping or shifting, and Gearbox will not
		/// downshift into a gear whose rpm would exceed it.
		/// </summary>
		public float shiftRpm = 4500f;
		
		public List<float> torqueValues = new List<float>();
	}
	
    /// <summary>
    /// Holds the object list and fixed-step clock shared by concrete worlds. Subclasses create
    /// objects, run the backend step and answer sweeps; the base supplies mask and filter checks
    /// plus bulk pose capture and apply.
    /// </summary>
    public abstract class PhysicsWorld
	{
        public ShapeFactoryBase shapeFactory;

        public float timeStep = 0.02f;

        private readonly List<PhysicsObject> objects = new List<PhysicsObject>();

        /// <summary>
        /// Counts calls to Step. Elapsed time is derived from it, so 150 steps at 0.02 gives 3
        /// seconds.
        /// </summary>
        public int stepCount;

        /// <summary>
        /// Set by the subclass Sweep before each query and read by PassesFilter during it; the
        /// value stays after the sweep ends.
        /// </summary>
        protected uint queryMask;

        protected PhysicsWorld.ObjectFilter filter;

        public float GetElapsedTime()
        {
            float elapsed = (float)this.stepCount * this.timeStep;
            return elapsed;
        }

        public void SetElapsedTime(float elapsed)
        {
            // Truncates toward zero, so elapsed time falls back to a whole step: 0.05 with a 0.02
            // step gives 2 steps, or 0.04.
            this.stepCount = (int)(elapsed / this.timeStep);
        }

        protected PhysicsWorld()
        {
        }

        /// <summary>
        /// A null object is reported through Fail and not added.
        /// </summary>
        public virtual void AddObject(PhysicsObject physicsObject)
        {
            if (physicsObject != null)
            {
                this.objects.Add(physicsObject);
            }
            else
            {
				App.Globals.Global.Fail("AddPhysicsObject: physicsObject = null");
			}
		}
		
		public virtual void UpdateObject(PhysicsObject physicsObject)
		{
		}
		
		/// <summary>
		/// Calls RemoveObject for each object so subclasses can detach backend bodies. The base
		/// RemoveObject does not touch this list, so it is emptied in one step afterwards.
		/// </summary>
		public virtual bool ClearObjects()
		{
			foreach (PhysicsObject physicsObject in this.objects)
			{
				RemoveObject(physicsObject);
			}
			this.objects.Clear();
			return true;
		}
		
		public bool Sweep(out SweepHit hit, Geometry.Vector3Data from, Geometry.Vector3Data to)
		{
			// uint.MaxValue shares a bit with any nonzero collisionMask, and a null filter accepts
			// everything.
			return Sweep(out hit, from, to, uint.MaxValue, null);
		}
		
		public bool Sweep(out SweepHit hit, Geometry.Vector3Data from, Geometry.Vector3Data to, uint mask)
		{
			return Sweep(out hit, from, to, mask, null);
		}
		
		/// <summary>
		/// A hit is rejected when the object's collisionMask and queryMask have no bit in common:
		/// 0b0100 against 0b0011 gives 0. A null object skips the mask test. Hits that pass the
		/// mask go to the optional filter callback, which has the final say.
		/// </summary>
		protected bool PassesFilter(PhysicsObject physicsObject, Geometry.Vector3Data normal, float fraction)
		{
			if (physicsObject != null && (physicsObject.collisionMask & (long)this.queryMask) == 0L)
			{
				return false;
			}
			return this.filter == null || this.filter(physicsObject, normal, fraction);
		}
		
		public virtual bool Initialize()
		{
			return true;
		}
		
		/// <summary>
		/// Called after the backend step to push each object's new pose into its motion buffer.
		/// </summary>
		protected void CaptureAll()
		{
			foreach (PhysicsObject physicsObject in this.objects)
			{
				physicsObject.CaptureState();
			}
		}
		
		/// <summary>
		/// Called before the backend step so poses written to the motion buffers reach the bodies.
		/// </summary>
		protected void ApplyAll()
		{
			foreach (PhysicsObject physicsObject in this.objects)
			{
				physicsObject.ApplyState();
			}
		}
		
		/// <summary>
		/// The base version only reports a null object; subclasses detach the backend body and then
		/// call this.
		/// </summary>
		public virtual void RemoveObject(PhysicsObject physicsObject)
		{
			if (physicsObject == null)
			{
				App.Globals.Global.Fail("RemovePhysicsObject: physicsObject = null");
			}
		}
		
		public virtual bool Reset()
		{
			return true;
		}
		
		/// <summary>
		/// Only advances the step counter; overrides run the simulation and call this.
		/// </summary>
		public virtual void Step()
		{
			this.stepCount++;
		}
		
		public abstract PhysicsObject CreateObject(CollisionShape shape, bool isTrigger, bool isGhost = false);
		
		public abstract bool Sweep(out SweepHit hit, Geometry.Vector3Data from, Geometry.Vector3Data to, uint mask, PhysicsWorld.ObjectFilter filter);
		
		public delegate bool ObjectFilter(PhysicsObject physicsObject, Geometry.Vector3Data normal, float fraction);
	}
	
	public class Differential : PoweredNode
	{
		public Differential() : base()
		{
		}
		
		/// <summary>
		/// Averages the Current already stored on each connected output; it does not call their
		/// GetAttenuation. That average becomes this node's Current and is returned divided by
		/// gearFactor: outputs 10 and 14 with gearFactor 2 give 12, then 6.
		/// </summary>
		public override float GetAttenuation(float deltaTime)
		{
			float current = 0f;
			int count = 0;
			for (int i = 0; i < 2; i++)
			{
				PoweredNode output = this.Outputs[i];
				if (output != null)
				{
					current += output.Current;
					count++;
				}
			}
			current /= (float)count;
			Current = current;
			float result = current / this.gearFactor;
			return result;
		}
		
		/// <summary>
		/// Takes the parent's values scaled by gearFactor, then adds Voltage times Efficiency to
		/// each wheel output. The wheel's Voltage is added to, not assigned, and outputs that are
		/// not wheels get nothing.
		/// </summary>
		public override void Update(float timeStep)
		{
			this.Voltage = this.Parent.Voltage / this.gearFactor;
			this.Current = this.Parent.Current * this.gearFactor;
			for (int i = 0; i < 2; i++)
			{
				PoweredNode output = this.Outputs[i];
				if (output != null && output is HasOffers.WheelBase)
				{
					HasOffers.WheelBase wheel = output as HasOffers.WheelBase;
					float share = this.Voltage * wheel.Efficiency;
					wheel.Voltage += share;
				}
			}
		}
		
		public float GetSteerAngle()
		{
			// Converts the coupling's steer angle from degrees to radians and scales it by ratio:
			// 30 degrees with ratio 0.5 gives about 0.262.
			float angle = base.Coupling().SteerAngle * Mathf.Deg2Rad * this.ratio;
			return angle;
		}
		
		public void ConnectWheels(HasOffers.WheelBase left, HasOffers.WheelBase right)
		{
			// Slot 0 is left and slot 1 is right; the loops in this class only visit these two
			// slots.
			ConnectOutput(0, left);
			ConnectOutput(1, right);
		}
		
		public bool locked;
		
		public bool reversed;
		
		public float ratio;
		
		public float gearFactor = 1f;
	}
	
	/// <summary>
	/// Result of a PhysicsWorld sweep; fraction is the position of the hit along the from-to
	/// segment, and SweepPhysicsWorld only reports hits with fraction at most 1.
	/// </summary>
	public struct SweepHit
	{
		public float fraction;
		
		public SurfaceData hitSurface;
		
		public Geometry.Vector3Data normal;
		
		public PhysicsObject hitObject;
		
		public Geometry.Vector3Data point;
		
		public SweepHit(float fraction, Geometry.Vector3Data point, Geometry.Vector3Data normal, PhysicsObject hitObject, SurfaceData hitSurface)
		{
			this.fraction = fraction;
			this.point = point;
			this.normal = normal;
			this.hitObject = hitObject;
			this.hitSurface = hitSurface;
		}
	}

	/// <summary>
	/// One contact found by SweepPhysicsWorld.UpdateObject; interval holds the penetration depth
	/// returned by contact detection, and owner is the other object.
	/// </summary>
	public struct ContactInterval
    {
		public float interval;
		
		public SurfaceData surface;
		
		public Geometry.Vector3Data normal;
		
		public PhysicsObject owner;
		
		public Geometry.Vector3Data point;
		
		public ContactInterval(float interval, Geometry.Vector3Data point, Geometry.Vector3Data normal, PhysicsObject owner, SurfaceData surface)
		{
			this.interval = interval;
			this.point = point;
			this.normal = normal;
			this.owner = owner;
			this.surface = surface;
		}
		
		public override string ToString()
		{
			return "Interval: " + this.interval + " Point: " + this.point + " Normal: " + this.normal;
		}
	}
	
	/// <summary>
	/// Engine node: speed is in rpm and drives Voltage through the torque curve, while Current
	/// carries the normalized speed. Throttle doubles as the blend weight while a ramp runs.
	/// </summary>
	public class Engine : PoweredNode
	{
		public Engine() : base()
		{
		}
		
		public bool IsRamping()
		{
			return this.ramping;
		}
		
		/// <summary>
		/// When idle (throttle 0 and no ramp), speed is only raised to idleRpm and its normalized
		/// value is returned. Otherwise the averaged output attenuation is converted to rpm. During
		/// a ramp it is blended with the stored speed by throttle, and throttle advances once rpm
		/// passes the target or demand is 0. With rampDuration 2 and deltaTime 0.02, throttle grows
		/// by 1/(2/40)·0.02 = 0.4 per call, so the ramp ends on the third such call.
		/// </summary>
		public override float GetAttenuation(float deltaTime)
		{
			float current = 0f;
			int count = 0;
			if (throttle == 0f && !this.ramping)
			{
				this.speed = AppControl.MathUtil.Max(this.speed, this.data.idleRpm);
				return ToNormalizedSpeed(this.speed);
			}
			for (int i = 0; i < 2; i++)
			{
				PoweredNode output = this.Outputs[i];
				if (output != null)
				{
					current += output.GetAttenuation(deltaTime);
					count++;
				}
			}
			current /= (float)count;
			// The averaged output value is treated as radians per second.
			float rpm = ToRpm(current);
			if (this.ramping)
			{
				float blend = throttle;
				rpm = rpm * blend + this.speed * (1f - blend);
				if (rpm > this.rampTarget || this.demand == 0f)
				{
                    float rampSteps = 40f;
					float stepDuration = this.rampDuration / rampSteps;
					blend += 1f / stepDuration * deltaTime;
					this.throttle = blend;
					if (blend >= 1f)
					{
						ramping = false;
					}
				}
			}
			this.Current = current;
			// Speed never drops below idleRpm, and Current is then overwritten with the normalized
			// speed, while the caller receives the raw average.
			this.speed = AppControl.MathUtil.Max(rpm, this.data.idleRpm);
			this.Current = ToNormalizedSpeed(this.speed);
			return current;
		}
		
		public override bool TryConnect(HasOffers.Vehicle vehicle)
		{
			bool connected = base.TryConnect(vehicle);
			if (!connected)
			{
				return false;
			}
			// The EngineData comes from vehicle.Config.Tire; a null value fails the connection
			// even though the base connection succeeded.
			data = vehicle.Config.Tire;
			if (data == null)
			{
				App.Globals.Global.Fail("Wheeled vehicle data has no engine part");
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Clears all runtime state but keeps the connected EngineData.
		/// </summary>
		public override void Reset()
		{
			this.demand = 0f;
			this.throttle = 0f;
			this.speed = 0f;
			this.ramping = false;
			this.rampTarget = 0f;
			this.rampDuration = 0f;
			this.shifting = false;
			this.boost = false;
			base.Reset();
		}
		
		/// <summary>
		/// Boost makes the redline test use 90% of speed, so torque keeps coming up to 6000/0.9 ≈
		/// 6667 rpm with the default redline. The speed change is (torque -
		/// maxTorque)/gearCount/massFactor: torque 100 with the defaults gives (100-160)/4/1 = -15
		/// rpm.
		/// </summary>
		public override void Update(float timeStep)
		{
			float torque = 0f;
			float boostFactor = 1f;
			if (this.boost)
			{
				boostFactor = 0.9f;
			}
			if (this.speed * boostFactor < this.data.redline)
			{
				torque = this.GetTorqueAt(this.speed) * this.demand;
			}
			float inverseGears = 1f / this.data.gearCount;
			float inverseMass = 1f / this.data.massFactor;
			float maxTorque = this.data.maxTorque;
			float delta = (torque - maxTorque) * inverseGears * inverseMass;
			float nextSpeed = this.speed + delta;
			if (this.ramping || this.shifting)
			{
				float effectiveSpeed = this.speed * boostFactor;
				// While ramping or shifting with demand, speed above shiftRpm is pinned to
				// shiftRpm.
				if (effectiveSpeed > this.data.shiftRpm && this.demand > 0f)
				{
					this.speed = this.data.shiftRpm;
					nextSpeed = this.data.shiftRpm;
				}
			}
			// When slowing and the coupling turns faster than 5 in either direction, Voltage
			// becomes a drag proportional to speed. When slowing and the coupling is slower than
			// that, Voltage keeps its previous value.
			if (nextSpeed < this.speed)
			{
				if (AppControl.MathUtil.Abs(this.Coupling().Speed()) > 5f)
				{
					this.Voltage = -this.speed * this.data.dragCoefficient;
				}
			}
			else
			{
				this.Voltage = ((maxTorque > torque) ? 1f : torque);
			}
			// The new speed is committed only while throttle is zero; during a ramp,
			// GetAttenuation sets speed instead.
			if (this.throttle == 0d)
			{
				this.speed = nextSpeed;
				this.Current = ToNormalizedSpeed(this.speed);
			}
			base.Update(timeStep);
		}
		
		/// <summary>
		/// Ends any ramp but leaves throttle where the ramp left it.
		/// </summary>
		public void Conductance()
		{
			this.ramping = false;
			this.rampTarget = 0f;
			this.rampDuration = 0f;
		}
		
		public float ToRpm(float angularSpeed)
		{
			// Multiplying by 60 and dividing by 2π turns radians per second into rpm: 10 gives
			// about 95.5.
			float rpm = angularSpeed * 60f / 6.2831855f;
			return rpm;
		}
		
		/// <summary>
		/// Without data the torque is 0. With boost, the curve is read at 90% of rpm and the result
		/// doubled: 5000 rpm reads the curve at 4500 and gives twice that torque.
		/// </summary>
		public float GetTorqueAt(float rpm)
		{
			float torque;
			if (this.data != null)
			{
				float factor = 1f;
				if (this.boost)
				{
					rpm *= 0.9f;
					factor = 2f;
				}
                torque = factor * this.data.InterpolateTorque(rpm);
				return torque;
			}
			torque = 0f;
			return torque;
		}
		
		/// <summary>
		/// Throttle is not reset here; the ramp advances from its current value and finishes when
		/// throttle reaches 1.
		/// </summary>
		public void StartRamp(float target, float duration)
		{
			this.ramping = true;
			this.rampTarget = target;
			this.rampDuration = duration;
		}
		
		private float ToNormalizedSpeed(float rpm)
		{
			float normalized = rpm / 376.99112f;
			return normalized;
		}
		
		public float throttle;
		
		public EngineData data;
		
		public bool shifting;
		
		public bool boost;
		
		public float speed;
		
		/// <summary>
		/// Multiplies curve torque in Update; Gearbox shifts up, or out of neutral, only when it is
		/// above 0.
		/// </summary>
		public float demand;
		
		private float rampTarget;
		
		private float rampDuration;
		
		private bool ramping;
	}
	
	/// <summary>
	/// Gearbox node: scales Voltage and Current between the engine and its outputs by the ratio for
	/// gearIndex, and optionally picks gears from the engine's torque curve. Ratios come from
	/// vehicle.Config.WheelSpec when connecting.
	/// </summary>
	public class Gearbox : PoweredNode
	{
		/// <summary>
		/// Subtracted by deltaTime in UpdateAutoShift, so it uses the same units as the update
		/// step.
		/// </summary>
		private const float ShiftDelay = 1.5f;
		
		/// <summary>
		/// UpdateAutoShift subtracts 1 from the blend, so starting at 0.1 it drops to -0.9 on the
		/// first call. Throttle is then forced to 0 for exactly one update after SetGear.
		/// </summary>
		private const float ShiftBlend = 0.1f;
		
		public Gearbox() : base()
		{
		}
		
		public override float GetAttenuation(float deltaTime)
		{
			// In gear 0 the parent's Current is passed straight back, so outputs are not queried.
			if (this.gearIndex == 0)
			{
				return this.Parent.Current;
			}
			float current = 0f;
			int count = 0;
			for (int i = 0; i < 2; i++)
			{
				PoweredNode output = this.Outputs[i];
				if (output != null)
				{
					current += output.GetAttenuation(deltaTime);
					count++;
				}
			}
			current /= (float)count;
			this.Current = current;
			float ratio = this.ratios.GetRatio(this.gearIndex);
			float result = current / ratio;
			return result;
		}
		
		public override bool TryConnect(HasOffers.Vehicle vehicle)
		{
			if (base.TryConnect(vehicle))
			{
				this.ratios = vehicle.Config.WheelSpec;
				return this.ratios != null;
			}
			return false;
		}
		
		public override void Reset()
		{
			this.gearIndex = 0;
			this.shiftBlend = 0f;
			this.shiftTimer = 0f;
		}
		
		/// <summary>
		/// Without a parent nothing happens. Auto shifting runs first, so a new gear takes effect
		/// in the same update. A zero ratio cuts Voltage but leaves Current as it was.
		/// </summary>
		public override void Update(float timeStep)
		{
			if (this.Parent == null)
			{
				return;
			}
			if (this.autoShift)
			{
				UpdateAutoShift(timeStep);
			}
			float ratio = ratios.GetRatio(gearIndex);
			if (ratio != 0f)
			{
				this.Voltage = this.Parent.Voltage / ratio;
				this.Current = this.Parent.Current * ratio;
			}
			else
			{
				this.Voltage = 0f;
			}
			base.Update(timeStep);
		}
		
		private void SetGear(int gear)
		{
			gearIndex = gear;
			this.shiftBlend = ShiftBlend;
			this.shiftTimer = ShiftDelay;
		}
		
		/// <summary>
		/// Estimates engine torque in the given gear from this node's Current divided by that
		/// gear's ratio, taken as radians per second. A zero ratio or a parent that is not an
		/// Engine gives 0.
		/// </summary>
		private float GetTorqueAtGear(int gear)
		{
			float ratio = this.ratios.GetRatio(gear);
			if (ratio == 0f)
			{
				return 0f;
			}
			if (this.Parent == null || !(this.Parent is Engine))
			{
				return 0f;
			}
			Engine engine = this.Parent as Engine;
			float shaftSpeed = this.Current / ratio;
			float torque = engine.GetTorqueAt(engine.ToRpm(shaftSpeed));
			return torque;
		}
		
		private float GetLoadAtGear(int gear)
		{
			float load = 0f;
            float ratio = ratios.GetRatio(gear);
			if (ratio == 0f)
			{
				return 0f;
			}
			float result = this.Voltage * load / ratio;
			return result;
		}
		
		/// <summary>
		/// Order matters: negative gears only set engine.shifting; a pending blend forces throttle;
		/// a running ramp or shift timer blocks changes. Then neutral with demand goes to gear 1,
		/// and after that the code tries one upshift or, failing that, downshifts.
		/// </summary>
		private void UpdateAutoShift(float deltaTime)
		{
			if (this.Parent == null || !(this.Parent is Engine))
			{
				return;
			}
			Engine engine = this.Parent as Engine;
			EngineData data = engine.data;
			if (data == null)
			{
				return;
			}
			if (this.gearIndex < 0)
			{
				engine.shifting = true;
				return;
			}
			engine.shifting = false;
			if (0f < this.shiftBlend)
			{
				engine.throttle = 0f;
				this.shiftBlend--;
				if (this.shiftBlend >= 0f)
				{
					engine.throttle = 1f;
				}
			}
			if (engine.IsRamping())
			{
				return;
			}
			if (this.shiftTimer > 0f)
			{
				this.shiftTimer -= deltaTime;
				return;
			}
			if (engine.demand > 0f && this.gearIndex == 0)
			{
				SetGear(1);
				return;
			}
			bool shiftedUp = false;
			bool repeatUp;
			do
			{
				repeatUp = false;
				// Upshifts at most one gear per call, and only up to GearCount. Wheel torque
				// (engine torque divided by ratio) in the next gear must beat the current gear,
				// and the next gear's rpm must stay at or above idleRpm.
				if (this.gearIndex < this.ratios.GearCount() && engine.demand > 0f && this.Voltage > 0f)
				{
					int currentGear = this.gearIndex;
					int nextGear = currentGear + 1;
					float nextTorque = this.GetTorqueAtGear(nextGear);
					float currentTorque = this.GetTorqueAtGear(currentGear);
					float nextSpeed = this.Current / this.ratios.GetRatio(nextGear);
					float nextRpm = engine.ToRpm(nextSpeed);
					nextTorque /= this.ratios.GetRatio(nextGear);
					currentTorque /= this.ratios.GetRatio(currentGear);
					if (nextTorque > currentTorque && nextRpm >= data.idleRpm)
					{
						this.gearIndex = nextGear;
						shiftedUp = true;
						this.shiftTimer = ShiftDelay;
					}
				}
			}
			while (repeatUp);
			if (!shiftedUp)
			{
				bool repeatDown;
				do
				{
					repeatDown = false;
					// Downshifts can repeat within one call, dropping several gears down to gear 1
					// while each lower gear gives more wheel torque and stays at or below
					// shiftRpm. Each drop sets a shorter 0.75 timer.
					if (this.gearIndex > 1)
					{
						int currentGear = this.gearIndex;
						int lowerGear = currentGear - 1;
						float lowerTorque = this.GetTorqueAtGear(lowerGear);
						float currentTorque = this.GetTorqueAtGear(currentGear);
						float lowerSpeed = this.Current / this.ratios.GetRatio(lowerGear);
						float lowerRpm = engine.ToRpm(lowerSpeed);
						lowerTorque /= this.ratios.GetRatio(lowerGear);
						currentTorque /= this.ratios.GetRatio(currentGear);
						if (lowerTorque > currentTorque && lowerRpm <= data.shiftRpm)
						{
							this.gearIndex = lowerGear;
							repeatDown = true;
							this.shiftTimer = 0.75f;
						}
					}
				}
				while (repeatDown);
			}
		}
		
		/// <summary>
		/// 0 is neutral and makes GetAttenuation pass the parent's value through; negative values
		/// only set the engine's shifting flag in UpdateAutoShift.
		/// </summary>
		public int gearIndex;
		
		public bool autoShift = true;
		
		private float shiftBlend;
		
		private GearRatios ratios;
		
		private float shiftTimer;
	}
}
