/*
 * Drives a skier body along the nearest path segment after a launch starts, then hands it over to
 * the finish animation. Update calls Start on its first call to pick the curve. After that,
 * UpdateLaunch runs each frame and steers momentum and torque toward a point from PathPoint, which
 * blends a straight run into the curve. With no curve but a Target set, it waits FinishDelay
 * seconds and snaps the skier to Target instead. Reset clears the flags so the next Update starts
 * over.
 */
using System.Collections.Generic;

using UnityEngine;

namespace AmbientAudio {
	public class LaunchController {
		public Transform Target;
		public List<LightmapTransfer.PathSegment> Curves;
		public SkierRigController Follower;
		public bool AlternateFinish;

		private bool Reversed;
		private App.Replay.Skier SkierBody;
		private float Deceleration;
		private float Duration;
		private bool Finished;
		private float StartSpeed;
		private Geometry.Vector3Data StartDirection;
		private Geometry.Vector3Data StartPosition;
		private Geometry.Vector3Data StartVelocity;
		private LightmapTransfer.PathSegment Curve;
		/// <summary>
		/// Seconds left before the snap to Target; once this is zero or below, Update returns at
		/// once until Reset.
		/// </summary>
		private float FinishDelay = 1f;
		private float Elapsed;
		/// <summary>
		/// Ring of the last ten ground normals, filled on the first hit and averaged to smooth the
		/// body's up axis.
		/// </summary>
		private Geometry.Vector3Data[] Normals;
		private int NormalIndex;
		private Circuits.PhysicsWorld World;
		private SkierPhysicsController Controller;
		private bool Started;

		public LaunchController(Circuits.PhysicsWorld world, SkierPhysicsController controller, App.Replay.Skier skier) {
			World = world;
			Controller = controller;
			SkierBody = skier;
		}
		
		public void Reset() {
			FinishDelay = 1f;
			Started = false;
			Finished = false;
			Elapsed = 0f;
			Reversed = false;
		}
		
		public void Update(float deltaTime) {
			if (0f >= FinishDelay) {
				return;
			}
			if (!Started) {
				Started = true;
				Start();
			}
			// A found curve takes priority over Target; after Finished is set, frames on the curve
			// do no more work.
			if (Curve != null) {
				if (!Finished) {
					UpdateLaunch(deltaTime);
				}
			}
			else if (Target != null) {
				FinishDelay -= deltaTime;
				if (0f >= FinishDelay) {
					((App.Replay.SkierBase) Controller).SetStatus(App.Replay.SkierBase.SkierStatus.FINISHANIMATION);
					Controller.ExitGhostMode();
					// Snaps to the Target pose, then zeroes velocity, force, momentum, inertia and
					// torque so the body holds still there.
					Controller.SetPosition(new Geometry.Vector3Data(Target.position), new Geometry.RotationData(Target.rotation), true);
					Controller.Movement.UseAlternateFinish = AlternateFinish;
					SkierBody.IsCrashed = true;
					SkierBody.ApplyVelocity(Geometry.Vector3Data.Zero);
					SkierBody.Ski().Force = Geometry.Vector3Data.Zero;
					SkierBody.Ski().Momentum = Geometry.Vector3Data.Zero;
					SkierBody.Ski().WorldInertia = Geometry.Vector3Data.Zero;
					SkierBody.Ski().Torque = Geometry.Vector3Data.Zero;
				}
			}
		}
		
