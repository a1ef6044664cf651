/*
 * Simulates a ski rigid body over a physics world, one fixed time step per Step call. Each step
 * saves the body pose and resets forces to gravity. It then picks a stance band that selects
 * weather-dependent grip, damping and drag, applies ground or air forces, and integrates once to
 * find where the body would go. When a downward sweep finds ground, the pose is rewound and
 * integrated again with contact impulses from four or eight probe points. Airborne tracking, a
 * surface-aligned display rotation and a velocity taken from the position change are updated last.
 * SkierSnapshot copies the mutable state out and back, so a run can be rewound and replayed with
 * the same random sequence.
 */
using System.Collections.Generic;

namespace App.Replay
{
	using Circuits;
	using Configuration;
	using Geometry;
	using UnityEngine;
	using AppControl;
	using MathUtil = AppControl.MathUtil;
	using App.Globals;
	using App.Controls;
	using Magic.Game.Common.User;

	/// <summary>
	/// Callers set SteerInput, SteerOverride, LeanInput, TurnInput and AirTime between steps and
	/// read Speed, Height, NetForce and SlipAngle afterwards; nearly every branch below splits on
	/// IsAdvanced.
	/// </summary>
	public class Skier
	{
		private const float ReserveFactorLow = 2.5f;
		/// <summary>
		/// Acceleration per unit mass pushed into the surface while the post-landing press timer
		/// runs.
		/// </summary>
		private const float LandingPressForce = 15.0f;
		/// <summary>
		/// Used in three places: the advanced-mode takeoff height, the press duration after a hard
		/// landing, and the fraction of the load tilt that UpdatePitch follows.
		/// </summary>
		private const float TuningFactor = 0.3f;
		private const float ReserveFactorHigh = 7.5f;
		/// <summary>
		/// Units of stanceBlend per second, so crossing the whole 0..1 range takes about 0.74 s.
		/// </summary>
		private const float StanceRate = 1.35f;
		private const float AirBoostFactor = 0.5f;
		public float Speed;
		public float Height;
		public Vector3Data NetForce;
		public bool DebugMode = false;
		public bool IsAdvanced;
		/// <summary>
		/// A negative value means the current weather is used; a forced value is honoured only in
		/// advanced mode.
		/// </summary>
		public float ForcedWeather = -1f;
		public float TurnInput;
		public float Stance;
		public bool IsGrounded;
		public float AirTime;
		public float SteerInput;
		/// <summary>
		/// A nonzero value replaces SteerInput and also turns off the steering correction torque.
		/// </summary>
		public float SteerOverride;
		public float LeanInput;
		public bool IsAirborne;
		public float SlipAngle;
		public bool LogPositions = false;
		public bool UseSurfaceNormal;
		public bool IsCrashed;
		private float turnDegrees;
		private float groundDrag;
		private float pressTimer;
		private GameObject debugCube;
		private GameObject debugBoard;
		/// <summary>
		/// Board-local probe points: four bottom corners, plus four top corners in advanced mode.
		/// </summary>
		private List<Vector3Data> contactOffsets = new List<Vector3Data> ();
		/// <summary>
		/// Pushed only while a debug board exists, and sampled by UpdateDebugBoard.
		/// </summary>
		private DoubleBufferedPose boardPose = new DoubleBufferedPose (true);
		private Vector3Data flatForward;
		private float terrainScale;
		private float lateralDamping;
		/// <summary>
		/// Base drag coefficients; UpdateBand rescales the working groundDrag and airDrag from
		/// these every step.
		/// </summary>
		private float simpleGroundDrag = 0.00024999998f;
		private float advancedGroundDrag = 0.000750f;
		private float baseAirDrag = 0.001500f;
		private Vector3Data gravity = new Vector3Data (0.000000f, -5.410000f, 0.000000f);
		private List<SweepHit> contacts = new List<SweepHit> ();
		/// <summary>
		/// Set when any probe point lies below the ground this step; UpdateFlight treats it as
		/// touchdown.
		/// </summary>
		private bool hasContact;
		private Vector3Data planarForward;
		private SweepHit groundHit;
		/// <summary>
		/// Ground hits of any other material still count as grounded, but they do not refresh the
		/// contact data.
		/// </summary>
		private int groundSurfaceId;
		private Vector3Data surfaceNormal = new Vector3Data (0.000000f, 1.000000f, 0.000000f);
		private Matrix3x3 surfaceFrame;
		private Vector3Data contactPoint = Vector3Data.Zero;
		private float airDrag;
		private float airTimer;
		private bool hardLanding;
		private bool isAccelerating;
		private float slopeAngle;
		/// <summary>
		/// π/2 is upright in the angle convention of UpdatePitch, so pitch smoothing starts from
		/// vertical.
		/// </summary>
		private float pitchAngle = 1.5707964f;
		private Vector3Data takeoffPosition = Vector3Data.Zero;
		private Vector3Data previousVelocity;
		private float flyThreshold;
		/// <summary>
		/// The ground point's Y minus the body's Y, so it is positive when the body has sunk below
		/// the ground point.
		/// </summary>
		private float groundGap;
		private float grip;
		private int missCount;
		private PhysicsWorld world;
		/// <summary>
		/// Index 0..2 into the per-band parameter arrays; the hysteresis in UpdateBand keeps it
		/// between calls.
		/// </summary>
		private int band;
		private Vector3Data position;
		private Vector3Data previousPosition;
		private CarryRandom random;
		private RotationData surfaceRotation;
		/// <summary>
		/// Filled by SaveState at the start of each step, so contacts can be resolved from the
		/// pre-step pose.
		/// </summary>
		private Matrix3x3 savedInverseSpin;
		private Vector3Data savedPosition;
		private Matrix3x3 savedAttitude;
		private Matrix3x3 savedInverseInertia;
		private float edgeDamping;
		private SkiSettings settings;
		private Vector3Data smoothedAcceleration;
		private PhysicBody body;
		protected float PlayerScale;
		private Vector3Data velocity;
		private Weather weather;
		private float brakeLevel;
		private bool isInAir;
		private bool wasInAir;
		private float kneeAngle;
		private float bodyLean;
		private bool isSkidding;
		private float slipSpeed;
		private float rollAngle;
		private float turnRate;
		private float edgeAngle;
		private float bodyTilt;
		private WeatherParamTable paramTable = new WeatherParamTable ();
		/// <summary>
		/// Ranges 0..1, with 0.5 as the neutral stance that UpdateStance drifts back to.
		/// </summary>
		private float stanceBlend = 0.5f;

