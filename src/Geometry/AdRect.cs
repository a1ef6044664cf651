/*
 * Tracks how much screen exposure a four-cornered advertisement rectangle gets and reports it to
 * an AdStatistics object. Each frame, UpdateAd moves the corners into world space unless the ad is
 * static, then rejects it by camera distance and by a frustum-bounds test. It then clips the world
 * polygon against the frustum planes and measures the result in viewport space. The per-frame
 * exposure it leaves in Integral and lastDeltaTime is then handed to the statistics by Apply, so
 * Apply must follow UpdateAd. Static ads compute their world corners once, when RefreshCamera
 * picks up the current camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;


namespace Geometry
{
/*!
	@brief context - based impression
*/
public class AdRect
{

	//! @name constants
	//@{
	const float AreaRange = 100f;
	/// <summary>
	/// With AreaRange this maps world area to a 0..1 lerp factor for Radius.
	/// </summary>
	const float MinArea = 10f;
	const float MinVisibleFraction = 0.8f;

	//! how long a continuous showing of the same advertisement keeps adding to the exposure
	/*!
	  once the rectangle has been shown for this many seconds without interruption,
	  further frames add nothing until it leaves the view and is shown again */
	public const float MinDisplayTime = 30f;
	const float MinRadius = 50f;
	const float MaxRadius = 300f;

	//! to avoid the float equation
	const float MinScreenSize = 0.001f;
	const float PlaneEpsilon = 0.001f;
	//@} constants

	public AdRect(Vector3 corner0,Vector3 corner1,Vector3 corner2,Vector3 corner3,bool isStatic)
	{
		// WorldCorners starts as a copy of the local corners and only holds world positions after
		// UpdateWorldCorners runs.
		System.Collections.Generic.List<Vector3> corners = (new System.Collections.Generic.List<Vector3>(4));
		corners.Add(corner0);
		corners.Add(corner1);
		corners.Add(corner2);
		corners.Add(corner3);
		List<Vector3> adRect = corners;
		if (adRect == null)
		{
			App.Globals.Global.LogErrorMessage("AdRect is null", null);
			return;
		}
		this.isStatic = isStatic;
		App.Globals.Global.AssertMessage(adRect.Count == 4,"AdRect has an invalid number of vertices ("+adRect.Count+")");
		Corners = adRect;
		WorldCorners = new List<Vector3>(Corners.Count);
		WorldCorners.AddRange(Corners);
		Instance = new AdStatistics();
		if (Instance == null)
			App.Globals.Global.LogErrorCategory(LogCat.DIGA,"Cannot create an instance of Ad", null);
		// Mathf.Lerp clamps its factor, so an area of 60 gives t = 0.5 and a radius of 175. Any
		// area of 10 or less gives 50, and any area of 110 or more gives 300.
		float area = (this.ComputeWorldArea(Corners)-MinArea); // Area
		float t = area/AreaRange;
		Radius = Mathf.Lerp(MinRadius, MaxRadius, t);
	}
	public float Integral
	{
		get
		{
			return integral;
		}
		private set
		{
			integral = value;
		}
	}
	public void Apply(int index)
	{
		// Passes on only the values left by the latest UpdateAd, which are zero if the ad was not
		// counted that frame.
		Instance.AddIntegral(this.Integral,index);
		Instance.AddTime(lastDeltaTime,index);
	}
	public void RefreshCamera(Transform target)
	{
		// Camera.current is read, so the camera that gets stored depends on when this is called.
		viewCamera = Camera.current;
		cameraTransform = viewCamera.transform;
		if (isStatic)
		{
			this.UpdateWorldCorners(target);
		}
	}

