/*
 * Solves a constraint between two PhysicBody objects joined at anchor points with attached frames.
 * init runs once per physics step and builds four rows: rows 0 to 2 use the anchor crossed with
 * each frame column, and row 3 uses the anchor itself. Each row gets world arms, torque-arm and
 * effective-mass matrices and a current position error. SolveVelocity applies impulses when a
 * row's predicted error leaves its AxisLimits radius, SolvePositionError pulls rows 0 to 2 back
 * inside a fixed 0.005 radius with capped forces and optional damping, and SolvePosition replaces
 * both by rigidly placing B on A when IsSimplified is set.
 */
using App.Globals;
using AppControl;
using MathUtil = AppControl.MathUtil;
using Circuits;
using Geometry;
using UnityEngine;

namespace App.Replay
{
    public class JointConstraint
    {
        /// <summary>
        /// Axis limits 0 to 2 come from limits and are raised to at least 0.01; row 3, the anchor
        /// separation row, is always fixed at 0.01. Squares are cached for the per-row magnitude
        /// test. Example: limits (0, 0.2, 0.005) give AxisLimits {0.01, 0.2, 0.01, 0.01}.
        /// </summary>
        public JointConstraint(PhysicBody b1, PhysicBody b2, Vector3Data anchorA, Vector3Data anchorB, Matrix3x3 frameA, Matrix3x3 frameB, Vector3Data limits, Vector3Data maxImpulse, bool applyToA)
        {
            BodyA = b1;
            BodyB = b2;
            for (int t = 0; t < 3; t++)
            {
                AxisLimits[t] = limits[t];
            }
            AxisLimits[3] = 0.01f;
            float num = 0.01f;
            IsSimplified = false;
            // Starting at -1 makes the first solve call run init, as long as the world's step
            // count differs from it.
            iterationCount = -1;
            AnchorA = anchorA;
            AnchorB = anchorB;
            LocalFrameA = frameA;
            LocalFrameB = frameB;
            for (int i = 0; i < 4; i++)
            {
                if (i != 3)
                {
                    if (AxisLimits[i] < num)
                    {
                        AxisLimits[i] = num;
                    }
                }
                else
                {
                    AxisLimits[i] = num;
                }
                AxisLimitsSquared[i] = AxisLimits[i] * AxisLimits[i];
            }
            MaxImpulse = maxImpulse;
            ApplyToA = applyToA;
        }

        /// <summary>
        /// Same limits handling as the full constructor, but with zero anchors and identity frames,
        /// so the anchor and frame fields must be set before the first solve runs init, as
        /// Ragdoll.AddJoint does.
        /// </summary>
        public JointConstraint(PhysicBody b1, PhysicBody b2, Vector3Data limits, Vector3Data maxImpulse, bool applyToA)
        {
            BodyA = b1;
            BodyB = b2;
            float num = 0.01f;
            iterationCount = -1;
            IsSimplified = false;
            AnchorA = Vector3Data.Zero;
            AnchorB = Vector3Data.Zero;
            LocalFrameA = Matrix3x3.Identity();
            LocalFrameB = Matrix3x3.Identity();
            for (int i = 0; i < 4; i++)
            {
                if (i != 3)
                {
                    AxisLimits[i] = limits[i];
                    if (AxisLimits[i] < num)
                    {
                        AxisLimits[i] = num;
                    }
                }
                else
                {
                    AxisLimits[i] = num;
                }
                AxisLimitsSquared[i] = AxisLimits[i] * AxisLimits[i];
            }
            MaxImpulse = maxImpulse;
            ApplyToA = applyToA;
        }

        /// <summary>
        /// AxisLimits is a fresh zero array here, so every row ends at 0.01; BodyA and BodyB stay
        /// null and must be set before any solve.
        /// </summary>
        protected JointConstraint()
        {
            float num = 0.01f;
            IsSimplified = false;
            iterationCount = -1;
            AnchorA = Vector3Data.Zero;
            AnchorB = Vector3Data.Zero;
            LocalFrameA = Matrix3x3.Identity();
            LocalFrameB = Matrix3x3.Identity();
            MaxImpulse = Vector3Data.Zero;
            ApplyToA = true;
            for (int i = 0; i < 4; i++)
            {
                if (i != 3)
                {
                    if (AxisLimits[i] < num)
                    {
                        AxisLimits[i] = num;
                    }
                }
                else
                {
                    AxisLimits[i] = num;
                }
                AxisLimitsSquared[i] = AxisLimits[i] * AxisLimits[i];
            }
        }