		/// <summary>
		/// The seed fixes the random turn jitter so that replays reproduce it, and surfaceId picks
		/// the ground material that counts as a real contact.
		/// </summary>
		public Skier (PhysicsWorld world, Weather weather, int seed, int surfaceId, bool advanced)
		{
			this.world = world;
			this.weather = weather;
			this.EdgeAngle (0.5f);
			this.groundSurfaceId = surfaceId;
			this.IsAdvanced = advanced;
			// Only simple mode smooths the displayed rotation toward the slope direction.
			this.UseSurfaceNormal = !this.IsAdvanced;
			this.groundDrag = !this.IsAdvanced ? this.simpleGroundDrag : this.advancedGroundDrag;
			this.airDrag = this.baseAirDrag;
			// Height above the last contact point that counts as takeoff: 0.5 in simple mode, 0.3
			// in advanced mode.
			this.flyThreshold = !this.IsAdvanced ? 0.5f : Skier.TuningFactor;
			this.random = new CarryRandom (seed);
			// Isotropic inertia of 80 on each axis and a mass of 40.
			Matrix3x3 inertia = Matrix3x3.Diagonal (80f, 80f, 80f);
			this.body = new PhysicBody (inertia, 40f, Vector3Data.Zero, Matrix3x3.Zero ());
			// The corners sit ±0.4 across and ±1.2 along the board, 0.1 below its origin.
			this.contactOffsets.Add (new Vector3Data (0.400000f, -0.100000f, 1.200000f));
			this.contactOffsets.Add (new Vector3Data (-0.400000f, -0.100000f, 1.200000f));
			this.contactOffsets.Add (new Vector3Data (-0.400000f, -0.100000f, -1.200000f));
			this.contactOffsets.Add (new Vector3Data (0.400000f, -0.100000f, -1.200000f));
			if (this.IsAdvanced) {
				this.contactOffsets.Add (new Vector3Data (0.400000f, 0.100000f, 1.200000f));
				this.contactOffsets.Add (new Vector3Data (-0.400000f, 0.100000f, 1.200000f));
				this.contactOffsets.Add (new Vector3Data (-0.400000f, 0.100000f, -1.200000f));
				this.contactOffsets.Add (new Vector3Data (0.400000f, 0.100000f, -1.200000f));
			}
			// Debug objects are cloned from scene templates looked up by name and then placed at
			// the origin with no parent.
			if (this.DebugMode) {
				GameObject cubeTemplate = GameObject.Find ("SkierDebugCube");
				this.debugCube = Object.Instantiate (cubeTemplate) as GameObject;
				if (this.debugCube != null) {
					this.debugCube.transform.parent = null;
					this.debugCube.transform.position = Vector3.zero;
					this.debugCube.transform.position = Vector3.zero;
				}
				GameObject boardTemplate = GameObject.Find ("DebugBoard");
				this.debugBoard = Object.Instantiate (boardTemplate) as GameObject;
				if (this.debugBoard != null) {
					this.debugBoard.transform.parent = null;
					this.debugBoard.transform.position = Vector3.zero;
					this.debugBoard.transform.position = Vector3.zero;
					this.debugBoard.renderer.enabled = true;
				}
			}
		}

		/// <summary>
		/// The attitude columns are right (0), up (1) and forward (2), which matches the contact
		/// offsets, where Z runs along the board.
		/// </summary>
		public Vector3Data Forward ()
		{
			return this.body.Attitude.GetColumn (2);
		}

		public Vector3Data Right ()
		{
			return this.body.Attitude.GetColumn (0);
		}

		public float BrakeLevel ()
		{
			return this.brakeLevel;
		}

		protected void BrakeLevel (float value)
		{
			this.brakeLevel = value;
		}

		/// <summary>
		/// Keeps the last successful ground sweep; a missed sweep leaves it unchanged.
		/// </summary>
		public SweepHit GroundHit2 ()
		{
			return this.groundHit;
		}

		public Vector3Data SurfaceNormal ()
		{
			return this.surfaceNormal;
		}

		public Vector3Data ContactPoint2 ()
		{
			return this.contactPoint;
		}

		public bool IsInAir ()
		{
			return this.isInAir;
		}

		protected void IsInAir (bool value)
		{
			this.isInAir = value;
		}

		public bool WasInAir ()
		{
			return this.wasInAir;
		}

		protected void WasInAir (bool value)
		{
			this.wasInAir = value;
		}

		public float KneeAngle ()
		{
			return this.kneeAngle;
		}

		protected void KneeAngle (float value)
		{
			this.kneeAngle = value;
		}

		public float BodyLean ()
		{
			return this.bodyLean;
		}

		protected void BodyLean (float value)
		{
			this.bodyLean = value;
		}

		public bool IsAccelerating ()
		{
			return this.isAccelerating;
		}

		public bool IsSkidding ()
		{
			return this.isSkidding;
		}

		private void IsSkidding (bool value)
		{
			this.isSkidding = value;
		}

		public float SlopeAngle ()
		{
			return this.slopeAngle;
		}

		public float SlipSpeed ()
		{
			return this.slipSpeed;
		}

		private void SlipSpeed (float value)
		{
			this.slipSpeed = value;
		}

		public float RollAngle ()
		{
			return this.rollAngle;
		}

		private void RollAngle (float value)
		{
			this.rollAngle = value;
		}

		public float TurnRate ()
		{
			return this.turnRate;
		}

		protected void TurnRate (float value)
		{
			this.turnRate = value;
		}

		public Vector3Data Position ()
		{
			return this.position;
		}

		public Vector3Data PreviousPosition ()
		{
			return this.previousPosition;
		}

		public RotationData SurfaceFrame ()
		{
			return this.surfaceRotation;
		}

