/*
 * Runs a replayable skier simulation and feeds its results to rendering, camera, tracks and round
 * statistics. Each fixed-step Tick calls UpdatePhysics, which handles the start and finish status
 * changes, input, air friction, the skier step, crash checks and progress stats. Tick then pushes
 * the new pose into the interpolation buffers with UpdateTracking and copies skier values into
 * Movement. UpdateMovement runs per render frame and places the model from those buffers, or from
 * the ragdoll. A crash starts CrashTimer, and when it runs out the race restarts restartOffset
 * behind the current progress through StartRace and SetSpeed. In replay mode SkierSnapshot
 * captures and restores the full state, so LoadSnapshot can jump to an earlier or later step.
 */
namespace AmbientAudio
{
    using App.Controls;
    using App.Globals;
    using App.Replay;
    using AppControl;
    using MathUtil = AppControl.MathUtil;
    using Circuits;
    using Geometry;
    using LightmapTransfer;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class SkierPhysicsController : SkierBase
    {
        /// <summary>
        /// UpdateTracking lerps the camera between these heights by Movement.UprightAmount; for
        /// example, 0.5 gives 1.35.
        /// </summary>
        private const float StandingCameraHeight = 1.6f;
        private const float CrouchedCameraHeight = 1.1f;
        /// <summary>
        /// Pushed each tick at skier position plus CameraHeight, facing along velocity or heading;
        /// snapshots copy it whole.
        /// </summary>
        public DoubleBufferedPose CameraTrack = new DoubleBufferedPose(true);
        /// <summary>
        /// Speed magnitude taken when a material-1 ground hit or swept obstacle causes a crash;
        /// StartRace sets it back to 0.
        /// </summary>
        public float CrashSpeed;
        /// <summary>
        /// When set, ApplyInput logs the raw bit patterns of the inputs before and after its timing
        /// overrides.
        /// </summary>
        public bool DebugInputLog;
        /// <summary>
        /// Holds skier position and surface frame like base PhysicsState; it is captured and
        /// restored with snapshots.
        /// </summary>
        public DoubleBufferedPose PhysicsTrack = new DoubleBufferedPose(true);
        protected const int IdleMode = 0;
        protected const int FirstState = 1;
        protected const float DefaultScale = 1f;
        protected const int SnapshotLimit = 5;
        protected const float SpeedFactor = 3f;
        protected const float DefaultFriction = 1f;
        /// <summary>
        /// Must be assigned before SetSpeed runs, since SetSpeed reads position and tangent from
        /// it; StartRace, RestartAtCheckpoint and OnSkierReady all go through SetSpeed.
        /// </summary>
        public PathSegment PathSpline;
        /// <summary>
        /// Index of the last airFrictions entry taken, or -1 before any; UpdateAirFriction moves it
        /// forward as progress passes each entry's Position.
        /// </summary>
        private int airFrictionIndex;
        private XmlAppTrackAirfriction[] airFrictions;
        private Skier skier;
        /// <summary>
        /// Created only in replay mode; when present, CheckCrash uses its contacts instead of a
        /// sweep test.
        /// </summary>
        protected PhysicsObject TrackCollider;
        protected float CameraHeight;
        /// <summary>
        /// Set when the round already holds recorded state events, so LoadStats compares positions
        /// against them instead of recording new ones.
        /// </summary>
        protected bool HasAsyncPhysics;
        private XmlAppTrackAirfriction currentAirFriction;
        private bool isReplay;
        private bool missedFinish;
        /// <summary>
        /// Seconds the ragdoll stays requested after a start or restore; UpdatePhysics counts it
        /// down by timeStep and releases the request at zero.
        /// </summary>
        private float ragdollBlendTimer;
        /// <summary>
        /// Previous-step slip speed, averaged with the current one in UpdateSkiTracks;
        /// lastRollAngle below works the same way.
        /// </summary>
        private float lastSlipSpeed;
        /// <summary>
        /// Distance backed up along the path after a crash: 20 normally, 5 in replay mode.
        /// </summary>
        private float restartOffset = 20f;
        private float lastRollAngle;
        private LaunchController launchController;
        private bool enableInterface;
        /// <summary>
        /// Positive while crashing. Crash sets it to crashDuration once per crash, and
        /// UpdatePhysics counts it down in fixed steps.
        /// </summary>
        protected float CrashTimer;
        /// <summary>
        /// Set to 1.5 when the profile reports waiting-to-start. While it is positive, lean input
        /// is forced to -0.5 and Tick passes LeanInput as LastTurnInput.
        /// </summary>
        protected float MissedFlagTimeout;
        private bool flagMissed;
        private float progress;
        private float lastProgress;
        private float crashDuration = 3f;
        public bool PhysicsReset;
        /// <summary>
        /// Non-null only in replay mode. It is kept in ascending Frame order because Tick adds a
        /// snapshot only when its frame is beyond the last one.
        /// </summary>
        private List<SkierSnapshot> snapshots;
        /// <summary>
        /// Index of the latest snapshot whose Frame is at or before the current step, or -1 if
        /// there is none.
        /// </summary>
        private int snapshotIndex;
        protected SnowEmitter Trail;
        /// <summary>
        /// Taken from startWaitTime and passed to ScaleRearVelocity when the status leaves
        /// STARTANIMATION.
        /// </summary>
        protected float StartSpeed;

        /// <summary>
        /// Builds the skier and trail, and in replay mode a point collider and the snapshot list.
        /// It then clears round stats and aims the launch controller at the lane's finish.
        /// </summary>
        public SkierPhysicsController(string levelName, string playerName, PhysicsWorld levelData, RaceGameData saveData, Magic.Game.Common.User.Weather weather, MiniModeBase physicsData, SkierPhysicsManager gameData, bool enInterface, XmlAppTrackAirfriction[] airfriction, bool replay = false, float startWaitTime = 5f) : base(levelName, playerName, levelData, saveData, weather, physicsData, gameData)
        {
            this.snapshotIndex = -1;
            this.enableInterface = enInterface;
            this.isReplay = replay;
            this.StartSpeed = startWaitTime;
            // Zero or negative wait times fall back to 5.
            if (this.StartSpeed <= 0f)
            {
                this.StartSpeed = 5f;
            }
            // The profile gets this controller as context before the skier is created from the
            // level, weather and save credit.
            base.GetProfile().SetContext(this);
            this.skier = new Skier(levelData, weather, saveData.Credit, 0, this.isReplay);
            this.skier.SetTerrain(saveData.GetSettings(), base.GetProfile().SpeedScale);
            this.Trail = new SnowEmitter(this, this.skier, base.Weather);
            // In replay mode, a small point shape becomes a physics object that CheckCrash watches
            // for contacts. The replay run also backs up less after a crash and records snapshots.
            if (this.isReplay)
            {
                CollisionShape pBody = base.LevelData.shapeFactory.CreatePoint(new Vector3Data(0.8f, 0.2f, 2.4f));
                this.TrackCollider = base.LevelData.CreateObject(pBody, true, true);
                base.LevelData.AddObject(this.TrackCollider);
                this.restartOffset = 5f;
                this.snapshots = new List<SkierSnapshot>();
            }
            // Recorded state events mean this round is being simulated again, so LoadStats checks
            // positions rather than recording them.
            if ((base.Context.GetCurrentRound().KeyEvents.GetStateEvents().Count > 0))
            {
                this.HasAsyncPhysics = true;
            }
            this.ResetRoundStats();
            this.airFrictions = airfriction;
            // Starts at -1 so the first friction entry is taken once progress reaches its
            // Position.
            this.airFrictionIndex = -1;
            this.launchController = new LaunchController(base.LevelData, this, this.skier);
            // The target and curves come from the current round's LaneIndex; UpdatePhysics drives
            // the launch controller after the finish.
            this.launchController.Target = base.ContextProvider.FinishCurves.GetEndPosition(saveData.GetCurrentRound().LaneIndex);
            this.launchController.Curves = base.ContextProvider.EndPosition.GetCurves(saveData.GetCurrentRound().LaneIndex);
        }

        public Vector3Data GetHeading()
        {
            return this.skier.Forward();
        }

        public bool HasMissedFlag()
        {
            return this.flagMissed;
        }

        protected void SetMissedFlag(bool value)
        {
            this.flagMissed = value;
        }

        public bool IsCrashing()
        {
            return (this.CrashTimer > 0f);
        }

        /// <summary>
        /// Returns the skier's IsInAir result; Tick also feeds the same value to
        /// Movement.IsReversed.
        /// </summary>
        public bool IsBraking()
        {
            return this.skier.IsInAir();
        }

        public bool IsLanded()
        {
            return this.skier.WasInAir();
        }

        public float KneeAngle()
        {
            return this.skier.KneeAngle();
        }

        public float BodyLean()
        {
            return this.skier.BodyLean();
        }

        public float SlipAngle()
        {
            return this.skier.SlipAngle;
        }

        public float SlipSpeed()
        {
            return this.skier.SlipSpeed();
        }

        public float RollAngle()
        {
            return this.skier.RollAngle();
        }

        public Vector3Data Position()
        {
            return this.skier.Position();
        }

        public Vector3Data PreviousPosition()
        {
            return this.skier.PreviousPosition();
        }

        /// <summary>
        /// Outside replay mode the list is null, so the count is 0.
        /// </summary>
        public int GetSnapshotCount()
        {
            if (this.snapshots == null)
            {
                return 0;
            }
            return this.snapshots.Count;
        }

        public int GetSnapshotIndex()
        {
            return this.snapshotIndex;
        }

        /// <summary>
        /// Returns ForwardSpeed; UpdateSkiTracks pauses tracks when this is below 10.
        /// </summary>
        public float GetDistance()
        {
            return this.skier.ForwardSpeed();
        }

        public float GetProgress()
        {
            return this.progress;
        }

        protected void SetProgress(float value)
        {
            this.progress = value;
        }

        public Vector3Data GetVelocity()
        {
            return this.skier.Velocity();
        }

        public float GetPreviousProgress()
        {
            return this.lastProgress;
        }

        protected void SetPreviousProgress(float value)
        {
            this.lastProgress = value;
        }

        /// <summary>
        /// Relaunches the skier 5 before the profile's checkpoint time along the path, then scales
        /// rear velocity by 5. ApplyInput calls this whenever SecondaryMaxRate is exactly 1.
        /// </summary>
        public override void OnSkierReady()
        {
            this.SetSpeed((base.GetProfile().GetCheckpointTime() - 5f), false);
            this.skier.ScaleRearVelocity(5f);
        }

        /// <summary>
        /// The sound driver is initialized and then dropped, so a second Cleanup skips it.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            if ((base.Driver != null))
            {
                base.Driver.Initialize();
                base.Driver = null;
            }
        }

