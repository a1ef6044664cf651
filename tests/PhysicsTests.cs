using System;
using App.Registration;
using App.Replay;
using AssetStreaming;
using Circuits;
using ClientFeatures;
using Geometry;
using HasOffers;
using UnityEngine;
using Xunit;

public class PhysicsTests
{
	private static Mesh Floor(float half)
	{
		Mesh mesh = new Mesh();
		mesh.vertices = new UnityEngine.Vector3[]
		{
			new UnityEngine.Vector3(-half, 0f, -half),
			new UnityEngine.Vector3(-half, 0f, half),
			new UnityEngine.Vector3(half, 0f, half),
			new UnityEngine.Vector3(half, 0f, -half)
		};
		mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
		return mesh;
	}

	private static SweepPhysicsWorld WorldWithFloor(float half, out PhysicsObject floor)
	{
		SweepPhysicsWorld world = new SweepPhysicsWorld();
		world.Initialize();
		floor = world.CreateObject(world.shapeFactory.CreateMeshOctree(Floor(half), null), false);
		floor.SetImmovable(true);
		world.AddObject(floor);
		return world;
	}

	[Fact]
	public void DroppedBallsFallAndComeToRestWhereTheyLandOnTheFloorsTriangles()
	{
		PhysicsObject floor;
		SweepPhysicsWorld world = WorldWithFloor(20f, out floor);
		PhysicsObject ball = world.CreateObject(world.shapeFactory.CreateSphere(0.5f), false);
		ball.SetMass(2f);
		ball.motion.SetVector(new Vector3Data(3f, 3f, 0f));
		world.AddObject(ball);
		PhysicsObject small = world.CreateObject(world.shapeFactory.CreateSphere(0.3f), false);
		small.motion.SetVector(new Vector3Data(1f, 3f, -2f));
		world.AddObject(small);

		for (int i = 0; i < 20; i++)
		{
			world.Step();
		}
		Assert.True(ball.motion.CurrentVector().Y < 2.5f);
		Assert.True(ball.GetVelocity().Y < -3f);

		for (int i = 0; i < 280; i++)
		{
			world.Step();
		}
		Vector3Data rest = ball.motion.CurrentVector();
		Assert.InRange(rest.Y, 0.4f, 0.6f);
		Assert.True((rest - new Vector3Data(3f, rest.Y, 0f)).Magnitude() < 0.01f, "ball at " + rest);
		Assert.True(ball.GetVelocity().Magnitude() < 0.05f);
		rest = small.motion.CurrentVector();
		Assert.InRange(rest.Y, 0.2f, 0.4f);
		Assert.True((rest - new Vector3Data(1f, rest.Y, -2f)).Magnitude() < 0.01f, "small ball at " + rest);
	}

	[Fact]
	public void OverlappingBodiesGetAContactThatPushesThemApartWithoutSpeed()
	{
		World world = new World(new BruteForceCollisionResolver());
		world.Gravity = new Vec3(0f, 0f, 0f);
		Body left = new Body(new ClientFeatures.SphereShape(0.5f));
		Body right = new Body(new ClientFeatures.SphereShape(0.5f));
		left.SetPosition(new Vec3(0f, 0f, 0f));
		right.SetPosition(new Vec3(0.5f, 0f, 0f));
		world.AddBody(left);
		world.AddBody(right);

		world.Step(0.02f, false);

		Assert.Single(world.GetContacts());
		Contact contact = world.GetContacts()[0];
		Assert.InRange(contact.Penetration, 0.45f, 0.55f);
		Assert.True(Math.Abs(Math.Abs(contact.Normal.X) - 1f) < 0.01f);
		Assert.True(right.Position.X > 0.5f && left.Position.X < 0f);

		for (int i = 0; i < 100; i++)
		{
			world.Step(0.02f, false);
		}
		Assert.True((right.Position - left.Position).Length() > 0.98f);
		Assert.True(right.LinearVelocity.Length() < 0.01f && left.LinearVelocity.Length() < 0.01f);
	}

	[Fact]
	public void PairFilterThatRefusesLeavesOverlappingBodiesAlone()
	{
		BruteForceCollisionResolver resolver = new BruteForceCollisionResolver();
		World world = new World(resolver);
		world.Gravity = new Vec3(0f, 0f, 0f);
		Body left = new Body(new ClientFeatures.SphereShape(0.5f));
		Body right = new Body(new ClientFeatures.SphereShape(0.5f));
		right.SetPosition(new Vec3(0.8f, 0f, 0f));
		world.AddBody(left);
		world.AddBody(right);
		resolver.AddPairFilter((first, second) => false);

		world.Step(0.02f, false);

		Assert.Empty(world.GetContacts());
		Assert.Equal(0.8f, right.Position.X, 4);
	}