		public float EdgeAngle ()
		{
			return this.edgeAngle;
		}

		protected void EdgeAngle (float value)
		{
			this.edgeAngle = value;
		}

		public PhysicBody Ski ()
		{
			return this.body;
		}

		/// <summary>
		/// The body velocity projected on the board's current forward axis.
		/// </summary>
		public float ForwardSpeed ()
		{
			return this.body.GetVelocity ().Dot (this.Forward ());
		}

		/// <summary>
		/// Replaces the whole velocity with forward times scale, so any sideways or vertical motion
		/// is dropped; a scale of 0 stops the body.
		/// </summary>
		public void ScaleRearVelocity (float scale)
		{
			this.body.SetVelocity (this.Forward () * scale);
		}

		/// <summary>
		/// Projects on the forward axis with Y removed but not renormalised, so the result shrinks
		/// as the board pitches.
		/// </summary>
		public float NormalSpeed ()
		{
			return this.body.GetVelocity ().Dot (this.flatForward);
		}

		public float BodyTilt ()
		{
			return this.bodyTilt;
		}

		protected void BodyTilt (float value)
		{
			this.bodyTilt = value;
		}

		public Vector3Data Velocity ()
		{
			return this.velocity;
		}

		/// <summary>
		/// Writing previousVelocity too means the next step's acceleration estimate does not see a
		/// jump caused by this assignment.
		/// </summary>
		public void ApplyVelocity (Vector3Data value)
		{
			this.body.SetVelocity (value);
			this.velocity = value;
			this.previousVelocity = value;
		}

		public void AddSteeringForce (Vector3Data force)
		{
			this.body.ApplyForce (this.body.Mass * force);
		}

		/// <summary>
		/// Drops a vertical sweep from Y 5000 to -5000 at the start X/Z and rests the body on the
		/// hit, raised by a mode-dependent clearance.
		/// </summary>
		public void Launch (Vector3Data start, RotationData rotation, bool keepLow = false)
		{
			SweepHit hit;
			Vector3Data from = start;
			from.Y = 5000f;
			Vector3Data to = from;
			to.Y = -to.Y;
			bool found = this.world.Sweep (out hit, from, to);
			hit.normal.NormalizeInPlace ();
			if (found) {
				this.body.Position = hit.point;
				if (keepLow) {
					ref Vector3Data lowered = ref this.body.Position;
					// keepLow raises the body by 0.1 in simple mode or 0.06 in advanced mode; the
					// other branch raises it by 0.1 or 0.5.
					lowered.Y = lowered.Y + (!this.IsAdvanced ? 0.100000f : 0.060000f);
				} else {
					ref Vector3Data raised = ref this.body.Position;
					raised.Y = raised.Y + (!this.IsAdvanced ? 0.100000f : 0.500000f);
				}
				this.body.Attitude = new Matrix3x3 (rotation);
				this.UpdateSurfaceRotation ();
				// UpdateSurfaceRotation has just copied the new body position into position, so
				// the first velocity estimate starts from zero displacement.
				this.previousPosition = this.position;
				this.contactPoint = hit.point;
				this.surfaceNormal = hit.normal;
				this.BrakeLevel (0f);
				this.flatForward = this.body.Attitude.GetColumn (2);
				this.flatForward.Y = 0f;
				this.missCount = 0;
			}
			// Cleared even when the sweep missed and the body was not moved.
			this.IsInAir (false);
		}

		public void UpdateDebugBoard (float blend)
		{
			if (this.debugBoard != null) {
				// The blend argument is replaced by 1 before sampling.
				blend = 1f;
				this.debugBoard.transform.position = this.boardPose.SampleVector (blend).ToVector3 ();
				this.debugBoard.transform.rotation = this.boardPose.SampleRotation (blend).ToQuaternion ();
			}
		}

		public void SetRandomSeed (int seed)
		{
			this.random = new CarryRandom (seed);
		}

		/// <summary>
		/// Rebuilds the parameter table that UpdateBand reads every step; restoring a snapshot
		/// repeats this rebuild.
		/// </summary>
		public void SetTerrain (SkiSettings settings, float scale)
		{
			this.settings = settings;
			this.terrainScale = scale;
			this.paramTable.Rebuild (this.settings, this.IsAdvanced, this.terrainScale);
		}

