/*
 * Free-fly debug camera that moves with held keys and turns with mouse drags, and snaps back
 * behind its Target on start or while R is held. Each frame UpdateCamera runs the movement keys
 * through MoveOnKey, which speeds up a per-key speed and keeps cameraPosition above the ground
 * with a downward raycast. It then builds the rotation from accumulated yaw, pitch and roll and
 * writes position and rotation to the transform. cameraPosition and the three rotation fields
 * carry the camera's state between frames.
 */
using App.Globals;

public class DebugReplayCam : TargetCameraBase 
{   
    public bool ResetPositionEnabled = false;

    private float acceleration = 0.5f;
    private float groundOffset = 0.5f;

    /// <summary>
    /// Seconds since the previous UpdateCamera, taken from Global.ElapsedTime rather than the
    /// deltaTime argument.
    /// </summary>
    private float frameDelta;
    /// <summary>
    /// One speed per key, in units moved per frame. It starts at 0, so the first frame a key is
    /// held moves nothing.
    /// </summary>
    private float leftSpeed;

    private float rightSpeed;
    private float upSpeed;

    private float downSpeed;
    private float backwardSpeed;

    private float forwardSpeed;
    private float lastFrameTime;

    private float raycastHeight = 1000.0f;
    private float mouseSensitivity = 0.5f;
    /// <summary>
    /// Position after the last accepted move; restored when a move leaves no ground below.
    /// </summary>
    private UnityEngine.Vector3 lastValidPosition;
    private UnityEngine.Vector3 lastMousePosition;
    /// <summary>
    /// The position written to transform.position each frame.
    /// </summary>
    private UnityEngine.Vector3 cameraPosition;

    private UnityEngine.Quaternion cameraRotation;

    private UnityEngine.Quaternion rollRotation = UnityEngine.Quaternion.identity;
    private UnityEngine.Quaternion yawRotation = UnityEngine.Quaternion.identity;
    private UnityEngine.Quaternion pitchRotation = UnityEngine.Quaternion.identity;

    private bool scaleMouseByDeltaTime = false;

    public DebugReplayCam()
    {
    }

