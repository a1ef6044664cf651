/*
 * Couples a main body to an axle body as one joint and drives two extra joints that tie the same
 * main body to a left and a right wheel. The constructor computes fixed anchors and frames for all
 * three joints. Each solver pass runs the wheel joints before the axle joint. Between the wheel
 * position pass and the axle position pass, UpdateWheelPositions recomputes every anchor from the
 * current bone poses, so the axle target follows the lower wheel.
 */
using AppControl;
using MathUtil = AppControl.MathUtil;
using Circuits;
using Geometry;

namespace App.Replay
{
	public class AxleController : JointConstraint
	{
		/// <summary>
		/// When true, the axle target height follows the wheels; when false it stays fixed at 0.1.
		/// </summary>
		public bool UseRestOffset;

		private PhysicBody body;

		private RagdollBody leftWheel;

		private RagdollBody axle;

		private JointConstraint leftJoint;

		private RagdollBody rightWheel;

		private JointConstraint rightJoint;

		public AxleController(RagdollBody leftWheel, RagdollBody rightWheel, RagdollBody axle, PhysicBody body)
		{
			this.leftWheel = leftWheel;
			this.rightWheel = rightWheel;
			this.axle = axle;
			this.body = body;
			this.BodyA = this.body;
			base.BodyB = this.axle.PhysicsBody;
			base.ApplyToA = false;
			// float.MaxValue on all four axes leaves the axle joint with no effective limit on any
			// of them.
			for (int i = 0; i < 4; i++)
			{
				base.AxisLimits[i] = 3.40282347E+38f;
			}
			this.UseRestOffset = true;
			Matrix3x3 identity = Matrix3x3.Identity();
			Vector3Data restPoint = new Vector3Data(0f, 0.1f, 0f);
			Matrix3x3 boneRotation = new Matrix3x3(axle.BoneNode.WorldRotation);
			// The transpose serves as the inverse rotation, taking the world-space target point
			// into the axle bone's local frame.
			Matrix3x3 localRotation = boneRotation.Transposed() * identity;
			Matrix3x3 boneRotationCopy = new Matrix3x3(axle.BoneNode.WorldRotation);
			Vector3Data localOffset = boneRotationCopy.Transposed() * (restPoint - new Vector3Data(axle.BoneNode.WorldPosition));
			// The target is carried through bind space, then into world space via BodyAxes and
			// WorldCenter, then into the main body's local frame, so both joint sides describe the
			// same point.
			Matrix3x3 bindRotation = axle.BindPose * localRotation;
			Vector3Data bindOffset = axle.BindPose * localOffset + this.axle.BindOffset;
			Matrix3x3 worldRotation = axle.BodyAxes * bindRotation;
			Vector3Data worldOffset = axle.BodyAxes * bindOffset + this.axle.WorldCenter;
			Matrix3x3 bodyRotation = body.Attitude.Transposed() * worldRotation;
			Vector3Data bodyOffset = body.Attitude.Transposed() * (worldOffset - body.Position);
			base.AnchorB = bindOffset;
			base.LocalFrameB = bindRotation;
			base.AnchorA = bodyOffset;
			base.LocalFrameA = bodyRotation;
			Vector3Data offsetB = Vector3Data.Zero;
			bool simplified = false;
			Vector3Data offsetA = Vector3Data.Zero;
			this.leftJoint = new JointConstraint(body, this.leftWheel.PhysicsBody, offsetA, offsetB, simplified);
			// Axis 1 is left unlimited, while axes 0, 2 and 3 get small limits; the right wheel
			// repeats these values.
			this.leftJoint.AxisLimits[0] = 0.05f;
			this.leftJoint.AxisLimits[1] = 3.40282347E+38f;
			this.leftJoint.AxisLimits[2] = 0.01f;
			this.leftJoint.AxisLimits[3] = 0.01f;
			this.rightJoint = new JointConstraint(body, this.rightWheel.PhysicsBody, offsetA, offsetB, simplified);
			this.rightJoint.AxisLimits[0] = 0.05f;
			this.rightJoint.AxisLimits[1] = 3.40282347E+38f;
			this.rightJoint.AxisLimits[2] = 0.01f;
			this.rightJoint.AxisLimits[3] = 0.01f;
			// These anchors are set again on each UpdateWheelPositions call.
			this.leftJoint.AnchorA = new Vector3Data(this.leftWheel.BoneNode.WorldPosition);
			this.leftJoint.AnchorB = Vector3Data.Zero;
			this.leftJoint.LocalFrameB = Matrix3x3.Identity();
			this.leftJoint.LocalFrameA = Matrix3x3.Identity();
			this.rightJoint.AnchorA = new Vector3Data(this.rightWheel.BoneNode.WorldPosition);
			this.rightJoint.AnchorB = Vector3Data.Zero;
			this.rightJoint.LocalFrameB = Matrix3x3.Identity();
			this.rightJoint.LocalFrameA = Matrix3x3.Identity();
		}

