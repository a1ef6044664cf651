/*
 * Computes the force one tire applies to the vehicle body at its contact point each step, using a
 * combined-slip friction model. ComputeForces rebuilds the steered wheel transform, then the
 * contact-patch axes and contact-point velocity, then slip angle and slip ratio, and finally the
 * force, since each step reads fields the previous one wrote. At low speed both slips come from
 * relaxation states integrated over deltaTime rather than from direct velocity ratios. The force
 * is shaped by the TireCurve stored by Attach, capped to a friction limit, and reported with a
 * contact flag and ReactionScale that WheelBase exposes through Resistance.
 */
using System;
using UnityEngine;
using AppControl;
using MathUtil = AppControl.MathUtil;
using Geometry;
using App.Globals;
using LightmapTransfer;
using Circuits;

namespace HasOffers
{
	public class TireModel : WheelBase
	{
		/// <summary>
		/// Factor applied to a relaxation state when its driving speed changes sign, keeping 0.1%
		/// of it so the state restarts almost from zero in the new direction (DifferentialSlip is
		/// also negated).
		/// </summary>
		private const float SignFlipDamping = 0.001f;

		/// <summary>
		/// Relaxed longitudinal slip used at low speed, clamped to [-10, 10].
		/// </summary>
		public float DifferentialSlip;

		/// <summary>
		/// Lateral speed of the previous low-speed update, kept to detect a sign change.
		/// </summary>
		public float PrevLateralSpeed;

		/// <summary>
		/// Longitudinal patch speed of the previous low-speed update, kept to detect a sign change.
		/// </summary>
		public float PrevLongSpeed;

		/// <summary>
		/// Multiplies the squared force cap, so the magnitude cap grows by its square root; the
		/// default 2.5 allows about 1.58 times the base limit.
		/// </summary>
		public float MaxForceMultiplier;

		public float Direction;

		/// <summary>
		/// -1 while the contact point moves backward along the longitudinal patch axis, else 1;
		/// used to flip the sign of the longitudinal force.
		/// </summary>
		public float LongSign;

		/// <summary>
		/// Multiplies the tire curve value before it becomes the normalized force.
		/// </summary>
		public float SlipCurveGain;

		/// <summary>
		/// Relaxed tangent of the slip angle used below the speed threshold; reset to zero when the
		/// direct formula is used or the wheel leaves the ground.
		/// </summary>
		public float LateralIntegral;

		/// <summary>
		/// Unit axes of the contact plane from ComputePatchAxes; zero vectors while the wheel is
		/// airborne.
		/// </summary>
		private Vector3Data patchLateral;

		private Vector3Data patchLongitudinal;

		private TireCurve tireCurve;

		/// <summary>
		/// Velocity the body reports for the contact offset; both slip updates project it onto the
		/// patch axes.
		/// </summary>
		private Vector3Data velocityWorld;

		public override bool ComputeForces(float deltaTime, out Vector3Data point, out Vector3Data force)
		{
			this.WheelTransform = this.GetWheelTransform();
			this.UpdatePatchFrame(deltaTime);
			this.UpdateSlipAngle(deltaTime);
			this.UpdateSlipRatio(deltaTime);
			// While airborne the three updates have already zeroed their state, and this returns
			// false with zero point and force and the contact flag cleared; otherwise
			// ComputeTireForces, which returns true, decides the result.
			if (!this.IsGrounded)
			{
				point = Vector3Data.Zero;
				force = Vector3Data.Zero;
				this.SetContact(false);
				this.ReactionScale = 0f;
				return false;
			}
			return this.ComputeTireForces(deltaTime, out point, out force);
		}

