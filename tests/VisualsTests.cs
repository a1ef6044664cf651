using UnityEngine;
using Xunit;

public class VisualsTests
{
	private static ReplaySegment AddSegment (Transform root, Vector3 center, Vector3 size, Vector3 cameraPoint)
	{
		GameObject segmentObject = new GameObject ("segment");
		segmentObject.transform.parent = root;
		segmentObject.transform.position = center;
		segmentObject.transform.localScale = size;
		ReplaySegment segment = segmentObject.AddComponent<ReplaySegment> ();
		GameObject point = new GameObject ("camera point");
		point.transform.position = cameraPoint;
		segment.CameraPoint = point.transform;
		return segment;
	}

	[Fact]
	public void ReplayCameraTakesTheNextSegmentsCameraAtTheBoundary ()
	{
		GameObject line = new GameObject ("track spline");
		foreach (float z in new[] { 0f, 50f, 100f }) {
			GameObject point = new GameObject ("p");
			point.transform.position = new Vector3 (0f, 0f, z);
			point.transform.parent = line.transform;
		}
		SplineController spline = line.AddComponent<SplineController> ();

		GameObject segments = new GameObject ("segments");
		AddSegment (segments.transform, new Vector3 (0f, 0f, 25f), new Vector3 (20f, 20f, 50f), new Vector3 (10f, 5f, 25f));
		AddSegment (segments.transform, new Vector3 (0f, 0f, 75f), new Vector3 (20f, 20f, 50f), new Vector3 (-10f, 5f, 75f));

		GameObject skier = new GameObject ("skier");
		GameObject cameraObject = new GameObject ("replay camera");
		cameraObject.AddComponent<Camera> ();
		ReplayCameraControl replay = cameraObject.AddComponent<ReplayCameraControl> ();
		replay.TrackSpline = spline;
		replay.ReplaySegmentRoot = segments;
		replay.Target = skier.transform;
		replay.Start ();

		skier.transform.position = new Vector3 (0f, 0f, 48f);
		replay.LateUpdate ();
		Assert.Equal (new Vector3 (10f, 5f, 25f), cameraObject.transform.position);
		Vector3 look = cameraObject.transform.rotation * Vector3.forward;
		Assert.True (Vector3.Dot (look, (skier.transform.position - cameraObject.transform.position).normalized) > 0.999f);

		skier.transform.position = new Vector3 (0f, 0f, 52f);
		replay.LateUpdate ();
		Assert.Equal (new Vector3 (-10f, 5f, 75f), cameraObject.transform.position);
		look = cameraObject.transform.rotation * Vector3.forward;
		Assert.True (Vector3.Dot (look, (skier.transform.position - cameraObject.transform.position).normalized) > 0.999f);
	}
}