		/// <summary>
		/// The order matters: the save happens before any integration so RestoreState can rewind,
		/// and force setup runs before the first integration that probes where the body goes.
		/// </summary>
		public void Step ()
		{
			this.previousPosition = this.position;
			this.SaveState ();
			this.ResetForces ();
			this.UpdateBand ();
			this.UpdateStance ();
			if (!this.IsCrashed) {
				this.ApplySkiForces ();
			} else {
				this.RollAngle (0f);
				this.SlipSpeed (0f);
			}
			// This forces-only integration is used to probe the ground; on a grounded step its
			// result is discarded by RestoreState.
			this.body.Integrate (this.world.timeStep);
			this.body.IntegrateBody (this.world.timeStep);
			// Coordinates are logged as raw 64-bit patterns in hex, so two runs can be compared
			// bit for bit.
			if (this.LogPositions) {
				Global.LogMessage (string.Format ("mPrevPosition X={0,16:X} Y={1,16:X} Z={2,16:X}", new object[] {
					System.BitConverter.DoubleToInt64Bits ((double)this.previousPosition.X),
					System.BitConverter.DoubleToInt64Bits ((double)this.previousPosition.Y),
					System.BitConverter.DoubleToInt64Bits ((double)this.previousPosition.Z)
				}), null);
				Global.LogMessage (string.Format ("mPosition X={0,16:X} Y={1,16:X} Z={2,16:X}", new object[] {
					System.BitConverter.DoubleToInt64Bits ((double)this.body.Position.X),
					System.BitConverter.DoubleToInt64Bits ((double)this.body.Position.Y),
					System.BitConverter.DoubleToInt64Bits ((double)this.body.Position.Z)
				}), null);
			}
			if (!this.IsCrashed) {
				this.IsGrounded = this.ProbeGround ();
				// With no ground anywhere below, the forces-only pose stands and all motion is
				// zeroed.
				if (!this.IsGrounded) {
					this.ApplyVelocity (Vector3Data.Zero);
					this.ScaleRearVelocity (0f);
					return;
				}
				// Rewinding lets the contact impulses act on the start-of-step pose before the
				// step is integrated again.
				this.RestoreState ();
				this.ResolveContacts ();
				// Advanced mode resolves contacts three times before the linear integration and
				// four times after it; simple mode resolves once.
				if (this.IsAdvanced) {
					this.ResolveContacts ();
					this.ResolveContacts ();
				}
				this.body.Integrate (this.world.timeStep);
				if (this.IsAdvanced) {
					this.ResolveContacts ();
					this.ResolveContacts ();
					this.ResolveContacts ();
					this.ResolveContacts ();
				}
				this.body.IntegrateBody (this.world.timeStep);
				// For example, a gap of 0.35 lifts the body by 0.25, leaving it 0.1 below the
				// contact point; the gap was measured before the rewind.
				if (!this.IsAdvanced && this.groundGap > 0.100000f) {
					ref Vector3Data lifted = ref this.body.Position;
					lifted.Y = lifted.Y + (this.groundGap - 0.100000f);
				}
			}
			this.UpdateFlight ();
			this.UpdateSurfaceRotation ();
			this.flatForward = this.body.Attitude.GetColumn (2);
			this.flatForward.Y = 0f;
			this.previousVelocity = this.velocity;
			// UpdateSurfaceRotation has just refreshed position, so this is the displacement of
			// this step over dt; moving 0.5 in a 0.02 step gives a velocity of 25.
			this.velocity = (this.position - this.previousPosition) * (1f / (this.world.timeStep * 1f));
			if (this.IsAdvanced) {
				// UpdatePitch runs after ApplySkiForces, so in advanced mode its TurnRate replaces
				// the edge-tilt value set there.
				this.UpdatePitch ();
				// The predicted time and the slow flag are stored in slopeAngle and
				// isAccelerating.
				this.IsSkidding (this.PredictSurfaceHit (out this.slopeAngle, out this.isAccelerating));
			}
			// Height and Speed mirror the smoothed roll and slip values from ApplySkiForces; in a
			// crashed step both are 0.
			this.Height = this.RollAngle ();
			this.Speed = this.SlipSpeed ();
			if (this.debugBoard != null) {
				this.boardPose.Push (this.body.Position, this.surfaceRotation);
			}
		}

		/// <summary>
		/// Returns false only when the ±1000 vertical sweep through the body finds nothing; the
		/// probe contacts are rebuilt only for the configured material.
		/// </summary>
		private bool ProbeGround ()
		{
			Vector3Data reach = new Vector3Data (0f, 1000f, 0f);
			bool found = this.world.Sweep (out this.groundHit, this.body.Position + reach, this.body.Position - reach, 4294967280u);
			if (!found) {
				this.missCount++;
				return false;
			}
			// This returns before the contact list is cleared, so the caller resolves the contacts
			// kept from the previous probe.
			if (this.groundHit.hitSurface.MaterialId != this.groundSurfaceId) {
				return true;
			}
			if (found) {
				this.missCount = 0;
				this.contactPoint = this.groundHit.point;
				this.surfaceNormal = this.groundHit.normal;
				// With fraction measured along the 2000-unit sweep, this is the body's height
				// above the hit: ground 1.5 below gives a fraction of 0.50075, which maps to 1.5.
				this.BrakeLevel (this.groundHit.fraction * 2000f - 1000f);
			}
			this.hasContact = false;
			this.groundGap = (this.contactPoint - this.body.Position).Y;
			this.contacts.Clear ();
			// Advanced mode sweeps the real terrain under each transformed probe point.
			if (this.IsAdvanced) {
				foreach (Vector3Data item in this.contactOffsets) {
					Vector3Data offset = item;
					this.AddContactFromRay (this.body.Attitude * offset + this.body.Position);
				}
			} else {
				// Simple mode builds a frame whose up axis is the ground normal, with the board's
				// right and forward axes projected into the ground plane. The probes are then
				// compared against that single plane through the contact point.
				Vector3Data right = this.body.Attitude.GetColumn (0);
				Vector3Data forward = this.body.Attitude.GetColumn (2);
				Vector3Data normal = this.surfaceNormal;
				float rightDot = Vector3Data.Dot (right, normal);
				Vector3Data flatRight = right - rightDot * normal;
				flatRight.NormalizeInPlace ();
				float forwardDot = Vector3Data.Dot (forward, normal);
				Vector3Data flatForwardAxis = forward - forwardDot * normal;
				this.surfaceFrame = new Matrix3x3 (flatRight, normal, flatForwardAxis, true);
				foreach (Vector3Data item2 in this.contactOffsets) {
					Vector3Data offset = item2;
					this.AddContactFromPlane (offset);
				}
			}
			return true;
		}

		/// <summary>
		/// A contact is kept only when the probe point is below the surface. Its fraction is reused
		/// as the penetration depth, and its point is moved onto the probe so the impulse acts on
		/// the board.
		/// </summary>
		private void AddContactFromRay (Vector3Data point)
		{
			SweepHit hit;
			Vector3Data reach = new Vector3Data (0f, 1000f, 0f);
			bool found = this.world.Sweep (out hit, point + reach, point - reach, 4294967280u);
			if (!found) {
				return;
			}
			if (point.Y < hit.point.Y) {
				hit.fraction = hit.point.Y - point.Y;
				hit.point = point;
				this.contacts.Add (hit);
				this.hasContact = true;
			}
		}

		/// <summary>
		/// The ground point is the same offset laid out in the ground-plane frame. A ski point at Y
		/// 0.95 over a ground point at 1.0 records a depth of 0.05.
		/// </summary>
		private void AddContactFromPlane (Vector3Data offset)
		{
			SweepHit hit = default(SweepHit);
			Vector3Data groundPoint = this.surfaceFrame * offset;
			groundPoint += this.contactPoint;
			Vector3Data skiPoint = this.body.Attitude * offset + this.body.Position;
			hit.point = skiPoint;
			hit.normal = this.surfaceNormal;
			if (skiPoint.Y < groundPoint.Y) {
				hit.fraction = groundPoint.Y - skiPoint.Y;
				this.contacts.Add (hit);
				this.hasContact = true;
			}
		}