        /// <summary>
        /// The physics step runs before the tracking push, so Movement and the buffers see
        /// post-step values. Snapshot bookkeeping comes after base.Tick.
        /// </summary>
        public override void Tick()
        {
            this.UpdatePhysics();
            this.UpdateTracking(false);
            base.Movement.TargetSway = this.skier.TurnRate();
            base.Movement.IsReversed = this.skier.IsInAir();
            base.Movement.BalanceInput = this.skier.SteerInput;
            base.Movement.TurnInput = this.skier.SteerOverride;
            base.Movement.LateralInput = this.skier.EdgeAngle();
            base.Movement.TargetLean = this.skier.Stance;
            if (this.isReplay)
            {
                // In replay mode auto-lean is enabled only when the skier is in the air, skidding,
                // on a slope under 1.2 and not accelerating.
                base.Movement.AutoLeanEnabled = (this.skier.IsInAir() && this.skier.IsSkidding() && (this.skier.SlopeAngle() < 1.2f) && !this.skier.IsAccelerating());
            }
            // For the first 1.5 seconds of elapsed time LastTurnInput is -1, then TertiaryRate.
            // During the missed-flag timeout it becomes the skier's forced lean instead.
            var num = (base.LevelData.GetElapsedTime() > 1.5f) ? base.TertiaryRate : -1f;
            if (MissedFlagTimeout > 0f)
            {
                num = this.skier.LeanInput;
            }
            base.Movement.LastTurnInput = num;
            if ((base.ShadowBlob != null))
            {
                // The shadow is sampled 0.15 above the contact point, and the racing line point
                // below is sampled 0.125 above it.
                var pos = this.skier.ContactPoint2();
                pos.Y += 0.15f;
                base.ShadowBlob.SetSamples(pos, this.skier.SurfaceNormal(), this.skier.BrakeLevel());
            }
            if ((base.RacingLineRenderer != null))
            {
                var pos2 = this.skier.ContactPoint2();
                pos2.Y += 0.125f;
                base.RacingLineRenderer.AddSplinePoint(pos2, this.skier.Right());
            }
            if (base.ReadyForRace)
            {
                this.Trail.Emit(base.LevelData.stepCount);
            }
            base.Tick();
            // Snapshots are kept only in replay mode, and only before the skier reaches STOPPED.
            if ((this.snapshots != null) && (base.GetStatus() < SkierStatus.STOPPED))
            {
                if ((base.LevelData.stepCount % 1000) == 0)
                {
                    // The frame check stops a second snapshot at the same step, for example when
                    // step 2000 is simulated again after restoring the snapshot taken at 2000.
                    if ((this.snapshots.Count == 0) || (this.snapshots[(this.snapshots.Count - 1)].Frame < base.LevelData.stepCount))
                    {
                        var snapshot = default(SkierSnapshot);
                        snapshot.Capture(this);
                        this.snapshots.Add(snapshot);
                        Global.LogCategoryMessage(LogCat.PHYSICS, ("Add physic snapshot " + this.snapshots.Count), null);
                    }
                }
                // The index is reset if CutFutureSnapshots shortened the list or the index points
                // past the current step, then the scan below rebuilds it.
                if ((this.snapshotIndex >= this.snapshots.Count) || ((this.snapshotIndex >= 0) && (this.snapshots[this.snapshotIndex].Frame > base.LevelData.stepCount)))
                {
                    this.snapshotIndex = -1;
                }
                if ((this.snapshots.Count > 0))
                {
                    // Moves forward to the last snapshot not after the current step; with frames
                    // 0, 1000 and 2000 at step 1500, the index ends at 1.
                    for (var j = this.snapshotIndex + 1; j < this.snapshots.Count; j++)
                    {
                        if (this.snapshots[j].Frame > base.LevelData.stepCount)
                        {
                            break;
                        }
                        this.snapshotIndex = j;
                    }
                }
            }
        }

