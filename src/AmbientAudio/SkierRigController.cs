/*
 * Simulates a skier ragdoll in its own fixed-step physics world, separate from the scene physics.
 * BuildRig creates the world, the ragdoll bodies, a root body and an AxleController that ties both
 * skis and the pelvis to the root; it must run before any other method that touches mRagdoll,
 * mAxle or mWorld. LateUpdate turns clamped frame time into a whole number of SimulateStep calls,
 * and each step writes the root body's pose back to outputTransform. SetEnabled and SetRequested
 * feed one shared effective flag: a request forces it on, and clearing the request falls back to
 * the last SetEnabled value.
 */
using UnityEngine;
using System.Collections.Generic;
using App.Globals;
using App.Replay;
using Circuits;
using Geometry;

namespace AmbientAudio
{
    /// <summary>
    /// Drives a ragdoll rig of the skier with its own physics world
    /// </summary>
    public class SkierRigController : AdSlotHost
    {
        #region Members

        public GameObject rigRoot;
        /// <summary>
        /// Passed to mRagdoll.ApplyLinearImpulse on every SimulateStep, so a non-zero value acts on
        /// each fixed step rather than once per frame.
        /// </summary>
        public Vector3Data externalForce;
        /// <summary>
        /// Gates BuildRig in Start and all stepping in LateUpdate; its value at build time also
        /// decides whether the root body joins bodies and is integrated.
        /// </summary>
        public bool simulationEnabled;
        public Transform outputTransform;
        /// <summary>
        /// Running sum of clamped frame deltas; LateUpdate subtracts the world's elapsed time from
        /// it to find how many steps are still owed.
        /// </summary>
        public float accumulatedTime;
        public float frameDelta;
        public bool gravityEnabled;
        public Transform headAnchor;
        public Transform rootAnchor;
        public Transform tailAnchor;
        /// <summary>
        /// Caps one frame's contribution: a 0.5 s hitch adds only 0.1 s, which at the 0.01 s step
        /// set in BuildRig is at most 10 steps.
        /// </summary>
        public float maxFrameDelta = 0.1f;
        /// <summary>
        /// Every body that SimulateStep clears, applies drag to and integrates.
        /// </summary>
        public List<PhysicBody> bodies = new List<PhysicBody>();

        AxleController mAxle;
        PhysicBody mRootBody;
        /// <summary>
        /// Effective enabled state; changes reach the rig only through ApplyEnabled.
        /// </summary>
        bool mIsEnabled;
        bool mIsRequested;
        /// <summary>
        /// Last value passed to SetEnabled, kept so it can be reapplied when a request is cleared.
        /// </summary>
        bool mEnabledRequest;
        PhysicsWorld mWorld;
        Ragdoll mRagdoll;
        BoneNode mRootNode;
        BoneNode mTailNode;

        #endregion

        public bool GetSolverFlag()
        {
            // Throws if called before BuildRig, since mAxle is only created there.
            return mAxle.UseRestOffset;
        }

        public void SetSolverFlag(bool value)
        {
            mAxle.UseRestOffset = value;
        }

        public bool GetEnabled()
        {
            return mIsEnabled;
        }

        /// <summary>
        /// Example: with a request active, SetEnabled(false) stores false but the effective state
        /// stays true; ApplyEnabled runs only when the effective value actually changes.
        /// </summary>
        public void SetEnabled(bool value)
        {
            mEnabledRequest = value;
            if (GetRequested())
            {
                value = true;
            }
            if (mIsEnabled != value)
            {
                mIsEnabled = value;
                ApplyEnabled(mIsEnabled);
            }
        }

        public bool GetRequested()
        {
            return mIsRequested;
        }

        public void SetRequested(bool value)
        {
            mIsRequested = value;
            // A request forces the rig on regardless of the stored SetEnabled value.
            if (mIsRequested)
            {
                if (mIsEnabled != mIsRequested)
                {
                    mIsEnabled = mIsRequested;
                    ApplyEnabled(mIsEnabled);
                }
            }
            else
            {
                // Once the request is cleared, the stored value decides again, e.g. a false stored
                // earlier now disables the rig.
                SetEnabled(mEnabledRequest);
            }
        }

