/*
 * Owns the target cameras on one race camera object and switches, pauses and feeds them for a
 * skier. The constructor sorts attached cameras into a follow slot, a first-person slot, a
 * look-behind slot and extra slots, building m_Cameras and m_CameraStates as parallel lists
 * sharing indices. SetSkier binds cameras to a skier; each frame ApplySkierState pushes heading
 * and velocity, and UpdateCameraFrame handles delta time, physics resets, crashes and status
 * changes before updating times. While the skier crashes on a non-replay slot, m_LookAtBehind runs
 * in place of the current camera, so SetPaused and SwitchToCamera route pausing by crash state.
 */
namespace AmbientAudio {
	using App.Globals;
	using App.Replay;
	using Geometry;
	using LightmapTransfer;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class RaceCameraController {
		public bool shakeEnabled;
		public bool useFirstPersonView;
		/// <summary>
		/// Starts true, so the first camera stays paused until SetPaused(false).
		/// </summary>
		private bool m_Pause;
		private Transform m_transform;
		private TargetCameraBase m_LookAtBehind;
		private TargetCameraBase m_CurrentCamera;
		private int m_CurrentCamIndex;
		private bool m_UseFPCForMasterSkier;
		private FirstPersonCam m_FirstPersonCam;
		private SkierPhysicsController m_Target;
		private bool m_JustRestarted;
		private SkierBase.SkierStatus m_LastRaceStatus;
		private SwayLookOrienter m_SwayOrienter;
		private TargetCameraBase m_FollowAhead;
		private RaceCamerasTrigger m_Trigger;
		private bool m_PendingTwoDimension;
		/// <summary>
		/// Parallel to m_Cameras: the flags at index i describe camera i.
		/// </summary>
		private List<CameraSlot> m_CameraStates = new List<CameraSlot>();
		private List<TargetCameraBase> m_Cameras = new List<TargetCameraBase>();

		public RaceCameraController(GameObject go, bool useFPCForMasterSkier) {
			m_JustRestarted = false;
			m_Pause = true;
			m_UseFPCForMasterSkier = useFPCForMasterSkier;

			m_transform = go.transform;
			m_Trigger = m_transform.gameObject.AddComponent<RaceCamerasTrigger> ();
			m_Trigger.Target = this;

			m_SwayOrienter = new SwayLookOrienter (m_transform);

			List<TargetCameraBase> attachedCameras = m_transform.GetComponents<TargetCameraBase> ().ToList ();
			TargetCameraBase firstLookAtCam = null;

			int i = 0;
			// Classified cameras are removed in place, so i advances only for cameras left in the
			// list: unknown types and DebugReplayCam when the runtime flag is on.
			while (i < attachedCameras.Count) {
				TargetCameraBase cam = attachedCameras [i];
				if (cam is FirstPersonCam) {
					// Save it as a reference and handle it later.
					m_FirstPersonCam = cam as FirstPersonCam;
					attachedCameras.RemoveAt (i);
				} else if (cam is SmoothFollowGame || cam is SmoothFollowGameDesktop) {
					m_FollowAhead = cam;
					if( cam is SmoothFollowGameDesktop ) {
						(cam as SmoothFollowGameDesktop).BeginFixedStartTransition();
					}
					attachedCameras.RemoveAt (i);
				} else if (cam is SmoothLookAtGame) {
					firstLookAtCam = cam as SmoothLookAtGame;
					attachedCameras.RemoveAt (i);
				} else if (cam is ReplayCameraControl) {
					ReplayCameraControl replayCam = cam as ReplayCameraControl;
					// A replay camera is used only when both spline and segment root are set;
					// otherwise it is dropped.
					if (replayCam.TrackSpline != null && replayCam.ReplaySegmentRoot != null) {
						replayCam.CurrentCamType = ReplaySegment.CamType.REPLAY;
						m_LookAtBehind = replayCam;
					}
					attachedCameras.RemoveAt (i);
				} else if (cam is DebugReplayCam) {
					if( Global.IsRuntimeFlagEnabled(AdConfig.EnableDebugReplayCam) ) { 
						++i;
					} else {
						cam.Pause = true;
						attachedCameras.RemoveAt (i);
					}
				} else {
					++i;
				}
			}

			// A usable replay camera wins over a SmoothLookAtGame for the look-behind role.
			if (m_LookAtBehind == null && firstLookAtCam != null) {
				m_LookAtBehind = firstLookAtCam;
			}

			// Order is follow, first person, look-behind, then the rest; at least one camera must
			// exist because index 0 is read below.
			if( m_FollowAhead != null ) {
				m_Cameras.Add( m_FollowAhead );
				m_CameraStates.Add(new CameraSlot() { role = CameraRole.FollowGame });
			}
			if( m_FirstPersonCam != null ) {
				m_Cameras.Add( m_FirstPersonCam );
				m_CameraStates.Add(new CameraSlot() { usesFirstPerson = true, role = CameraRole.FirstPerson });
			}
			if( m_LookAtBehind != null ) {
				m_Cameras.Add( m_LookAtBehind );
				if( m_LookAtBehind is SmoothLookAtGame ) {
					// A look-at slot has isLookAt set so CycleCamera skips it, and its role stays
					// None.
					m_CameraStates.Add(new CameraSlot() { isLookAt = true } );
				} else {
					m_CameraStates.Add(new CameraSlot() { isAlternate = true, isReplay = true, role = CameraRole.Replay } );
				}
			}
			foreach (TargetCameraBase cam in attachedCameras) {
				m_Cameras.Add( cam );
				CameraSlot cameraInfo = new CameraSlot();
				cameraInfo.isReplay = true;
				cameraInfo.isAlternate = true;
				if( cam is DebugReplayCam ) {
					cameraInfo.role = CameraRole.DebugReplay;
				}
				m_CameraStates.Add(cameraInfo);
			}
			foreach (TargetCameraBase cam in m_Cameras) {
				cam.Pause = true;
			}

			m_CurrentCamIndex = 0;
			m_Cameras [m_CurrentCamIndex].Pause = m_Pause;
			m_CurrentCamera = m_Cameras [m_CurrentCamIndex];
			useFirstPersonView = (m_CameraStates [m_CurrentCamIndex].usesFirstPerson);
		}

		public bool Paused() {
			return m_Pause;
		}

		public void SetPaused( bool value ) {
			m_Pause = value;
			// While crashing on a non-replay slot the look-behind camera is the one running, so it
			// gets the pause value.
			bool updateLookBehind = ( IsCrashing () && !m_CameraStates[m_CurrentCamIndex].isReplay && m_LookAtBehind != null );
			if (updateLookBehind) {
				m_LookAtBehind.Pause = m_Pause;
			} else {
				m_CurrentCamera.Pause = m_Pause;
			}
		}

		public void DestroyTrigger(){
			GameObject.Destroy( m_Trigger );
		}

		public void LateUpdate(){
			// Set by a physics reset in UpdateCameraFrame and handled one LateUpdate later by
			// reapplying the first-person skin.
			if( m_PendingTwoDimension ){
				m_PendingTwoDimension = false;
				if( useFirstPersonView ){
					SetFirstPersonSkin(m_Target, true );
				}
			}
		}

		public void ReleaseFollowDesktop(){
			if (m_FollowAhead is SmoothFollowGameDesktop) {
				(m_FollowAhead as SmoothFollowGameDesktop).BeginFixedStartTransition ();
			}
		}

		public void SetSkier( SkierPhysicsController racer ) {

			// restore skinning materials of old target
			if( m_Target != null && m_Target != racer && useFirstPersonView ) {
				SetFirstPersonSkin(m_Target, false );
			}

			// Captured before the swap: if the old target was crashing and the new one is not, the
			// look-behind is stopped below.
			bool updateLookBehind = (m_Target != null && IsCrashing ());

			m_Target = racer;

			if( m_Target == null ) {
				// A null target detaches every camera and leaves m_LastRaceStatus unchanged.
				foreach (TargetCameraBase cam in m_Cameras) {
					cam.Target = null;
	                cam.TargetDirection = Vector3.forward;
	                cam.TargetVelocity = Vector3.zero;
	            }
				return;
			}

			m_LastRaceStatus = ((SkierBase)m_Target).GetStatus ();

			foreach (TargetCameraBase cam in m_Cameras) {
				cam.Target = m_Target.CamTarget;
				cam.TargetDirection = m_Target.GetHeading().ToVector3();
				cam.TargetVelocity = Vector3.zero;
				cam.Reset ();
			}

			if (m_FollowAhead != null) {
				if( m_FollowAhead is SmoothFollowGameDesktop ){
					m_FollowAhead.SetTrack(m_Target.PhysicsTrack);
				} else {
					m_FollowAhead.SetTrack(m_Target.CameraTrack);
				}
			}

			// FPC
			if( m_FirstPersonCam != null ) {
				// In master-skier mode the first-person camera follows the physics track instead
				// of the camera track.
				m_FirstPersonCam.SetTrack(!m_UseFPCForMasterSkier ? m_Target.CameraTrack : m_Target.PhysicsTrack);
			}

			if (updateLookBehind && !IsCrashing ()) {
				if( ! m_CameraStates[m_CurrentCamIndex].isReplay ) {
					m_LookAtBehind.Pause = true;
					UpdateReplayCameraStates();
					m_CurrentCamera.Pause = m_Pause;
				}
			}
		}

		public void ApplySkierState( float iInterpolationFactor ) {
			Vector3Data direction = m_Target.GetHeading();
			Vector3 forward = direction.ToVector3();
			Vector3 velocity = m_Target.GetVelocity().ToVector3();

			foreach (TargetCameraBase cam in m_Cameras) {
				cam.Interpolate (iInterpolationFactor);
				cam.TargetDirection = forward;
				cam.TargetVelocity = velocity;
			}
		}

		/// <summary>
		/// Always scans upward from the slot after the current one, wrapping to 0, skipping look-at
		/// slots; forward also skips isAlternate slots. With slots follow, first person, look-at,
		/// alternate: forward from 1 skips 2 and 3, wraps and picks 0.
		/// </summary>
		public void CycleCamera( bool forward ) {
			int oldIndex = m_CurrentCamIndex;
			bool foundCam = false;
			int camIdx = oldIndex + 1;
			while (!foundCam) {
				if (camIdx >= m_CameraStates.Count) {
					camIdx = 0;
				}

				// Coming back to the old index ends the search; SwitchToCamera then returns
				// without change.
				if (camIdx == oldIndex) {
					foundCam = true; // no other valid camera available
				}

				CameraSlot camState = m_CameraStates [camIdx];
				if (!camState.isLookAt) {
					if (forward) {
						if (!m_CameraStates [camIdx].isAlternate) {
							foundCam = true;
						}
					} else {
						foundCam = true;
					}
				}

				// Keep searching
				if (!foundCam){
					++camIdx;
				}
			}

			SwitchToCamera(camIdx);
		}

		/// <summary>
		/// Picks the first slot whose role matches; true also when the current slot already has it.
		/// </summary>
		public bool TrySwitchTo( CameraRole State ) {
			CameraSlot camState0 = m_CameraStates [m_CurrentCamIndex];
			if (camState0.role == State) {
				return true;
			}
			for (int i = 0; i < m_CameraStates.Count; i++) {
				if (m_CameraStates [i].role == State) {
					SwitchToCamera (i);
					return true;
				}
			}
			return false;
		}

		public void UpdateCameraFrame( float iTime, float iDeltaTime, float iInterpolationFactor){
			// m_JustRestarted is only set here, so only the first call resets the current camera.
			if (!m_JustRestarted) {
				m_JustRestarted = true;
				m_CurrentCamera.Reset ();
			}
			UpdateCamerasDelta (iDeltaTime);

			// Deactivate FPC
			if (m_FirstPersonCam != null) {
				// Cleared each frame; only the non-finished branch sets it again from IsBraking.
				m_FirstPersonCam.IsFirstPersonFlying = false;
			}
			
			if (m_Target == null) {
				return;
			}
			bool raceStatusHasChanged = !(((SkierBase)m_Target).GetStatus () == m_LastRaceStatus);
			m_LastRaceStatus = ((SkierBase)m_Target).GetStatus ();

			// Relies on enum order: every status from FINISHED upward freezes the follow camera,
			// unless in master first-person mode.
			if( !m_UseFPCForMasterSkier && ((SkierBase)m_Target).GetStatus() >= SkierBase.SkierStatus.FINISHED ) {
				if( m_FollowAhead is SmoothFollowGame ) {
					(m_FollowAhead as SmoothFollowGame).FreezePosition = true;
				} else if( m_FollowAhead is SmoothFollowGameDesktop ) {
					(m_FollowAhead as SmoothFollowGameDesktop).FreezePosition = true;
				}
			}
			else
			{
				// FPC
				if (m_FirstPersonCam != null) {
					m_FirstPersonCam.IsFirstPersonFlying = m_Target.IsBraking ();
				}

				// Normal
				bool isReplayCamera = m_CameraStates [m_CurrentCamIndex].isReplay;

				// On a physics reset the look-behind hands back to the current camera, both camera
				// and physics state reset, and first-person skin is reapplied now and queued for
				// LateUpdate.
				if( m_Target.PhysicsReset ) {
					if( m_LookAtBehind != null && !m_LookAtBehind.Pause && !isReplayCamera) {
						m_LookAtBehind.Pause = true;
						UpdateReplayCameraStates();
						m_CurrentCamera.Pause = m_Pause;
					}
					m_CurrentCamera.Reset();
					m_Target.PhysicsState.Reset ();

					m_PendingTwoDimension = true;

					if( useFirstPersonView ){
						SetFirstPersonSkin(m_Target,true);
					}
				}

				// Crash start: look-behind still paused while the current camera runs, so they
				// swap and the full skier model is shown again.
				if( IsCrashing() && !isReplayCamera && m_LookAtBehind != null && m_LookAtBehind.Pause && !m_CurrentCamera.Pause) {
					UpdateReplayCameraStates();
					m_LookAtBehind.Pause = m_Pause;
					m_CurrentCamera.Pause = true;
					if( useFirstPersonView ){
						SetFirstPersonSkin(m_Target,false);
					}
				}

				if( raceStatusHasChanged ) {
					UpdateReplayCameraStates();
				}
			}

			UpdateCameraTimes(iTime, iInterpolationFactor);
		}

		private void UpdateReplayCameraStates() {
			ReplayCameraControl replayCam = null;
			ReplaySegment.CamType camType = ReplaySegment.CamType.REPLAY;
			// The look-behind replay camera gets CRASH while crashing; otherwise a current replay
			// camera gets REPLAY.
			if (IsCrashing () && m_LookAtBehind is ReplayCameraControl) {
				replayCam = m_LookAtBehind as ReplayCameraControl;
				camType = ReplaySegment.CamType.CRASH;
			} else if (m_CurrentCamera is ReplayCameraControl) {
				replayCam = m_CurrentCamera as ReplayCameraControl;
			}
			if (replayCam != null && replayCam.CurrentCamType != camType) {
				replayCam.CurrentCamType = camType;
			}
		}
		
		private void UpdateCameraTimes( float iTime, float iInterpolationFactor) {
			foreach (TargetCameraBase cam in m_Cameras) {
				cam.UpdateTime (iTime);
			}

			if (shakeEnabled && (!IsCrashing ()) && (m_SwayOrienter != null)) {
				m_SwayOrienter.UpdateLookRotation (iInterpolationFactor);
			}
		}


		private bool IsCrashing(){
			if (m_Target == null) {
				return false;
			}
			return ((SkierBase)m_Target).GetStatus () == SkierBase.SkierStatus.CRASHING
				|| ((SkierBase)m_Target).GetStatus () == SkierBase.SkierStatus.FINISHEDCRASH;
		}

		private void SwitchToCamera( int nextCamIndex ) {
			if (m_CurrentCamIndex == nextCamIndex) {
				return;
			}

			bool lastCamWasBehind = m_CameraStates[m_CurrentCamIndex].isReplay;

			m_CurrentCamIndex = nextCamIndex;
			TargetCameraBase nextCam = m_Cameras [nextCamIndex];
			CameraSlot newState = m_CameraStates [nextCamIndex];

			bool isCrashing = IsCrashing ();

			bool switchingDuringLookBehind = false;	
			// During a crash, moving to a non-replay slot gives control to the look-behind and
			// keeps the next camera paused; moving to a replay slot stops the look-behind and runs
			// the next camera. Otherwise the next camera takes over the current camera's pause
			// value.
			if( isCrashing && lastCamWasBehind != newState.isReplay ) {
				if( !newState.isReplay ) {
					if( m_LookAtBehind != m_CurrentCamera ) {
						// "release" current camera for flying in the camera track
						m_CurrentCamera.Pause = true;
						m_LookAtBehind.Pause = m_Pause;

						// start look behind normal
						switchingDuringLookBehind = true;
					}

					// stop flying behind
					nextCam.Pause = true;
				} else {
					if (nextCam != m_LookAtBehind) {
						// stop look behind
						m_LookAtBehind.Pause = true;

						// start flying
						nextCam.Pause = m_Pause;
						switchingDuringLookBehind = true;
					}
				}
			} else {
				nextCam.Pause = m_CurrentCamera.Pause;
				m_CurrentCamera.Pause = true;
			}
			m_CurrentCamera = nextCam;

			if (useFirstPersonView != newState.usesFirstPerson) {
				useFirstPersonView = newState.usesFirstPerson;
				// While crashing the skin is left as the crash handling set it.
				if (!isCrashing) {
					SetFirstPersonSkin (m_Target, useFirstPersonView);
				}
			}

			// Activate is skipped during a crash unless control actually moved between look-behind
			// and the next camera.
			if( !isCrashing || switchingDuringLookBehind ) { 
				m_CurrentCamera.Activate();
			}
		}

		// Update the cameras with the elapsed delta time.
		private void UpdateCamerasDelta( float iDeltaTime ) {
			foreach (TargetCameraBase cam in m_Cameras) {
				cam.UpdateDeltaTime (iDeltaTime);
			}
		}

		private void SetFirstPersonSkin( SkierPhysicsController skier, bool firstPerson ) {
			if (skier == null) {
				return;
			}

			// Ghosted skiers keep their renderers untouched.
			if( skier.IsGhosted ) {
				return;
			}
		
			// root of lods
			GameObject lodsGameObject = skier.Setup.MeshesRoot.gameObject;

			// get all renderers. if first person, disable the fp lod renderers and enable the camera feets
			LevelOfDetail lodComponent = lodsGameObject.GetComponent<LevelOfDetail>();
			lodComponent.enabled = !firstPerson;
			lodComponent.Refresh();
			foreach (Renderer renderer in skier.Setup.RenderersToDisableForFirstPersonMode) {
				renderer.enabled = !firstPerson;
			}

			// First person also disables every renderer under each LOD root.
			if (firstPerson) {
				foreach (Transform lodRoot in lodComponent.LodRoot) {
					List<Renderer> rend = lodRoot.GetComponentsInChildren<Renderer>().ToList();
					foreach (Renderer r in rend) {
						r.enabled = false;
					}
				}
			}

			// In master mode only LOD 0 skinned meshes stay on, and only outside first person: LOD
			// 0 in third person is enabled, LOD 1 never.
			if (m_UseFPCForMasterSkier) {
				for (int lod = 0; lod < lodComponent.LodRoot.Count; ++lod) {
					// get all lod 0 (fp) skinned mesh renderers and disable the rest
					SkinnedMeshRenderer[] skinnedMeshRenders = lodComponent.LodRoot [lod].parent.GetComponentsInChildren<SkinnedMeshRenderer> ();
					foreach (var skinnedMeshRenderer in skinnedMeshRenders) {
						skinnedMeshRenderer.enabled = (lod == 0) && !firstPerson;
					}
				}
			}

			// disable material switch of skier
			MaterialSwitcher[] allMaterialSwitches = skier.Setup.SkierAnimationRoot.GetComponents<MaterialSwitcher>();
			foreach (MaterialSwitcher ms in allMaterialSwitches) {
				ms.enabled = !firstPerson;
			}
		}

		/// <summary>
		/// Flags for one camera slot, read by index alongside m_Cameras.
		/// </summary>
		public struct CameraSlot
		{
			public bool isReplay;
			public bool usesFirstPerson;
			public bool isLookAt;
			public bool isAlternate;
			public RaceCameraController.CameraRole role;
		}
		/// <summary>
		/// Roles TrySwitchTo searches for; slots without an assigned role stay None.
		/// </summary>
		public enum CameraRole : int
		{
			None = 0,
			FollowGame = 1,
			FirstPerson = 2,
			Replay = 3,
			DebugReplay = 4,
		}
	}
}
