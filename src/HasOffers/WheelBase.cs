/*
 * Shared wheel state for tire models on a powered node: spin, slip and load values, a transform
 * steered by the differential's angle, and accessors for settings, radius and the contact flag.
 * Forces from a subclass's ComputeForces go through AddWork, which pushes them into the body and
 * adds their axle torque to Voltage; Integrate then turns Voltage into angular velocity and spin
 * angle.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using AppControl;
using MathUtil = AppControl.MathUtil;
using Geometry;
using App.Globals;
using LightmapTransfer;
using Circuits;

namespace HasOffers
{
	public class WheelBase : PoweredNode
	{
		/// <summary>
		/// Snapshot of one wheel's suspension and contact values that Blend interpolates.
		/// </summary>
		public struct WheelState
		{
			public float Travel;

			public Vector3Data Position;

			public Vector3Data Velocity;

			public bool Grounded;

			public float Load;

			public float Slip;

			/// <summary>
			/// Linear blend, t = 0 giving from and t = 1 giving to; Position is normalized
			/// afterward, and Grounded is not touched.
			/// </summary>
			public void Blend(WheelState from, WheelState to, float t)
			{
				this.Load = from.Load * (1f - t) + to.Load * t;
				this.Travel = from.Travel * (1f - t) + to.Travel * t;
				this.Slip = from.Slip * (1f - t) + to.Slip * t;
				this.Velocity = from.Velocity * (1f - t) + to.Velocity * t;
				this.Position = from.Position * (1f - t) + to.Position * t;
				this.Position.NormalizeInPlace();
			}
		}

		public float SpinAngle;

		public float AngularVelocity;

		public SweepHit Hub;

		public bool IsGrounded;

		public Vector3Data PreviousPosition;

		public Vector3Data ContactOffset;

		public float SlipAngle;

		public float SlipVelocity;

		public float NormalLoad;

		public float TanSlipAngle;

		private Differential differential;

		protected float ReactionScale;

		protected DMatrix3 WheelTransform;

		private WheelSettings settings;

		private float radius;

		private bool contact;

		public WheelBase()
		{
			this.Reset();
		}

		[SpecialName]
		public WheelSettings Conductance()
		{
			return this.settings;
		}

		[SpecialName]
		protected void SetSettings(WheelSettings value)
		{
			this.settings = value;
		}

		[SpecialName]
		public float Susceptance()
		{
			return this.radius;
		}

		[SpecialName]
		protected void SetRadius(float value)
		{
			this.radius = value;
		}

		/// <summary>
		/// ReactionScale while the contact flag is set, else 0.
		/// </summary>
		[SpecialName]
		public float Resistance()
		{
			return (!this.Reactance()) ? 0f : this.ReactionScale;
		}

		[SpecialName]
		public bool Reactance()
		{
			return this.contact;
		}

		[SpecialName]
		protected void SetContact(bool value)
		{
			this.contact = value;
		}

		/// <summary>
		/// Clears the stored differential before deferring to the base, so Coupling then returns 0
		/// until Attach runs again.
		/// </summary>
		public override bool IsEnabled()
		{
			this.differential = null;
			return base.IsEnabled();
		}

		public override void Reset()
		{
			this.AngularVelocity = 0f;
			this.SpinAngle = 0f;
			this.SlipAngle = 0f;
			this.TanSlipAngle = 0f;
			this.SlipVelocity = 0f;
			this.NormalLoad = 0f;
			this.SetContact(false);
			this.ReactionScale = 0f;
			base.Reset();
		}

		/// <summary>
		/// Applies the force to the body, then adds its torque about PreviousPosition, projected on
		/// the axle (transform column 0), to Voltage for Integrate to consume.
		/// </summary>
		public virtual bool AddWork(Vector3Data point, Vector3Data force)
		{
			base.Coupling().Body().ApplyForceAt(point, force);
			DMatrix3 transform = this.WheelTransform;
			Vector3Data axle = transform.GetColumn(0);
			Vector3Data previous = this.PreviousPosition;
			Vector3Data offset = point - previous;
			Vector3Data torque = Vector3Data.Cross(offset, force);
			float work = Vector3Data.Dot(torque, axle);
			this.Voltage += work;
			return true;
		}

		public virtual bool ComputeForces(float deltaTime, out Vector3Data point, out Vector3Data force)
		{
			point = Vector3Data.Zero;
			force = Vector3Data.Zero;
			return false;
		}

		/// <summary>
		/// Steer angle from the attached differential, or 0 when none is attached.
		/// </summary>
		public float Coupling()
		{
			bool detached = this.differential == null;
			float result;
			if (detached)
			{
				result = 0f;
			}
			else
			{
				result = this.differential.GetSteerAngle();
			}
			return result;
		}

		protected DMatrix3 GetWheelTransform()
		{
			DMatrix3 bodyTransform = base.Coupling().Orientation();
			float angle = this.Coupling();
			// Unsteered wheels reuse the body orientation as is; otherwise a rotation about Up by
			// the steer angle is applied on the left.
			bool straight = angle == 0f;
			DMatrix3 result;
			if (straight)
			{
				result = bodyTransform;
			}
			else
			{
				DMatrix3 rotation = DMatrix3.FromAxisAngle(Vector3Data.Up, this.Coupling());
				result = rotation * bodyTransform;
			}
			return result;
		}

		/// <summary>
		/// Settings must be stored before Conductance is read back below; the connection result is
		/// what this returns.
		/// </summary>
		public virtual bool Attach(Differential differential, WheelSettings settings)
		{
			this.differential = differential;
			this.SetSettings(settings);
			this.Parent = differential;
			base.Resistance(this.Conductance().NominalRadius);
			this.Reactance(this.Conductance().ContactScale);
			return base.TryConnect(this.differential.Coupling());
		}

		public void Integrate(float deltaTime)
		{
			this.AngularVelocity += this.Voltage * base.Conductance() * base.Susceptance() * deltaTime;
			this.SpinAngle += this.AngularVelocity * deltaTime;
			this.Current = this.AngularVelocity;
			// Wraps the angle into [0, 2π) even when negative: -1 becomes about 5.28.
			this.SpinAngle = MathUtil.Mod(MathUtil.Mod(this.SpinAngle, 6.28318548f) + 6.28318548f, 6.28318548f);
		}
	}
}