		private void UpdateLaunch(float deltaTime) {
			float exponent = 1f;
			float pathLength;
			
			// First frame only: captures the flattened start velocity, speed, position and
			// heading, and fits a motion that covers the whole curve.
			if (Elapsed == 0f) {
				SkierBody.IsCrashed = true;
				StartVelocity = SkierBody.Velocity();
				StartVelocity[1] = 0f;
				StartSpeed = StartVelocity.Magnitude();
				StartPosition = Controller.Position();
				StartDirection = Controller.GetHeading();
				// The skier is moving backwards, so the heading is flattened and flipped, and
				// Reversed also flips each frame's direction below.
				if (SkierBody.NormalSpeed() < 0f) {
					Reversed = true;
					StartDirection.Y = 0f;
					StartDirection *= -1f;
				}
				pathLength = Curve.GetLength();
				// With exponent 1, distance is s(t) = S*t + D*t^3/6, and T = 3L/(2S) with D =
				// -2S/T^2 gives s(T) = L and ds/dt = 0 at T. Example: L = 30 and S = 10 give T =
				// 4.5 and D ≈ -0.99, so s(4.5) ≈ 45 - 15 = 30.
				Duration = (exponent + 2f) * pathLength / ((exponent + 1f) * StartSpeed);
				Deceleration = (0f - (exponent + 1f) * StartSpeed) / AppControl.MathUtil.Pow(Duration, exponent + 1f);
			}
			Elapsed += deltaTime;
			float time = Elapsed;
			if (time > Duration) {
				time = Duration;
			}
			Geometry.Vector3Data position = PathPoint(time);
			
			Geometry.Vector3Data direction;
			// In the last 20% of Duration, the heading is the curve tangent at the travelled
			// distance; before that, it points toward a spot 0.1 s ahead on the blended path.
			if (time + 0.2f * Duration > Duration) {
				float distance = time * StartSpeed + Deceleration * AppControl.MathUtil.Pow(time, exponent + 2f) / ((exponent + 1f) * (exponent + 2f));
				float parameter = Curve.GetParameter(distance);
				Curve.GetTangent(out direction, parameter);
				direction[1] = 0f;
				direction.NormalizeInPlace();
			}
			else {
				Geometry.Vector3Data ahead = PathPoint(time + 0.1f);
				direction = ahead - position;
				direction[1] = 0f;
				direction.NormalizeInPlace();
			}
			
			if (Reversed) {
				direction *= -1f;
			}
			
			Geometry.Vector3Data velocity = (StartSpeed + Deceleration * time) * direction;
			Circuits.SweepHit hit;
			Geometry.Vector3Data rayStart = position;
			// Casts from Y = 5000 down to Y = -5000 through the target point, then sets the point
			// 0.12 above the ground hit.
			rayStart.Y = 5000f;
			Geometry.Vector3Data rayEnd = rayStart;
			rayEnd.Y = -rayEnd.Y;
			float groundOffset = 0.12f;
			bool hasHit = World.Sweep(out hit, rayStart, rayEnd);
			if (hasHit) {
				position[1] = hit.point.Y + groundOffset;
				if (Normals == null) {
					Normals = new Geometry.Vector3Data[10];
					for (int i = 0; i < Normals.Length; i++) {
						Normals[i] = hit.normal;
					}
				}
				else {
					Normals[NormalIndex] = hit.normal;
				}
				NormalIndex++;
				if (NormalIndex >= Normals.Length) {
					NormalIndex = 0;
				}
			}
			Geometry.Vector3Data averageNormal = Geometry.Vector3Data.Zero;
			Geometry.Vector3Data[] normals = Normals;
			foreach (Geometry.Vector3Data normal in normals) {
				averageNormal += normal;
			}
			
			averageNormal.NormalizeInPlace();
			// Adds the velocity needed to close the gap to the target point within this one step.
			Geometry.Vector3Data correction = (position - Controller.Position()) / deltaTime;
			velocity += correction;
			SkierBody.Ski().SetMomentum(velocity * SkierBody.Ski().Mass);
			Geometry.Vector3Data up = averageNormal;
			Geometry.Vector3Data forward = direction;
			forward.NormalizeInPlace();
			// Builds an orthonormal frame from the averaged normal and the flat heading,
			// recomputing forward from right so all three axes are perpendicular.
			Geometry.Vector3Data right = up.Cross(forward);
			forward = right.Cross(up);
			right.NormalizeInPlace();
			forward.NormalizeInPlace();
			App.Replay.Matrix3x3 orientation = new App.Replay.Matrix3x3(right, up, forward, true);
			// Rotation from the current attitude to the target frame; axis times angle over
			// deltaTime is the angular velocity that reaches it in one frame, and it is scaled by
			// the world inertia before being stored as Torque.
			App.Replay.Matrix3x3 rotation = orientation * SkierBody.Ski().Attitude.Transposed();
			Geometry.Vector3Data axis;
			float angle;
			rotation.ToAxisAngle(out axis, out angle);
			axis = axis * angle / deltaTime;
			Geometry.Vector3Data angularVelocity = SkierBody.Ski().WorldInverseInertia.Inverse() * axis;
			SkierBody.Ski().Torque = angularVelocity;
			float finishMargin = 0f;
			// Reaching Duration ends the launch with the same zeroing sequence as the Target
			// branch, but without the snap.
			if (time >= Duration - finishMargin && !Finished) {
				Finished = true;
				((App.Replay.SkierBase) Controller).SetStatus(App.Replay.SkierBase.SkierStatus.FINISHANIMATION);
				Controller.ExitGhostMode();
				Controller.Movement.UseAlternateFinish = AlternateFinish;
				SkierBody.IsCrashed = true;
				SkierBody.ApplyVelocity(Geometry.Vector3Data.Zero);
				SkierBody.Ski().Force = Geometry.Vector3Data.Zero;
				SkierBody.Ski().Momentum = Geometry.Vector3Data.Zero;
				SkierBody.Ski().WorldInertia = Geometry.Vector3Data.Zero;
				SkierBody.Ski().Torque = Geometry.Vector3Data.Zero;
			}
		}
		
		/// <summary>
		/// Distance follows the same cubic as UpdateLaunch, and curveWeight = 2t/T, so the point
		/// moves from the straight start line fully onto the curve by half of Duration.
		/// </summary>
		private Geometry.Vector3Data PathPoint(float time) {
			float exponent = 1f;
			if (time > Duration) {
				time = Duration;
			}
			float distance = time * StartSpeed + Deceleration * AppControl.MathUtil.Pow(time, exponent + 2f) / ((exponent + 1f) * (exponent + 2f));
			float curveWeight = 2f * time / Duration;
			if (curveWeight > 1f) {
				curveWeight = 1f;
			}
			float straightWeight = 1f - curveWeight;
			Geometry.Vector3Data curvePoint = Curve.GetPointAtDistance(distance);
			Geometry.Vector3Data point = curveWeight * curvePoint + straightWeight * (StartPosition + StartDirection * distance);
			return point;
		}

		/// <summary>
		/// Picks the segment whose start point (distance 0) is nearest by squared distance; returns
		/// null when Curves is null or empty.
		/// </summary>
		private LightmapTransfer.PathSegment FindNearestCurve(Geometry.Vector3Data point) {
			if (Curves == null) {
				return null;
			}
			LightmapTransfer.PathSegment result = null;
			float nearest = float.MaxValue;
			for (int i = 0; i < Curves.Count; i++) {
				LightmapTransfer.PathSegment curve = Curves[i];
				float distance = (curve.GetPointAtDistance(0f) - point).SqrMagnitude();
				if (distance < nearest) {
					nearest = distance;
					result = curve;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Runs once after each Reset, from the first Update.
		/// </summary>
		private void Start() {
			Curve = FindNearestCurve(Controller.Position());
			if (Follower != null) {
				Follower.SetEnabled(true);
			}
		}
	}
}