	public void UpdateAd(Transform target,Plane[] frustumPlanes,float deltaTime)
	{
		// Clearing these first means every early exit leaves zero exposure for Apply.
		this.Integral = 0f;
		lastDeltaTime = 0f;
		if (viewCamera == null)
		{
			this.RefreshCamera(target);
		}
		if (!(isStatic))
			this.UpdateWorldCorners(target);

		float size = 0f; // Ad size (viewport)
		float visibleFraction = 0f; // Visible fraction
		DistanceSqr = (Center - cameraTransform.position).sqrMagnitude;
		// The squared distance is compared with the squared radius, which avoids a square root.
		bool inRange = (DistanceSqr < Radius * Radius);
		if (inRange)
		{
			bool inFrustum = (GeometryUtility.TestPlanesAABB(frustumPlanes, bounds));
			if (inFrustum)
			{
				this.frustumPlanes = frustumPlanes;
				this.ComputeExposure(out size, out visibleFraction); // Calc Ad size and percent
				// Viewport coordinates span 0..1 on each axis, so an area above 1 covers more than
				// the whole screen.
				if (size > 1f)
				{
					App.Globals.Global.LogCategory(LogCat.DIGA,"adInstance ERROR, size = "+size);
				}
			}
		}


		// The ad counts as showing only when more than 80 percent of its world area is inside the
		// frustum and it covers a nonzero viewport area.
		if (size > MinScreenSize && visibleFraction > MinVisibleFraction)
		{
			if (!(IsShowing))
			{
				IsShowing = true;
				// The start is only taken on the change from not showing to showing, so one
				// impression is recorded per uninterrupted showing.
				showStartTime = App.Globals.Global.SecondaryMetric; 
				Instance.RecordImpression();
			}
			// Once MinDisplayTime has passed since showStartTime, measured in SecondaryMetric
			// units, the empty branch adds nothing, although IsShowing stays true.
			if (!(showStartTime+MinDisplayTime > App.Globals.Global.SecondaryMetric)) { }
			else
			{
				this.Integral = size * deltaTime; // Exposure for this frame
				lastDeltaTime = deltaTime;
				if ((deltaTime > 1f)||(deltaTime < 0f))
				{
					App.Globals.Global.LogCategory(LogCat.DIGA,"adInstance WARNING, deltaTime = "+deltaTime+" integral = "+size * deltaTime);
				}
				else if (size * deltaTime > 0.5f)
				{
					App.Globals.Global.LogCategory(LogCat.DIGA,"adInstance WARNING, deltaTime = "+deltaTime+" integral = "+size * deltaTime);
				}
			} 
		}
		else
		{
			IsShowing = false;
		}
	}

	private void ComputeExposure(out float size,out float visibleFraction)
	{
		visibleFraction = 0f;
		size = 0f;
		// When every corner passes every plane, clipping is skipped and the whole quad counts.
		if (this.IsFullyVisible())
		{
			size = this.ComputeViewportArea(WorldCorners);
			visibleFraction = 1f;
		}
		else
		{
			List<Vector3> polygon = new List<Vector3>(WorldCorners);
			float fullArea = (this.ComputeWorldArea(polygon));
			foreach (Plane plane in frustumPlanes)
			{
				polygon = this.ClipPolygon(polygon,plane);
				// Fewer than three points leaves no area, so both outputs stay zero.
				if (polygon.Count < 3)
				{
					return;
				}
			}
			float clippedArea = (this.ComputeWorldArea(polygon));
			// Both areas are in world units, so the fraction does not depend on perspective.
			visibleFraction = clippedArea/fullArea;
			size = this.ComputeViewportArea(polygon);
		}
	}
	/// <summary>
	/// Builds the area from point 0 as a fan: a quad 0,i,i+1,i+2 takes half the length of the cross
	/// product of its diagonals, and a leftover triangle takes half its edge cross product. For
	/// example, 4 points give one quad, 5 give a quad plus triangle 0,3,4, and fewer than 3 give 0.
	/// </summary>
	private float ComputeWorldArea(IList<Vector3> points)
	{
		float area = 0f;
		int remaining = (points.Count);
		int index = 1;
		while ((0) < (remaining))
		{
			if ((4) <= (remaining) )
			{
				Vector3 cross = Vector3.Cross(points[index+1]-points[0], points[index+2]-points[index]);
				Vector3 normal = cross;
				normal.Normalize();
				// The dot with the normalized cross product is its length, so each piece adds a
				// non-negative area, and a degenerate piece adds zero.
				area += Vector3.Dot(normal, cross) * 0.5f;
				index += 2;
				remaining -= 2;
			}
			else
			{
				if (remaining != 3)
				{
					break;
				}
				Vector3 cross = Vector3.Cross(points[index+1]-points[0], points[index+1]-points[index]);
				Vector3 normal = cross;
				normal.Normalize();
				area += Vector3.Dot(normal, cross) * 0.5f;
				break;
			}
		}
		return area;
	}
	private float ComputeViewportArea(IEnumerable<Vector3> points)
	{
		List<Vector3> viewportPoints = points.Select(new Func<Vector3, Vector3>(this.ToViewport)).ToList<Vector3>();
		float sum = 0f;
		for (int i = 1; i <= viewportPoints.Count; i++)
		{
			int previous = i - 1;
			int current = i % viewportPoints.Count;
			int next = (i + 1) % viewportPoints.Count;
			// This is the shoelace sum with the sign flipped, which gives minus twice the area
			// counter-clockwise in viewport x,y.
			sum += viewportPoints[current].x * (-viewportPoints[next].y + viewportPoints[previous].y);
		}
		// A clockwise outline on screen returns 0, so only one winding of the rectangle is
		// counted.
		if (sum > 0f)
		{
			return 0f;
		}
		return -sum * 0.5f;
	}
	private void ComputeBounds(IEnumerable<Vector3> points,ref Bounds result)
	{
		Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		foreach (Vector3 point in points)
		{
			min = Vector3.Min(min, point);
			max = Vector3.Max(max, point);
		}
		result.SetMinMax(min, max);
		// This sets Center as a side effect, matching the line after the call in
		// UpdateWorldCorners.
		Center = result.center;
	}