		/// <summary>
		/// Wheel joints go first, so the axle joint solves against wheel velocities already
		/// corrected in this iteration.
		/// </summary>
		public override void SolveVelocity(PhysicsWorld world, int iteration, int iterationCount)
		{
			this.leftJoint.SolveVelocity(world, iteration, iterationCount);
			this.rightJoint.SolveVelocity(world, iteration, iterationCount);
			base.SolveVelocity(world, iteration, iterationCount);
		}

		public override void SolvePositionError(PhysicsWorld world)
		{
			this.leftJoint.SolvePositionError(world);
			this.rightJoint.SolvePositionError(world);
			// Anchors are refreshed after the wheels have moved and before the axle's own position
			// solve, which then uses them.
			this.UpdateWheelPositions();
			base.SolvePositionError(world);
		}

		public void SolvePosition()
		{
		}

		public void Reset()
		{
		}

		/// <summary>
		/// Only the two wheel joints change here, and SetEnabled changes only the axle joint.
		/// </summary>
		public void SetBothEnabled(bool enabled)
		{
			this.leftJoint.IsSimplified = enabled;
			this.rightJoint.IsSimplified = enabled;
		}

		public void SetEnabled(bool enabled)
		{
			base.IsSimplified = enabled;
		}

		public void UpdateWheelPositions()
		{
			Vector3Data leftAxis = this.leftWheel.BoneNode.WorldRotation.GetColumn(2);
			Vector3Data leftPosition = this.leftWheel.BoneNode.WorldPosition;
			Vector3Data rightAxis = this.rightWheel.BoneNode.WorldRotation.GetColumn(2);
			Vector3Data rightPosition = this.rightWheel.BoneNode.WorldPosition;
			// Lift is the absolute vertical part of the wheel's third rotation column, scaled by
			// 0.04; for a component of 0.5 it is 0.02, and anchor y becomes 0.02 - 0.01 = 0.01.
			float leftLift = MathUtil.Abs(leftAxis[1] * 0.04f);
			float rightLift = MathUtil.Abs(rightAxis[1] * 0.04f);
			this.leftJoint.AnchorA = this.leftWheel.BoneNode.WorldPosition;
			// The x and z of the wheel's world position are kept, but y is replaced by the
			// lift-based height.
			this.leftJoint.AnchorA[1] = leftLift - 0.01f;
			// The frame is the wheel's world rotation with its bind rotation removed.
			this.leftJoint.LocalFrameA = this.leftWheel.BoneNode.WorldRotation * this.leftWheel.BindPose.Transposed();
			this.leftJoint.AnchorB = Vector3Data.Zero;
			this.leftJoint.LocalFrameB = Matrix3x3.Identity();
			this.rightJoint.AnchorA = this.rightWheel.BoneNode.WorldPosition;
			this.rightJoint.AnchorA[1] = rightLift - 0.01f;
			this.rightJoint.LocalFrameA = this.rightWheel.BoneNode.WorldRotation * this.rightWheel.BindPose.Transposed();
			Matrix3x3 identity = Matrix3x3.Identity();
			float height;
			if (this.UseRestOffset)
			{
				// Uses the lower wheel: left y 0.3 with lift 0.02 gives 0.28, right y 0.25 with
				// lift 0 gives 0.25, so height is 0.25 + 0.06 = 0.31.
				height = MathUtil.Min(-MathUtil.Abs(leftLift) + leftPosition[1], -MathUtil.Abs(rightLift) + rightPosition[1]) + 0.06f;
			}
			else
			{
				height = 0.1f;
			}
			Vector3Data target = new Vector3Data(0f, height, 0f);
			Matrix3x3 localRotation = this.axle.BoneNode.WorldRotation.Transposed() * identity;
			// Same world-to-bind conversion as in the constructor, but only side B is updated;
			// AnchorA and LocalFrameA keep their constructor values.
			Vector3Data localOffset = this.axle.BoneNode.WorldRotation.Transposed() * (target - this.axle.BoneNode.WorldPosition);
			Matrix3x3 bindRotation = this.axle.BindPose * localRotation;
			Vector3Data bindOffset = this.axle.BindPose * localOffset + this.axle.BindOffset;
			base.AnchorB = bindOffset;
			base.LocalFrameB = bindRotation;
		}
	}
}