		/// <summary>
		/// Returns true only when the base attach succeeds and the settings carry a TireProfile.
		/// </summary>
		public override bool Attach(Differential differential, WheelSettings settings)
		{
			bool attached = base.Attach(differential, settings);
			if (!attached)
			{
				return false;
			}
			// The radius read back through Susceptance, and used as rolling radius in
			// UpdateSlipRatio, comes from ReactionGain.
			base.SetRadius(settings.ReactionGain);
			if (settings.TireProfile != null)
			{
				this.tireCurve = settings.TireProfile;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Restores the relaxation states and tuning multipliers to their defaults before
		/// base.Reset clears the shared wheel state; the WheelBase constructor calls Reset, so
		/// these defaults hold from construction.
		/// </summary>
		public override void Reset()
		{
			this.patchLateral = Vector3Data.Zero;
			this.patchLongitudinal = Vector3Data.Zero;
			this.velocityWorld = Vector3Data.Zero;
			this.DifferentialSlip = 0f;
			this.PrevLongSpeed = 0f;
			this.LateralIntegral = 0f;
			this.PrevLateralSpeed = 0f;
			this.LongSign = 1f;
			this.Direction = -1f;
			this.SlipCurveGain = 1.5f;
			this.MaxForceMultiplier = 2.5f;
			base.Reset();
		}

		/// <summary>
		/// Takes the transform's column 0 as lateral and column 2 as longitudinal, removes each
		/// one's component along the contact normal and normalizes, so both axes lie in the ground
		/// plane even when the wheel frame is tilted; the removal is exact only for a unit-length
		/// normal.
		/// </summary>
		private void ComputePatchAxes(out Vector3Data longitudinal, out Vector3Data lateral, Vector3Data normal)
		{
			DMatrix3 transform = this.WheelTransform;
			Vector3Data lateralAxis = transform.GetColumn(0);
			float projection = Vector3Data.Dot(lateralAxis, normal);
			lateralAxis += normal * -projection;
			lateralAxis.NormalizeInPlace();
			Vector3Data longitudinalAxis = transform.GetColumn(2);
			projection = Vector3Data.Dot(longitudinalAxis, normal);
			longitudinalAxis += normal * -projection;
			longitudinalAxis.NormalizeInPlace();
			lateral = lateralAxis;
			longitudinal = longitudinalAxis;
		}

		private bool ComputeTireForces(float deltaTime, out Vector3Data point, out Vector3Data force)
		{
			float lateralStiffness = this.tireCurve.LateralStiffness;
			float longitudinalStiffness = this.tireCurve.LongitudinalStiffness;
			float baseFriction = this.tireCurve.BaseFriction;
			float loadSensitivity = this.tireCurve.LoadSensitivity;
			float frictionRatio = this.tireCurve.LongitudinalFrictionRatio;
			float curveShape = this.tireCurve.CurveShape;
			float curvePeak = this.tireCurve.CurvePeak;
			float slipThreshold = this.tireCurve.SlipThreshold;
			// Load used throughout: the wheel's NormalLoad plus the curve's LoadOffset.
			float planeReaction = this.NormalLoad + this.tireCurve.LoadOffset;
			// Friction falls exponentially with load; for example BaseFriction 1.0,
			// LoadSensitivity 0.0001 and a load of 5000 give muY = exp(-0.5) ≈ 0.61, and muX is
			// that times the ratio.
			float muY = baseFriction * MathUtil.Exp(-loadSensitivity * planeReaction);
			float muX = muY * frictionRatio;
			// Each slip is divided by mu times load, so a normalized value of 1 means linear
			// stiffness alone would reach the friction limit; k then combines both directions.
			float normSlipAngle = lateralStiffness * this.TanSlipAngle / (muY * planeReaction);
			float normSlipRatio = longitudinalStiffness * this.SlipVelocity / (muX * planeReaction);
			float slipSquared = normSlipAngle * normSlipAngle + normSlipRatio * normSlipRatio;
			float slipMagnitude = MathUtil.Sqrt(slipSquared);
			bool logDetails = ((PoweredNode)this).Coupling().LogTireDetails;
			if (logDetails)
			{
				// Values are logged as the hexadecimal bit pattern of the double, which shows
				// every bit rather than a rounded decimal.
				Global.LogMessage(string.Format("muY={0:X}", BitConverter.DoubleToInt64Bits((double)muY)), null);
				Global.LogMessage(string.Format("muX={0:X}", BitConverter.DoubleToInt64Bits((double)muX)), null);
				Global.LogMessage(string.Format("planeReaction={0:X}", BitConverter.DoubleToInt64Bits((double)planeReaction)), null);
				Global.LogMessage(string.Format("TanSlipAngle={0:X}", BitConverter.DoubleToInt64Bits((double)this.TanSlipAngle)), null);
				Global.LogMessage(string.Format("SlipVelocity={0:X}", BitConverter.DoubleToInt64Bits((double)this.SlipVelocity)), null);
				Global.LogMessage(string.Format("normSlipAngle={0:X}", BitConverter.DoubleToInt64Bits((double)normSlipAngle)), null);
				Global.LogMessage(string.Format("normSlipRatio={0:X}", BitConverter.DoubleToInt64Bits((double)normSlipRatio)), null);
				Global.LogMessage(string.Format("k2={0:X}", BitConverter.DoubleToInt64Bits((double)slipSquared)), null);
				Global.LogMessage(string.Format("k={0:X}", BitConverter.DoubleToInt64Bits((double)slipMagnitude)), null);
			}
			float latForce;
			float longForce;
			// Near zero combined slip the curve step is skipped and forces are plain stiffness
			// times slip, with no friction or load scaling.
			if (slipMagnitude < 0.0001f)
			{
				longForce = longitudinalStiffness * this.SlipVelocity;
				latForce = lateralStiffness * this.TanSlipAngle;
				bool logDetails2 = ((PoweredNode)this).Coupling().LogTireDetails;
				if (logDetails2)
				{
					Global.LogMessage(string.Concat(new object[]
					{
						"longStiff=",
						longitudinalStiffness,
						" SlipVelocity=",
						this.SlipVelocity
					}), null);
					Global.LogMessage(string.Format("TanSlipAngle={0:X}", BitConverter.DoubleToInt64Bits((double)this.TanSlipAngle)), null);
					Global.LogMessage(string.Format("latForce1={0:X}", BitConverter.DoubleToInt64Bits((double)latForce)), null);
				}
			}
			else
			{
				float curveValue = this.tireCurve.Evaluate(slipMagnitude, curveShape, curvePeak);
				bool logDetails3 = ((PoweredNode)this).Coupling().LogTireDetails;
				if (logDetails3)
				{
					Global.LogMessage(string.Format("R={0:X} SlipCurveMulti={1:X}", BitConverter.DoubleToInt64Bits((double)curveValue), BitConverter.DoubleToInt64Bits((double)this.SlipCurveGain)), null);
				}
				curveValue *= this.SlipCurveGain;
				// Dividing by the length of (longTerm, latTerm) makes (normFx, normFy) have length
				// equal to the scaled curve value, after which mu and load turn it into forces;
				// quarterSlip = k²/4 adds lateral stiffness to the longitudinal term and raises
				// the lateral term as slip grows.
				float quarterSlip = slipSquared / 4f;
				float longTerm = normSlipRatio * (longitudinalStiffness + lateralStiffness * quarterSlip);
				float latTerm = normSlipAngle * lateralStiffness * (1f + quarterSlip);
				float scale = curveValue / MathUtil.Sqrt(longTerm * longTerm + latTerm * latTerm);
				float normFx = scale * longTerm;
				float normFy = -scale * latTerm;
				latForce = normFy * muY * planeReaction;
				longForce = normFx * muX * planeReaction;
				bool logDetails4 = ((PoweredNode)this).Coupling().LogTireDetails;
				if (logDetails4)
				{
					Global.LogMessage(string.Format("normFx={0:X} muX={1:X}", BitConverter.DoubleToInt64Bits((double)normFx), BitConverter.DoubleToInt64Bits((double)muX)), null);
				}
			}
			float forceLengthSquared = latForce * latForce + longForce * longForce;
			// Force cap example: load 4000 and muX 1.0 give maxForce 3400, its square 11.56e6
			// becomes 28.9e6 after the default multiplier 2.5, so force magnitudes beyond about
			// 5376 are scaled down.
			float maxForce = planeReaction * muX * 0.85f;
			float maxForceSquared = maxForce * maxForce;
			maxForceSquared *= this.MaxForceMultiplier;
			bool logDetails5 = ((PoweredNode)this).Coupling().LogTireDetails;
			if (logDetails5)
			{
				Global.LogMessage(string.Concat(new object[]
				{
					"longForce=",
					longForce,
					" k=",
					slipMagnitude
				}), null);
				Global.LogMessage(string.Format("longForce={0:X}", BitConverter.DoubleToInt64Bits((double)longForce)), null);
				Global.LogMessage(string.Format("forceLen2={0:X}", BitConverter.DoubleToInt64Bits((double)forceLengthSquared)), null);
				Global.LogMessage(string.Format("maxForce={0:X}", BitConverter.DoubleToInt64Bits((double)maxForce)), null);
				Global.LogMessage(string.Format("MaxForceMulti={0:X}", BitConverter.DoubleToInt64Bits((double)this.MaxForceMultiplier)), null);
				Global.LogMessage(string.Format("maxForce2={0:X}", BitConverter.DoubleToInt64Bits((double)maxForceSquared)), null);
			}
			// Contact flag and ReactionScale are cleared every call and set again only when slip
			// passes the threshold.
			this.SetContact(false);
			this.ReactionScale = 0f;
			// When the cap applies, forceLengthSquared is at least the limit and above 1e-5, so
			// the division below cannot be by zero.
			bool exceedsLimit = maxForceSquared <= forceLengthSquared && maxForceSquared > 1E-05f;
			if (exceedsLimit)
			{
				// Both components scale by the same ratio, so direction is kept and the magnitude
				// lands exactly on the cap.
				float ratio = MathUtil.Sqrt(maxForceSquared / forceLengthSquared);
				latForce *= ratio;
				longForce *= ratio;
			}
			// Past SlipThreshold the wheel reports contact with ReactionScale = 1 - threshold/|k|;
			// threshold 1 and k = 4 give 0.75, and it approaches 1 as slip grows.
			bool slipping = MathUtil.Abs(slipMagnitude) > slipThreshold;
			if (slipping)
			{
				float slipExcess = 1f - slipThreshold / MathUtil.Abs(slipMagnitude);
				this.SetContact(true);
				this.ReactionScale = slipExcess;
			}
			// Lateral force always opposes the sideways component of the contact velocity, and
			// with no sideways motion it points along +patchLateral; because the absolute value of
			// latForce is used, its sign from either branch above does not matter.
			float lateralSign = 1f;
			float lateralDot = Vector3Data.Dot(this.velocityWorld, this.patchLateral);
			bool movingSideways = lateralDot > 0f;
			if (movingSideways)
			{
				lateralSign = -1f;
			}
			Vector3Data lateralForce = this.patchLateral * MathUtil.Abs(latForce) * lateralSign;
			// Negating by LongSign makes the longitudinal force sign follow the direction of
			// travel along the patch axis.
			Vector3Data longitudinalForce = this.patchLongitudinal * longForce * -this.LongSign;
			force = lateralForce + longitudinalForce;
			bool logForces = ((PoweredNode)this).Coupling().LogTireForces;
			if (logForces)
			{
				string message = "x=" + BitConverter.DoubleToInt64Bits((double)force.X).ToString("X") + " y=" + BitConverter.DoubleToInt64Bits((double)force.Y).ToString("X") + " z=" + BitConverter.DoubleToInt64Bits((double)force.Z).ToString("X");
				Global.LogMessage("forceOut=" + message, null);
			}
			// The force acts at the hub's contact point.
			point = this.Hub.point;
			return true;
		}

		/// <summary>
		/// Produces SlipAngle and TanSlipAngle from the contact velocity split onto the patch axes.
		/// </summary>
		private void UpdateSlipAngle(float deltaTime)
		{
			if (!this.IsGrounded)
			{
				this.SlipAngle = 0f;
				this.TanSlipAngle = 0f;
				this.LateralIntegral = 0f;
				this.PrevLateralSpeed = 0f;
				return;
			}
			Vector3Data lateralAxis = this.patchLateral;
			Vector3Data longitudinalAxis = this.patchLongitudinal;
			bool logForces = ((PoweredNode)this).Coupling().LogTireForces;
			if (logForces)
			{
				Global.LogMessage(string.Format("mVelWorld X={0,16:X} Y={1,16:X} Z={2,16:X}", new object[]
				{
					BitConverter.DoubleToInt64Bits((double)this.velocityWorld.X),
					BitConverter.DoubleToInt64Bits((double)this.velocityWorld.Y),
					BitConverter.DoubleToInt64Bits((double)this.velocityWorld.Z)
				}), null);
			}
			float lateralSpeed = Vector3Data.Dot(lateralAxis, this.velocityWorld);
			float longitudinalSpeed = Vector3Data.Dot(longitudinalAxis, this.velocityWorld);
			float speedSquared = lateralSpeed * lateralSpeed + longitudinalSpeed * longitudinalSpeed;
			bool logDetails = ((PoweredNode)this).Coupling().LogTireDetails;
			if (logDetails)
			{
				Global.LogMessage(string.Format("lV={0,16:X}", BitConverter.DoubleToInt64Bits((double)lateralSpeed)), null);
				Global.LogMessage(string.Format("lU={0,16:X}", BitConverter.DoubleToInt64Bits((double)longitudinalSpeed)), null);
				Global.LogMessage(string.Format("lVt2={0,16:X}", BitConverter.DoubleToInt64Bits((double)speedSquared)), null);
			}
			float relaxationLength = 0.091f;
			float damping = 5E-06f;
			this.Direction = -1f;
			// At a planar contact speed of 5 or more the slip angle comes straight from atan2,
			// which keeps the full angle when moving backward: lateral 1 and longitudinal -10 give
			// about 174°, whose tangent -0.1 is what ComputeTireForces uses.
			bool fastEnough = speedSquared >= 25f;
			if (fastEnough)
			{
				this.SlipAngle = MathUtil.Atan2(lateralSpeed, longitudinalSpeed);
				this.TanSlipAngle = MathUtil.Tan(this.SlipAngle);
				this.LateralIntegral = 0f;
				bool logDetails2 = ((PoweredNode)this).Coupling().LogTireDetails;
				if (logDetails2)
				{
					Global.LogMessage(string.Format("SlipAngle={0,16:X}", BitConverter.DoubleToInt64Bits((double)this.SlipAngle)), null);
					Global.LogMessage(string.Format("TanSlipAngle={0,16:X}", BitConverter.DoubleToInt64Bits((double)this.TanSlipAngle)), null);
				}
			}
			else
			{
				bool signChanged = MathUtil.SignChanged(this.PrevLateralSpeed, lateralSpeed);
				if (signChanged)
				{
					this.LateralIntegral *= SignFlipDamping;
				}
				// Only this branch records the previous lateral speed, so a sign change is judged
				// against the last low-speed update.
				this.PrevLateralSpeed = lateralSpeed;
				float absLongitudinalSpeed = MathUtil.Abs(longitudinalSpeed);
				// LateralIntegral follows d/dt = (lateral - |longitudinal|·state)/0.091, settling
				// at lateral/|longitudinal|, the tangent of the slip angle; lateral 0.5 and
				// longitudinal 2 settle at 0.25, and near zero forward speed the decay term
				// vanishes.
				float delta = lateralSpeed / relaxationLength - absLongitudinalSpeed / relaxationLength * this.LateralIntegral;
				this.LateralIntegral += delta * deltaTime;
				// The small damping term adds a fraction of the rate of change to the output
				// without storing it.
				this.TanSlipAngle = this.LateralIntegral + damping * delta;
				// Clamping to ±10 limits the angle to about ±84° once passed through atan.
				this.TanSlipAngle = MathUtil.Min(10f, this.TanSlipAngle);
				this.TanSlipAngle = MathUtil.Max(-10f, this.TanSlipAngle);
				this.SlipAngle = MathUtil.Atan(this.TanSlipAngle);
				bool logDetails3 = ((PoweredNode)this).Coupling().LogTireDetails;
				if (logDetails3)
				{
					Global.LogMessage(string.Format("lDelta={0:X}", BitConverter.DoubleToInt64Bits((double)delta)), null);
					Global.LogMessage(string.Format("TanSlipAngle={0,16:X}", BitConverter.DoubleToInt64Bits((double)this.TanSlipAngle)), null);
					Global.LogMessage(string.Format("SlipAngle={0,16:X}", BitConverter.DoubleToInt64Bits((double)this.SlipAngle)), null);
				}
			}
		}

		/// <summary>
		/// Sets SlipVelocity, the longitudinal slip fed to ComputeTireForces, by comparing wheel
		/// surface speed with contact-point speed along the patch.
		/// </summary>
		private void UpdateSlipRatio(float deltaTime)
		{
			if (!this.IsGrounded)
			{
				this.SlipVelocity = 0f;
				this.DifferentialSlip = 0f;
				return;
			}
			Vector3Data longitudinalAxis = this.patchLongitudinal;
			bool logDetails = ((PoweredNode)this).Coupling().LogTireDetails;
			if (logDetails)
			{
				Global.LogMessage("mVelWorld=" + this.velocityWorld + " mPatchLong=" + this.patchLongitudinal, null);
			}
			float longPatchSpeed = Vector3Data.Dot(this.velocityWorld, longitudinalAxis);
			// Wheel surface speed is angular velocity times the radius set in Attach.
			float longWheelSpeed = this.AngularVelocity * base.Susceptance();
			bool reversing = longPatchSpeed < 0f;
			if (reversing)
			{
				this.LongSign = -1f;
			}
			else
			{
				this.LongSign = 1f;
			}
			float relaxationLength = 0.11f;
			// Number of relaxation lengths (0.11) covered in one step; above 0.5 the direct ratio
			// is used, so with deltaTime 0.02 that means patch speeds above 2.75.
			float relaxationRatio = MathUtil.Abs(longPatchSpeed) * deltaTime / relaxationLength;
			bool fastEnough = relaxationRatio > 0.5f;
			if (fastEnough)
			{
				// Direct slip ratio: patch speed 20 and wheel speed 22 give slip 0.1, stored
				// negated as -0.1 after clamping to ±10.
				float slip = longWheelSpeed / longPatchSpeed - 1f;
				slip = MathUtil.Max(-10f, slip);
				slip = MathUtil.Min(10f, slip);
				this.SlipVelocity = -slip;
				bool logDetails2 = ((PoweredNode)this).Coupling().LogTireDetails;
				if (logDetails2)
				{
					Global.LogMessage(string.Concat(new object[]
					{
						"SlipVelocity=",
						this.SlipVelocity,
						" lLongWheelSpeed=",
						longWheelSpeed,
						"lLongPatchSpeed=",
						longPatchSpeed
					}), null);
				}
			}
			else
			{
				bool logDetails3 = ((PoweredNode)this).Coupling().LogTireDetails;
				if (logDetails3)
				{
					Global.LogMessage(string.Concat(new object[]
					{
						"LastLongVel=",
						this.PrevLongSpeed,
						" lLongPatchSpeed=",
						longPatchSpeed,
						" DifferentialSlipVelocity=",
						this.DifferentialSlip
					}), null);
				}
				// When travel direction flips, the state is negated and kept at 0.1% to restart
				// nearly fresh.
				bool signChanged = MathUtil.SignChanged(this.PrevLongSpeed, longPatchSpeed);
				if (signChanged)
				{
					this.DifferentialSlip = -this.DifferentialSlip * SignFlipDamping;
				}
				this.PrevLongSpeed = longPatchSpeed;
				float delta;
				// Both forms drive DifferentialSlip toward 1 - wheelSpeed/patchSpeed, the same
				// value the direct branch stores, so switching branches does not jump at steady
				// state; the decay rate is |patchSpeed|/0.11.
				if (longPatchSpeed < 0f)
				{
					delta = (-longPatchSpeed + longWheelSpeed) / relaxationLength + longPatchSpeed / relaxationLength * this.DifferentialSlip;
				}
				else
				{
					delta = (longPatchSpeed - longWheelSpeed) / relaxationLength - longPatchSpeed / relaxationLength * this.DifferentialSlip;
				}
				this.DifferentialSlip += delta * deltaTime;
				this.DifferentialSlip = MathUtil.Max(-10f, this.DifferentialSlip);
				this.DifferentialSlip = MathUtil.Min(10f, this.DifferentialSlip);
				this.SlipVelocity = this.DifferentialSlip;
			}
		}

		/// <summary>
		/// While grounded, stores the contact-point velocity from the body and the patch axes from
		/// the hub normal; when airborne all three are zeroed so later steps see no motion.
		/// </summary>
		private void UpdatePatchFrame(float deltaTime)
		{
			if (!this.IsGrounded)
			{
				this.patchLateral = Vector3Data.Zero;
				this.patchLongitudinal = Vector3Data.Zero;
				this.velocityWorld = Vector3Data.Zero;
			}
			else
			{
				Vector3Data offset = this.ContactOffset;
				this.velocityWorld = ((PoweredNode)this).Coupling().Body().PredictVelocity(offset);
				this.ComputePatchAxes(out this.patchLongitudinal, out this.patchLateral, this.Hub.normal);
			}
		}
	}
}
