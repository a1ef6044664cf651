using UnityEngine;
using Geometry;
using AppControl;

/// <summary>
	/// Smooth follow game - smooth follow camera with gui control
	/// </summary>
	[AddComponentMenu("Camera-Control/Smooth Follow Game Desktop")]
public class SmoothFollowGameDesktop : TargetCameraBase
{
    public Transform FixedStartCamTransform;
	public Vector3 CameraOffset = new Vector3(0, 1.37f, -2.26f);
	public float FixedStartCamFov = 60;
	public float FixedStartCamTransitionDuration = 3;
	public bool FreezePosition = false;
	public float Height = 5.0f;
	public Vector3 TargetOffset = new Vector3(0, 0.9f, -0.92f);
	public Vector3 TargetOffset2 = new Vector3(0, 0.075f, 0);
	public float VelocityDirLag = 0.1f;
	protected Camera[] cameras;
	protected float defaultFieldOfView;
	private float fixedStartCamTransitionTimestamp = 0;
	private Vector3 lastLookAtPosition = Vector3.zero;
	private Vector3 lastPosition = Vector3.zero;
	private float lastTransitionDuration;
	private float lockedFov;
	private Vector3 smoothedVelocityDir = Vector3.zero;
	protected bool wasTracking;

	/// <summary>
	/// Places the camera behind the target in the direction of its movement.
	/// </summary>
	/// <param name='dt'>Seconds since the last frame (Time.deltaTime).
	/// </param>
	protected override void LateUpdateCamera (float dt)
	{
		if (!Target || Pause) 
			return;

		if (FreezePosition) {
			cameraTransform.LookAt (Target);
		} else {
			cameraTransform.position = ComputeSmoothFollow(Target.position + new Vector3(0, Height, 0), 
			                                              TargetDirection, TargetVelocity, cameraTransform.position);
            cameraTransform.rotation = ComputeLookAt(cameraTransform.position);
			cameraTransform.LookAt (Target);
		}
	}
	
	public override void LateUpdate ()
	{
		base.LateUpdate ();

        // is the target gone?
        if (Pause || Target == null)
        {
            // wasTracking makes the restore happen only once when tracking stops.
            if (wasTracking)
            {
                wasTracking = false;
                RestoreFieldOfView();
            }

            return;
        }

        wasTracking = true;
	}
	
	public override void UpdateCamera (float dt)
	{
		if (ddCharStateTarget == null)
			return;
		
		// calculate ideal pos
		Vector3 curPos;
		Vector3 dir;
		Quaternion rot;
		
		// first update the rendering values..	
		Vector3 pos = this.ddCharStateTarget.CurrentVector().ToVector3();
        curPos = this.ddCameraTarget.CurrentVector().ToVector3();
			
		// skip position?	
		if (!FreezePosition) {
            curPos = ComputeSmoothFollow(pos, TargetDirection, TargetVelocity, curPos);
            rot = ComputeLookAt(curPos);
		} else {
			dir = (pos - curPos);
			rot = Quaternion.LookRotation(dir, Vector3.up);
		}
        // Keeps the countdown value from before this decrement so FixedUpdate can interpolate
        // between the two.
        lastTransitionDuration = fixedStartCamTransitionTimestamp;
		
        if (fixedStartCamTransitionTimestamp > 0)
        {
            fixedStartCamTransitionTimestamp -= dt;
        }
		
        this.ddCameraTarget.Push(new Vector3Data(curPos), new RotationData(rot));
    }

    public override void FixedUpdate(float dt)
    {
        if (Target == null || Pause || IsVirtualCamera)
            return;

        Vector3 pos;
        pos = this.ddCameraTarget.SampleVector(dt).ToVector3();
        Quaternion rot = this.ddCameraTarget.SampleRotation(dt).ToQuaternion();
        float transitionTime = MathUtil.Lerp(lastTransitionDuration, fixedStartCamTransitionTimestamp, dt);

		// fixed ?
		if ( transitionTime > 0 ) {
			if (FixedStartCamTransform != null) {
				// default fov not known yet?
				if (defaultFieldOfView <= 0) {
					CaptureDefaultFov ();
				}

				float transition = transitionTime / FixedStartCamTransitionDuration;
				// The remaining fraction runs from 1 to 0; 1 - t^4 eases toward the follow pose,
				// so half the time left already gives 0.9375.
				transition = 1-Mathf.Pow(transition, 4);
				
				pos = Vector3.Slerp(FixedStartCamTransform.position, pos, transition );
				rot = Quaternion.Slerp(FixedStartCamTransform.rotation, rot, transition );
				lockedFov = MathUtil.Lerp(FixedStartCamFov, defaultFieldOfView, transition);
				SetFieldOfView(lockedFov);
			}
		}
        else
        {
            // lockedFov records the last applied value, so the default is restored once rather
            // than every step.
            if ((defaultFieldOfView > 0) && (defaultFieldOfView != lockedFov))
            {
                lockedFov = defaultFieldOfView;
                SetFieldOfView(defaultFieldOfView);
            }
        }

        cameraTransform.position = pos;
        cameraTransform.rotation = rot;
    }
	
	/// <summary>
	/// Resets this instance.
	/// </summary>
	public override void Reset ()
	{
		base.Reset();
		
		FreezePosition = false;
		// calc correct camera
		ResetCameraPose ();
	}
	
	public override void Start() 
	{		
		base.Start();
		
		// cache cameras and fov
		cameras = GetComponentsInChildren<Camera>();
		
		if (cameras.Length > 0) {
			defaultFieldOfView = cameras[0].fieldOfView;
		}
	}
	