        public override void LoadStats()
        {
            base.LoadStats();
            // The check runs only up to STOPPED. A first run records the position every 300 steps;
            // a repeated run reads the event for this step and logs both positions if they differ.
            if ((base.GetStatus() <= SkierStatus.STOPPED))
            {
                if (!this.HasAsyncPhysics)
                {
                    if (((base.LevelData.stepCount % 300) == 0))
                    {
                        base.Context.GetCurrentRound().KeyEvents.AddStateEvent(base.LevelData.stepCount, this.skier.Position());
                    }
                }
                else
                {
                    Vector3Data recorded;
                    var flag = base.Context.GetCurrentRound().KeyEvents.ReadStateEvent(base.LevelData.stepCount, out recorded);
                    if ((flag && (recorded != this.skier.Position())))
                    {
                        Global.LogErrorMessage(("Physic is asynchron! " + base.LevelData.stepCount), null);
                        Global.LogErrorMessage(recorded.ToString(), null);
                        Global.LogErrorMessage(this.skier.Position().ToString(), null);
                    }
                }
            }
        }

        /// <summary>
        /// Runs per render frame with an interpolation dt, placing the visible model from buffers
        /// that Tick filled at fixed steps.
        /// </summary>
        public override void UpdateMovement(float time, float dt)
        {
            this.PhysicsReset = base.PhysicsState.HasChanged;
            // A changed PhysicsState marks a teleport or snapshot restore. Interpolation and
            // Movement are cleared, and the shadow and racing line get the new point twice plus a
            // new segment, so they continue from the new position.
            if (this.PhysicsReset)
            {
                base.PhysicsState.Reset();
                base.Movement.Reset();
                if (base.ShadowBlob)
                {
                    base.ShadowBlob.SetSamples(this.skier.ContactPoint2(), this.skier.SurfaceNormal(), 0f);
                    base.ShadowBlob.SetSamples(this.skier.ContactPoint2(), this.skier.SurfaceNormal(), 0f);
                }
                if (base.RacingLineRenderer)
                {
                    base.RacingLineRenderer.AddSplinePoint(this.skier.ContactPoint2(), this.skier.Right());
                    base.RacingLineRenderer.AddSplinePoint(this.skier.ContactPoint2(), this.skier.Right());
                    base.RacingLineRenderer.AddSegment(false, false);
                }
            }
            if (!base.Ragdoll)
            {
                // Without a ragdoll the base transform is interpolated from PhysicsState.
                base.BaseTransform.position = base.PhysicsState.SampleVector(dt).ToVector3();
                base.BaseTransform.rotation = base.PhysicsState.SampleRotation(dt).ToQuaternion();
            }
            else
            {
                // With a ragdoll, this frame advances it only during the start animation and
                // earlier or the finish animation; the animation root then follows the rig.
                if ((base.GetStatus() <= SkierStatus.STARTANIMATION) || (base.GetStatus() == SkierStatus.FINISHANIMATION))
                {
                    base.Ragdoll.SetRequested(true);
                    base.Ragdoll.SimulateStep(this.skier.Ski());
                }
                base.Setup.SkierAnimationRoot.transform.position = base.Setup.SkierRig.transform.position;
            }
            base.UpdateMovement(time, dt);
            if ((base.ShadowBlob != null))
            {
                base.ShadowBlob.ApplyManualTime(dt);
            }
            // Ski tracks and the racing line update after base.UpdateMovement has placed the
            // model.
            this.UpdateSkiTracks();
            this.UpdateRacingLineRenderer(dt);
            this.skier.UpdateDebugBoard(dt);
        }

        protected override void SpawnModel()
        {
            base.SpawnModel();
            // In replay mode Movement uses dynamic sway and the airborne flag; the launch
            // controller follows the ragdoll, which may be null.
            base.Movement.UseDynamicSway = this.isReplay;
            base.Movement.IsAirborne = this.isReplay;
            this.launchController.Follower = base.Ragdoll;
        }

        public override void SpawnBaseModel(bool value)
        {
            base.SpawnBaseModel(value);
            // A sound driver is created only when the interface is enabled, with one class for
            // replay mode and another for live runs.
            if (this.enableInterface)
            {
                if (this.isReplay)
                {
                    base.Driver = new SkierSoundController(this, base.Weather);
                }
                else
                {
                    base.Driver = new SkierSounds(this, base.Weather);
                }
            }
        }

        public override void ExitGhostMode()
        {
            // While the crash timer runs, only IsGhosted is cleared and base.ExitGhostMode is
            // skipped.
            if (this.IsCrashing())
            {
                base.IsGhosted = false;
            }
            else
            {
                base.ExitGhostMode();
            }
        }

        public override void Start()
        {
            base.Start();
            base.SetStatus(SkierStatus.STARTANIMATION);
            // The ragdoll is requested with its solver off until UpdatePhysics switches the status
            // to RACING.
            if (base.Ragdoll)
            {
                base.Ragdoll.SetRequested(true);
                base.Ragdoll.SetSolverFlag(false);
            }
            // In replay mode a snapshot is taken at the start frame, so there is always a point to
            // rewind to before the first 1000-step snapshot.
            if ((this.snapshots != null))
            {
                var snapshot = default(SkierSnapshot);
                snapshot.Capture(this);
                this.snapshots.Add(snapshot);
            }
        }

        /// <summary>
        /// Launches at an explicit pose and sets PhysicsState directly. CameraTrack and
        /// PhysicsTrack are left unchanged until the next UpdateTracking.
        /// </summary>
        public void SetPosition(Vector3Data initialPos, RotationData initialRot, bool setInitialV = false)
        {
            this.skier.Launch(initialPos, initialRot, setInitialV);
            if (base.Ragdoll != null)
            {
                base.Ragdoll.ResetRig(this.skier.Ski());
            }
            base.PhysicsState.SetVector(this.skier.Position());
            base.PhysicsState.SetRotation(initialRot);
        }

        public void RestartAtCheckpoint()
        {
            // Relaunches at the spline start position with the initial-velocity flag set.
            this.SetSpeed(base.ContextProvider.SplineStartPosition, true);
        }

