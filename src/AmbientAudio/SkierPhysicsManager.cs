/*
 * Runs the skiers of one race on a shared physics world. The constructor sets up the world and a
 * Physx controller. InitializePhysics loads track simulation, lane curves, flags and finish data.
 * InitializeTrack then takes the scene root, camera, checkpoints and crash map, so both must run
 * before AddSkier, which reads those fields. AddSkier builds one skier per lane and binds the live
 * skier to the camera. Each frame, Update advances the world in fixed steps from accumulated frame
 * time, interpolates movement and handles finishes. Reset tears skiers and the camera down for the
 * next race.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using UnityEngine;

using App.Controls;
using App.Replay;
using LightmapTransfer;
using Geometry;
using Circuits;
using App.Globals;

namespace AmbientAudio 
{
	public class SkierPhysicsManager 
	{
		public SkierPhysicsManager(string trackName, Magic.Game.Common.User.GameMode gameMode, bool replayMode = false)
		{
			this.trackName = trackName;
			this.gameMode = gameMode;
			this.replayMode = replayMode;
			this.Skiers = new List<SkierPhysicsController>();
													
			this.PhysicsWorld = new SweepPhysicsWorld();			
			// The fixed physics step is 1/30 s in live play and 0.01 s in replay, and every step
			// count in this class is in these units.
			this.PhysicsWorld.timeStep = (((!this.replayMode)? 0.033333335f: 0.01f));
			this.PhysicsWorld.Initialize();

			float frameStep = (((!this.replayMode)? 0.02f: 0.01f));
			
			this.physx = new PhysxController(frameStep, 0.1f);
			// In live play the Physx controller starts stopped. UpdatePhysx calls Prepare once a
			// non-ghost skier has pending physics, and stops it again when no skier is braking.
			if (!this.replayMode)
			{
				this.physx.StopPhysx();
			}
		}
		
		public SkierPhysicsController FocusSkier
		{
			get { return this.focusSkier; }
			protected set { this.focusSkier = value; }
		}
		
		public int ActiveSkierIndex
		{
			get { return this.activeSkierIndex; }
		}
		
		public bool IsRunning
		{
			get { return this.isRunning; }
			protected set { this.isRunning = value; }
		}

		public SkierPhysicsController CameraTargetSkier
		{
			get { return this.cameraTargetSkier; }
			protected set { this.cameraTargetSkier = value; }
		}
		
		public PhysicTrack TrackSimulation
		{
			get { return this.trackSimulation; }
			protected set { this.trackSimulation = value; }
		}

		public List<SkierPhysicsController> Skiers
		{
			get { return this.skiers; }
			protected set { this.skiers = value; }
		}

		public PhysicsWorld PhysicsWorld
		{
			get { return this.physicsWorld; }
			protected set { this.physicsWorld = value; }
		}
		
		/// <summary>
		/// Returns the new skier's index in Skiers, or -1 when ghost data is invalid or the lane
		/// cannot be resolved. Track name and weather come from RaceTrackController, falling back
		/// to RaceRunner when the name is empty.
		/// </summary>
		public int AddSkier(RaceGameData data, bool isGhost)
		{
			// The camera controller is created lazily with the first skier and destroyed in Reset,
			// so CameraObject from InitializeTrack must already be set.
			if (this.cameraController == null)
			{
				this.cameraController = new RaceCameraController(this.CameraObject, this.replayMode);
			}
			RaceTrackController session = ServiceLocator.Get<RaceTrackController>();
			string raceTrackName = session.TrackName;
			Magic.Game.Common.User.Weather weather = session.Weather;
			if (string.IsNullOrEmpty(raceTrackName))
			{
				RaceRunner runner = ServiceLocator.Get<RaceRunner>();
				raceTrackName = runner.TrackName;
				weather = runner.TrackWeather;
			}
			
			SkiSettings settings = data.GetSettings();
			// Only ghosts are checked against the game mode, track and weather; live skiers are
			// added without this check.
			if (isGhost)
			{
				bool valid = settings.IsValidFor(this.gameMode, raceTrackName, weather);
				if (!valid)
				{
					Global.LogErrorMessage(string.Concat(new object[]
					{
						"CreateSkier: ghost could not be created, invalid ski data: ",
						settings.Speed,
						"-",
						settings.Stability,
						"-",
						settings.Jump,
						" ",
						settings.Course,
						" ",
						settings.Weather
					}), null);
					
					return -1;
				}
			}
			// The name carries the current count, e.g. a ghost added when two skiers exist becomes
			// "SkierGhost_2".
			string skierName = ((!isGhost)? "SkierLive_": "SkierGhost_");
			skierName = skierName + this.Skiers.Count.ToString();			
			bool simulate = true;			
			
			// In replay every skier is simulated; in live play only non-ghost skiers are.
			if (!this.replayMode)
			{
				simulate = (true && !isGhost);
			}
			
			XmlAppTrack track = ServiceLocator.Get<TrackCatalog>().Edition.GetTrack(raceTrackName);
			XmlAppTrackAirfriction[] airfrictions = track.Airfrictions;
			int laneIndex = data.GetCurrentRound().LaneIndex;
			// The index must fit both the curve list and the flag lanes. With 3 curves and 2 flag
			// lanes, lane 2 is rejected.
			if (laneIndex < 0 || laneIndex >= this.trackCurves.curves.Count || laneIndex >= this.flags.Lanes.Count)
			{
				Global.LogErrorMessage("invalid lane idx " + laneIndex, null);
				return -1;
			}

            Global.LogCategoryMessage(LogCat.PHYSICS, "skier " + skierName + " on lane " + laneIndex, null);            
			PathSegment segment = this.trackCurves.curves [laneIndex];
			FlagLane lane = this.flags.Lanes [laneIndex];
			if (segment == null || lane == null)
			{
				Global.Touch();
				return -1;
			}
			
			MiniModeBase mode = MiniModeBase.Create (this.gameMode, this.PhysicsWorld, session.Ghosts, this.replayMode, raceTrackName, segment);
			SkierPhysicsController skier = new SkierPhysicsController("SkierModel", skierName, this.PhysicsWorld, data, weather, mode, this, simulate, airfrictions, this.replayMode, track.StartSpeed);
			// ApplySkierQuality returns at once in replay mode, so replay skiers keep their
			// default quality settings.
			this.ApplySkierQuality(skier, isGhost);
			skier.UsesRagdoll = this.replayMode;
			skier.SpawnBaseModel(isGhost);
			skier.BaseInstance.transform.parent = this.trackRoot.transform;
						
			if (this.trackCurves == null)
			{
				Global.LogErrorMessage("mPhysicTrackCurve == null", null);
				return -1;
			}
			if (this.flags == null)
			{
				Global.LogErrorMessage("mPhysicFlags == null", null);
				return -1;
			}		
			
			skier.PathSpline = segment;
			skier.GetProfile().CrashMap = this.CrashFeatureMap;
            skier.GetProfile().GroundMap = this.GroundFeatureMap;
			skier.GetProfile().CheckpointTimes = this.Checkpoints;
			skier.GetProfile().Flags = lane.LaneFlags;
			skier.GetProfile().TrackSources = this.EndPosition.GetCurves(laneIndex);													
			// Rewind is allowed when the race type's underlying value is 0 or when it is VIDEO.
			skier.GetProfile().AllowRewind = ((int)session.GetRaceType() == 0 || session.GetRaceType() == Magic.Game.Common.User.RaceType.VIDEO);
			// Duel and parallel-track races put the skier straight into the Running state.
			if (session.IsDuelRace() || session.ParallelTrack)
			{
				skier.GetProfile().State = MiniModeBase.ModeStatus.Running;
			}
			// Placing the skier at its checkpoint, then moving with zero delta and full
			// interpolation, aligns the model with its start position before the first frame.
			skier.RestartAtCheckpoint();
			skier.UpdateMovement(0f, 1f);
												
			int index = this.Skiers.Count;
			this.Skiers.Add(skier);
			// Only a live skier takes focus, camera target and active index; a later live skier
			// replaces an earlier one.
			if (!isGhost)
			{
				this.FocusSkier = skier;
				this.activeSkierIndex = index;
				this.CameraTargetSkier = skier;				
				this.cameraController.SetSkier(this.FocusSkier);
				this.cameraController.TrySwitchTo(RaceCameraController.CameraRole.FollowGame);
				this.cameraController.shakeEnabled = (this.gameMode == Magic.Game.Common.User.GameMode.MINIMODE_LASTDOWNSWING);
				this.finishing = false;

				this.FocusSkier.GetProfile().SetVisible(true);
			}

			return index;
		}

		/// <summary>
		/// Does nothing while the race track is active. Otherwise it cuts the camera target's
		/// future snapshots and clears a finish frame that still lies ahead. For example, finish
		/// 500 at step 300 becomes 0, while finish 200 is kept.
		/// </summary>
		public void ClearFinishTimer()
		{
			if (raceTrack.IsActiveState())
			{				
				return;
			}
			
			this.CameraTargetSkier.CutFutureSnapshots();
			int finishFrame = this.CameraTargetSkier.Context.GetCurrentRound().FinishFrame;
			if (finishFrame > 0 && this.PhysicsWorld.stepCount < finishFrame)
			{				
				this.CameraTargetSkier.Context.GetCurrentRound().FinishFrame = 0;
			}
		}

		public void RestartSimulation ()
		{
			this.Reset();
			this.PhysicsWorld.ClearObjects ();					
		}
		
		/// <summary>
		/// Tries names in order and returns the first hit, or null. For ("Lane", 0) it tries
		/// "Lane", "lane", "Lane0", "lane0"; for other indices only the suffixed forms are tried.
		/// </summary>
		public static GameObject FindTrackObject(string name, int index)
		{
			string fullName;
			GameObject found;
			if (index == 0)
			{
				found = GameObject.Find(name);
				if (found == null)
				{
					found = GameObject.Find(name.ToLower());
				}
				if (found != null)
				{
					return found;
				}
			}
			fullName = name + index;
			found = GameObject.Find(fullName);
			if (found != null)
			{
				return found;
			}

			return GameObject.Find(fullName.ToLower());
		}
		
		/// <summary>
		/// Returns 0 until InitializePhysics has loaded the lane curves.
		/// </summary>
		public int GetLaneCount()
		{			
			if (this.trackCurves == null)
			{
				return 0;
			}
			return this.trackCurves.curves.Count;
		}

		/// <summary>
		/// Starts the race for all skiers.
		/// </summary>
		public bool TryStartRace(int snapshot)
		{						
			foreach (var skier in this.Skiers)
			{
				if(skier.IsCrashing())
					return false;
			}

			foreach (var skier in this.Skiers)
			{
				skier.LoadSnapshot(snapshot);
				skier.UpdateMovement(0,1);
			}
			if (!this.raceTrack.IsActiveState())
			{
				this.CameraTargetSkier.CutFutureSnapshots();
			}
			
			this.SimulationTime = this.PhysicsWorld.GetElapsedTime();
			
			// At time zero the clock is set to -1, so Update takes no step until the world is
			// about one second behind. With the 0.1 s frame cap, that needs at least ten frames.
			if(this.SimulationTime == 0)
			{
				this.SimulationTime -= 1;				
				this.cameraController.ReleaseFollowDesktop();
			}
			
			this.UpdateCamera(0f, this.SimulationTime);

			return true;
		}

		/// <summary>
		/// Points the ghost alpha blenders of all other skiers at the focused skier.
		/// </summary>
		public void SetGhostAlphaTargets()
		{
			if (this.FocusSkier != null && this.Skiers.Count > 1)
			{
				foreach (SkierPhysicsController current in this.Skiers)
				{
					if (current != this.FocusSkier)
					{
						GhostAlphaBlender[] componentsInChildren = current.BaseInstance.GetComponentsInChildren<GhostAlphaBlender>();
						if (componentsInChildren != null)
						{
							GhostAlphaBlender[] array = componentsInChildren;
							for (int i = 0; i < array.Length; i++)
							{
								GhostAlphaBlender ghostAlphaBlender = array[i];	
								ghostAlphaBlender.Target = this.FocusSkier.RigTransform.transform;
							}
						}
					}
				}	
			}
		}

		/// <summary>
		/// A track simulation that fails to load is left null, and InitializeTrack retries it. A
		/// failure of the curves or flags reports a fatal error and returns before the finish data
		/// is set.
		/// </summary>
		public void InitializePhysics()
		{
			Global.LogCategoryMessage(LogCat.PHYSICS, "Initialized PhysicManager.", null);
			this.TrackSimulation = new PhysicTrack(this.PhysicsWorld, this.trackName);			
			bool success = this.TrackSimulation.LoadOrCreate (Application.isEditor);
			if (!success)
			{
				this.TrackSimulation = null;
			}
			else
			{
				this.TrackSimulation.RefreshObjects ();
			}
			this.trackCurves = new PhysicTrackCurves (this.trackName);
			success = this.trackCurves.LoadOrCreate();
			if (!success)
			{
				Global.LogErrorMessage("Init track curve failed.", null);
                raceTrack.HandleFatalError();
				return;
			}
			this.flags = new FlagSet (this.PhysicsWorld, this.trackName, this.trackCurves.curves, this.replayMode);
			success = this.flags.LoadOrBuild();
			if (!success)
			{
				Global.LogErrorMessage("Init flags failed.", null);
                raceTrack.HandleFatalError();
				return;
			}
			
			this.FinishCurves = new EndPositionFinder();
			this.FinishCurves.CollectEndPositions();
			this.EndPosition = new FinishCurveLoader ();
			this.EndPosition.LoadAll();
			// A lane with neither finish curves nor an end position only gets a warning; AddSkier
			// still accepts it.
			for (int i = 0; i < this.trackCurves.curves.Count; i++)
			{
				if (this.EndPosition.GetCurves(i) == null && this.FinishCurves.GetEndPosition(i) == null)
				{
					Global.LogWarning("neither EndPosition nor FinishCurves specified for lane " + i, null);
				}
			}
		}

		/// <summary>
		/// The root must have a child named "Camera". Checkpoint values from the track catalog are
		/// appended to Checkpoints.
		/// </summary>
		public void InitializeTrack(GameObject root)
		{
			this.trackRoot = root;
			Global.LogCategoryMessage(LogCat.PHYSICS, "Initialized PhysicTrack.", null);			
			if (this.TrackSimulation == null)
			{
				this.TrackSimulation = new PhysicTrack(this.PhysicsWorld, this.trackName);
				this.TrackSimulation.LoadOrCreate(true);
			}			
			this.CameraObject = root.transform.Find("Camera").gameObject;			
			this.CameraObject.GetComponentInChildren<Camera> ().enabled = true;
						
			this.SplineStartPosition = 0f;
            XmlAppTrack track = ServiceLocator.Get<TrackCatalog>().Edition.GetTrack(this.trackName);
			if (track != null)
			{
				this.SplineStartPosition = track.SplineStartPos;
				for (int i = 0; i <= track.Checkpoints.Length - 1; i++)
				{
					this.Checkpoints.Add((float)track.Checkpoints [i]);
				}
			}
			
			// A missing crash map is fatal unless the test-mode runtime flag is set, in which case
			// setup continues and the track is still marked ready.
			if (!this.InitializeCrashMap())
			{
				Global.LogErrorMessage("Init crash map failed.", null);
				if (!Global.IsRuntimeFlagEnabled(AdConfig.TestMode))
				{
                    raceTrack.HandleFatalError();
					return;
				}
			}
			// The ground map is loaded only in replay mode, and IsTrackReady is set whatever its
			// result.
			if (this.replayMode && !this.InitializeGroundMap())
			{
			}
            this.IsTrackReady = true;
		}

		public void RefreshGhostTargets()
		{
			this.SetGhostAlphaTargets();
		}

		public void UpdateAllSkiers()
		{			
			foreach (var skier in this.Skiers)
			{
				if(skier != null)
					skier.RollAngle();
			}
		}

		/// <summary>
		/// Resets physics to prepare for the next race.
		/// </summary>
		public void Reset()
		{
			//after a track, remove all skiers
			foreach (var skier in this.Skiers)
			{
				skier.Cleanup();					
			}
			this.Skiers.Clear();
			this.FocusSkier = null;
			this.CameraTargetSkier = null;
			this.SimulationTime = -1f;
			this.PhysicsWorld.stepCount = 0;
			this.PhysicsWorld.Reset ();		
			if (this.TrackSimulation != null)
			{
				this.TrackSimulation.RefreshObjects ();
			}

			// Flag lanes are refreshed only in replay, and not in the ROWDY mini mode.
			if(this.flags != null && this.replayMode && this.gameMode != Magic.Game.Common.User.GameMode.MINIMODE_ROWDY)
			{
				this.flags.UpdateLanes ();
			}		
			
			if (this.cameraController != null)
			{
				this.cameraController.SetSkier(null);
				this.cameraController.DestroyTrigger();
				this.cameraController = null;
			}
			this.IsRunning = false;
		}

		public void ResetAllSkiers()
		{
			foreach (var skier in this.Skiers)
			{
				skier.Reset();
			}
		}

		public void SetCameraLocked(bool locked)
		{
			this.cameraController.SetPaused(!locked);
			if (locked)
			{
				this.cameraController.UpdateCameraFrame(0f, 0f, 0f);
			}
		}

		public void SetFocusedSkierOffset(int offset)
		{
			if (this.CameraTargetSkier != null)
			{
				this.CameraTargetSkier.SetRandomSeed(offset);
			}
		}

		/// <summary>
		/// Moves focus cyclically. With 3 skiers and focus at index 2 it wraps to 0, and a focus
		/// that is not found (-1) also yields 0. SwitchToSkier reads FocusSkier, so a focus skier
		/// must exist.
		/// </summary>
		public void SelectNextSkier()
		{
			int index = this.Skiers.FindIndex(new Predicate<SkierPhysicsController>(this.IsFocusSkier));
			int nextIndex = index + 1;
			index = nextIndex;
			
			index = ((nextIndex < this.Skiers.Count)? index: 0);			
			this.activeSkierIndex = index;
			this.SwitchToSkier(this.Skiers [index]);
		}
		
		/// <summary>
		/// Quality is chosen from the session setting. With highQuality set, session value 0 gives
		/// 0 and anything else 1; without it, session value 0 gives 1 and anything else 2.
		/// </summary>
		public void ApplySkierQuality(SkierBase skier, bool highQuality)
		{
			if (this.replayMode)
			{
				return;
			}

			RaceTrackController session = ServiceLocator.Get<RaceTrackController>();
			skier.HighQuality = highQuality;
			skier.ReadyForRace = session.SkierParticles;
			if (highQuality)
			{
				skier.Quality = (SkierBase.SkierQuality)(((int)session.Quality == 0) ? 0 : 1);
			}
			else
			{
				skier.Quality = (SkierBase.SkierQuality)(((int)session.Quality != 0) ? 2 : 1);
			}			
		}

		public void StartAllSkiers()
		{
			this.IsRunning = true;
			foreach (var skier in this.Skiers)
			{
				skier.Start();
			}
		}

		/// <summary>
		/// Every skier's LoadStats runs before the step counter increments and before any skier's
		/// Tick. The camera is not fed skier state once finishing is set.
		/// </summary>
		protected void StepSimulation()
		{
			foreach (var skier in this.Skiers)
			{
				skier.LoadStats();				
			}
			this.PhysicsWorld.stepCount ++;
			foreach (var skier in this.Skiers)
			{
				skier.Tick();				
			}
			if (this.finishing)
			{
				return;
			}
			
			this.cameraController.ApplySkierState(this.PhysicsWorld.timeStep);
		}

		/// <summary>
		/// Detaches the camera. From then on StepSimulation and UpdateCamera skip camera work until
		/// AddSkier clears finishing.
		/// </summary>
		public void BeginFinish()
		{
			this.finishing = true;
			this.cameraController.SetSkier(null);
		}

		/// <summary>
		/// Records the current step only if no finish frame is stored. Max with 1 keeps a finish at
		/// step 0 positive, since 0 means unset everywhere else.
		/// </summary>
		public void StoreFinishTimer()
		{
            if (raceTrack.IsActiveState())
			{
				return;
			}
			if (this.CameraTargetSkier.Context.GetCurrentRound().FinishFrame <= 0)
			{
				this.CameraTargetSkier.Context.GetCurrentRound().FinishFrame = Math.Max(this.PhysicsWorld.stepCount, 1);
			}
		}

		public void SetCameraFollowing(bool follow)
		{
			// In the EXTREME mini mode, requests to follow are ignored, while requests to stop
			// following still reach the camera.
			if (follow && this.gameMode == Magic.Game.Common.User.GameMode.MINIMODE_EXTREME)
			{
				return;
			}
			this.cameraController.CycleCamera(follow);
		}

		public bool TrySetCameraMode(RaceCameraController.CameraRole role)
		{
			return this.cameraController.TrySwitchTo(role);
		}
		
		/// <summary>
		/// When not running, skiers only refresh movement with the last FrameDelta at full
		/// interpolation. When running, frame time is capped at MaxFrameStep and added to
		/// SimulationTime. The world then takes as many whole fixed steps as fit in the lag, e.g.
		/// lag 0.08 s at 1/30 s gives (int)2.4 = 2 steps.
		/// </summary>
		public void Update()
		{
			if (!this.IsRunning)
			{
				foreach (var skier in this.Skiers)
				{
					skier.UpdateMovement(this.FrameDelta, 1f);
				}
				return;
			}
			this.FrameDelta = Time.deltaTime;
			// When the Physx controller needs its time scale restored, the delta StartPhysx
			// returns is used instead of Time.deltaTime.
			if (this.physx.NeedsTimeScaleRestore)
			{
				this.FrameDelta = this.physx.StartPhysx();
			}
			if (this.FrameDelta > this.MaxFrameStep)
			{
				this.FrameDelta = this.MaxFrameStep;
			}
			this.SimulationTime += this.FrameDelta;
			float elapsed = this.SimulationTime - this.PhysicsWorld.GetElapsedTime();
			
			int steps = (int)(elapsed / this.PhysicsWorld.timeStep);
			int i;

			for (i = 0; i < steps; i++)
			{
				this.StepSimulation();
			}
			if (steps > 0)
			{					
				this.UpdatePhysx();
			}
			// The leftover fraction of a step, clamped to 0..1, blends each skier between physics
			// states for rendering.
			float interpolation = (this.SimulationTime - this.PhysicsWorld.GetElapsedTime()) / this.PhysicsWorld.timeStep;
			
			interpolation = Mathf.Max(0f, interpolation);
			interpolation = Mathf.Min(1f, interpolation);
			// Ends as 0 if any skier has no finish frame, otherwise as the largest finish frame.
			// For example, 400 and 380 give 400, while 400 and 0 give 0. It stays -1 with no
			// skiers.
			int lastFinishFrame = -1;
			foreach (var skier in this.Skiers)
			{
				int finishFrame = skier.Context.GetCurrentRound().FinishFrame;
				if (lastFinishFrame != 0)
				{
					if (finishFrame == 0)
					{
						lastFinishFrame = 0;
					}
					else
					{
						lastFinishFrame = Math.Max(finishFrame, lastFinishFrame);
					}
				}
				// For other skiers that have not yet passed their finish step, squared distances
				// to the focus skier are compared with the squared MaxLodDistance, which avoids a
				// square root. A distant unghosted skier gets SlipAngle, and a near ghosted one
				// leaves ghost mode.
				if (skier != this.FocusSkier && this.FocusSkier != null && finishFrame > 0 && finishFrame >= this.PhysicsWorld.stepCount)
				{
					Vector3Data skierPosition = skier.PhysicsState.CurrentVector();
					Vector3 offset;
					Vector3Data focusPosition = this.FocusSkier.PhysicsState.CurrentVector();
					offset = skierPosition.ToVector3() - focusPosition.ToVector3();
					if (!skier.IsGhosted && offset.sqrMagnitude > skier.MaxLodDistance * skier.MaxLodDistance)
					{
						skier.SlipAngle();
					}
					else if (skier.IsGhosted && offset.sqrMagnitude < skier.MaxLodDistance * skier.MaxLodDistance)
					{
						skier.ExitGhostMode();
					}
				}
				// Once a skier's finish step has passed, SlipAngle is applied if it is not
				// ghosted. In live play, the focus skier finishing freezes Time.timeScale at 0.
				if (finishFrame > 0 && finishFrame < this.PhysicsWorld.stepCount)
				{					
					if (!skier.IsGhosted)
					{
						skier.SlipAngle();
					}
					if (!this.replayMode && skier == this.FocusSkier)
					{
						Time.timeScale = 0f;						
					}
				}
				else if (this.replayMode && skier == this.FocusSkier && skier.IsGhosted)
				{
					skier.ExitGhostMode();
				}
                
				skier.UpdateMovement(this.FrameDelta, interpolation);
			}
			
			// In replay, the race track is paused once every skier has a finish frame and the
			// latest one has passed.
			if (this.replayMode && lastFinishFrame > 0 && lastFinishFrame < this.PhysicsWorld.stepCount)
			{
				this.raceTrack.OnPausedChanged(true);
			}

			this.UpdateCamera(interpolation, this.SimulationTime);
		}
		
		public void ResetFrameTimer()
		{
			this.physx.RestoreTimeScale();
		}

		/// <summary>
		/// Runs only on frames that took at least one step. A ghost's pending physics is cleared
		/// without starting Physx. In live play Physx stops when no skier reports IsBraking.
		/// </summary>
		private void UpdatePhysx()
		{
			int racingCount = 0;
			foreach (var skier in this.Skiers)
			{
				if (!this.physx.IsPhysicsRunning && skier.PendingPhysics)
				{
					bool startPhysx = true;
					if (skier.IsGhosted)
					{
						startPhysx = false;
						skier.PendingPhysics = false;
					}
					if (startPhysx)
					{
						this.physx.Prepare();
					}
				}
				if (this.physx.IsPhysicsRunning && skier.PendingPhysics)
				{
					skier.BodyLean();
				}
				if (skier.IsBraking())
				{
					racingCount++;
				}
			}
			if (this.physx.IsPhysicsRunning && racingCount <= 0 && !this.replayMode)
			{
				this.physx.StopPhysx();
			}
		}

		/// <summary>
		/// A single FeatureMap on posMap0 is used whatever its name. With several, the last one
		/// named "CrashMap" wins, and none found means failure.
		/// </summary>
		private bool InitializeCrashMap()
		{
			GameObject posMap = GameObject.Find("posMap0");
			if (posMap == null)
			{
				Global.LogErrorMessage("posMap0 not found.", null);				
				return false;
			}
			FeatureMap[] components = posMap.GetComponents<FeatureMap>();
			if (components.Length == 1)
			{
				this.CrashFeatureMap = components[0];
			}
			else
			{
				for (int i = 0; i < components.Length; i++)
				{
					FeatureMap featureMap = components[i];
					if (featureMap.Name == "CrashMap")
					{
						this.CrashFeatureMap = featureMap;
					}
				}
			}
			if (this.CrashFeatureMap == null)
			{
				Global.LogErrorMessage("could not find FeatureMap on posMap0 object", null);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Takes the last FeatureMap named "GroundFeatureMap". If it has a texture switcher, the
		/// texture id follows the session weather: ICE or SNOW, otherwise SUN.
		/// </summary>
		private bool InitializeGroundMap()
		{
			GameObject posMap = GameObject.Find("posMap0");
			if (posMap == null)
			{
				return false;
			}
			RaceTrackController session = ServiceLocator.Get<RaceTrackController>();
			FeatureMap[] components = posMap.GetComponents<FeatureMap>();
			foreach (var current in components)
			{
				if (current.Name == "GroundFeatureMap")
				{
					this.GroundFeatureMap = current;
				}
			}
			if (this.GroundFeatureMap == null)
			{
				return false;
			}
			
			if (this.GroundFeatureMap.TextureSwitchAndLoad != null)
			{
				string weatherName = "SUN";
				if (session.Weather == Magic.Game.Common.User.Weather.ICE)
				{
					weatherName = "ICE";
				}
				else if (session.Weather == Magic.Game.Common.User.Weather.SNOW)
				{
					weatherName = "SNOW";
				}
				this.GroundFeatureMap.TextureSwitchAndLoad.SwitchToTextureById(weatherName);
				this.GroundFeatureMap.InitializeFromMesh();
			}

			return true;
		}

		/// <summary>
		/// The old focus skier is switched to ghost handling aimed at the new one and hidden. The
		/// target gets the opposite treatment and the camera. CameraTargetSkier is not changed
		/// here.
		/// </summary>
		private void SwitchToSkier(SkierPhysicsController target)
		{
			if (target == null)
			{
				return;
			}
			SkierPhysicsController skier = this.FocusSkier;
			this.ApplySkierQuality(skier, true);
			skier.KneeAngle();
			skier.SetGhostTarget(target);
			skier.GetProfile().SetVisible(false);
			this.ApplySkierQuality(target, false);
			target.KneeAngle();
			target.SetGhostTarget(null);
			target.GetProfile().SetVisible(true);
			this.cameraController.SetSkier(target);			
			this.FocusSkier = target;			
		}
			
		private void UpdateCamera(float interpolation, float time)
		{
            if (this.finishing)
			{
				return;
			}
			this.cameraController.UpdateCameraFrame(interpolation, this.FrameDelta, time);
		}
		
		private bool IsFocusSkier(SkierPhysicsController skier)
		{
			return skier == this.FocusSkier;
		}

		protected const float ScaleLimit = 100f;

		protected const float UnitScale = 1f;

		/// <summary>
		/// Target simulated time in seconds that Update steps the world toward; -1 after Reset
		/// creates the start delay.
		/// </summary>
		public float SimulationTime;
		
		public float FrameDelta;
		
		public List<float> Checkpoints = new List<float>();
		
		/// <summary>
		/// Upper bound in seconds on one frame's delta, so a long frame adds at most 0.1 s of
		/// simulation.
		/// </summary>
		public float MaxFrameStep = 0.1f;
		
		public FeatureMap CrashFeatureMap;
		
		public float SplineStartPosition = 0f;
		
		public FeatureMap GroundFeatureMap;
		
		public FinishCurveLoader EndPosition;
		
		public bool IsTrackReady;
		
		public GameObject CameraObject;
		
		public EndPositionFinder FinishCurves;
		
		private bool replayMode;
		
		private int activeSkierIndex;
		
		private Magic.Game.Common.User.GameMode gameMode;

		private FlagSet flags;

		private PhysicTrackCurves trackCurves;

		private RaceCameraController cameraController;

		private GameObject trackRoot;
		
		private bool finishing;
		
		private string trackName;

		private PhysxController physx;

		private SkierPhysicsController focusSkier;
		
		private bool isRunning;
		
		private SkierPhysicsController cameraTargetSkier;
		
		private PhysicTrack trackSimulation;
		
		private List<SkierPhysicsController> skiers;
		
		private PhysicsWorld physicsWorld;

		/// <summary>
		/// Resolved when the manager is constructed, so RaceTrackController must already be
		/// registered with the service locator.
		/// </summary>
		private RaceTrackController raceTrack = ServiceLocator.Get<RaceTrackController>();
	}
}