        /// <summary>
        /// Rigidly attaches B to A. B's attitude becomes A's attitude times LocalFrameA times the
        /// transpose of LocalFrameB, so both frames coincide in world space, and B's position is
        /// chosen so both anchors land on the same point. The attitude must be written before B's
        /// anchor is transformed, because the position uses the new attitude. tempMatrix and
        /// relativeFrame are scratch and are overwritten here.
        /// </summary>
        public virtual void SolvePosition()
        {
            Matrix3x3.Transpose(ref LocalFrameB, ref tempMatrix);
            Matrix3x3.Multiply(ref LocalFrameA, ref tempMatrix, ref relativeFrame);
            Matrix3x3.Multiply(ref BodyA.Attitude, ref relativeFrame, ref BodyB.Attitude);
            Vector3Data v;
            Matrix3x3.Transform(ref BodyA.Attitude, ref AnchorA, out v);
            Vector3Data v2;
            Matrix3x3.Transform(ref BodyB.Attitude, ref AnchorB, out v2);
            Vector3Data.Subtract(ref v, ref v2, out v);
            Vector3Data.Add(ref BodyA.Position, ref v, out BodyB.Position);
            // v3 is A's WorldInverseInertia applied to A's Torque. B's momentum becomes B's mass
            // times (A's velocity plus v3 crossed with the offset from A to B), the rigid-body
            // point-velocity relation. B's Torque is that same v3 passed through the product of
            // B's Attitude, Orientation and InverseSpin.
            Vector3Data v3;
            Matrix3x3.Transform(ref BodyA.WorldInverseInertia, ref BodyA.Torque, out v3);
            Vector3Data v4;
            Vector3Data.Subtract(ref BodyB.Position, ref BodyA.Position, out v4);
            Vector3Data v5;
            Vector3Data.Cross(ref v3, ref v4, out v5);
            Vector3Data v6;
            Vector3Data.Scale(ref BodyA.Momentum, BodyA.InverseMass, out v6);
            Vector3Data.Add(ref v6, ref v5, out v6);
            Vector3Data.Scale(ref v6, BodyB.Mass, out v6);
            BodyB.SetMomentum(v6);
            Matrix3x3.Multiply(ref BodyB.Attitude, ref BodyB.Orientation, ref tempMatrix);
            Matrix3x3.Multiply(ref tempMatrix, ref BodyB.InverseSpin, ref relativeFrame);
            Matrix3x3.Transform(ref relativeFrame, ref v3, out BodyB.Torque);
        }

