using UnityEngine;

/// <summary>
	/// Smooth look at game - smooth view and look at camera with gui control
	/// </summary>
	[AddComponentMenu("Camera-Control/Smooth Look At Game")]
public class SmoothLookAtGame : TargetCameraBase
{
    public float Damping = 6.0f;
    public float Distance = 10.0f;
    public float Height = 5.0f;
    public float HeightDamping = 2.0f;
    public bool Smooth = true;

	protected override void LateUpdateCamera(float k)
	{
		if (!Target || Pause) 
			return;
		
		if (Smooth) {
			// Look at and dampen the rotation
			Quaternion temp = Quaternion.LookRotation(Target.position - cameraTransform.position);
			cameraTransform.rotation = Quaternion.Slerp(cameraTransform.rotation, temp, k*Damping);
		} else {
			cameraTransform.LookAt (Target);
		}

		// Position: set above the target position and keep it that way in addition to the damping
		float currentHeight;
		Vector3 newPos = Target.position;
		
		float tempHeight = Target.position.y + Height;

		currentHeight = cameraTransform.position.y;
		currentHeight = Mathf.Lerp(currentHeight, tempHeight, HeightDamping * k);

		newPos = Target.position;
		newPos -= cameraTransform.rotation * Vector3.forward * Distance;

		newPos.y = currentHeight;
		
		// set new position
		cameraTransform.position = newPos;
	}
	
	public override void Start()
	{
		base.Start();
		
		// freeze rotation of the rigidbody
		if(rigidbody) 
		    rigidbody.freezeRotation = true;
	}
}
