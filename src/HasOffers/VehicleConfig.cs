/*
 * Holds a vehicle's tuning values with their defaults and two speed-dependent blends between a
 * low-speed and a high-speed value. Both blends map speed onto the SpeedRangeStart to
 * SpeedRangeEnd range, clamp it to [0, 1] and ease it with a quarter sine, so the value moves
 * fastest near the start of the range and flattens toward the end.
 */
using UnityEngine;
using AppControl;
using MathUtil = AppControl.MathUtil;
using Geometry;
using App.Globals;
using LightmapTransfer;
using Circuits;

namespace HasOffers
{
	public class VehicleConfig
	{
		public float BrakeTorque;

		public float Inertia;

		public CollisionShape Powertrain;

		public float RollResistance;

		public float Damping;

		public float MaxSpeed;

		public GearRatios.Entry Suspension;

		public VehicleParameters Aerodynamics = new VehicleParameters();

		public float SpringStiffness = 5000f;

		public Vector3Data CenterOfMass = Vector3Data.Zero;

		public float FrictionCoefficient = 0.21780002f;

		public float DampingRatio = 0.6f;

		public float PeakSlip = 1.2f;

		public float GripFactor = 0.9f;

		public float MaxLoad = 40000f;

		public ClutchSettings Brakes = new ClutchSettings();

		public float Epsilon = 1E-07f;

		public Vector3Data GravityOffset = Vector3Data.Zero;

		public Vector3Data RollCenter = new Vector3Data(0f, 1.6f, 0f);

		public float WheelRadius = 0.3f;

		public Vector3Data ForceOffset = Vector3Data.Zero;

		public EngineData Tire = new EngineData();

		public Vector3Data AntiRollPoint = Vector3Data.Zero;

		public Vector3Data ViewOffset = new Vector3Data(0f, 3.1f, 0f);

		public Vector3Data ReferenceAxis = Vector3Data.Zero;

		public Vector3Data CameraOffset = new Vector3Data(0f, 0.675f, 2.2f);

		public float VehicleMass = 1600f;

		public Vector3Data PivotPoint = Vector3Data.Zero;

		public float TopSpeed = 6f;

		public float AccelerationRate = 5f;

		public Vector3Data ExhaustPoint = Vector3Data.Zero;

		public Vector3Data ShiftPoint = Vector3Data.Zero;

		public Vector3Data SeatPosition = new Vector3Data(0f, 1.6f, 0f);

		public EngineSpec Engine = new EngineSpec();

		public float GearRatio = 1f;

		public float LowSpeedSteer = 35f;

		public float HighSpeedSteer = 10f;

		public float LowSpeedLimit = 180f;

		public float HighSpeedLimit = 80f;

		public float SpeedRangeEnd = 180f;

		public float SpeedRangeStart = 180f;

		public Vector3Data BodySize = new Vector3Data(1.9f, 1.32f, 4.8f);

		public GearRatios WheelSpec = new GearRatios();

		public WheelSettings Tuning = new WheelSettings();

		public Vector3Data[] Corners = new Vector3Data[]
		{
			new Vector3Data(-1f, 0f, 1.5f),
			new Vector3Data(1f, 0f, 1.5f),
			new Vector3Data(-1f, 0f, -1.5f),
			new Vector3Data(1f, 0f, -1.5f)
		};

		/// <summary>
		/// When SpeedRangeEnd exceeds SpeedRangeStart, returns LowSpeedSteer at or below the start
		/// and HighSpeedSteer at or above the end; with a range of 60 to 180 and speed 120, t = 0.5
		/// eases to sin(π/4) ≈ 0.707, giving 35·0.293 + 10·0.707 ≈ 17.3 with the default steer
		/// values.
		/// </summary>
		public float InterpolateSteer(float speed)
		{
			float t = (speed - this.SpeedRangeStart) / (this.SpeedRangeEnd - this.SpeedRangeStart);
			t = MathUtil.Min(1f, t);
			t = MathUtil.Max(0f, t);
			t = MathUtil.Sin(t * 3.14159274f / 2f);
			return this.LowSpeedSteer * (1f - t) + this.HighSpeedSteer * t;
		}

		/// <summary>
		/// Same easing as InterpolateSteer applied to LowSpeedLimit and HighSpeedLimit; with the
		/// defaults 180 and 80 the limit falls as speed rises.
		/// </summary>
		public float InterpolateLimit(float speed)
		{
			float t = (speed - this.SpeedRangeStart) / (this.SpeedRangeEnd - this.SpeedRangeStart);
			t = MathUtil.Min(1f, t);
			t = MathUtil.Max(0f, t);
			t = MathUtil.Sin(t * 3.14159274f / 2f);
			return this.LowSpeedLimit * (1f - t) + this.HighSpeedLimit * t;
		}
	}
}
