/*
 * Turns one lane's flag meshes into ordered gate segments along the lane's spline, and then into
 * pairs of box collision bodies. BuildFlags reads the scene, sorts the flag centers by their
 * distance along Spline, and pairs neighbours into TrackSegment gates in LaneFlags; FlagSet may
 * fill LaneFlags from an asset instead. CreateBodies turns each segment into two boxes set on the
 * ground by a downward sweep, and ReleaseBodies later hands them to the world. Spline must be set
 * before BuildFlags, and LaneFlags must be filled before CreateBodies.
 */
using AmbientAudio;
using LightmapTransfer;
using App.Globals;
using AppControl;
using Geometry;
using Circuits;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace App.Replay
{
	public class FlagLane
	{
		public List<PhysicsObject> Bodies = new List<PhysicsObject>();

		public List<TrackSegment> LaneFlags;

		public int LaneIndex;

		public PathSegment Spline;

		private PhysicsWorld world;

		protected SurfaceData Friction = new SurfaceData(1, 0.85f);

		public FlagLane(PhysicsWorld world, int laneIndex)
		{
			this.world = world;
			this.LaneIndex = laneIndex;
		}

		/// <summary>
		/// Adds every body in Bodies to the world; the list is kept, so another call adds the same
		/// objects once more.
		/// </summary>
		public void ReleaseBodies()
		{
			foreach (PhysicsObject current in this.Bodies)
			{
				this.world.AddObject(current);
			}
		}

		public bool BuildFlags()
		{
			// Looks for the lane's flag root under "Flags" first and "flag_prefabs" second; if
			// both are missing, LaneFlags is left as it was and false is returned.
			GameObject gameObject = SkierPhysicsManager.FindTrackObject("Flags", this.LaneIndex);
			if (gameObject == null)
			{
				gameObject = SkierPhysicsManager.FindTrackObject("flag_prefabs", this.LaneIndex);
				if (gameObject == null)
				{
					Global.LogErrorMessage("Flags" + this.LaneIndex + " not found.", null);
					return false;
				}
			}
			this.LaneFlags = new List<TrackSegment>();
			List<GameObject> flagObjects = new List<GameObject>();
			List<LevelOfDetail> lods = gameObject.GetComponentsInChildren<LevelOfDetail>().ToList<LevelOfDetail>();
			// With LevelOfDetail components, one object is taken per component from the first
			// entry of its LodRoot, preferring a SkinnedMeshRenderer, and components with an empty
			// LodRoot add nothing. Without them, every child carrying a MeshFilter becomes a flag.
			if (lods.Count > 0)
			{
				foreach (LevelOfDetail current in lods)
				{
					if (current.LodRoot.Count > 0)
					{
						SkinnedMeshRenderer component = current.LodRoot[0].gameObject.GetComponent<SkinnedMeshRenderer>();
						if (component != null)
						{
							flagObjects.Add(component.gameObject);
						}
						else
						{
							MeshFilter component2 = current.LodRoot[0].gameObject.GetComponent<MeshFilter>();
							flagObjects.Add(component2.gameObject);
						}
					}
				}
			}
			else
			{
				List<Component> meshFilters = new List<Component>(gameObject.GetComponentsInChildren(typeof(MeshFilter)));
				flagObjects = meshFilters.ConvertAll<GameObject>(meshFilter => meshFilter.gameObject);
			}
			flagObjects.Sort((first, second) => first.name.CompareTo(second.name));
			List<float> splinePositions = new List<float>();
			Dictionary<float, Vector3Data> centers = new Dictionary<float, Vector3Data>();
			Global.LogCategoryMessage(LogCat.PHYSICS, "Flag count: " + flagObjects.Count, null);
			foreach (GameObject current2 in flagObjects)
			{
				Vector3Data position = new Vector3Data(current2.transform.position);
				MeshFilter component3 = current2.transform.GetComponent<MeshFilter>();
				Vector3Data center;
				if (component3 != null)
				{
					center = new Vector3Data(component3.sharedMesh.bounds.center);
				}
				else
				{
					SkinnedMeshRenderer component4 = current2.transform.GetComponent<SkinnedMeshRenderer>();
					center = new Vector3Data(component4.sharedMesh.bounds.center);
				}
				center += position;
				Vector3Data samplePoint = center;
				Global.LogCategoryMessage(LogCat.PHYSICS, current2.name + " get spline pos at " + samplePoint, null);
				float splinePosition = this.Spline.FindNearestPosition(samplePoint, false);
				splinePositions.Add(splinePosition);
				centers[splinePosition] = center;
			}
			// After sorting, flags are paired in order: entries 0 and 1 form segment 0, entries 2
			// and 3 form segment 1, and so on.
			splinePositions.Sort();
			int segmentIndex = 0;
			for (int i = 0; i < splinePositions.Count; i += 2)
			{
				float firstPosition = splinePositions[i];
				float secondPosition = splinePositions[i + 1];
				Vector3Data firstCenter = centers[firstPosition];
				Vector3Data secondCenter = centers[secondPosition];
				float middle = (firstPosition + secondPosition) / 2f;
				// Converts the distance into the normalized parameter that GetPoint and GetTangent
				// take: flags at 40 and 44 on a spline 400 long give a middle of 42 and a
				// parameter of 0.105.
				middle /= this.Spline.GetLength();
				Vector3Data splinePoint = this.Spline.GetPoint(middle);
				Vector3Data tangent;
				this.Spline.GetTangent(out tangent, middle);
				// The normal is the tangent turned a quarter in the XZ plane, so the line runs
				// along the spline through the gate's midpoint. The sign of the first flag's
				// distance from it says which side that flag lies on, and the flags are swapped as
				// needed so every segment lists its two sides in the same order.
				FloatVector2 normal = new FloatVector2(tangent.Z, -tangent.X);
				Plane2 plane = new Plane2(normal, new FloatVector2(splinePoint.X, splinePoint.Z));
				float distance = plane.GetSignedDistance(new FloatVector2(firstCenter.X, firstCenter.Z));
				TrackSegment segment = (distance >= 0f) ? new TrackSegment(segmentIndex, secondCenter, firstCenter) : new TrackSegment(segmentIndex, firstCenter, secondCenter);
				// Length is set to the gate's midpoint distance along the spline, not to the gap
				// between the two flags.
				segment.Length = (firstPosition + secondPosition) / 2f;
				this.LaneFlags.Add(segment);
				segmentIndex++;
			}
			return true;
		}

		public void CreateBodies()
		{
			CollisionShape shape = this.world.shapeFactory.CreateBox(new Vector3Data(0.42f, 0.54f, 0.84f));
			bool flag = this.LaneFlags == null;
			if (flag)
			{
				return;
			}
			foreach (TrackSegment current in this.LaneFlags)
			{
				Vector3Data start = current.GetStartPoint();
				Vector3Data end = current.GetEndPoint();
				Vector3Data direction = end - start;
				Vector3Data up = Vector3Data.Up;
				direction -= (direction.Dot(up) * up);
				direction.NormalizeInPlace();
				Vector3Data side = direction.Cross(up);
				Matrix3x3 rotation = new Matrix3x3(direction, up, side, true);
				float offset = 0.22f;
				start -= direction * offset;
				end += direction * offset;
				// Each box is placed 0.2 above ground sampled 0.42 to the side of its moved
				// position and 0.22 back toward the gate.
				start[1] = this.GetGroundHeight(start + 0.42f * side + offset * direction) + 0.2f;
				end[1] = this.GetGroundHeight(end + 0.42f * side - offset * direction) + 0.2f;
				PhysicsObject startBody = this.world.CreateObject(shape, true, false);
				startBody.motion.Set(start, rotation.ToQuaternion());
				startBody.AssignSurface(this.Friction);
				startBody.collisionMask = 15L;
				startBody.ApplyState();
				this.Bodies.Add(startBody);
				PhysicsObject endBody = this.world.CreateObject(shape, true, false);
				endBody.motion.Set(end, rotation.ToQuaternion());
				endBody.AssignSurface(this.Friction);
				endBody.collisionMask = 15L;
				endBody.ApplyState();
				this.Bodies.Add(endBody);
			}
		}

		/// <summary>
		/// Sweeps straight down from height 5000 to -5000 at the point's X and Z and returns the
		/// height of the hit, or 0 after logging when nothing is hit.
		/// </summary>
		private float GetGroundHeight(Vector3Data point)
		{
			SweepHit hit;
			Vector3Data from = point;
			from.Y = 5000f;
			Vector3Data to = from;
			to.Y = -to.Y;
			bool flag = this.world.Sweep(out hit, from, to);
			float result;
			if (flag)
			{
				result = hit.point.Y;
			}
			else
			{
				Global.LogErrorMessage("no hit.", null);
				result = 0f;
			}
			return result;
		}
	}
}
