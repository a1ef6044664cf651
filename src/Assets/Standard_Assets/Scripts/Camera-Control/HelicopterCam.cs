/*
 * Orbits the camera around Target under mouse control: a left-button drag sets yaw and pitch, and
 * a right-button drag sets the zoom distance. Each LateUpdateCamera saves the previous angles,
 * reads the mouse in UpdatePosition, then Move limits the pitch, keeps the view above the ground
 * colliders, damps toward the wanted angles and places the camera. Start must run first, since it
 * sets the default zoom and fills groundColliders.
 */
using UnityEngine;
using System.Collections.Generic;


public class HelicopterCam : TargetCameraBase
{
	private const float GROUND_MIN_OFFSET = 1.5f;
	private const float MAX_HORIZONTAL_SPEED = 10.0f;
	private const float MAX_PITCH = 80.0f;
	private const float MAX_VERTICAL_SPEED = 10.0f;
	private const float POSITIVE_PITCH_DAMPING = 10.0f;
	private const float POSITIVE_ZOOM_DAMPING = 3.0f;
	private const float ZOOM_DAMPING = 3.0f;
	private const float RAY_LENGTH = 1000f;
	private const float ZOOM_SCALE = 6.0f;
	
	
	public List<GameObject> GroundColliders = new List<GameObject>();
	
	/// <summary>
	/// Colliders gathered from the children of GroundColliders in Start; only these are raycast for
	/// ground height.
	/// </summary>
	private List<Collider> groundColliders = new List<Collider>();
    private Vector2 positionMouse = default(Vector2);
    private bool hasPosition = false;
    private Vector2 zoomMouse = default(Vector2);
    private bool hasZoom = false;
	
    /// <summary>
    /// Wanted yaw in x and pitch in y, in degrees.
    /// </summary>
    private Vector2 position = default(Vector2);
    private Vector2 lastPosition;
    private Vector2 zoom = default(Vector2);

    private float lastZoomScale;
	
	protected override void LateUpdateCamera (float dt)
	{
		// check we are allowed to do this
		if (Pause || Target == null)
			return;
		
		// store our last position
		lastPosition = position;
		
		// update our position
		UpdatePosition();
		
		// move the camera
		Move(dt);
	}
	
	public override void Start()
	{
		base.Start();

		// default zoom
		zoom.y = 60f;

		// process collider to get actual collider objects
		foreach (GameObject go in GroundColliders) 
		{
			groundColliders.AddRange( go.GetComponentsInChildren<Collider>() );
		}
	}
	
	
	private void Move (float dt)
	{
		// limited damping of the current setting
		if (position.y - lastPosition.y > MAX_HORIZONTAL_SPEED)
		{
			// Pitch may change by at most 10 degrees per frame compared with lastPosition.
			position = new Vector2(position.x, (lastPosition.y + MAX_HORIZONTAL_SPEED));
		}
		if (position.y - lastPosition.y < -MAX_HORIZONTAL_SPEED) 
		{
			position = new Vector2(position.x, lastPosition.y - MAX_HORIZONTAL_SPEED);
		}

        // limit pitch
        if (position.y > MAX_PITCH)
        {
			position.y = MAX_PITCH;
        }


		// catch ground
		float height = -10000f;
		// With no colliders, height stays at -10000, so truePitch clamps to 0 and only stops the
		// camera from looking upward.
		if (groundColliders.Count > 0) 
		{
            // Have a good old ray cast.  Anything faster?
			Vector3 camPos = cameraTransform.position;
            // The ray starts RAY_LENGTH above the camera and points down, so ground higher than
            // the camera is still hit; the highest hit plus GROUND_MIN_OFFSET wins.
            Ray ray = new Ray(new Vector3(camPos.x, cameraTransform.position.y + RAY_LENGTH, cameraTransform.position.z), Vector3.down);
            RaycastHit hit;
			
			// find ground height
			foreach (Collider groundCollider in groundColliders)
			if (groundCollider.Raycast(ray, out hit, Mathf.Infinity)) 
			{
				height = Mathf.Max( hit.point.y + GROUND_MIN_OFFSET, height );
			}
		}
		
		// find pitch from ground
		Vector3 dir = Target.position - new Vector3(cameraTransform.position.x, height, cameraTransform.position.z);
		dir.Normalize();
		// The downward angle in degrees from the ground point under the camera to the target.
		// Ground 1 unit above the target and 1 unit away horizontally gives asin(0.707), or 45
		// degrees.
		float truePitch = Mathf.Asin( Vector3.Dot(Vector3.down, dir) ) / Mathf.PI * 180f;
		truePitch = Mathf.Max(truePitch, 0);
			
		// get current rotation
		Vector3 currentRot = cameraTransform.eulerAngles;
		
		// get pitch and yew and use damping
		float currentPitch = Mathf.LerpAngle(currentRot.x, position.y, 3f * dt);
		float currentYaw = Mathf.LerpAngle(cameraTransform.eulerAngles.y, position.x, 3f * dt);

			
		// stay away from the ground
		currentPitch = Mathf.Max(currentPitch, truePitch);
		// Raises the wanted pitch too, so the next drag step starts from a pitch that clears the
		// ground.
		position.y = Mathf.Max(position.y, truePitch);
		
		// calc zoom
		lastZoomScale = zoom.y / 10f;
		
		// limit zoom
		if (lastZoomScale < 3) lastZoomScale = 3;
		// ... or away to far
		else if (lastZoomScale > 10) lastZoomScale = 10;
		
		// set actual values
		cameraTransform.rotation = Quaternion.Euler(currentPitch, currentYaw, 0f);
		// zoom.y of 60 gives a scale of 6, placing the camera 6 units behind the target along its
		// view direction.
		cameraTransform.position = Target.position - cameraTransform.rotation * Vector3.forward * lastZoomScale;
	}
	
	private void UpdatePosition() 
	{
		// target position?
		if (!hasPosition)
		{
			if (Input.GetMouseButtonDown(0))
			{
				// Anchor is mouse plus current angles, so the drag continues from the present
				// view; each pixel moved changes the angle by one degree the opposite way.
				positionMouse = new Vector2(Input.mousePosition.x, Input.mousePosition.y) + position;
				hasPosition = true;
			}
		} 
		else if (!Input.GetMouseButtonUp(0))
		{
			position = new Vector2((positionMouse.x - Input.mousePosition.x), (positionMouse.y - Input.mousePosition.y));
		}
		else
		{
			// On release the angles keep their last dragged values.
			hasPosition = false;
		}
		
		
		// target zoom?
		if (!hasZoom)
		{
			if (Input.GetMouseButtonDown(1))
			{
				// Zoom uses the same anchor scheme, so dragging down increases zoom.y.
				zoomMouse = new Vector2(Input.mousePosition.x, Input.mousePosition.y) + zoom;
				hasZoom = true;
			}
		} 
		else if (!Input.GetMouseButtonUp(1))
		{
			zoom = new Vector2((zoomMouse.x - Input.mousePosition.x), (zoomMouse.y - Input.mousePosition.y));
		}
		else
		{
			hasZoom = false;
		}
	}
}
