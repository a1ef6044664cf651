using UnityEngine;
using Geometry;
using AppControl;

/// <summary>
	/// Smooth follow game - smooth follow camera with gui control
	/// </summary>
	[AddComponentMenu("Camera-Control/Smooth Follow Game")]
public class SmoothFollowGame : TargetCameraBase
{
    public bool FreezePosition = false;
    public float Distance = 10.0f;
	public float StartDamping = 2;
	public float StartDampingSpeedLimit = 30f;
	public float StartDuration = 5;
	public float Height = 5.0f;
	public float HeightDamping = 2.0f;
	public float RotationDamping = 3.0f;
	
	private float startTimer = 0;

	protected override void LateUpdateCamera(float dt)
	{
		if (!Target || Pause) 
			return;

		if (FreezePosition) {
			cameraTransform.LookAt (Target);
		} else {
			// calculate actual pos and rot
			cameraTransform.position = ComputeSmoothFollow(Target.position, Target.rotation, cameraTransform.position, cameraTransform.rotation, dt, true);
			cameraTransform.LookAt (Target);
		}
	}
	
	/// <summary>
	/// Resets this instance.
	/// </summary>
	public override void Reset ()
	{
		base.Reset();
		
		FreezePosition = false;
		// reset timer
		startTimer = 0;
		
		// calc correct camera
		SnapCameraToTarget ();
	}
	
	public override void UpdateCamera (float dt)
	{
		if (IsVirtualCamera)
			return;

		// update timer
		startTimer += dt;
	
		// calculate ideal rotation

		Vector3 curPos;
		Quaternion curRot;
		Vector3 curCamPos;
		Quaternion curCamRot;

		Vector3Data posDof = this.ddCharStateTarget.CurrentVector();
		curPos = posDof.ToVector3();
		
		RotationData rotDof = this.ddCharStateTarget.CurrentRotation();
		curRot = rotDof.ToQuaternion();

		curCamPos = ddCameraTarget.CurrentVector().ToVector3();
		curCamRot = ddCameraTarget.CurrentRotation().ToQuaternion();
		
		// skip position?
		if (!FreezePosition)
		    curCamPos = ComputeSmoothFollow(curPos, curRot, curCamPos, curCamRot, dt, true);

		Vector3 dir = curPos - curCamPos;
		curCamRot = Quaternion.LookRotation(dir, Vector3.up);

		// update the logic
		ddCameraTarget.Push(new Vector3Data(curCamPos), new RotationData(curCamRot));
	}

	/// <summary>
	/// Calculates the correct camera.
	/// </summary>
	protected virtual void SnapCameraToTarget ()
	{
		if (!Target || Pause) 
			return;
		
		if (IsVirtualCamera) {
			// calc and apply position
			cameraTransform.position = ComputeSmoothFollow(Target.position, Target.rotation, cameraTransform.position, cameraTransform.rotation, 0, false);
			cameraTransform.LookAt (Target);
			
			// update the logic
			ddCameraTarget.SetVector(new Vector3Data(cameraTransform.position));
			ddCameraTarget.SetRotation(new RotationData(cameraTransform.rotation));
		} else {
			// get the current authorative look at
			Vector3 curPos;
			Quaternion curRot;
	
			Vector3Data posDof = ddCharStateTarget.CurrentVector();
			curPos = posDof.ToVector3();
			
			RotationData rotDof = ddCharStateTarget.CurrentRotation();
			curRot = rotDof.ToQuaternion();
			
			// get the current respective camera values
			Vector3 curCamPos;
			Quaternion curCamRot;
			
			curCamPos = ddCameraTarget.CurrentVector().ToVector3();
			curCamRot = ddCameraTarget.CurrentRotation().ToQuaternion();

			// calc position of the camera
			curCamPos = ComputeSmoothFollow(curPos, curRot, curCamPos, curCamRot, 0, false);
				
			// calc the new rotation corresponding to the new position
			Vector3 dir = curPos - curCamPos;
			curCamRot = Quaternion.LookRotation(dir, Vector3.up);

			// update the logic
			ddCameraTarget.SetVector(new Vector3Data(curCamPos));
			ddCameraTarget.SetRotation(new RotationData(curCamRot));
			
			// update the gameobject with the correct look at information
			cameraTransform.position = curCamPos;
			cameraTransform.rotation = curCamRot;
		}
	}
	
	private Vector3 ComputeSmoothFollow (Vector3 curPos, Quaternion curRot, Vector3 curCamPos, Quaternion curCamRot, float dt, bool damp)
	{
		// calculate the current & target rotation angle
		float targetRotationAngle = curRot.eulerAngles.y;
        float targetHeight = curPos.y + Height;
		float heightDamping = HeightDamping;

		// compute a speed limited damping in the first few seconds after
		// the camera has been reset (+switched to this mode) and align it
		// in a way that does not need another parameter..
		if (StartDamping != HeightDamping) {
			float startDampingFactor = 1;
			if (StartDampingSpeedLimit > 0) {
				startDampingFactor = TargetVelocity.magnitude / StartDampingSpeedLimit;
				startDampingFactor = Mathf.Max(0, startDampingFactor);
			}
			float durationFactor = 1;
			if (startTimer < StartDuration) {
				durationFactor = startTimer / StartDuration;
			}
			startDampingFactor = MathUtil.CalcSCurve(startDampingFactor, durationFactor);
			
			if (startDampingFactor < 1) {
				heightDamping = Mathf.Lerp(StartDamping, heightDamping, startDampingFactor);
			}
		}

		float currentRotationAngle = curCamRot.eulerAngles.y;
        float currentHeight = curCamPos.y;

        if (damp)
        {
            // damp the rotation around the y-axis
            currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, targetRotationAngle, RotationDamping * dt);
            // damp the height
            currentHeight = Mathf.Lerp(currentHeight, targetHeight, heightDamping * dt);
        }
        else
        {
            currentRotationAngle = targetRotationAngle;
            currentHeight = targetHeight;
        }

		// calculate new position
		Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);
		Vector3 newPos = curPos;
		newPos -= currentRotation * Vector3.forward * Distance;
		newPos.y = currentHeight;
		
		// calc final position
		return newPos;
	}
}