        public override void Start()
        {
            base.Start();
            if (simulationEnabled)
            {
                BuildRig();
                if (outputTransform != null)
                {
                    // Seeds the root attitude from the output transform so the first step writes
                    // back the same orientation instead of identity.
                    mRootBody.Attitude = new Matrix3x3(outputTransform.rotation);
                    Global.LogInfo("inital rotation: " + mRootBody.Attitude);
                }
            }
        }

        /// <summary>
        /// Copies the given state into the root body and runs the same settle pass as the end of
        /// BuildRig, with no integration, ending in SnapToTargets; unlike BuildRig it leaves the
        /// joint and axle enable flags untouched.
        /// </summary>
        public void ResetRig(PhysicBody state)
        {
            mRootBody.CopyFrom(state);
            mRagdoll.Initialize();
            foreach (PhysicBody body in bodies)
            {
                // Zeroes WorldInertia and force on each body before constraints are solved, as at
                // the start of SimulateStep.
                body.WorldInertia = Vector3Data.Zero;
                body.SetForce(new Vector3Data(0f, 0f, 0f));
            }
            mRagdoll.SolveConstraints(mWorld);
            mAxle.SolvePositionError(mWorld);
            mAxle.UpdateWheelPositions();
            ((JointConstraint)mAxle).SolvePosition();
            mRagdoll.MathHelper();
            mRagdoll.DeactivateRootBody();
            mRagdoll.ResetToRest();
            mRagdoll.SnapToTargets();
        }

