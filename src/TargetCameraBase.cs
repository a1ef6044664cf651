using Geometry;
using UnityEngine;

/// <summary>
/// Base of the cameras that follow a target. Without a track (a virtual camera) a camera follows the target's transform
/// in LateUpdateCamera each frame. Given the target's pose track with SetTrack, it steps its own pose from the track in
/// UpdateCamera once a physics step and places the camera between its last two poses in FixedUpdate.
/// </summary>
public class TargetCameraBase : MonoBehaviour
{
	public Transform Target;

	public Vector3 TargetDirection = Vector3.forward;

	public Vector3 TargetVelocity = Vector3.zero;

	public bool Pause;

	/// <summary>
	/// The pose track of the target; null for a virtual camera.
	/// </summary>
	protected DoubleBufferedPose ddCharStateTarget;

	/// <summary>
	/// The camera's own pose, one per physics step.
	/// </summary>
	protected DoubleBufferedPose ddCameraTarget = new DoubleBufferedPose(true);

	/// <summary>
	/// The race time of the last update.
	/// </summary>
	protected float raceTime;

	protected Transform cameraTransform
	{
		get { return this.transform; }
	}

	/// <summary>
	/// True while the camera has no pose track and follows the target's transform.
	/// </summary>
	protected bool IsVirtualCamera
	{
		get { return this.ddCharStateTarget == null; }
	}

	public virtual void Start()
	{
	}

	public virtual void LateUpdate()
	{
		if (this.IsVirtualCamera)
		{
			this.LateUpdateCamera(Time.deltaTime);
		}
	}

	/// <summary>
	/// Moves the camera after the target's transform has moved this frame (virtual cameras).
	/// </summary>
	protected virtual void LateUpdateCamera(float dt)
	{
	}

	/// <summary>
	/// Steps the camera's pose by one physics step (cameras with a track).
	/// </summary>
	public virtual void UpdateCamera(float dt)
	{
	}

	/// <summary>
	/// Places the camera between its last two poses; amount runs from 0 (previous) to 1 (current).
	/// </summary>
	public virtual void FixedUpdate(float amount)
	{
		if (this.Target == null || this.Pause || this.IsVirtualCamera)
		{
			return;
		}
		this.cameraTransform.position = this.ddCameraTarget.SampleVector(amount).ToVector3();
		this.cameraTransform.rotation = this.ddCameraTarget.SampleRotation(amount).ToQuaternion();
	}

	/// <summary>
	/// Snaps the camera to its target, as after a restart or a switch to this camera.
	/// </summary>
	public virtual void Reset()
	{
		this.ddCameraTarget.Reset();
	}

	public void Activate()
	{
		this.Reset();
	}

	public void SetTrack(DoubleBufferedPose track)
	{
		this.ddCharStateTarget = track;
	}

	public void UpdateTime(float time)
	{
		this.raceTime = time;
	}

	public void UpdateDeltaTime(float dt)
	{
		if (!this.Pause)
		{
			this.UpdateCamera(dt);
		}
	}

	public void Interpolate(float amount)
	{
		this.FixedUpdate(amount);
	}
}