        public virtual void SolveVelocity(PhysicsWorld data, int cycle, int numiter)
        {
            // init runs before the IsSimplified check, so arms and errors are refreshed once per
            // step even when the joint only snaps B.
            if (data.stepCount != iterationCount)
            {
                init();
                iterationCount = data.stepCount;
            }
            if (IsSimplified)
            {
                SolvePosition();
                return;
            }
            if (BodyB == null)
            {
                Global.LogErrorMessage("JointConstraintP2.Iterate Error: Body2 is null", null);
                return;
            }
            // For each row, the predicted error is positionError plus dt times the relative
            // velocity at the arms: the linear velocity difference plus each body's torqueArm
            // applied to its Torque. Rows whose limit is float.MaxValue are skipped.
            float timestep = data.timeStep;
            float num = 1f / timestep;
            for (int i = 0; i < 4; i++)
            {
                if (AxisLimits[i] == float.MaxValue)
                {
                    continue;
                }
                Vector3Data v;
                Vector3Data v2;
                Vector3Data.Scale(ref BodyB.Momentum, BodyB.InverseMass, out v2);
                Vector3Data.Scale(ref BodyA.Momentum, BodyA.InverseMass, out v);
                Vector3Data.Subtract(ref v2, ref v, out v);
                Vector3Data v3;
                Matrix3x3.Transform(ref torqueArmB[i], ref BodyB.Torque, out v3);
                Vector3Data v4;
                Matrix3x3.Transform(ref torqueArmA[i], ref BodyA.Torque, out v4);
                Vector3Data v5;
                Vector3Data.Subtract(ref v3, ref v4, out v5);
                Vector3Data.Add(ref v5, ref v, out v5);
                Vector3Data v6;
                Vector3Data.Scale(ref v5, timestep, out v6);
                Vector3Data.Add(ref positionError[i], ref v6, out v6);
                // Only a predicted error outside the row's limit radius triggers an impulse. The
                // target is the same vector shortened to the limit length, and the needed velocity
                // change is (target - predicted)/dt minus the current relative velocity. Example:
                // limit 0.01, predicted (0.03,0,0), dt 0.02 give target (0.01,0,0) and, with zero
                // relative velocity, a correction of (-1,0,0).
                float num2 = v6.SqrMagnitude();
                if (num2 > AxisLimitsSquared[i])
                {
                    float num3 = MathUtil.Sqrt(num2);
                    Vector3Data v7;
                    // A near-zero error skips the row, to avoid dividing by a tiny length.
                    if (num3 > 0.001f)
                    {
                        Vector3Data.Scale(ref v6, AxisLimits[i] / num3, out v7);
                    }
                    else
                    {
                        continue;
                    }
                    Vector3Data v8;
                    Vector3Data.Subtract(ref v7, ref v6, out v8);
                    Vector3Data.Scale(ref v8, num, out v8);
                    Vector3Data v9;
                    Vector3Data.Subtract(ref v8, ref v5, out v9);
                    // v9 becomes a unit direction and num4 the correction's length. Corrections
                    // below 0.001 are ignored, and larger ones are clamped to 25 before being
                    // turned into an impulse.
                    float num4 = v9.NormalizeInPlace();
                    if (num4 < 0.001)
                    {
                        continue;
                    }
                    bool useBodyA = ApplyToA;
                    bool useBodyB = true;
                    if (num4 > 25f)
                    {
                        num4 = 25f;
                    }
                    // num5 is the effective inverse mass along the direction: each included body's
                    // inverse mass plus d·(effectiveMass d), which, given how init builds
                    // effectiveMass, equals (arm × d)·WorldInverseInertia·(arm × d). The impulse
                    // is direction × magnitude / num5, applied with opposite signs to A and B.
                    float num5 = 0f;
                    Vector3Data v10;
                    if (useBodyA)
                    {
                        Matrix3x3.Transform(ref effectiveMassA[i], ref v9, out v10);
                        num5 += Vector3Data.Dot(ref v9, ref v10) + BodyA.InverseMass;
                    }
                    Vector3Data v11;
                    if (useBodyB)
                    {
                        Matrix3x3.Transform(ref effectiveMassB[i], ref v9, out v11);
                        num5 += Vector3Data.Dot(ref v9, ref v11) + BodyB.InverseMass;
                    }
                    Vector3Data v12 = v9 * (num4 / num5);
                    if (useBodyA)
                    {
                        Vector3Data relpos = -v12;
                        BodyA.ApplyImpulseAt(worldArmA[i], relpos);
                    }
                    if (useBodyB)
                    {
                        BodyB.ApplyImpulseAt(worldArmB[i], v12);
                    }
                }
            }
        }