        public void BuildRig()
        {
            SweepPhysicsWorld sweepWorld = new SweepPhysicsWorld();
            // 0.01 s per step gives 100 steps per simulated second; LateUpdate divides pending
            // time by this value.
            sweepWorld.timeStep = 0.01f;
            mWorld = sweepWorld;

            mRootNode = BoneNode.Build(rootAnchor, null);
            mTailNode = BoneNode.Build(tailAnchor, null);
            mRagdoll = new Ragdoll(mWorld, mRootNode, mTailNode, true);

            // Shape factors are per unit mass and are scaled below by mass and inertiaScale. Torso
            // x axis: 0.2 × (0.15² + 0.12²) = 0.00738, times 20 × 40 = 800, gives about 5.9.
            Matrix3x3 torsoShape = EllipsoidInertia(new Vector3Data(0.13f, 0.15f, 0.12f));
            Matrix3x3 limbShape = BoxInertia(new Vector3Data(0.05f, 0.13f, 0.05f));
            Matrix3x3 shinShape = BoxInertia(new Vector3Data(0.1f, 0.16f, 0.05f));
            Matrix3x3 headShape = EllipsoidInertia(new Vector3Data(0.13f, 0.13f, 0.13f));
            Matrix3x3 chestShape = EllipsoidInertia(new Vector3Data(0.05f, 0.051f, 0.051f));

            // These locals act as a parameter block: each AddBody call takes whatever was last
            // assigned, so moving or reordering the groups below changes which values a body gets.
            Vector3Data offset = Vector3Data.Zero;
            float mass = 20f;
            float inertiaScale = 40f;
            Matrix3x3 bodyInertia = torsoShape * mass * inertiaScale;
            Matrix3x3 jointInertia = Matrix3x3.Identity() * mass;
            bool parentRelative = true;
            float stiffness = 0.2f;
            float damping = 0f;
            bool limitAngles = true;
            Vector3Data limits = new Vector3Data(0.01f, float.MaxValue, 0.01f);
            Vector3Data strength = new Vector3Data(10f, 0f, 20f);
            bool enableCollision = true;
            bool drivePose = true;

            // The pelvis is added first with no second bone name and is later handed to the
            // AxleController.
            RagdollBody pelvis = mRagdoll.AddBody("bkn_c", null, offset, mass, bodyInertia, jointInertia, parentRelative, stiffness, damping, limitAngles, limits, strength, enableCollision, drivePose);
            bodies.Add(pelvis.PhysicsBody);

            // The thighs reuse offset, stiffness, damping and the flags from the pelvis; only
            // mass, strength, limits and the inertias change.
            mass = 25f;
            strength = new Vector3Data(0f, 10f, 5f);
            limits = Vector3Data.Zero;
            jointInertia = Matrix3x3.Identity() * mass;
            bodyInertia = limbShape * mass * inertiaScale;
            RagdollBody rightThigh = mRagdoll.AddBody("hft_r", "kni_r", offset, mass, bodyInertia, jointInertia, parentRelative, stiffness, damping, limitAngles, limits, strength, enableCollision, drivePose);
            bodies.Add(rightThigh.PhysicsBody);
            RagdollBody leftThigh = mRagdoll.AddBody("hft_l", "kni_l", offset, mass, bodyInertia, jointInertia, parentRelative, stiffness, damping, limitAngles, limits, strength, enableCollision, drivePose);
            bodies.Add(leftThigh.PhysicsBody);

            mass = 10f;
            // The knee group is the only one with float.MaxValue on the x limit rather than the y
            // limit.
            limits = new Vector3Data(float.MaxValue, 1.3f, 0.3f);
            strength = new Vector3Data(0f, 14f, 14f);
            jointInertia = Matrix3x3.Identity() * mass;
            bodyInertia = shinShape * mass * inertiaScale;
            RagdollBody rightShin = mRagdoll.AddBody("kni_r", "frs_r", offset, mass, bodyInertia, jointInertia, parentRelative, stiffness, damping, limitAngles, limits, strength, enableCollision, drivePose);
            bodies.Add(rightShin.PhysicsBody);
            RagdollBody leftShin = mRagdoll.AddBody("kni_l", "frs_l", offset, mass, bodyInertia, jointInertia, parentRelative, stiffness, damping, limitAngles, limits, strength, enableCollision, drivePose);
            bodies.Add(leftShin.PhysicsBody);

            limits = new Vector3Data(0.07f, float.MaxValue, 0.07f);
            strength = new Vector3Data(2f, 0f, 2f);
            mass = 3f;
            jointInertia = Matrix3x3.Identity() * mass;
            bodyInertia = limbShape * mass * inertiaScale;
            RagdollBody rightForearm = mRagdoll.AddBody("elb_2_r", "hnd_r", offset, mass, bodyInertia, jointInertia, parentRelative, stiffness, damping, limitAngles, limits, strength, enableCollision, drivePose);
            bodies.Add(rightForearm.PhysicsBody);
            RagdollBody leftForearm = mRagdoll.AddBody("elb_2_l", "hnd_l", offset, mass, bodyInertia, jointInertia, parentRelative, stiffness, damping, limitAngles, limits, strength, enableCollision, drivePose);
            bodies.Add(leftForearm.PhysicsBody);

            limits = new Vector3Data(0.2f, float.MaxValue, 0.2f);
            strength = new Vector3Data(15f, 0f, 15f);
            mass = 5f;
            jointInertia = Matrix3x3.Identity() * mass;
            bodyInertia = limbShape * mass * inertiaScale;
            RagdollBody rightUpperArm = mRagdoll.AddBody("slt_2_r", "elb_2_r", offset, mass, bodyInertia, jointInertia, parentRelative, stiffness, damping, limitAngles, limits, strength, enableCollision, drivePose);
            bodies.Add(rightUpperArm.PhysicsBody);
            RagdollBody leftUpperArm = mRagdoll.AddBody("slt_2_l", "elb_2_l", offset, mass, bodyInertia, jointInertia, parentRelative, stiffness, damping, limitAngles, limits, strength, enableCollision, drivePose);
            bodies.Add(leftUpperArm.PhysicsBody);

            limits = new Vector3Data(0.15f, float.MaxValue, 0f);
            strength = new Vector3Data(4f, 0f, 2f);
            mass = 10f;
            offset = Vector3Data.Zero;
            jointInertia = Matrix3x3.Identity() * mass;
            bodyInertia = torsoShape * mass * inertiaScale;
            RagdollBody spine = mRagdoll.AddBody("rkn_c", "slt_c", offset, mass, bodyInertia, jointInertia, parentRelative, stiffness, damping, limitAngles, limits, strength, enableCollision, drivePose);
            bodies.Add(spine.PhysicsBody);
            // The chest keeps the spine's mass, limits and strength; only the body inertia
            // differs, from the smaller chest shape.
            jointInertia = Matrix3x3.Identity() * mass;
            bodyInertia = chestShape * mass * inertiaScale;
            RagdollBody chest = mRagdoll.AddBody("brs_c", "slt_c", offset, mass, bodyInertia, jointInertia, parentRelative, stiffness, damping, limitAngles, limits, strength, enableCollision, drivePose);
            bodies.Add(chest.PhysicsBody);

            // The head is the first body in this method with a non-zero offset, 0.2 along y.
            offset = new Vector3Data(0f, 0.2f, 0f);
            mass = 6f;
            strength = new Vector3Data(10f, 0f, 20f);
            limits = new Vector3Data(0.08f, float.MaxValue, 0.04f);
            jointInertia = Matrix3x3.Identity() * mass;
            bodyInertia = headShape * mass * inertiaScale;
            RagdollBody head = mRagdoll.AddBody("hls_1_c", null, offset, mass, bodyInertia, jointInertia, parentRelative, stiffness, damping, limitAngles, limits, strength, enableCollision, drivePose);
            bodies.Add(head.PhysicsBody);

            mass = 2f;
            strength = Vector3Data.Zero;
            limits = Vector3Data.Zero;
            offset = new Vector3Data(0f, 0f, -0.6f);
            // Both poles use a tiny identity inertia and zero strength and limits, then are marked
            // kinematic once both have been added.
            jointInertia = Matrix3x3.Identity() * 0.1f;
            bodyInertia = Matrix3x3.Identity() * 0.1f;
            RagdollBody rightPole = mRagdoll.AddBody("ctrl_stk_r", null, offset, mass, bodyInertia, jointInertia, parentRelative, stiffness, damping, limitAngles, limits, strength, enableCollision, drivePose);
            bodies.Add(rightPole.PhysicsBody);
            RagdollBody leftPole = mRagdoll.AddBody("ctrl_stk_l", null, offset, mass, bodyInertia, jointInertia, parentRelative, stiffness, damping, limitAngles, limits, strength, enableCollision, drivePose);
            rightPole.isKinematic = true;
            leftPole.isKinematic = true;
            bodies.Add(leftPole.PhysicsBody);

            // The skis are the only bodies built with limitAngles false and the lower stiffness
            // 0.05; both settings stay in effect only for these two calls.
            stiffness = 0.05f;
            damping = 0f;
            limits = new Vector3Data(0.1f, float.MaxValue, 0.01f);
            strength = new Vector3Data(100f, 0f, 20f);
            limitAngles = false;
            mass = 5f;
            offset = new Vector3Data(0f, -0.1f, 0f);
            jointInertia = Matrix3x3.Identity() * 0.1f;
            bodyInertia = Matrix3x3.Identity() * 0.1f;
            RagdollBody rightSki = mRagdoll.AddBody("frs_r", null, offset, mass, bodyInertia, jointInertia, parentRelative, stiffness, damping, limitAngles, limits, strength, enableCollision, drivePose);
            bodies.Add(rightSki.PhysicsBody);
            RagdollBody leftSki = mRagdoll.AddBody("frs_l", null, offset, mass, bodyInertia, jointInertia, parentRelative, stiffness, damping, limitAngles, limits, strength, enableCollision, drivePose);
            bodies.Add(leftSki.PhysicsBody);
            // A positive ExtraScalar is what selects these two bodies for the quadratic drag in
            // SimulateStep.
            rightSki.PhysicsBody.ExtraScalar = 0.005f;
            leftSki.PhysicsBody.ExtraScalar = 0.005f;

            // Linking runs only after all bodies have been added.
            mRagdoll.LinkBodies();
            mRagdoll.SetDampingEnabled(true);

            Matrix3x3 rootInertia = Matrix3x3.Diagonal(80f, 80f, 80f);
            mRootBody = new PhysicBody(rootInertia, 40f, Vector3Data.Zero, Matrix3x3.Identity());
            // When simulation is off, the root body is never integrated, though the axle still
            // references it.
            if (simulationEnabled)
            {
                bodies.Add(mRootBody);
            }

            // The axle's BodyA is the body SimulateStep later applies gravity to or pins at the
            // origin.
            mAxle = new AxleController(rightSki, leftSki, pelvis, mRootBody);
            // Joints and the axle stay off during the settle pass, so the pose is solved without
            // drive; the effective joint state is set later by ApplyEnabled.
            mRagdoll.SetJointsEnabled(false);
            mAxle.SetEnabled(false);
            mAxle.SetBothEnabled(false);
            mRagdoll.Initialize();
            foreach (PhysicBody body in bodies)
            {
                body.WorldInertia = Vector3Data.Zero;
                body.SetForce(new Vector3Data(0f, 0f, 0f));
            }
            mRagdoll.SolveConstraints(mWorld);
            mAxle.SolvePositionError(mWorld);
            mAxle.UpdateWheelPositions();
            ((JointConstraint)mAxle).SolvePosition();
            mRagdoll.MathHelper();
            mRagdoll.DeactivateRootBody();
            mRagdoll.ResetToRest();
            mRagdoll.SetJointsEnabled(false);
            // Both sides of the axle end enabled, matching what ApplyEnabled always sets.
            mAxle.SetBothEnabled(true);
        }