        /// <summary>
        /// Places the skier at a distance along PathSpline and resets previous progress to the same
        /// value, so progress has no jump. The orientation is built from the tangent flattened onto
        /// the horizontal plane.
        /// </summary>
        public void SetSpeed(float distance, bool setInitialV = false)
        {
            this.SetProgress(distance);
            this.SetPreviousProgress(distance);
            var position = this.PathSpline.GetPointAtDistance(this.GetProgress());
            // The height is zeroed before launch, and only the horizontal tangent shapes the
            // rotation.
            position.Y = 0f;
            var segment = this.PathSpline.GetParameter(this.GetProgress());
            Vector3Data direction;
            this.PathSpline.GetTangent(out direction, segment);
            var vec = direction;
            vec.Y = 0f;
            vec.NormalizeInPlace();
            // For a flattened tangent of (0,0,1), vec2 = Up × vec = (1,0,0) and right2 = vec ×
            // vec2 = (0,1,0). These and the tangent become the matrix axes.
            var vec2 = Vector3Data.Cross(Vector3Data.Up, vec);
            var right2 = Vector3Data.Cross(vec, vec2);
            var x = vec;
            vec2.NormalizeInPlace();
            right2.NormalizeInPlace();
            x.NormalizeInPlace();
            var rot = new DMatrix3(ref vec2, ref right2, ref x, false);
            this.skier.Launch(position, RotationData.FromMatrix(rot), setInitialV);
            if (base.Ragdoll != null)
            {
                base.Ragdoll.ResetRig(this.skier.Ski());
            }
            // After launch the velocity is rebuilt along the unflattened tangent, scaled by the
            // launched forward speed.
            var num3 = this.skier.ForwardSpeed();
            this.skier.ApplyVelocity(direction * num3);
            this.MissedFlagTimeout = 0f;
            // Instant tracking sets all pose buffers to the new spot so nothing interpolates from
            // the old one.
            this.UpdateTracking(true);
        }

        /// <summary>
        /// Drops key events and snapshots after the current step; it expects the replay-mode
        /// snapshot list. Because the list is in ascending frame order, the loop stops at the first
        /// snapshot at or before this step.
        /// </summary>
        public void CutFutureSnapshots()
        {
            var num = base.LevelData.stepCount;
            Global.LogCategoryMessage(LogCat.PHYSICS, ("CutFutureOff: " + num), null);
            base.Context.GetCurrentRound().KeyEvents.TruncateFrom(num);
            for (var i = this.snapshots.Count - 1; i >= 0; i--)
            {
                if (this.snapshots[i].Frame > num)
                {
                    this.snapshots.RemoveAt(i);
                }
                else
                {
                    break;
                }
            }
        }

        public void LoadSnapshot(int idx)
        {
            // Out-of-range indices and non-replay controllers are ignored.
            if (this.snapshots != null)
            {
                Global.LogCategoryMessage(LogCat.PHYSICS, (("GotoSnapshot " + idx) + " statecount: " + this.snapshots.Count), null);
                if ((idx >= 0) && (idx < this.snapshots.Count))
                {
                    Global.LogCategoryMessage(LogCat.PHYSICS, (("LoadSnapshot " + idx) + " Frame: " + this.snapshots[idx].Frame), null);
                    this.snapshots[idx].Restore(this);
                    this.PhysicsReset = true;
                    // Going to the current index or an earlier one rewinds the key and state event
                    // streams to the restored step; a later index advances them. Restore has
                    // already set stepCount to the snapshot's frame.
                    var flag = idx <= this.snapshotIndex;
                    this.snapshotIndex = idx;
                    if (flag)
                    {
                        base.Context.GetCurrentRound().KeyEvents.RewindKeyTo(base.LevelData.stepCount);
                        base.Context.GetCurrentRound().KeyEvents.RewindStateTo(base.LevelData.stepCount);
                    }
                    else
                    {
                        base.Context.GetCurrentRound().KeyEvents.AdvanceKeyTo(base.LevelData.stepCount);
                        base.Context.GetCurrentRound().KeyEvents.AdvanceStateTo(base.LevelData.stepCount);
                    }
                    // Active physics follows the restored crash state.
                    base.SetActive(this.IsCrashing(), Vector3Data.Zero);
                    // When not crashing, the ragdoll rig is reset to the skis and stepped once so
                    // its pose matches the restored skier. While racing it also blends for 0.5
                    // seconds.
                    if ((base.Ragdoll != null) && !this.IsCrashing())
                    {
                        if (base.GetStatus() == SkierStatus.RACING)
                        {
                            this.ragdollBlendTimer = 0.5f;
                            base.Ragdoll.SetRequested(true);
                        }
                        base.Ragdoll.ResetRig(skier.Ski());
                        base.Ragdoll.externalForce = skier.NetForce;
                        base.Ragdoll.SimulateStep(skier.Ski());
                    }
                }
            }
        }

        /// <summary>
        /// Switches to RACING and relaunches at a path distance. A negative start is clamped, so a
        /// crash at progress 12 with offset 20 restarts at 0 instead of -8.
        /// </summary>
        public void StartRace(float startPositon)
        {
            base.SetStatus(SkierStatus.RACING);
            base.SetActive(false, Vector3Data.Zero);
            base.ContextProvider.SetGhostAlphaTargets();
            this.CrashSpeed = 0f;
            if (startPositon < 0f)
            {
                startPositon = 0f;
            }
            this.SetSpeed(startPositon, false);
            // Rear velocity is scaled by 10 here, compared with 5 in OnSkierReady.
            this.skier.ScaleRearVelocity(10f);
            if (base.Ragdoll != null)
            {
                this.ragdollBlendTimer = 0.5f;
                base.Ragdoll.SetRequested(true);
            }
        }

        public void SetRandomSeed(int seed)
        {
            // The seed is stored both in the context's Credit and in the skier.
            base.Context.Credit = seed;
            this.skier.SetRandomSeed(seed);
        }

        public void ApplyProfile(SkiSettings saveData)
        {
            base.Context.SetSettings(saveData);
            this.skier.SetTerrain(saveData, base.GetProfile().SpeedScale);
        }

        /// <summary>
        /// idx must be within 0 to GetSnapshotCount() - 1 in replay mode.
        /// </summary>
        public int GetSnapshotFrame(int idx)
        {
            return this.snapshots[idx].Frame;
        }