        /// <summary>
        /// Position-correction pass over rows 0 to 2 only; row 3 is not visited, and rows with zero
        /// MaxImpulse are skipped. The outer loop repeats the pass four times. Each pass recomputes
        /// relative velocity from the bodies' current Momentum and Torque but reuses the arms and
        /// positionError that init cached at the start of the step.
        /// </summary>
        public virtual void SolvePositionError(PhysicsWorld data)
        {
            if (IsSimplified)
            {
                return;
            }
            if (data.stepCount != iterationCount)
            {
                init();
                iterationCount = data.stepCount;
            }
            for (int i = 1; i <= 4; i++)
            {
                float timestep = data.timeStep;
                float num = 1f / timestep;
                for (int j = 0; j < 3; j++)
                {
                    if (MaxImpulse[j] == 0f)
                    {
                        continue;
                    }
                    Vector3Data v = BodyB.Momentum * BodyB.InverseMass - BodyA.Momentum * BodyA.InverseMass;
                    Vector3Data v2 = torqueArmB[j] * BodyB.Torque - torqueArmA[j] * BodyA.Torque + v;
                    Vector3Data v3 = positionError[j] + v2 * timestep;
                    float num2 = v3.SqrMagnitude();
                    // 2.5e-05 is 0.005 squared, so errors are pulled back to a fixed 0.005 radius
                    // rather than to AxisLimits. Example: a predicted length of 0.02 gives a
                    // target of v3 scaled by 0.25.
                    if (num2 > 2.5e-05f)
                    {
                        float num3 = MathUtil.Sqrt(num2);
                        Vector3Data zero = Vector3Data.Zero;
                        if (num3 > 0f)
                        {
                            zero = v3 * (0.005f / num3);
                        }
                        Vector3Data v4 = (zero - v3) * num;
                        Vector3Data v5 = v4 - v2;
                        float num4 = v5.NormalizeInPlace();
                        if (num4 < 0.001)
                        {
                            continue;
                        }
                        bool useBodyA = ApplyToA;
                        bool useBodyB = true;
                        float num5 = 0f;
                        if (useBodyA)
                        {
                            num5 += v5.Dot(effectiveMassA[j] * v5) + BodyA.InverseMass;
                        }
                        if (useBodyB)
                        {
                            num5 += v5.Dot(effectiveMassB[j] * v5) + BodyB.InverseMass;
                        }
                        // The magnitude is capped at MaxImpulse for the row. It is applied as a
                        // force and to WorldInertia through the arm cross product, not through
                        // ApplyImpulseAt as in SolveVelocity.
                        float num6 = num4 / num5;
                        if (num6 > MaxImpulse[j])
                        {
                            num6 = MaxImpulse[j];
                        }
                        Vector3Data v6 = v5 * num6;
                        if (useBodyA)
                        {
                            BodyA.WorldInertia -= worldArmA[j].Cross(v6);
                            BodyA.ApplyForce(-v6);
                        }
                        if (useBodyB)
                        {
                            BodyB.WorldInertia += worldArmB[j].Cross(v6);
                            BodyB.ApplyForce(v6);
                        }
                    }
                }
            }
            // Damping removes part of the velocity difference between the bodies. a is A's
            // velocity minus B's, and the force is 0.4·a divided by dt times the summed inverse
            // masses (B always, A only when ApplyToA). Example: a (1,0,0), both masses 1,
            // ApplyToA, dt 0.02 give divisor 0.04, so B gets force (10,0,0) and A gets (-10,0,0).
            if (IsDamped)
            {
                Vector3Data velocityA = BodyA.GetVelocity();
                Vector3Data velocityB = BodyB.GetVelocity();
                Vector3Data a = velocityA - velocityB;
                float num7 = 0.4f;
                Vector3Data impulse = a * (1f - num7);
                float num8 = 1f / BodyB.Mass;
                if (ApplyToA)
                {
                    num8 += 1f / BodyA.Mass;
                }
                num8 *= data.timeStep;
                Vector3Data v7 = (a - impulse) / num8;
                if (ApplyToA)
                {
                    BodyA.ApplyForce(-v7);
                }
                BodyB.ApplyForce(v7);
            }
        }

        /// <summary>
        /// Writes the skew-symmetric cross-product matrix of v, so ret times x equals v cross x.
        /// </summary>
        private void wxMatrix(Vector3Data v, ref Matrix3x3 ret)
        {
            ret.M00 = 0f;
            ret.M01 = -v[2];
            ret.M02 = v[1];
            ret.M10 = v[2];
            ret.M11 = 0f;
            ret.M12 = -v[0];
            ret.M20 = -v[1];
            ret.M21 = v[0];
            ret.M22 = 0f;
        }