    public override void UpdateCamera(float deltaTime)
    {
        if (!Target || Pause)
        {
            return;
        }

        // Movement below uses cameraRotation from the previous frame or from ResetToTarget, since
        // the new rotation is built only after the moves.
        frameDelta = Global.ElapsedTime - lastFrameTime;
        lastFrameTime = Global.ElapsedTime;

        MoveOnKey(UnityEngine.KeyCode.W, new UnityEngine.Vector3(0, 0, 1), 1, ref forwardSpeed);
        MoveOnKey(UnityEngine.KeyCode.S, new UnityEngine.Vector3(0, 0, 1), -1, ref backwardSpeed);

        MoveOnKey(UnityEngine.KeyCode.A, new UnityEngine.Vector3(1, 0, 0), -1, ref leftSpeed);
        MoveOnKey(UnityEngine.KeyCode.D, new UnityEngine.Vector3(1, 0, 0), +1, ref rightSpeed);
        
        MoveOnKey(UnityEngine.KeyCode.X, new UnityEngine.Vector3(0, 1, 0), 1, ref upSpeed);
        MoveOnKey(UnityEngine.KeyCode.Y, new UnityEngine.Vector3(0, 1, 0), -1, ref downSpeed);

        if(UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Mouse0) || UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Mouse1))
        {
            lastMousePosition = UnityEngine.Input.mousePosition;
        }

        // With scaling off, sensitivity 0.5 turns a 10-pixel drag into 5 degrees.
        float mf = scaleMouseByDeltaTime ? mouseSensitivity * frameDelta : mouseSensitivity;
        var mp = UnityEngine.Input.mousePosition;

        if(UnityEngine.Input.GetKey(UnityEngine.KeyCode.Mouse0))
        {
            var motion = (mp - lastMousePosition) * mf;

            var ry = UnityEngine.Quaternion.AngleAxis(motion.x, UnityEngine.Vector3.up);
            var rx = UnityEngine.Quaternion.AngleAxis(motion.y, (UnityEngine.Vector3.left));
            
            pitchRotation = pitchRotation * rx;
            yawRotation = yawRotation * ry;
        }

        if(UnityEngine.Input.GetKey(UnityEngine.KeyCode.Mouse1))
        {
            var motion = (mp - lastMousePosition) * mf;

            var rz = UnityEngine.Quaternion.AngleAxis(motion.x, UnityEngine.Vector3.forward);
            rollRotation = rollRotation * rz;
        }
        
        cameraRotation = yawRotation * pitchRotation * rollRotation;

        // With scaling on, lastMousePosition stays at the press point, so rotation keeps growing
        // each frame the mouse stays away from it.
        if(!scaleMouseByDeltaTime)
        {
            lastMousePosition = mp;
        }

        transform.position = cameraPosition;
        transform.rotation = cameraRotation;

        // ResetToTarget runs after the transform is written, so its pose wins this frame. The next
        // frame rebuilds rotation from yaw, pitch and roll.
        if (ResetPositionEnabled || UnityEngine.Input.GetKey(UnityEngine.KeyCode.R))
        {
            ResetToTarget();
        }
    }

    public override void Start()
    {
        base.Start();

        if (rigidbody)
        {
            rigidbody.freezeRotation = true;
        }

        // Makes the first update snap to the Target.
        ResetPositionEnabled = true;
    }

    /// <summary>
    /// Returns a raised height when the camera is below the hit point plus groundOffset,
    /// float.MaxValue when nothing is below, and 0 when no change is needed. Example: hit at y 2,
    /// camera at 2.3, returns 2.5.
    /// </summary>
    private float GetGroundHeight()
    {
        UnityEngine.RaycastHit mrh;
        UnityEngine.Ray r = new UnityEngine.Ray(new UnityEngine.Vector3(cameraPosition.x, cameraPosition.y + raycastHeight, cameraPosition.z), -UnityEngine.Vector3.up);

        if (UnityEngine.Physics.Raycast(r, out mrh))
        {
            if(cameraPosition.y < mrh.point.y + groundOffset)
            {
                return mrh.point.y + groundOffset;
            }
        }
        else
        {
            return float.MaxValue;
        }

        return 0;
    }

    private void RestoreLastValidPosition()
    {
        cameraPosition = lastValidPosition;
    }

    private void ResetToTarget()
    {
        // Mathf.LerpAngle clamps t to 1, so this gives the target angle plus 10 degrees.
        float cx = UnityEngine.Mathf.LerpAngle(transform.eulerAngles.x, Target.eulerAngles.x + 10, 5);
        float cy = UnityEngine.Mathf.LerpAngle(transform.eulerAngles.y, Target.eulerAngles.y + 10, 5);
        float cz = 5;

        transform.rotation = UnityEngine.Quaternion.Euler(cx, cy, 0);
        // Places the camera 5 units behind the Target along its new forward.
        transform.position = Target.position - (transform.rotation * UnityEngine.Vector3.forward * cz);
        
        cameraPosition = transform.position;
        cameraRotation = UnityEngine.Quaternion.Inverse(transform.rotation);
        
        this.ResetPositionEnabled = false;
    }

    private void MoveOnKey(UnityEngine.KeyCode key, UnityEngine.Vector3 axis, int direction, ref float speed)
    {
        if (UnityEngine.Input.GetKey(key))
        {
            // The direction is scaled by speed, so the step length is the current speed.
            axis *= speed;
            axis = cameraRotation * axis;
            
            cameraPosition += axis * direction;
            float mrh = GetGroundHeight();

			if(mrh != 0){
            	if (mrh == float.MaxValue)
            	{
                	RestoreLastValidPosition();
                	speed = 0;
            	}
            	else
            	{
                	cameraPosition = new UnityEngine.Vector3(cameraPosition.x, mrh, cameraPosition.z);
            	}
			}

            lastValidPosition = cameraPosition;    

            // At 60 fps with acceleration 0.5, speed grows by about 0.008 per frame, reaching
            // about 0.5 after one second held.
            speed += acceleration * frameDelta;
        }            
        else
        {
            speed = 0;
        }
    }
}
