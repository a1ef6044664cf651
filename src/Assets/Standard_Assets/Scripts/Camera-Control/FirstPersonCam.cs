using UnityEngine;
using Geometry;

/// <summary>
/// First person camera. A camera that is attached to the target's eye. 
/// </summary>
[AddComponentMenu("Camera-Control/First Person Cam")]
public class FirstPersonCam : TargetCameraBase
{
	public bool IsFirstPersonFlying { get { return isFirstPersonFlying; } set { isFirstPersonFlying = value; }}
	
	public float FirstPersionJitter = 0.5f;
	public float FirstPersonDamping = 6.0f;
	public Vector3 FirstPersonOffset = new Vector3(0f,0f,0.3f);
	
	private bool isFirstPersonFlying = false;

	protected override void LateUpdateCamera(float dt)
	{
		if (!Target || Pause) 
			return;

		CalculateTransform(Target.position, Target.rotation);
	}
		
	/// <summary>
	/// Resets this instance.
	/// </summary>
	public override void Reset ()
	{
		base.Reset();
		
		// calc correct camera
		SyncCameraPose();
	}
	
	public override void UpdateCamera (float dt)
	{
		if (IsVirtualCamera)
			return;

		// calculate ideal rotation
		Vector3 pos = ddCharStateTarget.CurrentVector().ToVector3();
		Quaternion idealRot = ddCharStateTarget.CurrentRotation().ToQuaternion();
		Quaternion rot = ddCameraTarget.CurrentRotation().ToQuaternion();
		rot = Quaternion.Slerp( rot, idealRot, FirstPersonDamping * dt );
		
		// remove offset
		pos -= rot * FirstPersonOffset;
		
		// jitter visible if not flying
		if (!IsFirstPersonFlying) {
			// Incorporates a bit more subtle camera wobble depending on the target speed
			float dj = TargetVelocity.magnitude - 10;
			dj = dj < 0f ? 0f : dj / 30;
			
			float jitter = FirstPersionJitter * dj;
			float jitterX = Random.value * jitter - jitter * 0.5f;
			float jitterY = Random.value * jitter - jitter * 0.5f;
			Vector3 angle = rot.eulerAngles;
			angle.x += jitterX;
			angle.y += jitterY;
			rot.eulerAngles = angle;
		}
		
		pos.y += 0.3f;
		
		// update the logic
		ddCameraTarget.Push(new Vector3Data(pos), new RotationData(rot));
	}
	
	/// <summary>
	/// Calculates the correct camera.
	/// </summary>
	protected virtual void SyncCameraPose ()
	{
		if (!Target || Pause) 
			return;

		// get the current position or ..
		Vector3 pos;
		Quaternion rot;
		
		if (IsVirtualCamera) {
			pos = Target.position;
			rot = Target.rotation;
		} else {
			// .. calculate the current authorative look at
			Vector3Data posDof = ddCharStateTarget.CurrentVector();
			pos = posDof.ToVector3();
			RotationData rotDof = ddCharStateTarget.CurrentRotation();
			rot = rotDof.ToQuaternion();
		}

		// set desired look at
		CalculateTransform(pos,rot);
	
		// calculate real look at
		if (!Pause) {
			cameraTransform.position = ddCameraTarget.CurrentVector().ToVector3();
			cameraTransform.rotation = ddCameraTarget.CurrentRotation().ToQuaternion();
		}
	}
	
	/// <summary>
	/// Calculates the transform from position and rotation.
	/// </summary>
	void CalculateTransform (Vector3 position, Quaternion rotation)
	{
		// look point is character location...
		Vector3 pos = position;
		Quaternion rot = rotation;
		
		// ...minus desired distance in forward direction
		pos -= rot * FirstPersonOffset;
		
		// set desired look at
		ddCameraTarget.SetVector(new Vector3Data(pos));
		ddCameraTarget.SetRotation(new RotationData(rot));
	}
}