	/// <summary>
	/// Calculates the correct camera.
	/// </summary>
	protected void ResetCameraPose ()
	{
		if (!Target || Pause) 
			return;

		lastLookAtPosition = Target.position + new Vector3(0, Height, 0);
		lastPosition = lastLookAtPosition;
        smoothedVelocityDir = Vector3.zero;

        if (IsVirtualCamera)
        {
            cameraTransform.position = Target.position + Target.rotation * CameraOffset;
            lastPosition = Target.position + Target.rotation * TargetOffset;
            lastLookAtPosition = lastPosition;

            // check that the camera does not look at the target body
            cameraTransform.LookAt(Target);

            // update the logic
            ddCameraTarget.SetVector(new Vector3Data(cameraTransform.position));
            ddCameraTarget.SetRotation(new RotationData(cameraTransform.rotation));
        }
        else
        {
            // get the current authorative look at
            Vector3 curPos = ddCharStateTarget.CurrentVector().ToVector3();
            Quaternion curRot = ddCharStateTarget.CurrentRotation().ToQuaternion();
            
            // calc and apply position
            Vector3 curCamPos = curPos + curRot * CameraOffset;
            lastPosition = curPos + curRot * TargetOffset;
            lastLookAtPosition = lastPosition;
            // Uses the lastPosition set just above.
            Quaternion curCamRot = ComputeLookAt(curCamPos);

            // update the logic
            ddCameraTarget.SetVector(new Vector3Data(curCamPos));
            ddCameraTarget.SetRotation(new RotationData(curCamRot));

            // update the gameobject with the correct look at information
            cameraTransform.position = curCamPos;
            cameraTransform.rotation = curCamRot;
        }
    }

    public void BeginFixedStartTransition()
    {
        fixedStartCamTransitionTimestamp = FixedStartCamTransitionDuration;
        // Both start equal so the first interpolated value is the full duration.
        lastTransitionDuration = fixedStartCamTransitionTimestamp;
    }

    /// <summary>
    /// Gets the fov of the target camera and stores it.
    /// </summary>
    protected void CaptureDefaultFov()
    {
        if (cameras.Length > 0)
        {
            defaultFieldOfView = cameras[0].fieldOfView;
        }
    }

    /// <summary>
    /// Applies the stored camera fov.
    /// </summary>
    protected void RestoreFieldOfView()
    {
        if (defaultFieldOfView > 0)
        {
            SetFieldOfView(defaultFieldOfView);
        }
    }

    /// <summary>
    /// Sets a new fov.
    /// </summary>
    /// <param name="newFov">New fov.</param>
    protected void SetFieldOfView(float newFov)
    {
        // not known? store current as default
        if (defaultFieldOfView <= 0)
        {
            // Captured before overwriting so the original FOV can still be restored.
            CaptureDefaultFov();
        }

        // set new fov on all cameras
        for (int i = 0; i < cameras.Length; i++)
        {
            cameras[i].fieldOfView = newFov;
        }
    }

    private Vector3 ComputeSmoothFollow (Vector3 curPos, Vector3 vRot, Vector3 vel, Vector3 curCamPos)
	{
		curPos += TargetOffset2;
		// lastLookAtPosition must copy lastPosition before it is recomputed below.
		lastLookAtPosition = lastPosition;
		
		if (vRot.sqrMagnitude == 0) {
			vRot = Vector3.forward;
		}
		
		// calc target pos
		Vector3 dir = vel;
		// A zero velocity normalizes to zero and gives a dot of 0, so the facing is used.
		dir.Normalize();
		
		// With a unit vRot, dot is the speed along the facing. Below 3 the facing alone is used,
		// and from 3 to 6 it blends linearly toward the velocity direction; e.g. 4.5 gives half of
		// each. At 6 or more only the velocity direction is used.
		float dot = Vector3.Dot(vel, vRot);
		if (dot < 6) 
		{
			dot /= 6;
			dot = Mathf.Max(0, (dot - 0.5f)*2);
			dir = (1-dot) * vRot + (dot * dir);
			dir.Normalize();
		}
		// Each call moves 10% (VelocityDirLag) toward the new direction; the unnormalized sum is
		// kept, and it starts from zero after ResetCameraPose.
		dir = smoothedVelocityDir*(1-VelocityDirLag) + dir*VelocityDirLag;
		smoothedVelocityDir = dir;
		dir.Normalize();
		
		Quaternion rot = Quaternion.LookRotation(dir, Vector3.up);
		Vector3 offset = rot * CameraOffset;
		Vector3 targetPos = curPos + offset;
		
		// calc position
		Vector3 newPos = 0.9f*curCamPos + 0.1f*targetPos;
				
		// limit height
		newPos += Vector3.Dot(targetPos-newPos, dir) * dir;

		// calc look at target
		lastPosition = curPos + rot * TargetOffset;
		
		// newPos moves 10% toward targetPos, then the gap along dir is removed, so only the
		// sideways and vertical offset lags behind.
		return newPos;
	}
	
	/// <summary>
	/// Calculates the look at.
	/// </summary>
	/// <returns>
	/// The look at.
	/// </returns>
	/// <param name='wantedPos'>
	/// Desired camera position.
	/// </param>
	private Quaternion ComputeLookAt (Vector3 wantedPos)
	{
		Vector3 dir = -lastPosition + wantedPos;
		// Faces from wantedPos toward lastPosition, so callers run ComputeSmoothFollow first to
		// refresh it.
		return Quaternion.LookRotation(-dir, Vector3.up);
	}
}