        /// <summary>
        /// localArm 0 to 2 are the anchor crossed with each column of the local frame, and localArm
        /// 3 is the anchor itself. The matrix arrays are filled on the first call, detected by a
        /// null torqueArmA[0].
        /// </summary>
        private void init()
        {
            localArmA[3].Set(ref AnchorA);
            localArmB[3].Set(ref AnchorB);
            for (int i = 0; i < 3; i++)
            {
                LocalFrameA.GetColumnInto(i, ref columnA);
                LocalFrameB.GetColumnInto(i, ref columnB);
                Vector3Data.Cross(ref AnchorA, ref columnA, out localArmA[i]);
                Vector3Data.Cross(ref AnchorB, ref columnB, out localArmB[i]);
            }
            if (torqueArmA[0] == null)
            {
                for (int j = 0; j < torqueArmA.Length; j++)
                {
                    torqueArmA[j] = new Matrix3x3(true);
                    torqueArmB[j] = new Matrix3x3(true);
                    effectiveMassA[j] = new Matrix3x3(true);
                    effectiveMassB[j] = new Matrix3x3(true);
                }
            }
            // A row is skipped only when its limit is float.MaxValue and it is row 3 or has zero
            // MaxImpulse. torqueArm is minus skew(arm) times WorldInverseInertia, and
            // effectiveMass is torqueArm times skew(arm); A's effectiveMass is refreshed only when
            // ApplyToA. positionError is (posB + armB) - (posA + armA), which for row 3 is the
            // world gap between the two anchors.
            Vector3Data.Subtract(ref BodyB.Position, ref BodyA.Position, out bodyOffset);
            for (int k = 0; k < 4; k++)
            {
                if (AxisLimits[k] == float.MaxValue && (k == 3 || MaxImpulse[k] == 0f))
                {
                    continue;
                }
                Matrix3x3.Transform(ref BodyA.Attitude, ref localArmA[k], out worldArmA[k]);
                Matrix3x3.Transform(ref BodyB.Attitude, ref localArmB[k], out worldArmB[k]);
                wxMatrix(worldArmA[k], ref skewA);
                wxMatrix(worldArmB[k], ref skewB);
                Matrix3x3.Negate(ref skewA, ref negSkewA);
                Matrix3x3.Negate(ref skewB, ref negSkewB);
                Matrix3x3.Multiply(ref negSkewA, ref BodyA.WorldInverseInertia, ref torqueArmA[k]);
                Matrix3x3.Multiply(ref negSkewB, ref BodyB.WorldInverseInertia, ref torqueArmB[k]);
                if (ApplyToA)
                {
                    Matrix3x3.Multiply(ref torqueArmA[k], ref skewA, ref effectiveMassA[k]);
                }
                Matrix3x3.Multiply(ref torqueArmB[k], ref skewB, ref effectiveMassB[k]);
                Vector3Data.Subtract(ref worldArmB[k], ref worldArmA[k], out positionError[k]);
                Vector3Data.Add(ref positionError[k], ref bodyOffset, out positionError[k]);
            }
        }

        public PhysicBody BodyA;

        public PhysicBody BodyB;

        public bool IsDamped;

        public bool IsSimplified;

        /// <summary>
        /// Per-row cap used by SolvePositionError; zero excludes that row from the pass.
        /// </summary>
        public Vector3Data MaxImpulse;

        public Matrix3x3 LocalFrameA;

        public Matrix3x3 LocalFrameB;

        public Vector3Data AnchorA;

        public Vector3Data AnchorB;

        /// <summary>
        /// When false, BodyA receives no impulse, force or damping, so only B is corrected.
        /// </summary>
        public bool ApplyToA;

        private Vector3Data columnA;

        private Vector3Data columnB;

        /// <summary>
        /// Step count for which init last ran.
        /// </summary>
        private int iterationCount;

        private Vector3Data bodyOffset;

        /// <summary>
        /// Per-row allowed error radius used by SolveVelocity; rows 0 to 2 come from the
        /// constructor, row 3 is fixed.
        /// </summary>
        public float[] AxisLimits = new float[4];

        public float[] AxisLimitsSquared = new float[4];

        private Matrix3x3 skewA = Matrix3x3.Zero();

        private Matrix3x3 negSkewA = Matrix3x3.Zero();

        private Matrix3x3 skewB = Matrix3x3.Zero();

        private Matrix3x3 negSkewB = Matrix3x3.Zero();

        private Matrix3x3[] effectiveMassA = new Matrix3x3[4];

        private Matrix3x3[] effectiveMassB = new Matrix3x3[4];

        private Matrix3x3 tempMatrix = new Matrix3x3();

        private Matrix3x3 relativeFrame = new Matrix3x3();

        private Matrix3x3[] torqueArmA = new Matrix3x3[4];

        private Matrix3x3[] torqueArmB = new Matrix3x3[4];

        private Vector3Data[] localArmA = new Vector3Data[4];

        private Vector3Data[] localArmB = new Vector3Data[4];

        private Vector3Data[] worldArmA = new Vector3Data[4];

        private Vector3Data[] worldArmB = new Vector3Data[4];

        private Vector3Data[] positionError = new Vector3Data[4];
    }
}