        public void LateUpdate()
        {
            if (!simulationEnabled)
            {
                return;
            }

            // Example: deltaTime 0.033 with 0.035 s pending gives 3 steps; integer truncation
            // leaves the rest owed to the next frame.
            frameDelta = Time.deltaTime;
            if (frameDelta > maxFrameDelta)
            {
                frameDelta = maxFrameDelta;
            }
            accumulatedTime += frameDelta;

            float pendingTime = accumulatedTime - mWorld.GetElapsedTime();
            int steps = (int)(pendingTime / mWorld.timeStep);
            // Batch mode and the debug overlay use a fixed step count that ignores pending time,
            // so accumulatedTime and the world clock can drift apart.
            if (Global.IsBatchMode)
            {
                steps = 50;
            }
            else if (Global.showDebugOverlay)
            {
                steps = 10;
            }

            for (int i = 0; i < steps; i++)
            {
                SimulateStep(mRootBody);
            }
        }

        /// <summary>
        /// Restores a pose taken by CaptureSnapshot; the saver holds whatever Save stored, so one
        /// snapshot can be restored more than once.
        /// </summary>
        public void RestoreSnapshot(Ragdoll.PoseSaver snapshot)
        {
            snapshot.Restore(mRagdoll);
        }

        public void SetWorldSpeed(float value)
        {
            mRagdoll.ApplyPose(value);
        }