		/// <summary>
		/// Each pass applies every stored contact once, and later passes see the velocity changed
		/// by earlier ones.
		/// </summary>
		private void ResolveContacts ()
		{
			foreach (SweepHit item in this.contacts) {
				this.ApplyContact (item.point, item.normal, item.fraction);
			}
		}

		/// <summary>
		/// Computes the time to reach the contact plane along the normal as -(offset·n)/(v·n). For
		/// example, 0.6 above the plane while closing at 2 gives 0.3, and slow is set because 2
		/// &lt; 3.
		/// </summary>
		private bool PredictSurfaceHit (out float time, out bool slow)
		{
			slow = false;
			time = 0f;
			Vector3Data normal = this.surfaceNormal;
			Vector3Data currentVelocity = this.body.GetVelocity ();
			Vector3Data point = this.contactPoint;
			float approach = currentVelocity.Dot (normal);
			// The function returns false when the motion is nearly parallel to the plane or when
			// the time is negative, meaning the body is moving away.
			if (MathUtil.Abs (approach) < 0.000100f) {
				return false;
			}
			time = -((this.body.Position - point).Dot (normal) / approach);
			if (time < 0f) {
				return false;
			}
			if (MathUtil.Abs (approach) < 3f) {
				slow = true;
			}
			return true;
		}

		/// <summary>
		/// Both modes push only along one axis and never pull. Simple mode pushes along the board's
		/// up axis, advanced mode along the surface normal.
		/// </summary>
		private void ApplyContact (Vector3Data point, Vector3Data normal, float depth)
		{
			if (!this.IsAdvanced) {
				Vector3Data up = this.body.Attitude.GetColumn (1);
				float mass = this.EffectiveMass (point, up);
				Vector3Data arm = point - this.body.Position;
				Vector3Data pointVelocity = this.body.PredictVelocity (arm);
				float along = Vector3Data.Dot (pointVelocity, up);
				float closing = along * -1f;
				// Simple mode cancels 7.5% of the closing speed and adds a spring on the depth
				// beyond 0.02 of slop; a depth of 0.05 adds 0.03 × 50 = 1.5 along up.
				depth = MathUtil.Max (0f, depth - 0.020000f);
				Vector3Data impulse = closing <= 0f ? Vector3Data.Zero : mass * closing * up * 0.075000f;
				impulse += up * depth * 50f;
				this.body.ApplyImpulseAt (arm, impulse);
			} else {
				float mass = this.EffectiveMass (point, normal);
				Vector3Data arm = point - this.body.Position;
				Vector3Data pointVelocity = this.body.PredictVelocity (arm);
				float along = Vector3Data.Dot (pointVelocity, normal);
				float closing = along * -1f;
				// Advanced mode cancels the whole closing speed at the point and has no depth
				// term.
				if (closing > 0f) {
					Vector3Data impulse = mass * closing * normal;
					this.body.ApplyImpulseAt (arm, impulse);
				}
			}
		}

		private void ResetForces ()
		{
			// Clears the WorldInertia value that ApplySkiForces adds to and subtracts from later
			// in the step.
			this.body.WorldInertia = Vector3Data.Zero;
			if (!this.IsCrashed) {
				this.body.SetForce (this.gravity * this.body.Mass);
			} else {
				// A crashed body gets no gravity at all.
				this.body.SetForce (Vector3Data.Zero);
			}
		}

		/// <summary>
		/// The reciprocal of the body's response at the point along the direction, which scales a
		/// speed change into an impulse.
		/// </summary>
		private float EffectiveMass (Vector3Data point, Vector3Data direction)
		{
			Vector3Data arm = point - this.body.Position;
			float residual = this.body.ComputeResidual (arm, direction);
			return 1f / residual;
		}

		/// <summary>
		/// Only these four values are written back, the same ones SaveState records.
		/// </summary>
		private void RestoreState ()
		{
			this.body.InverseSpin = this.savedInverseSpin;
			this.body.Position = this.savedPosition;
			this.body.Attitude = this.savedAttitude;
			this.body.WorldInverseInertia = this.savedInverseInertia;
		}

		private void SaveState ()
		{
			this.savedPosition = this.body.Position;
			this.savedAttitude = this.body.Attitude;
			this.savedInverseSpin = this.body.InverseSpin;
			this.savedInverseInertia = this.body.WorldInverseInertia;
		}

		/// <summary>
		/// Doubling the blend splits it into bands with a 0.4 dead zone. A blend of 0.35 gives 0.7,
		/// whose fraction exceeds 0.6, so the band is 1. A blend of 0.25 gives 0.5, which falls
		/// between the limits and keeps the previous band. A blend of 1 gives band 2.
		/// </summary>
		private void UpdateBand ()
		{
			if (this.stanceBlend > 1f) {
				this.stanceBlend = 1f;
			}
			if (this.stanceBlend < 0f) {
				this.stanceBlend = 0f;
			}
			float scaled = this.stanceBlend * 2f;
			float margin = 0.400000f;
			float whole = MathUtil.Floor (scaled);
			if (whole == 2f) {
				whole = 1f;
			}
			if (scaled - whole < margin) {
				this.band = (int)whole;
			} else if (scaled - whole > 1f - margin) {
				this.band = (int)whole + 1;
			}
			ParamSet parameters;
			if (!this.IsAdvanced || this.ForcedWeather < 0f) {
				parameters = this.paramTable.GetForWeather (this.weather);
			} else {
				parameters = this.paramTable.Build (this.ForcedWeather);
			}
			// The band selects the edge damping, turn degrees and grip from the chosen parameter
			// set; the base rate does not depend on the band.
			this.edgeDamping = parameters.BandDecays [this.band];
			this.turnDegrees = parameters.BandLimits [this.band];
			this.grip = parameters.BandGains [this.band];
			this.lateralDamping = parameters.BaseRate;
			// Band 0 gives a boost of 0, band 1 gives 1, and band 2 about 2.63, so drag is
			// multiplied by 1, 2.9 or about 6.0.
			float boost = ((float)this.band * 0.85f - 0.33f);
			if (boost < 0f) {
				boost = 0f;
			}
			boost /= 0.52f;
			this.groundDrag = !this.IsAdvanced ? this.simpleGroundDrag : this.advancedGroundDrag;
			this.groundDrag *= 1f + boost * 1.9f;
			this.airDrag = this.baseAirDrag * (1f + boost * 1.9f);
			// This maps TurnInput 1 to a factor of 1, 0.5 to 0 and 0 to -1, and it scales both
			// drags.
			float turnFactor = (this.TurnInput - 1f) * 2f + 1f;
			this.groundDrag *= turnFactor;
			this.airDrag *= turnFactor;
		}

