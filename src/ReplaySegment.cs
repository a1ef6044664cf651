using UnityEngine;

/// <summary>
/// A stretch of the track, the box of its transform (unit cube scaled and turned by it), in which the replay camera stands
/// at the segment's camera point, looks at the skier and zooms from FovStart to FovEnd along the track.
/// </summary>
public class ReplaySegment : MonoBehaviour
{
	public enum CamType
	{
		REPLAY,
		CRASH,
	}

	public CamType CameraType = CamType.REPLAY;

	/// <summary>
	/// Where segments overlap, the one of highest priority takes the camera.
	/// </summary>
	public int Priority;

	/// <summary>
	/// Where the camera stands; without one, at the segment's centre.
	/// </summary>
	public Transform CameraPoint;

	public float FovStart = 60f;

	public float FovEnd = 60f;

	private float minParam = 1f;

	private float maxParam;

	/// <summary>
	/// Whether the position lies in the segment's box.
	/// </summary>
	public bool Inside(Vector3 position)
	{
		Vector3 local = this.transform.InverseTransformPoint(position);
		return Mathf.Abs(local.x) <= 0.5f && Mathf.Abs(local.y) <= 0.5f && Mathf.Abs(local.z) <= 0.5f;
	}

	/// <summary>
	/// Sets the track spline's parameters where the track enters and leaves the segment.
	/// </summary>
	public void SetMinMaxIntersectionParam(float min, float max)
	{
		this.minParam = min;
		this.maxParam = max;
	}

	public void GetMinMaxIntesectionParam(out float min, out float max)
	{
		min = this.minParam;
		max = this.maxParam;
	}

	/// <summary>
	/// The camera's pose and field of view for the skier at the given track parameter and position.
	/// </summary>
	public void GetNewCamTransform(float param, SplineInterpolator spline, Vector3 targetPosition, out Vector3 position, out Quaternion rotation, out float fieldOfView)
	{
		position = this.CameraPoint != null ? this.CameraPoint.position : this.transform.position;
		Vector3 look = targetPosition - position;
		rotation = look.sqrMagnitude > 0f ? Quaternion.LookRotation(look) : this.transform.rotation;
		float progress = this.maxParam > this.minParam ? Mathf.Clamp01((param - this.minParam) / (this.maxParam - this.minParam)) : 0f;
		fieldOfView = Mathf.Lerp(this.FovStart, this.FovEnd, progress);
	}
}