        public Ragdoll.PoseSaver CaptureSnapshot()
        {
            Ragdoll.PoseSaver snapshot = new Ragdoll.PoseSaver();
            snapshot.Save(mRagdoll);
            return snapshot;
        }

        public void SetWorldFlag(bool value)
        {
            mRagdoll.SetFrozen(value);
        }

        /// <summary>
        /// Step order: clear forces and add ski drag, solve position errors, copy the root from
        /// target, apply the external impulse and gravity, then alternate integration with three
        /// velocity-solve stages, and finally rest the ragdoll and write the output transform.
        /// </summary>
        public void SimulateStep(PhysicBody target)
        {
            mRagdoll.Initialize();
            foreach (PhysicBody body in bodies)
            {
                body.WorldInertia = Vector3Data.Zero;
                body.SetForce(new Vector3Data(0f, 0f, 0f));
                if (body.ExtraScalar > 0f)
                {
                    // drag against the direction of motion
                    Vector3Data velocity = body.Momentum;
                    // Example: momentum (10,0,0) with inverse mass 0.2 gives velocity (2,0,0); the
                    // returned length 2 makes the force −2 × 2 × 0.005 × (1,0,0) = (−0.02,0,0),
                    // growing with the square of speed.
                    velocity *= body.InverseMass;
                    float speed = velocity.NormalizeInPlace();
                    body.ApplyForce(-speed * speed * body.ExtraScalar * velocity);
                }
            }

            mAxle.SolvePositionError(mWorld);
            mRagdoll.SolveConstraints(mWorld);
            // LateUpdate passes mRootBody itself as target; another caller can pass a different
            // body to drive the root from outside.
            mRootBody.CopyFrom(target);
            mRagdoll.ApplyLinearImpulse(externalForce);

            if (simulationEnabled)
            {
                if (gravityEnabled)
                {
                    // SetForce replaces rather than adds, giving BodyA (0, −392.4, 0); dropping
                    // below y = 0 adds an upward impulse of 100 on that step.
                    mAxle.BodyA.SetForce(new Vector3Data(0f, -9.81f, 0f) * 40f);
                    if (mAxle.BodyA.Position.Y < 0f)
                    {
                        mAxle.BodyA.ApplyImpulse(Vector3Data.Up * 100f);
                    }
                }
                else
                {
                    // With gravity off, BodyA is pinned at the origin on every step.
                    mAxle.BodyA.Position = Vector3Data.Zero;
                }
            }

            foreach (PhysicBody body in bodies)
            {
                body.Integrate(mWorld.timeStep);
            }

            // Axle and ragdoll velocity solving alternate so each sees the other's corrections;
            // the three stages differ only in pass count and in the last argument, 3, then 1, then
            // 15.
            for (int i = 0; i < 3; i++)
            {
                mAxle.SolveVelocity(mWorld, 1, 3);
                mRagdoll.SolveJoints();
            }

            for (int i = 0; i < 2; i++)
            {
                mAxle.SolveVelocity(mWorld, 1, 1);
                mRagdoll.SolveJoints();
            }

            foreach (PhysicBody body in bodies)
            {
                body.Integrate(mWorld.timeStep);
            }

            for (int i = 0; i < 4; i++)
            {
                mAxle.SolveVelocity(mWorld, 1, 15);
                mRagdoll.SolveJoints();
            }

            foreach (PhysicBody body in bodies)
            {
                body.IntegrateBody(mWorld.timeStep);
            }

            mRagdoll.ResetToRest();
            // Counted once per step, however many steps the current frame runs.
            mWorld.stepCount++;

            if (outputTransform != null)
            {
                // Only the root body's pose reaches the scene; the ragdoll bodies stay in the
                // private world.
                outputTransform.position = mRootBody.Position.ToVector3();
                outputTransform.rotation = mRootBody.Attitude.ToQuaternion().ToQuaternion();
            }
        }