		/// <summary>
		/// A LeanInput of -1 targets a blend of 1, and +1 targets 0. Outside the ±0.1 dead zone the
		/// blend moves toward the target at StanceRate and may pass it by one step. Inside the dead
		/// zone it returns to 0.5 without overshooting.
		/// </summary>
		private void UpdateStance ()
		{
			float dt = this.world.timeStep;
			float target = MathUtil.Clamp ((this.LeanInput * -1f + 1f) * 0.500000f, 0f, 1f);
			if (MathUtil.Abs (target - 0.500000f) > 0.100000f) {
				if (target < this.stanceBlend) {
					this.stanceBlend -= dt * StanceRate;
				} else if (target > this.stanceBlend) {
					this.stanceBlend += dt * StanceRate;
				}
			} else if (this.stanceBlend > 0.5f) {
				this.stanceBlend -= dt * StanceRate;
				if (this.stanceBlend < 0.5f) {
					this.stanceBlend = 0.5f;
				}
			} else {
				this.stanceBlend += dt * StanceRate;
				if (this.stanceBlend > 0.5f) {
					this.stanceBlend = 0.5f;
				}
			}
			// airTimer comes from ApplySkiForces. Up to 0.33 s of it pushes the blend up three
			// times as fast, and from then until 1 s it drifts the blend down.
			if (this.airTimer > 0f) {
				if (this.airTimer <= 0.33) {
					this.stanceBlend += dt * 3f;
				} else if (this.airTimer < 1f) {
					this.stanceBlend -= dt;
				}
			}
			this.stanceBlend = MathUtil.Min (1f, this.stanceBlend);
			this.stanceBlend = MathUtil.Max (0f, this.stanceBlend);
			this.Stance = this.stanceBlend;
		}

		/// <summary>
		/// KneeAngle keeps the previous BodyLean. While airborne without contact, BodyLean is the
		/// distance from the takeoff point; on touchdown, a simple-mode distance over 30 sets
		/// hardLanding, which ApplySkiForces turns into a timed press force.
		/// </summary>
		private void UpdateFlight ()
		{
			this.WasInAir (this.IsInAir ());
			this.KneeAngle (this.BodyLean ());
			if (!this.IsInAir ()) {
				if (this.body.Position.Y > this.contactPoint.Y + this.flyThreshold) {
					this.IsInAir (true);
					this.takeoffPosition = this.body.Position;
					this.BodyLean (0f);
				}
			} else if (!this.hasContact) {
				this.BodyLean ((this.takeoffPosition - this.body.Position).Magnitude ());
			} else {
				this.IsInAir (false);
				this.BodyLean ((this.takeoffPosition - this.body.Position).Magnitude ());
				if (!this.IsAdvanced && this.BodyLean () > 30f) {
					this.hardLanding = true;
				}
			}
		}

		private void UpdatePitch ()
		{
			// The acceleration comes from the last two position-derived velocities and is smoothed
			// exponentially with weight 0.08.
			Vector3Data acceleration = (this.velocity - this.previousVelocity) * (1f / this.world.timeStep);
			this.smoothedAcceleration = this.smoothedAcceleration * 0.920000f + acceleration * 0.080000f;
			Vector3Data right = this.body.Attitude.GetColumn (0);
			Vector3Data up = this.body.Attitude.GetColumn (1);
			Vector3Data load = this.smoothedAcceleration + new Vector3Data (0f, 19.620001f, 0f);
			Vector3Data flatRight = right - right[1] * Vector3Data.Up;
			// The vertical component is overwritten with 9.81, so only the smoothed horizontal
			// acceleration tilts the load vector.
			load[1] = 9.810000f;
			flatRight.NormalizeInPlace ();
			load.NormalizeInPlace ();
			float loadSide = Vector3Data.Dot (flatRight, load);
			float loadUp = load[1];
			float upSide = Vector3Data.Dot (flatRight, up);
			float upUp = up[1];
			// Both angles are measured in the vertical plane that contains the horizontal right
			// axis, where π/2 means upright.
			float currentAngle = MathUtil.Atan2 (upUp, upSide);
			// The target keeps 0.3 of the load's tilt from vertical and is clamped to between π/5
			// and 4π/5; a load tilted 0.5 rad gives π/2 + 0.15.
			float targetAngle = (MathUtil.Atan2 (loadUp, loadSide) - 1.5707964f) * Skier.TuningFactor + 1.5707964f;
			if (targetAngle > 2.5132742f) {
				targetAngle = 2.5132742f;
			}
			if (targetAngle < 0.62831855f) {
				targetAngle = 0.62831855f;
			}
			this.pitchAngle = this.pitchAngle * 0.940000f + targetAngle * 0.060000f;
			float difference = this.pitchAngle - currentAngle;
			float range = 0.7853982f;
			// The smoothed pitch error is normalised by π/4, so a lag of π/4 reports 1.
			this.TurnRate (difference / range);
		}

