using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Globals;
using LightmapTransfer;

/// <summary>
/// Replay camera operation script.
/// </summary>
[AddComponentMenu("Replay/Replay Camera Control")]
public class ReplayCameraControl : TargetCameraBase
{
	public ReplaySegment.CamType CurrentCamType;
	public GameObject ReplaySegmentRoot; // The parent gameobject containg all ReplaySegments
	public SplineController TrackSpline;

    private float normalVelocityDirLag;

    protected Camera[] cameras;
	protected float defaultFieldOfView;
	protected bool intersectionsReady = false;
    protected ReplaySegment currentSegment;
    private bool particlesAffectedByFov = false;
	protected ReplaySegment[] segments;
    private float storedParticleFov;
    private ParticleSystemRenderer targetParticleRenderer;
    private ParticleWrapBounds targetTrailLife;
    private float normalVelocityScale;
    protected bool isTracking;
	
	public override void LateUpdate ()
	{
        base.LateUpdate();

        if (Pause || Target == null)
        {
            if (isTracking)
            {
                isTracking = false;

                if (targetParticleRenderer != null && particlesAffectedByFov)
                {
                    targetParticleRenderer.cameraVelocityScale = normalVelocityDirLag;
					targetParticleRenderer.velocityScale = normalVelocityScale;

                    if (targetTrailLife != null)
                        targetTrailLife.FallSpeed = storedParticleFov;
                }

                RestoreFieldOfView();
            }

            return;
        }

        isTracking = true;

		CalcCorrectCamera(Target.position);
	}

    public override void Start()
	{
		base.Start();
		
		// cache cameras and fov
		cameras = GetComponentsInChildren<Camera>();
		
		if (cameras.Length > 0) {
			defaultFieldOfView = cameras[0].fieldOfView;
		}

        targetParticleRenderer = GetComponentInChildren<ParticleSystemRenderer>();
        targetTrailLife = GetComponentInChildren<ParticleWrapBounds>();
		
		if (TrackSpline == null || ReplaySegmentRoot == null) return;
		
		if (TrackSpline) TrackSpline.Start();
		
		// compute segement intersections with our track and give them the appropriate distancing on the track
		intersectionsReady = CalculateIntersections();
	}
	
	protected bool CalculateIntersections()
	{
		if (TrackSpline == null || TrackSpline.SplineInterp == null)
		{
			Global.LogErrorMessage ("replay camera: track spline is null", null);
			return false;
		}
		
		if (ReplaySegmentRoot == null)
		{
			Global.LogErrorMessage ("calcintersections: replay camera has no ReplaySegmentRoot", null);
			return false;
		}
		
		if (segments == null)
		{
			segments = ReplaySegmentRoot.GetComponentsInChildren<ReplaySegment>();
			if (segments == null)
			{
				Global.LogErrorMessage ("calcintersections: replay camera has no segments", null);
				return false;
			}
		}
		
		intersectionsReady = true;
		
		float dX = 1.0f / TrackSpline.SplineInterp.Length; 
		
		foreach (ReplaySegment seg in segments)
			seg.SetMinMaxIntersectionParam(1f, 0f);
		
		for (float x = 0; x <= 1f; x += dX) 
		{
			Vector3 trackPos = TrackSpline.SplineInterp.GetValue(x);
			IEnumerable<ReplaySegment> intersecting = segments.Where (seg => seg.Inside(trackPos));
			foreach (ReplaySegment seg in intersecting)
			{
				float segXMin, segXMax;
				seg.GetMinMaxIntesectionParam (out segXMin, out segXMax);
				
				// remember the minimum xvalue for the intersection with the current segment
				// since the loop is executed from x=0 to 1 this remembers always the lowest possible value
				if (x < segXMin) segXMin = x;
				// remember maximum 
				if (x > segXMax) segXMax = x;
				
				seg.SetMinMaxIntersectionParam(segXMin,segXMax);
			}
		}
		return true;	
	}

    protected void RefreshDefaultFov()
    {
        if (cameras.Length > 0)
        {
            defaultFieldOfView = cameras[0].fieldOfView;
        }
    }

    protected void RestoreFieldOfView()
    {
        if (defaultFieldOfView > 0)
        {
            SetFieldOfView(defaultFieldOfView);
        }
    }

    protected void SetFieldOfView(float newFov)
    {
		if (newFov == cameras[0].fieldOfView)
            return;

        if (defaultFieldOfView <= 0)
        {
            RefreshDefaultFov();

            if (targetParticleRenderer != null)
            {
                particlesAffectedByFov = true;
                
				if (targetTrailLife != null)
				{
					storedParticleFov = targetTrailLife.FallSpeed;
					targetTrailLife.FallSpeed = storedParticleFov * 1.5f;
				}
				
                normalVelocityDirLag = targetParticleRenderer.cameraVelocityScale;
				normalVelocityScale = targetParticleRenderer.velocityScale;
                targetParticleRenderer.cameraVelocityScale = 0f;
				targetParticleRenderer.velocityScale = 0f;
            }
        }

        // set new fov on all cameras
        for (int i = 0; i < cameras.Length; i++)
        {
            cameras[i].fieldOfView = newFov;
        }
    }
	
	private void CalcCorrectCamera(Vector3 trackPosition)
	{
        if (!intersectionsReady)
        {
            intersectionsReady = CalculateIntersections();

            if (!intersectionsReady)
                return;
        }

		// the currently assigned segment
		ReplaySegment segment = null;
		// the currently intersecting best buy segment. Updated in the following lines
		int cur_priority = -100;

        // keep the last segment while we are still inside it
        if (currentSegment != null && currentSegment.Inside(trackPosition) && CurrentCamType == currentSegment.CameraType)
        {
            segment = currentSegment;
            cur_priority = currentSegment.Priority;
        }
		
		// check the segments which include our current track position
		ReplaySegment stateOverride = null;
		foreach (ReplaySegment seg in segments)
		{
			if (seg.Inside(trackPosition))
			{
				// break ties by preferring the segment with higher priority
				if (seg.CameraType == CurrentCamType)
				{
					if (seg.Priority > cur_priority) {
						segment = seg;
						cur_priority = seg.Priority;
					}
				}
				else
				{
					// determine if there is a segment with (most likely) conflicting cam modes
					stateOverride = seg;
				}
			}
		}
		
		// If no segment matches the current cam mode we choose a segment with another cam mode,
		// which reduces the amount of segments one needs to setup on the track
        if (segment == null) {
			segment = stateOverride;
		}

		// We found a suitable segment for our current position, act it out (update the camera)
		if (segment != null) 
		{
			Vector3 normal;
			float x = TrackSpline.SplineInterp.GetClosestParam(trackPosition, out normal);
            Vector3 targetPosition;
            Quaternion targetRotation;
            float newFov;
            currentSegment = segment;
            segment.GetNewCamTransform(x, TrackSpline.SplineInterp, trackPosition, out targetPosition, out targetRotation, out newFov);
			
			// update the logic
            SetFieldOfView(newFov);
			cameraTransform.position = targetPosition;
			cameraTransform.rotation = targetRotation;
		}
	}
}