        /// <summary>
        /// Tests crash causes in a fixed order and stops at the first match. The order is
        /// material-1 ground, fast backward motion, crash map, obstacle contact or sweep, then the
        /// profile's own test. Each cause logs only when no crash is already running.
        /// </summary>
        private bool CheckCrash()
        {
            if ((this.skier.GroundHit2().hitSurface.MaterialId == 1))
            {
                if (!this.IsCrashing())
                {
                    Global.LogCategoryMessage(LogCat.PHYSICS, "Skicrash: ground obstacle.", null);
                }
                this.CrashSpeed = this.skier.Velocity().Magnitude();
                this.Crash();
                return true;
            }
            if ((this.skier.NormalSpeed() < -10f))
            {
                if (!this.IsCrashing())
                {
                    Global.LogCategoryMessage(LogCat.PHYSICS, "Skicrash: backwards driving", null);
                }
                // Backward motion below -10 stops the skier before the crash starts.
                this.skier.ApplyVelocity(Vector3Data.Zero);
                this.Crash();
                return true;
            }
            var flag = base.GetProfile().CheckCrashMap();
            if (flag)
            {
                if (!this.IsCrashing())
                {
                    Global.LogCategoryMessage(LogCat.PHYSICS, "Skicrash: crashmap", null);
                }
                this.Crash();
                return true;
            }
            // In replay mode the collider's contacts decide. Otherwise a sweep runs from the
            // previous position to a look-ahead point beyond the current one.
            if ((this.TrackCollider != null))
            {
                if (this.TrackCollider.hasContacts)
                {
                    if (!this.IsCrashing())
                    {
                        Global.LogCategoryMessage(LogCat.PHYSICS, "Skicrash: obsticles", null);
                    }
                    this.Crash();
                    return true;
                }
            }
            else
            {
                var force = new Vector3Data(0f, 0.5f, 0f);
                var src = this.skier.PreviousPosition() + force;
                var num = this.skier.Velocity().Magnitude();
                // Below speed 1 the look-ahead follows the heading, because velocity is too small
                // to give a direction.
                var vector5 = (num < 1f) ? this.skier.Forward() : this.skier.Velocity();
                vector5.NormalizeInPlace();
                var t = num/20f;
                t = MathUtil.Min(1f, t);
                t = MathUtil.Max(0f, t);
                // The look-ahead is 1 + 4t with t = speed / 20 clamped to [0,1]. At speed 10 it is
                // 3; at 20 or more it is 5. Both ends are raised 0.5.
                var num3 = 1f + (4f*t);
                var target = (this.skier.Position() + (vector5*num3)) + force;
                SweepHit hit;
                // Track collision objects are switched on only for this sweep.
                base.ContextProvider.TrackSimulation.SetObjectsActive("trackColl", true);
                var flag2 = base.LevelData.Sweep(out hit, src, target);
                base.ContextProvider.TrackSimulation.SetObjectsActive("trackColl", false);
                if (flag2 && (hit.hitSurface.MaterialId == 1))
                {
                    if (!this.IsCrashing())
                    {
                        Global.LogCategoryMessage(LogCat.PHYSICS, "Skicrash: obstacle", null);
                    }
                    this.CrashSpeed = this.skier.Velocity().Magnitude();
                    this.Crash();
                    return true;
                }
            }
            // The profile's own crash test runs only when no crash is already under way.
            if (!this.IsCrashing() && base.GetProfile().CheckSkiCrash())
            {
                this.Crash();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Puts the skier into the crash state. At STOPPED or later, a live run only enters ghost
        /// mode, while a replay marks FINISHEDCRASH and goes on.
        /// </summary>
        private void Crash()
        {
            if (base.GetStatus() >= SkierStatus.STOPPED)
            {
                if (!isReplay)
                {
                    base.EnterGhostMode();
                    return;
                }
                base.SetStatus(SkierStatus.FINISHEDCRASH);
            }
            if (((base.GetStatus() != SkierStatus.CRASHING) && (base.GetStatus() != SkierStatus.FINISHEDCRASH)))
            {
                Global.LogCategory(LogCat.PHYSICS, "crashing");
                base.SetStatus(SkierStatus.CRASHING);
            }
            // The event, score increase and timer happen only when no crash timer is running and
            // the skier isn't stopped. Repeated calls during the 3-second crash count once.
            if ((this.CrashTimer <= 0f) && !base.IsStopped())
            {
                var item = new NullRecord();
                base.GetProfile().Events.Add(item);
                base.Context.GetCurrentRound().Score += 1;
                base.GetProfile().ReportEvent(item);
                this.CrashTimer = this.crashDuration;
            }
            // Physics is activated with the skier's velocity on every call.
            base.SetActive(true, skier.Velocity());
        }

        private void ResetRoundStats()
        {
            base.Context.GetCurrentRound().CheckPointTimes.Clear();
            base.Context.GetCurrentRound().Score = 0;
            base.Context.GetCurrentRound().Distance = 0;
            base.Context.GetCurrentRound().FinalTime = 0;
            base.Context.GetCurrentRound().SetMaxJumpDistance(0);
            base.Context.GetCurrentRound().SetTopSpeed(0);
        }

        /// <summary>
        /// Stops the skier and raises the status to FINISHED without lowering a later one. A first
        /// place chooses the alternate launch finish, and a missed finish also crashes.
        /// </summary>
        private void Finish(bool missed)
        {
            base.IsForcedStopped = true;
            this.launchController.AlternateFinish = ((base.GetProfile().FinishPlace == 1));
            if (base.GetStatus() < SkierStatus.FINISHED)
            {
                base.SetStatus(SkierStatus.FINISHED);
            }
            this.missedFinish = missed;
            if (missed)
            {
                this.Crash();
            }
        }

        private void RestartAfterCrash()
        {
            // Restarts restartOffset behind the current progress; StartRace clamps the result at
            // 0.
            this.StartRace((this.GetProgress() - this.restartOffset));
        }

        private void UpdatePhysics()
        {
            // Once a positive FinishFrame has passed, the step only marks STOPPED and skips all
            // other physics.
            if ((base.Context.GetCurrentRound().FinishFrame > 0) && (base.LevelData.stepCount > base.Context.GetCurrentRound().FinishFrame))
            {
                if (base.GetStatus() < SkierStatus.STOPPED)
                {
                    Global.LogCategoryMessage(LogCat.PHYSICS, "Set Stopped", null);
                    base.SetStatus(SkierStatus.STOPPED);
                }
            }
            else
            {
                // STARTANIMATION lasts one step and applies StartSpeed to rear velocity. STARTING
                // becomes RACING after 3 seconds of elapsed time, when the ragdoll solver is
                // turned on.
                if (base.GetStatus() == SkierStatus.STARTANIMATION)
                {
                    this.skier.ScaleRearVelocity(StartSpeed);
                    base.SetStatus(SkierStatus.STARTING);
                }
                else if ((base.GetStatus() == SkierStatus.STARTING) && (base.LevelData.GetElapsedTime() > 3f))
                {
                    base.SetStatus(SkierStatus.RACING);
                    if (base.Ragdoll)
                    {
                        base.Ragdoll.SetRequested(false);
                        base.Ragdoll.SetSolverFlag(true);
                    }
                }
                var num = base.LevelData.timeStep;
                // After finishing, the launch controller moves the skier unless the finish was
                // missed or a crash is running.
                if ((!this.missedFinish && (base.GetStatus() >= SkierStatus.FINISHED)) && !this.IsCrashing())
                {
                    this.launchController.Update(num);
                }
                // While crashing, input and skier steps are skipped. With a 0.01 timeStep a
                // 3-second crash lasts 300 steps, then RestartAfterCrash runs.
                if ((this.CrashTimer > 0f))
                {
                    this.CrashTimer -= num;
                    if (this.CrashTimer <= 0f)
                    {
                        this.RestartAfterCrash();
                    }
                }
                else
                {
                    if ((this.MissedFlagTimeout > 0f))
                    {
                        this.MissedFlagTimeout -= num;
                    }
                    this.ApplyInput();
                    this.UpdateAirFriction();
                    this.skier.ForcedWeather = base.GetProfile().SampleRewindValue();
                    // Obstacle colliders are active only during the skier step, and track
                    // colliders only while the replay collider is updated.
                    base.ContextProvider.TrackSimulation.SetObjectsActive("obstacleColl", true);
                    this.skier.Step();
                    base.ContextProvider.TrackSimulation.SetObjectsActive("obstacleColl", false);
                    if ((this.TrackCollider != null))
                    {
                        this.TrackCollider.motion.Set(this.skier.Position(), this.skier.SurfaceFrame());
                        this.TrackCollider.ApplyState();
                        base.ContextProvider.TrackSimulation.SetObjectsActive("trackColl", true);
                        base.LevelData.UpdateObject(this.TrackCollider);
                        base.ContextProvider.TrackSimulation.SetObjectsActive("trackColl", false);
                    }
                    if ((base.Ragdoll != null))
                    {
                        if ((this.ragdollBlendTimer > 0f))
                        {
                            this.ragdollBlendTimer -= num;
                            if ((this.ragdollBlendTimer <= 0f))
                            {
                                base.Ragdoll.SetRequested(false);
                            }
                        }
                        base.Ragdoll.externalForce = this.skier.NetForce;
                        base.Ragdoll.SimulateStep(this.skier.Ski());
                    }
                    // Losing the ground crashes on every step it lasts. Otherwise the profile
                    // updates only when CheckCrash found nothing and the skier isn't stopped.
                    if (!this.skier.IsGrounded)
                    {
                        if (!this.IsCrashing())
                        {
                            Global.LogCategoryMessage(LogCat.PHYSICS, "Skicrash: missing ground", null);
                        }
                        this.Crash();
                    }
                    else if (!this.CheckCrash() && !base.IsStopped())
                    {
                        base.GetProfile().Update();
                        if (base.GetProfile().IsCrashed())
                        {
                            this.Crash();
                        }
                        else
                        {
                            if (base.GetProfile().IsWaitingToStart())
                            {
                                // Waiting-to-start sets the missed flag, a 1.5-second lean
                                // override and the Movement finish flags.
                                this.SetMissedFlag(true);
                                this.MissedFlagTimeout = 1.5f;
                                base.Movement.FinishTriggered = true;
                                base.Movement.IsMissedLeft = base.GetProfile().IsGoalReached();
                            }
                            // A locked profile pushes its SkiStats into the skier, and a finalized
                            // one adds its ExtraVelocity.
                            if (base.GetProfile().IsLocked())
                            {
                                this.skier.SetTerrain(base.GetProfile().SkiStats, base.GetProfile().SpeedScale);
                            }
                            if (base.GetProfile().IsFinalized())
                            {
                                this.skier.ApplyVelocity(base.GetProfile().ExtraVelocity);
                            }
                            this.UpdateProgressStats();
                        }
                    }
                }
            }
        }

        private void UpdateProgressStats()
        {
            this.UpdateProgress();
            base.GetProfile().UpdateProgress();
            // A paused profile finishes the run, marked as missed when the profile reports the
            // race as over.
            if (base.GetProfile().IsPaused())
            {
                this.Finish(base.GetProfile().IsRaceOver());
            }
            // On the step of landing, BodyLean times 1000 is kept as an int jump record if it is
            // higher than the stored one.
            if ((!this.skier.IsInAir() && this.skier.WasInAir()))
            {
                var num = (int) (this.skier.BodyLean() * 1000f);
                if (num > base.Context.GetCurrentRound().GetMaxJumpDistance())
                {
                    base.Context.GetCurrentRound().SetMaxJumpDistance(num);
                }
            }
            // Top speed is stored in thousandths, so a forward speed of 12.3456 becomes 12345.
            var num2 = (int) (this.skier.ForwardSpeed() * 1000f);
            if (num2 > base.Context.GetCurrentRound().GetTopSpeed())
            {
                base.Context.GetCurrentRound().SetTopSpeed(num2);
            }
        }

        private void UpdateProgress()
        {
            this.SetPreviousProgress(this.GetProgress());
            // Progress comes from the profile's estimate, and the previous value is kept for the
            // next step. The round distance is progress truncated to an int.
            this.SetProgress(base.GetProfile().EstimateSpeed());
            base.Context.GetCurrentRound().Distance = (int) this.GetProgress();
        }

        private void UpdateAirFriction()
        {
            // Friction defaults to 1 in replay mode or when no table is given.
            var num = 1f;
            // Entries are taken in array order as progress reaches each Position, at most two per
            // call. With positions 0 and 100 at progress 50, entry 0 is used.
            if ((this.isReplay == false) && (this.airFrictions != null))
            {
                if ((this.airFrictionIndex >= 0))
                {
                    this.currentAirFriction = this.airFrictions[this.airFrictionIndex];
                }
                if (((this.airFrictionIndex + 1) < this.airFrictions.Length))
                {
                    var item = this.airFrictions[(this.airFrictionIndex + 1)];
                    if ((item != null) && (this.GetProgress() >= item.Position))
                    {
                        this.currentAirFriction = item;
                        this.airFrictionIndex++;
                    }
                }
                if (this.currentAirFriction != null)
                {
                    num = this.currentAirFriction.Friction;
                }
            }
            if ((this.isReplay == false && (this.airFrictions != null)) && (this.currentAirFriction != null))
            {
                if (((this.airFrictionIndex + 1) < this.airFrictions.Length))
                {
                    var item = this.airFrictions[(this.airFrictionIndex + 1)];
                    if ((item != null) && (this.GetProgress() >= item.Position))
                    {
                        this.currentAirFriction = item;
                        this.airFrictionIndex++;
                    }
                }
                num = this.currentAirFriction.Friction;
            }
            // The chosen friction is written to the skier's TurnInput.
            this.skier.TurnInput = num;
        }

        private void ApplyInput()
        {
            // Base input rates are copied into the skier, then timing rules below override them,
            // with later rules winning.
            this.skier.LeanInput = base.TertiaryRate;
            this.skier.SteerInput = base.PrimaryRate;
            this.skier.SteerOverride = base.SecondaryRateMax;
            this.skier.AirTime = base.PrimaryMaxRate;
            if (this.DebugInputLog)
            {
                Global.LogMessage(string.Format("InputThrottle={0,16:X} InputSteerAnalog={1,16:X}", BitConverter.DoubleToInt64Bits(base.TertiaryRate), BitConverter.DoubleToInt64Bits(base.PrimaryRate)), null);
            }
            // Steering is zeroed for the first 3 seconds of elapsed time. Lean is 0 up to 1 second
            // and 1 from 1 to 3 seconds unless crashing; at 2 seconds without a crash, lean is 1.
            var flag = base.LevelData.GetElapsedTime() <= 1f;
            var flag2 = (base.LevelData.GetElapsedTime() > 1f) && (base.LevelData.GetElapsedTime() <= 3f) && !this.IsCrashing();
            if (base.LevelData.GetElapsedTime() <= 3f)
            {
                this.skier.SteerInput = 0f;
                this.skier.SteerOverride = 0f;
            }
            if (flag)
            {
                this.skier.LeanInput = 0f;
            }
            else if (flag2)
            {
                this.skier.LeanInput = 1f;
            }
            // The missed-flag timeout forces -0.5 lean, and a finished replay forces 0, overriding
            // the start rules.
            if (this.MissedFlagTimeout > 0f)
            {
                this.skier.LeanInput = -0.5f;
            }
            if (this.isReplay && (base.GetStatus() >= SkierStatus.FINISHED))
            {
                this.skier.LeanInput = 0f;
            }
            if (this.DebugInputLog)
            {
                // Values are logged as 64-bit hex patterns so exact doubles can be compared
                // between runs.
                Global.LogMessage(string.Format("mPhysicsManager.Time={0,16:X}", BitConverter.DoubleToInt64Bits(base.LevelData.GetElapsedTime())), null);
                Global.LogMessage(("noAccel=" + flag + " doAccel=" + flag2), null);
                Global.LogMessage(string.Format("mTimeoutMissedFlag={0,16:X}", BitConverter.DoubleToInt64Bits(this.MissedFlagTimeout)), null);
                Global.LogMessage(string.Format("InputThrottle={0,16:X} InputSteerAnalog={1,16:X}", BitConverter.DoubleToInt64Bits(this.skier.LeanInput), BitConverter.DoubleToInt64Bits(this.skier.SteerInput)), null);
            }
            // SecondaryMaxRate of exactly 1 relaunches the skier through OnSkierReady.
            if ((base.SecondaryMaxRate == 1f))
            {
                this.OnSkierReady();
            }
        }

        private void UpdateTracking(bool instant = false)
        {
            Vector3Data direction;
            // Velocity sets the camera direction only when |NormalSpeed| exceeds 10 and squared
            // speed exceeds 15, about speed 3.87; otherwise the heading is used.
            if ((MathUtil.Abs(this.skier.NormalSpeed()) > 10f) && (this.skier.Velocity().SqrMagnitude() > 15f))
            {
                direction = this.skier.Velocity();
            }
            else
            {
                direction = this.skier.Forward();
            }
            var rotation = Quaternion.LookRotation(direction.ToVector3());
            // Without Movement, uprightness 0.5 gives a camera height of 1.35.
            var num = (base.Movement == null) ? 0.5f : base.Movement.UprightAmount;
            this.CameraHeight = Mathf.Lerp(CrouchedCameraHeight, StandingCameraHeight, num);
            var src = new Vector3Data(0f, this.CameraHeight, 0f);
            var tr = this.skier.Position() + src;
            // Instant mode sets every buffer, with the camera facing the surface frame. Otherwise
            // new samples are pushed for interpolation, with the camera facing the look direction.
            if (instant)
            {
                base.PhysicsState.SetVector(this.skier.Position());
                base.PhysicsState.SetRotation(this.skier.SurfaceFrame());
                this.CameraTrack.SetVector(tr);
                this.CameraTrack.SetRotation(this.skier.SurfaceFrame());
                this.PhysicsTrack.SetVector(this.skier.Position());
                this.PhysicsTrack.SetRotation(this.skier.SurfaceFrame());
            }
            else
            {
                base.PhysicsState.Push(this.skier.Position(), this.skier.SurfaceFrame());
                this.CameraTrack.Push(tr, new RotationData(rotation));
                this.PhysicsTrack.Push(this.skier.Position(), this.skier.SurfaceFrame());
            }
        }

        private void UpdateRacingLineRenderer(float time)
        {
            if ((base.RacingLineRenderer != null))
            {
                base.RacingLineRenderer.UpdateAtTime(time);
            }
        }

        private void UpdateSkiTracks()
        {
            foreach (SkierTracks tracks in base.Tracks)
            {
                var paused = tracks.Paused;
                // Tracks pause while airborne, below 10 on GetDistance, or crashing. On the step
                // of takeoff they are trimmed to 4.
                if ((this.skier.IsInAir() || (this.GetDistance() < 10f)) || this.IsCrashing())
                {
                    if ((this.skier.IsInAir() && !this.skier.WasInAir()))
                    {
                        tracks.TrimToDistance(4f);
                    }
                    tracks.Paused = true;
                }
                else
                {
                    // Resuming after a pause starts a new segment so the marks don't join across
                    // the gap.
                    if (paused)
                    {
                        tracks.AddSegment(false, false);
                    }
                    tracks.Paused = false;
                    // Turn rate times 5 fades one side: a positive value lowers the right alpha, a
                    // negative one the left. When averaged roll outweighs averaged slip, both lose
                    // |roll − slip| / 5.
                    var alpha = this.skier.TurnRate() * 5f;
                    var num3 = (this.lastRollAngle + this.RollAngle())/2f;
                    var num4 = (this.lastSlipSpeed + this.SlipSpeed())/2f;
                    this.lastRollAngle = this.RollAngle();
                    this.lastSlipSpeed = this.SlipSpeed();
                    var num5 = 0f;
                    if (Mathf.Abs(num3) > Mathf.Abs(num4))
                    {
                        num5 = Mathf.Abs(num3 - num4)/5f;
                    }
                    var num6 = Mathf.Max(0f, (1f - Mathf.Clamp01(alpha)) - num5);
                    var num7 = Mathf.Max(0f, (1f - Mathf.Clamp01(-alpha)) - num5);
                    var num8 = 0.5f;
                    if (this.skier.IsAdvanced)
                    {
                        // Advanced skiers scale alpha by (clamp01(2 × ForcedWeather))²; others use
                        // 0.5.
                        num8 = Mathf.Pow(Mathf.Clamp01(this.skier.ForcedWeather*2f), 2f);
                    }
                    // Both alphas are normalized by their sum when it exceeds 1, then scaled. Turn
                    // rate 0.02 gives 0.9 and 1, sum 1.9, factor 0.5/1.9, so right is 0.237 and
                    // left 0.263.
                    var num9 = 1f/Mathf.Max(1f, num6 + num7)*num8;
                    num6 *= num9;
                    num7 *= num9;
                    tracks.AlphaRight = num6;
                    tracks.AlphaLeft = num7;
                }
            }
        }
        #region Nested type: SkierSnapshot

        /// <summary>
        /// Value-type copy of all state needed to resume a replay at Frame: controller fields,
        /// skier, profile, round stats, animator and ragdoll. Capture gives each pose and list its
        /// own new instance, so later pushes and changes don't alter the saved state.
        /// </summary>
        public struct SkierSnapshot
        {
            public bool MissedFlag;
            public int Frame;
            /// <summary>
            /// SavedPosition holds CameraTrack, SavedTrail holds PhysicsTrack, and SavedVelocity
            /// holds PhysicsState, as Capture and Restore use them.
            /// </summary>
            public DoubleBufferedPose SavedPosition;
            public DoubleBufferedPose SavedTrail;
            public DoubleBufferedPose SavedVelocity;
            public float SavedProgress;
            public bool SavedPhysicsReset;
            private int airFrictionIndex;
            private App.Replay.Skier.SkierSnapshot skierState;
            private SkierBase.SkierStatus status;
            private bool forcedStopped;
            private bool ragdollFlag;
            private float ragdollBlendTimer;
            private App.Replay.MiniModeBase.MiniModeState profileState;
            private App.Replay.Ragdoll.PoseSaver ragdollPose;
            private List<int> flagHits;
            private int crashCount;
            private int roundProgress;
            private int roundValue;
            private int maxJump;
            private int topSpeed;
            private App.Replay.SkierAnimator.AnimatorSnapshot animatorState;
            /// <summary>
            /// Holds the previous progress value, not a speed.
            /// </summary>
            private float recordedSpeed;
            private float crashTimer;
            private float missedFlagTimeout;

            /// <summary>
            /// Writes the saved state back. PhysicsState gets only the current sample of its saved
            /// pose, while the camera and physics tracks are copied whole. The step counter is
            /// restored before the status, so LoadSnapshot's event rewinding uses the snapshot
            /// frame.
            /// </summary>
            public void Restore(SkierPhysicsController controller)
            {
                controller.SetMissedFlag(this.MissedFlag);
                controller.PhysicsState.SetVector(this.SavedVelocity.CurrentVector());
                controller.PhysicsState.SetRotation(this.SavedVelocity.CurrentRotation());
                controller.CameraTrack.CopyFrom(this.SavedPosition);
                controller.PhysicsTrack.CopyFrom(this.SavedTrail);
                controller.SetProgress(this.SavedProgress);
                controller.PhysicsReset = this.SavedPhysicsReset;
                controller.SetPreviousProgress(this.recordedSpeed);
                controller.airFrictionIndex = this.airFrictionIndex;
                this.skierState.ApplyTo(controller.skier);
                controller.ragdollBlendTimer = this.ragdollBlendTimer;
                controller.CrashTimer = this.crashTimer;
                controller.MissedFlagTimeout = this.missedFlagTimeout;
                controller.LevelData.stepCount = this.Frame;
                controller.SetStatus(this.status);
                controller.IsForcedStopped = this.forcedStopped;
                this.profileState.CopyTo(((SkierBase) controller).GetProfile());
                // The round's checkpoint list is cleared and refilled from the snapshot's own
                // copy.
                controller.Context.GetCurrentRound().CheckPointTimes.Clear();
                controller.Context.GetCurrentRound().CheckPointTimes.AddRange(this.flagHits);
                controller.Context.GetCurrentRound().Score = this.crashCount;
                controller.Context.GetCurrentRound().Distance = this.roundProgress;
                controller.Context.GetCurrentRound().FinalTime = this.roundValue;
                controller.Context.GetCurrentRound().SetMaxJumpDistance(this.maxJump);
                controller.Context.GetCurrentRound().SetTopSpeed(this.topSpeed);
                // The ragdoll request flag is set before the animator and the saved pose are
                // restored.
                if (controller.Ragdoll != null)
                {
                    controller.Ragdoll.SetRequested(this.ragdollFlag);
                }
                this.animatorState.Restore(controller.Movement);
                if ((controller.Ragdoll != null))
                {
                    controller.Ragdoll.RestoreSnapshot(this.ragdollPose);
                }
            }

            /// <summary>
            /// Copies the controller's current state. The pose buffers and the checkpoint list are
            /// new instances, so later changes to the controller don't reach the snapshot.
            /// </summary>
            public void Capture(SkierPhysicsController controller)
            {
                this.MissedFlag = controller.HasMissedFlag();
                this.SavedVelocity = new DoubleBufferedPose(true);
                this.SavedVelocity.CopyFrom(controller.PhysicsState);
                this.SavedPosition = new DoubleBufferedPose(true);
                this.SavedPosition.CopyFrom(controller.CameraTrack);
                this.SavedTrail = new DoubleBufferedPose(true);
                this.SavedTrail.CopyFrom(controller.PhysicsTrack);
                this.SavedProgress = controller.GetProgress();
                this.SavedPhysicsReset = controller.PhysicsReset;
                this.recordedSpeed = controller.GetPreviousProgress();
                this.airFrictionIndex = controller.airFrictionIndex;
                this.skierState = new App.Replay.Skier.SkierSnapshot();
                this.skierState.CaptureFrom(controller.skier);
                this.ragdollBlendTimer = controller.ragdollBlendTimer;
                this.crashTimer = controller.CrashTimer;
                this.missedFlagTimeout = controller.MissedFlagTimeout;
                this.Frame = controller.LevelData.stepCount;
                this.status = ((SkierBase) controller).GetStatus();
                this.forcedStopped = controller.IsForcedStopped;
                // The profile creates its own state object, which then copies the profile's
                // values.
                this.profileState = ((SkierBase) controller).GetProfile().CreateState();
                this.profileState.CopyFrom(((SkierBase) controller).GetProfile());
                this.flagHits = new List<int>();
                this.flagHits.AddRange(controller.Context.GetCurrentRound().CheckPointTimes);
                this.crashCount = controller.Context.GetCurrentRound().Score;
                this.roundProgress = controller.Context.GetCurrentRound().Distance;
                this.roundValue = controller.Context.GetCurrentRound().FinalTime;
                this.maxJump = controller.Context.GetCurrentRound().GetMaxJumpDistance();
                this.topSpeed = controller.Context.GetCurrentRound().GetTopSpeed();
                // Without a ragdoll, the ragdoll flag and pose keep their default values.
                if ((controller.Ragdoll != null))
                {
                    this.ragdollFlag = controller.Ragdoll.GetRequested();
                }
                this.animatorState = new App.Replay.SkierAnimator.AnimatorSnapshot();
                this.animatorState.Capture(controller.Movement);
                if ((controller.Ragdoll != null))
                {
                    this.ragdollPose = controller.Ragdoll.CaptureSnapshot();
                }
            }
        }
        #endregion
    }
}