        #region Helper Methods

        void ApplyEnabled(bool enabled)
        {
            // Before BuildRig there is no rig to change, so only the flag fields are updated.
            if (mRagdoll == null)
            {
                return;
            }

            mRagdoll.SetFrozen(false);
            mRagdoll.SetJointsEnabled(enabled);
            mAxle.SetEnabled(enabled);
            // Set to true on both enable and disable; only the joints and the axle's own flag
            // follow the argument.
            mAxle.SetBothEnabled(true);
        }

        /// <summary>
        /// Inertia of a box with the given half extents per unit mass
        /// </summary>
        Matrix3x3 BoxInertia(Vector3Data size)
        {
            // The one-third factor applied to half extents equals the full-size box formula
            // m·(2a)²/12 per unit mass; the limb shape gives xx = (0.13² + 0.05²)/3 ≈ 0.0065.
            float xx = 0.33333334f * (size.Y * size.Y + size.Z * size.Z);
            float yy = 0.33333334f * (size.X * size.X + size.Z * size.Z);
            float zz = 0.33333334f * (size.X * size.X + size.Y * size.Y);
            return new Matrix3x3(xx, yy, zz);
        }

        /// <summary>
        /// Inertia of an ellipsoid with the given radii per unit mass
        /// </summary>
        Matrix3x3 EllipsoidInertia(Vector3Data size)
        {
            // The one-fifth factor is the solid ellipsoid formula with radii; the head's radius of
            // 0.13 gives 0.2 × 2 × 0.0169 ≈ 0.0068 on each axis.
            float xx = 0.2f * (size.Y * size.Y + size.Z * size.Z);
            float yy = 0.2f * (size.X * size.X + size.Z * size.Z);
            float zz = 0.2f * (size.X * size.X + size.Y * size.Y);
            return new Matrix3x3(xx, yy, zz);
        }

        #endregion
    }
}
