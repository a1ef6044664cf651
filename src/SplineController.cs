using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A spline through the child transforms of its object, in their order (the track line of the replay cameras).
/// </summary>
public class SplineController : MonoBehaviour
{
	public SplineInterpolator SplineInterp;

	/// <summary>
	/// Builds the spline from the children's positions.
	/// </summary>
	public void Start()
	{
		List<Vector3> points = new List<Vector3>();
		for (int i = 0; i < this.transform.childCount; i++)
		{
			points.Add(this.transform.GetChild(i).position);
		}
		this.SplineInterp = new SplineInterpolator(points);
	}
}
