/*
 * Holds one track's flag lanes, one per spline, and fills their gate segments from a protobuf
 * asset or, in the editor, by building them from the scene and writing that asset. LoadOrBuild
 * chooses the route and, if bodies were requested at construction, then creates each lane's
 * collision bodies. UpdateLanes hands those bodies to the physics world. The asset stores one
 * segment list per lane, in lane order.
 */
using App.Globals;
using AssetStreaming;
using LightmapTransfer;
using AppControl;
using Geometry;
using Circuits;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace App.Replay
{
	public class FlagSet
	{
		/// <summary>
		/// One protobuf entry per lane; the position in the stored list is the only thing that
		/// matches an entry to its lane.
		/// </summary>
		[ProtoContract]
		public class SerializedLanes
		{
			[ProtoMember(1)]
			public List<TrackSegment> Flags;
		}

		private const string FlagFileName = "PhysicFlags.bytes";

		public List<FlagLane> Lanes = new List<FlagLane>();

		private string trackName;

		private bool createBodies;

		/// <summary>
		/// Each spline becomes a lane whose index is its position in the list.
		/// </summary>
		public FlagSet(PhysicsWorld world, string trackName, List<PathSegment> splines, bool createBodies)
		{
			for (int i = 0; i < splines.Count<PathSegment>(); i++)
			{
				List<FlagLane> lanes = this.Lanes;
				FlagLane lane = new FlagLane(world, i);
				lane.Spline = splines[i];
				lanes.Add(lane);
			}
			this.trackName = trackName;
			this.createBodies = createBodies;
		}

		public void UpdateLanes()
		{
			foreach (FlagLane current in this.Lanes)
			{
				current.ReleaseBodies();
			}
		}

		/// <summary>
		/// Outside the editor, a failed load returns false and creates no bodies. In the editor,
		/// every lane is built even after one fails and the asset is rewritten either way; bodies
		/// are made only when the overall result is true.
		/// </summary>
		public bool LoadOrBuild()
		{
			bool flag = this.LoadFromAsset();
			if (!flag)
			{
				if (!Application.isEditor)
				{
					Global.LogErrorMessage("flag deserialization failed!", null);
					return false;
				}
				flag = true;
				foreach (FlagLane current in this.Lanes)
				{
					if (!current.BuildFlags())
					{
						flag = false;
					}
				}
				if (Application.isEditor)
				{
					this.SerializeFlags();
				}
			}
			if (flag && this.createBodies)
			{
				foreach (FlagLane current2 in this.Lanes)
				{
					current2.CreateBodies();
				}
			}
			return flag;
		}

		private bool LoadFromAsset()
		{
			double startTime = Global.ElapsedTime;
			bool result = false;
			string text = "Physic/" + this.trackName + "/PhysicFlags.bytes";
			TextAsset textAsset = AssetBundleManager.LoadTrackedAsset(null, text) as TextAsset;
			double assetTime = Global.ElapsedTime;
			if (textAsset != null)
			{
				List<FlagSet.SerializedLanes> list = null;
				using (MemoryStream memoryStream = new MemoryStream(textAsset.bytes))
				{
					try
					{
						list = Serializer.Deserialize<List<FlagSet.SerializedLanes>>(memoryStream);
					}
					catch (Exception ex)
					{
						Global.LogErrorMessage(ex.Message, null);
					}
					memoryStream.Close();
				}
				// The stored list is accepted only when its count equals the lane count, and entry
				// i then replaces lane i's segments. A count mismatch, a deserialize error or a
				// missing asset leaves the lanes untouched and returns false.
				if (list != null && list.Count == this.Lanes.Count)
				{
					for (int i = 0; i < list.Count; i++)
					{
						this.Lanes[i].LaneFlags = list[i].Flags;
					}
					double deserializeTime = Global.ElapsedTime;
					result = true;
					Global.LogCategory(LogCat.PHYSICS, "flag loading done: lanes=" + this.Lanes.Count);
					foreach (FlagLane current in this.Lanes)
					{
						Global.LogCategoryMessage(LogCat.PHYSICS, string.Concat(new object[]
						{
							"lane ",
							current.LaneIndex,
							", count ",
							(current.LaneFlags != null) ? current.LaneFlags.Count : 0
						}), null);
					}
					Global.LogCategoryMessage(LogCat.PHYSICS, "Load Times: ", null);
					Global.LogCategoryMessage(LogCat.PHYSICS, "GetAsset = " + (assetTime - startTime), null);
					Global.LogCategoryMessage(LogCat.PHYSICS, "Deserialize = " + (deserializeTime - assetTime), null);
				}
				else
				{
					Global.LogCategory(LogCat.PHYSICS, "flag loading failed, path " + text);
				}
				Resources.UnloadAsset(textAsset);
			}
			else
			{
				Global.LogCategory(LogCat.PHYSICS, "flag asset not found.");
			}
			return result;
		}

		private void SerializeFlags()
		{
			Global.LogCategory(LogCat.PHYSICS, "serializing flags ...");
			// FileMode.Create truncates any existing file, so with no lanes an empty file remains;
			// a serialize error is logged and also leaves the file in place.
			using (FileStream fileStream = new FileStream("Assets/Physic/" + this.trackName + "/PhysicFlags.bytes", FileMode.Create, FileAccess.ReadWrite, FileShare.None))
			{
				if (this.Lanes.Count > 0)
				{
					List<FlagSet.SerializedLanes> list = this.Lanes.Select(lane => new FlagSet.SerializedLanes
					{
						Flags = lane.LaneFlags
					}).ToList<FlagSet.SerializedLanes>();
					try
					{
						Serializer.Serialize<List<FlagSet.SerializedLanes>>(fileStream, list);
						Global.LogCategory(LogCat.PHYSICS, "serialized flag lanes=" + list.Count);
					}
					catch (Exception ex)
					{
						Global.LogErrorMessage(ex.Message, null);
					}
				}
				fileStream.Close();
			}
		}
	}
}