		private void ApplySkiForces ()
		{
			float dt = this.world.timeStep;
			float inverseDt = 1f / dt;
			this.NetForce = Vector3Data.Zero;
			this.SlipAngle = 0f;
			Vector3Data right = this.body.Attitude.GetColumn (0);
			Vector3Data forward = this.body.Attitude.GetColumn (2);
			Vector3Data currentVelocity = this.body.GetVelocity ();
			if (this.debugCube != null) {
				this.debugCube.transform.rotation = Quaternion.FromToRotation (Vector3.up, right.ToVector3 ());
				Vector3Data marker = this.ContactPoint2 ();
				marker.Y = marker.Y + 1f;
				this.debugCube.transform.position = marker.ToVector3 ();
			}
			Vector3Data normal = this.SurfaceNormal ();
			bool onGround = !this.IsInAir ();
			Vector3Data drag = currentVelocity;
			// The returned length is the speed, and drag is left as the unit direction for the
			// quadratic drag terms.
			float speed = drag.NormalizeInPlace ();
			Vector3Data spin = this.body.WorldInverseInertia * this.body.Torque;
			// airTimer counts up only while the externally set AirTime is positive.
			if (this.AirTime > 0f) {
				this.airTimer += dt;
			} else {
				this.airTimer = 0f;
			}
			if (this.hardLanding) {
				this.hardLanding = false;
				this.pressTimer = Skier.TuningFactor;
			}
			if (this.pressTimer > 0f) {
				this.pressTimer -= dt;
			}
			if (this.pressTimer > 0f) {
				this.body.ApplyForce (normal * -1f * this.body.Mass * Skier.LandingPressForce);
			}
			if (onGround) {
				// While on the ground with between 0.7 and 1 s of air time, an extra 7 per unit
				// mass presses into the surface.
				if (this.airTimer > 0.7 && this.airTimer < 1f) {
					this.body.ApplyForce (normal * -1f * this.body.Mass * 7f);
					this.IsAirborne = true;
				} else {
					this.IsAirborne = false;
				}
				this.planarForward = forward - Vector3Data.Dot (forward, normal) * normal;
				Vector3Data edge = right - Vector3Data.Dot (right, normal) * normal;
				edge.NormalizeInPlace ();
				// On the ground, TurnRate becomes the negated vertical part of the projected edge,
				// meaning how far the board is tipped sideways.
				this.TurnRate (-edge.Y);
				// Dividing momentum by mass gives the sideways velocity along the edge.
				float sideMomentum = Vector3Data.Dot (this.body.Momentum, edge) * this.body.InverseMass;
				// The band's turn degrees plus random jitter, converted to radians per step; 30
				// degrees with a step of 0.02 gives about 0.0105 rad before jitter.
				float turnStep = (this.turnDegrees + this.random.NextFloat ()) * 3.1415927f / 180f * dt;
				Vector3Data turnAxis = this.body.Attitude * this.body.Orientation * this.body.InverseSpin * normal * turnStep;
				float requested = this.SteerOverride == 0f ? this.SteerInput : this.SteerOverride;
				float steer = MathUtil.Clamp (requested, -1f, 1f);
				Vector3Data steerTorque = turnAxis * steer;
				this.body.WorldInertia += steerTorque * inverseDt;
				Vector3Data localTurn = this.body.Orientation * Vector3Data.Up * turnStep * steer * inverseDt;
				Vector3Data localSpin = this.body.InverseSpin * spin;
				this.BodyTilt (localSpin.Y);
				// Using the spin read before this step's torque changes, this estimates the turn
				// the body would achieve, clamps it to ±2, and adds torque for its difference from
				// the requested steer.
				if (steer != 0f && this.SteerOverride == 0f) {
					Vector3Data predicted = this.body.Inertia * localTurn / 2f;
					float achieved = (((predicted - localSpin) * inverseDt + localSpin * 2f) / (inverseDt * turnStep)).Y;
					achieved = MathUtil.Min (2f, achieved);
					achieved = MathUtil.Max (-2f, achieved);
					float correction = achieved - steer;
					if (correction != 0f) {
						Vector3Data correctionTorque = turnAxis * correction;
						this.body.WorldInertia += correctionTorque * inverseDt;
					}
				}
				// Two lateral forces are compared: cancelling all side speed in one step, capped
				// at 9.81 × grip, or a damped fraction of it; the larger one wins. With a side
				// speed of 2, a step of 0.02, grip 3 and damping 5, the first is -100 capped to
				// -29.43, which beats -10.
				float damping = this.edgeDamping;
				float maxFriction = 9.810000f * this.grip;
				float dampedSlip = -sideMomentum * damping;
				float dampedMagnitude = MathUtil.Abs (dampedSlip);
				float fullSlip = -sideMomentum * inverseDt;
				float fullMagnitude = MathUtil.Abs (fullSlip);
				if (fullMagnitude > maxFriction) {
					fullSlip = fullSlip * maxFriction / fullMagnitude;
					fullMagnitude = maxFriction;
				}
				float lateral;
				if (fullMagnitude > dampedMagnitude) {
					lateral = fullSlip;
				} else {
					lateral = dampedSlip;
				}
				this.NetForce += lateral * edge;
				float forwardSpeed = Vector3Data.Dot (this.planarForward, currentVelocity);
				// Forward speed in the ground plane is damped by the band-independent base rate.
				this.NetForce += this.planarForward * -1f * forwardSpeed * this.lateralDamping;
				this.SlipAngle = MathUtil.Abs (lateral);
				// Roll and slip are low-passed with weight 0.1 each step, and EdgeAngle then
				// mirrors the roll.
				this.RollAngle (this.RollAngle () * 0.900000f + lateral * 0.100000f);
				this.SlipSpeed (this.SlipSpeed () * 0.900000f + fullSlip * 0.100000f);
				this.EdgeAngle (this.RollAngle ());
				this.NetForce += -speed * speed * this.groundDrag * drag;
			} else {
				this.NetForce += -speed * speed * this.airDrag * drag;
			}
			// NetForce is an acceleration and is scaled by mass in AddSteeringForce.
			this.AddSteeringForce (this.NetForce);
			this.body.WorldInertia -= this.body.Attitude * this.body.Orientation * this.body.Attitude.Transposed () * (spin * 2f);
		}