	/*!
		@brief determines relationship between vertex and plane
		@param point - vertex
		@param plane - plane
		@return PointSide
		@exception none

		extremely small distances are treated as lying on the plane
	*/

	private PointSide Classify(Vector3 point,Plane plane)
	{
		float distance = plane.GetDistanceToPoint(point);
		// Points within 0.001 of the plane count as on it, so near-touching vertices do not create
		// extra intersections.
		if (PlaneEpsilon < distance)
		{
			return PointSide.Front;
		}
		if (-PlaneEpsilon > distance)
		{
			return PointSide.Back;
		}
		return PointSide.OnPlane;
	}

	private Vector3 IntersectPlane(Vector3 start,Vector3 end,Plane plane)
	{
		Vector3 direction = end - start;
		direction.Normalize();
		float denominator = Vector3.Dot(plane.normal, direction);
		float distance = -plane.GetDistanceToPoint(start);
		// The direction is normalized, so t is a distance along the edge. The callers only call
		// this for endpoints on opposite sides, which keeps the denominator away from zero.
		float t = distance / denominator;
		return start + t * direction;
	}

	private bool IsFullyVisible()
	{
		bool inside = true;
		foreach (Plane plane in frustumPlanes)
		{
			foreach (Vector3 point in WorldCorners)
			{
				// The test ends at the first corner on the negative side of any plane.
				inside &= (plane.GetSide(point));
				if (!inside)
				{
					return false;
				}
			}
		}
		return true;
	}

	private List<Vector3> ClipPolygon(List<Vector3> polygon,Plane plane)
	{
		System.Collections.Generic.List<Vector3> result = (new System.Collections.Generic.List<Vector3>(32));
		// Starting from the last vertex closes the loop, so the edge from the last point back to
		// the first is also clipped.
		Vector3 previous = polygon[(polygon.Count-1)];
		PointSide previousSide = (this.Classify(previous,plane));
		foreach(Vector3 current in polygon)
		{
			PointSide currentSide = (this.Classify(current,plane));
			if (currentSide == PointSide.Front)
			{
				if (previousSide == PointSide.Back)
				{
					Vector3 intersection = (this.IntersectPlane(previous,current,plane));
					
					if (Application.isEditor)
					{
						App.Globals.Global.Assert(PointSide.OnPlane == this.Classify(intersection,plane));
						App.Globals.Global.Assert((result.Count < 32));
					}
					// Going from back to front adds the crossing point and then the current point.
					// Going from front to back, below, adds only the crossing point.
					result.Add(intersection);
				}
				result.Add(current);
			}
			else if (currentSide == PointSide.Back)
			{
				if (previousSide == PointSide.Front)
				{
					Vector3 intersection = (this.IntersectPlane(previous,current,plane));

					if (Application.isEditor)
					{
						App.Globals.Global.Assert(PointSide.OnPlane == this.Classify(intersection,plane));
						App.Globals.Global.Assert((result.Count < 32));
					}

					result.Add(intersection);
				}
			}
			else
			{
				if (Application.isEditor)
				{
					App.Globals.Global.Assert((result.Count < 32));
				}
				// An on-plane point is kept without an intersection, since it already lies on the
				// boundary.
				result.Add(current);
			}
			previous = current;
			previousSide = currentSide;
		}
		return result;
	}

	private void UpdateWorldCorners(Transform target)
	{
		int i = 0;
		int count = (Corners.Count);
		while ((i) < (count))
		{
			// Each local corner is mapped through the target's current local-to-world matrix, and
			// the bounds and Center are rebuilt for the frustum and distance tests.
			WorldCorners[i] = target.localToWorldMatrix.MultiplyPoint(Corners[i]);
			i++;
		}
		this.ComputeBounds(WorldCorners,ref bounds);
		Center = bounds.center;
	}
	private Vector3 ToViewport(Vector3 point)
	{
		return viewCamera.WorldToViewportPoint(point);
	}
private enum PointSide
{
Front,
Back,
OnPlane
}
public AdStatistics Instance;
/// <summary>
/// Set from the world bounds, and used by UpdateAd for the distance test.
/// </summary>
public Vector3 Center;
public float DistanceSqr;
public bool IsActive;
public List<Vector3> Corners;
public float Radius;
public bool IsShowing;
public List<Vector3> WorldCorners;
private Camera viewCamera;
private Transform cameraTransform;
private bool isStatic;
/// <summary>
/// Measured on the same SecondaryMetric scale that UpdateAd compares against MinDisplayTime.
/// </summary>
private float showStartTime;
private float lastDeltaTime;
private Plane[] frustumPlanes;
private Bounds bounds;
private float integral;
}
}
