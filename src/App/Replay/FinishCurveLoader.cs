/*
 * Loads finish curves from the track. Numbered track objects are read in order from index zero,
 * and each becomes a list of path segments built from its spline controllers. The track object is
 * then destroyed, and the lists are kept by index for GetCurves.
 */
using System.Collections.Generic;
using System.Linq;
namespace App.Replay
{
	public class FinishCurveLoader
	{
		private System.Collections.Generic.List<System.Collections.Generic.List<LightmapTransfer.PathSegment>> curves = new System.Collections.Generic.List<System.Collections.Generic.List<LightmapTransfer.PathSegment>>();
		
		public FinishCurveLoader()
		{
		}
		
		public System.Collections.Generic.List<LightmapTransfer.PathSegment> GetCurves(int index)
		{
			// Only indexes past the end give null; a negative index reaches the list indexer,
			// which throws.
			if (index >= curves.Count)
			{
				return null;
			}
			return curves[index];
		}
		
		public void LoadAll()
		{
			// Each pass asks for the next index, curves.Count, so loading stops at the first index
			// with no track object, and indexes after a gap are never read.
			while (true)
			{
				System.Collections.Generic.List<LightmapTransfer.PathSegment> list = this.LoadCurves(curves.Count);
				if (list == null)
				{
					break;
				}
				App.Globals.Global.LogCategoryMessage(LogCat.PHYSICS, string.Format("finish curves {0}: {1} curves", curves.Count, list.Count), null);
				curves.Add(list);
			}
		}
		
		private System.Collections.Generic.List<LightmapTransfer.PathSegment> LoadCurves(int index)
		{
			UnityEngine.GameObject gameObject = AmbientAudio.SkierPhysicsManager.FindTrackObject("finishCurves", index);
			if (gameObject == null)
			{
				return null;
			}
			System.Collections.Generic.List<LightmapTransfer.PathSegment> list = new System.Collections.Generic.List<LightmapTransfer.PathSegment>();
			System.Collections.Generic.List<DSplineController> list2 = gameObject.GetComponentsInChildren<DSplineController>().ToList<DSplineController>();
			using (System.Collections.Generic.List<DSplineController>.Enumerator enumerator = list2.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DSplineController current = enumerator.Current;
					// Start is called on each spline controller before a PathSegment is built from
					// it.
					current.Start();
					LightmapTransfer.PathSegment item = new LightmapTransfer.PathSegment(current, 0.1f, false, true);
					list.Add(item);
				}
			}
			// The track object is destroyed once its segments are built; only the segments are
			// kept.
			UnityEngine.Object.Destroy(gameObject);
			return list;
		}
	}
}