	[Fact]
	public void SweepFindsTheFloorAndHonoursTheCollisionMask()
	{
		PhysicsObject floor;
		SweepPhysicsWorld world = WorldWithFloor(20f, out floor);
		floor.collisionMask = 2;

		SweepHit hit;
		Assert.True(world.Sweep(out hit, new Vector3Data(3f, 5f, 3f), new Vector3Data(3f, -5f, 3f)));
		Assert.Equal(0.5f, hit.fraction, 3);
		Assert.Equal(0f, hit.point.Y, 3);
		Assert.Equal(1f, hit.normal.Y, 3);
		Assert.Same(floor, hit.hitObject);

		Assert.False(world.Sweep(out hit, new Vector3Data(3f, 5f, 3f), new Vector3Data(3f, -5f, 3f), 1u));
		Assert.False(world.Sweep(out hit, new Vector3Data(30f, 5f, 3f), new Vector3Data(30f, -5f, 3f)));
	}

	[Fact]
	public void VehicleOnTheFloorSpeedsUpUnderThrottleAndSlowsUnderBrake()
	{
		PhysicsObject floor;
		SweepPhysicsWorld world = WorldWithFloor(500f, out floor);
		VehicleConfig config = new VehicleConfig();
		config.Tire.torqueRpms.AddRange(new float[] { 0f, 1000f, 3000f, 5000f, 6000f });
		config.Tire.torqueValues.AddRange(new float[] { 250f, 300f, 350f, 300f, 200f });
		config.WheelSpec.Gears.Add(new GearRatios.Entry { Ratio = 0.3f });
		config.WheelSpec.Gears.Add(new GearRatios.Entry { Ratio = 0.5f });
		config.BrakeTorque = 3000f;
		Vehicle car = new Vehicle(config, world, new Vector3Data(0f, 0.8f, 0f));
		for (int i = 0; i < 100; i++)
		{
			car.Step(world.timeStep);
		}
		Assert.True(Math.Abs(car.Speed()) < 0.1f);
		Assert.True(car.Wheels[0].IsGrounded && car.Wheels[3].NormalLoad > 0f);

		car.Throttle = 1f;
		for (int i = 0; i < 150; i++)
		{
			car.Step(world.timeStep);
		}
		float cruising = car.Speed();
		Assert.True(cruising > 5f);
		Assert.True(car.Body().Position.Z > 10f);

		car.Throttle = 0f;
		car.Brake = 1f;
		for (int i = 0; i < 50; i++)
		{
			car.Step(world.timeStep);
		}
		Assert.True(car.Speed() < cruising * 0.5f);
	}

	private static Transform Bones(string prefix)
	{
		Transform hips = new GameObject(prefix + "Hips").transform;
		hips.localPosition = new UnityEngine.Vector3(0f, 1f, 0f);
		Transform spine = new GameObject(prefix + "Spine").transform;
		spine.SetParent(hips, false);
		spine.localPosition = new UnityEngine.Vector3(0f, 0.5f, 0f);
		Transform head = new GameObject(prefix + "Head").transform;
		head.SetParent(spine, false);
		head.localPosition = new UnityEngine.Vector3(0f, 0.4f, 0f);
		Transform top = new GameObject(prefix + "Top").transform;
		top.SetParent(head, false);
		top.localPosition = new UnityEngine.Vector3(0f, 0.2f, 0f);
		return hips;
	}

	[Fact]
	public void RagdollJointsStayWithinTheirLimits()
	{
		SweepPhysicsWorld world = new SweepPhysicsWorld();
		world.Initialize();
		BoneNode source = BoneNode.Build(Bones("source"), null);
		BoneNode target = BoneNode.Build(Bones("target"), null);
		Ragdoll ragdoll = new Ragdoll(world, source, target, false);
		Matrix3x3 inertia = new Matrix3x3(0.05f, 0.05f, 0.05f);
		Vector3Data limits = new Vector3Data(float.MaxValue, float.MaxValue, float.MaxValue);
		ragdoll.AddBody("sourceHips", "sourceSpine", Vector3Data.Zero, 10f, inertia, Matrix3x3.Identity(), false, 0f, 0f, false, limits, Vector3Data.Zero, true);
		ragdoll.AddBody("sourceSpine", "sourceHead", Vector3Data.Zero, 8f, inertia, Matrix3x3.Identity(), false, 0f, 0f, false, limits, Vector3Data.Zero, true);
		ragdoll.AddBody("sourceHead", "sourceTop", Vector3Data.Zero, 4f, inertia, Matrix3x3.Identity(), false, 0f, 0f, false, limits, Vector3Data.Zero, true);
		ragdoll.LinkBodies();
		ragdoll.GetBody(2).PhysicsBody.ApplyImpulseAt(Vector3Data.Zero, new Vector3Data(2f, 0f, 0f));

		for (int step = 0; step < 50; step++)
		{
			for (int i = 0; i < ragdoll.GetBodyCount(); i++)
			{
				PhysicBody body = ragdoll.GetBody(i).PhysicsBody;
				body.ApplyForce(new Vector3Data(0f, -9.81f * body.Mass, 0f));
				body.Integrate(world.timeStep);
			}
			ragdoll.SolveJoints();
			for (int i = 0; i < ragdoll.GetBodyCount(); i++)
			{
				PhysicBody body = ragdoll.GetBody(i).PhysicsBody;
				body.IntegrateBody(world.timeStep);
				body.ClearForces();
			}
			world.stepCount++;
			for (int i = 1; i < ragdoll.GetBodyCount(); i++)
			{
				JointConstraint joint = ragdoll.GetBody(i).ParentJoint.Joint;
				Vector3Data anchorA = joint.BodyA.Position + joint.BodyA.Attitude * joint.AnchorA;
				Vector3Data anchorB = joint.BodyB.Position + joint.BodyB.Attitude * joint.AnchorB;
				Assert.True((anchorA - anchorB).Magnitude() <= joint.AxisLimits[3] + 0.002f, "joint " + i + " apart at step " + step);
			}
		}
		Assert.True(ragdoll.GetBody(2).PhysicsBody.Position.X > 0.1f);
	}

