/*
 * Rolls this object around its local z axis to follow the device's sideways accelerometer tilt,
 * smoothed by Damping. Start must run first: it caches the transform and allows tilting only on
 * phones.
 */
using UnityEngine;

/// <summary>
/// Mobile Cam - calculates the camera tilt from mobile device accelerometer data.
/// </summary>
[AddComponentMenu("Camera-Control/Tilt Cam")]
public class MobileTiltCam : MonoBehaviour
{
	public float Angle;
	public float Damping = 1;
	
	private bool enabled = false;
	private bool doTilt = false;
	private Transform myTransform;
	
	public bool Enabled 
	{
		get 
		{
		   return enabled; 
		} 
		
		set 
		{
		   // Writes made before Start, or on other platforms, are dropped, so Enabled stays false.
		   if (!doTilt) 
		      return;
		
		   enabled = value;
		   if (!enabled && myTransform != null)
		   {
			   // Disabling levels the transform and clears the smoothed angle, so re-enabling
			   // starts from zero.
			   myTransform.localRotation = Quaternion.identity; 
			   Angle = 0;
		   }
		}
	}

	public void LateUpdate() 
	{
		if (!Enabled)
			return;

        if (doTilt)
        {
		    // calc angle
		    float tempAngle = -Input.acceleration.x;
		
		    // calc smoothed angle
		    if (Damping > 0)
			     Angle = Mathf.Lerp(Angle, tempAngle, Damping * Time.deltaTime);
		    else
			     Angle = tempAngle;
        }
		
		// apply tilt
		Quaternion quaternion = new Quaternion();
		// An acceleration.x of -0.5 gives Angle 0.5, which becomes a 45 degree roll once the
		// damping settles.
		quaternion.eulerAngles = new Vector3(0, 0, Angle * 90);
		myTransform.localRotation = quaternion;		
	}
		
	public void Start() 
	{
		// cache transform
		myTransform = transform;
		
		doTilt = Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android;
	}
}