		/// <summary>
		/// The body position is copied into position here, so Step must call this before deriving
		/// velocity from it.
		/// </summary>
		private void UpdateSurfaceRotation ()
		{
			this.position = this.body.Position;
			if (this.UseSurfaceNormal) {
				Vector3Data forward = this.body.Attitude.GetColumn (2);
				Vector3Data up = this.body.Attitude.GetColumn (1);
				if (this.planarForward.SqrMagnitude () != 0f) {
					// The velocity used here is still from the previous step. A speed of 16 gives
					// a blend of 0.5; 13 or less gives the 0.2 floor, and 18.5 or more the 0.75
					// cap.
					float blend = (this.velocity.Magnitude () - 11f) / 10f;
					blend = MathUtil.Max (0.200000f, blend);
					blend = MathUtil.Min (0.750000f, blend);
					forward = Vector3Data.Lerp (forward, this.planarForward, blend);
				}
				// The frame is rebuilt orthonormal around the board's own up axis, so blending the
				// forward axis cannot skew it.
				Vector3Data axisZ = forward;
				Vector3Data axisX = Vector3Data.Cross (up, axisZ);
				axisX.NormalizeInPlace ();
				Vector3Data axisY = Vector3Data.Cross (axisZ, axisX);
				DMatrix3 frame = new DMatrix3 (ref axisX, ref axisY, ref axisZ, false);
				RotationData.FromMatrix (ref frame, out this.surfaceRotation);
			} else {
				this.surfaceRotation = this.body.Attitude.ToQuaternion ();
			}
		}

		/// <summary>
		/// Holds a copy of the skier's mutable state. Fields not copied here, such as band,
		/// planarForward, the contact list and the saved pose, keep whatever the target skier
		/// already has.
		/// </summary>
		public struct SkierSnapshot
		{
			public float stance;
			public bool isGrounded;
			public bool isBraking;
			public bool isLanded;
			public float kneeAngle;
			public float bodyLean;
			public bool isAirborne;
			public float slipAngle;
			public float slipSpeed;
			public float rollAngle;
			public float turnRate;
			public bool isCrashed;
			private float pressTimer;
			private float terrainScale;
			private Vector3Data surfaceNormal;
			private Vector3Data contactPoint;
			private float airTime;
			private float airTimer;
			private bool hardLanding;
			private float pitchAngle;
			private Vector3Data previousVelocity;
			private Vector3Data takeoffPosition;
			private int missCount;
			private Vector3Data position;
			private Vector3Data previousPosition;
			private CarryRandom random;
			private RotationData surfaceRotation;
			private PhysicBody body;
			private SkiSettings settings;
			private Vector3Data smoothedAcceleration;
			private Vector3Data velocity;
			private float stanceBlend;

			/// <summary>
			/// The body and the random generator are copied into the skier's existing objects. The
			/// parameter table is then rebuilt from the restored settings, using the target's
			/// IsAdvanced.
			/// </summary>
			public void ApplyTo (Skier skier)
			{
				skier.Stance = this.stance;
				skier.IsGrounded = this.isGrounded;
				// isBraking carries the IsInAir flag and isLanded carries WasInAir, matching
				// CaptureFrom.
				skier.IsInAir (this.isBraking);
				skier.WasInAir (this.isLanded);
				skier.KneeAngle (this.kneeAngle);
				skier.BodyLean (this.bodyLean);
				skier.IsAirborne = this.isAirborne;
				skier.SlipAngle = this.slipAngle;
				skier.SlipSpeed (this.slipSpeed);
				skier.RollAngle (this.rollAngle);
				skier.TurnRate (this.turnRate);
				skier.IsCrashed = this.isCrashed;
				skier.pressTimer = this.pressTimer;
				skier.surfaceNormal = this.surfaceNormal;
				skier.contactPoint = this.contactPoint;
				skier.AirTime = this.airTime;
				skier.airTimer = this.airTimer;
				skier.hardLanding = this.hardLanding;
				skier.pitchAngle = this.pitchAngle;
				skier.previousVelocity = this.previousVelocity;
				skier.takeoffPosition = this.takeoffPosition;
				skier.missCount = this.missCount;
				skier.position = this.position;
				skier.previousPosition = this.previousPosition;
				skier.random.CopyStateFrom (this.random);
				skier.surfaceRotation = this.surfaceRotation;
				skier.body.CopyFrom (this.body);
				skier.smoothedAcceleration = this.smoothedAcceleration;
				skier.velocity = this.velocity;
				skier.stanceBlend = this.stanceBlend;
				skier.settings = this.settings;
				skier.terrainScale = this.terrainScale;
				skier.paramTable.Rebuild (this.settings, skier.IsAdvanced, this.terrainScale);
			}

			/// <summary>
			/// The random state and the body are copied into new objects, so further steps of the
			/// skier do not change what this snapshot restores.
			/// </summary>
			public void CaptureFrom (Skier skier)
			{
				this.stance = skier.Stance;
				this.isGrounded = skier.IsGrounded;
				this.isBraking = skier.IsInAir ();
				this.isLanded = skier.WasInAir ();
				this.kneeAngle = skier.KneeAngle ();
				this.bodyLean = skier.BodyLean ();
				this.isAirborne = skier.IsAirborne;
				this.slipAngle = skier.SlipAngle;
				this.slipSpeed = skier.SlipSpeed ();
				this.rollAngle = skier.RollAngle ();
				this.turnRate = skier.TurnRate ();
				this.isCrashed = skier.IsCrashed;
				this.pressTimer = skier.pressTimer;
				this.surfaceNormal = skier.surfaceNormal;
				this.contactPoint = skier.contactPoint;
				this.airTime = skier.AirTime;
				this.airTimer = skier.airTimer;
				this.hardLanding = skier.hardLanding;
				this.pitchAngle = skier.pitchAngle;
				this.previousVelocity = skier.previousVelocity;
				this.takeoffPosition = skier.takeoffPosition;
				this.missCount = skier.missCount;
				this.position = skier.position;
				this.previousPosition = skier.previousPosition;
				this.random = new CarryRandom ();
				this.random.CopyStateFrom (skier.random);
				this.surfaceRotation = skier.surfaceRotation;
				this.body = new PhysicBody (skier.body);
				this.smoothedAcceleration = skier.smoothedAcceleration;
				this.velocity = skier.velocity;
				this.stanceBlend = skier.stanceBlend;
				this.settings = skier.settings;
				this.terrainScale = skier.terrainScale;
			}
		}
	}
}