	[Fact]
	public void FloatCurveWrittenToItsStreamReadsBackAndInterpolates()
	{
		FloatCurve curve = new FloatCurve();
		curve.AddFrame(0, 1f);
		curve.AddFrame(10, 3f);
		curve.AddFrame(30, -1f);
		foreach (KeyframeCurveBase.StreamType type in new[] { KeyframeCurveBase.StreamType.ST_FLOAT, KeyframeCurveBase.StreamType.ST_HALF })
		{
			byte[] data = new byte[curve.GetStreamSize(type, true)];
			int offset = 0;
			curve.WriteDeltas(ref data, ref offset);
			int dataOffset = offset;
			curve.WriteStream(ref data, ref offset, type);
			Assert.Equal(data.Length, offset);

			FloatCurve read = new FloatCurve();
			read.ReadStream(data, 0, dataOffset, 3, type);
			Assert.Equal(3, read.GetFrameCount());
			Assert.Equal(30, read.GetLastTime());
			Assert.Equal(3f, read.Sample(10), 3);
			Assert.Equal(2f, read.Sample(5), 3);
			Assert.Equal(1f, read.Sample(20), 3);
		}
	}

	[Fact]
	public void RotationCurveWrittenAsHalvesReadsBackAndInterpolates()
	{
		RotationData start = new RotationData(0f, 0f, 0f, 1f);
		RotationData end = new RotationData(UnityEngine.Quaternion.AngleAxis(90f, UnityEngine.Vector3.up));
		Vector4Curve curve = new Vector4Curve();
		curve.AddFrame(0, start);
		curve.AddFrame(20, end);
		byte[] data = new byte[curve.GetStreamSize(KeyframeCurveBase.StreamType.ST_HALF, true)];
		int offset = 0;
		curve.WriteDeltas(ref data, ref offset);
		int dataOffset = offset;
		curve.WriteStream(ref data, ref offset, KeyframeCurveBase.StreamType.ST_HALF);

		Vector4Curve read = new Vector4Curve();
		read.ReadStream(data, 0, dataOffset, 2, KeyframeCurveBase.StreamType.ST_HALF);
		RotationData middle = read.Sample(10);
		RotationData halfway = new RotationData(UnityEngine.Quaternion.AngleAxis(45f, UnityEngine.Vector3.up));
		Assert.True((middle - halfway).Length() < 0.005f, "halfway is " + middle);
		Assert.Equal(end.W, read.Sample(20).W, 2);
	}

	[Fact]
	public void MatrixAndRotationTurnAVectorAlike()
	{
		UnityEngine.Quaternion unity = UnityEngine.Quaternion.AngleAxis(37f, new UnityEngine.Vector3(1f, 2f, -0.5f).normalized);
		RotationData rotation = new RotationData(unity);
		Vector3Data vector = new Vector3Data(0.3f, -1.2f, 2f);

		Vector3Data byDMatrix = Vector3Data.Transform(vector, DMatrix3.FromQuaternion(rotation));
		Vector3Data byMatrix3x3 = new Matrix3x3(rotation) * vector;
		Vector3Data byQuaternion = new Vector3Data(rotation.ToQuaternion() * vector.ToVector3());

		Assert.True((byDMatrix - byQuaternion).Magnitude() < 1e-4f);
		Assert.True((byMatrix3x3 - byQuaternion).Magnitude() < 1e-4f);
		Assert.True((byDMatrix - vector).Magnitude() > 0.5f);

		RotationData back = RotationData.FromMatrix(DMatrix3.FromQuaternion(rotation));
		RotationData fromMatrix3x3 = new Matrix3x3(rotation).ToQuaternion();
		float sign = (back.W * rotation.W < 0f) ? -1f : 1f;
		Assert.True((RotationData.Scale(back, sign) - rotation).Length() < 1e-4f);
		sign = (fromMatrix3x3.W * rotation.W < 0f) ? -1f : 1f;
		Assert.True((RotationData.Scale(fromMatrix3x3, sign) - rotation).Length() < 1e-4f);
	}
}
