/*
 * Collects track objects named "EndPosition" under consecutive indices starting at 0, stopping at
 * the first missing index. It then hands out their transforms by position in that list.
 */
namespace AmbientAudio {
	public class EndPositionFinder {
		private System.Collections.Generic.List<UnityEngine.Transform> EndPositions = new System.Collections.Generic.List<UnityEngine.Transform>();
		
		public EndPositionFinder() {
		}
		
		public UnityEngine.Transform GetEndPosition(int index) {
			if (index >= EndPositions.Count) {
				return null;
			}
			
			return EndPositions[index];
		}
		
		/// <summary>
		/// A repeat call resumes at the current count, so transforms already collected are kept and
		/// not looked up again.
		/// </summary>
		public void CollectEndPositions() {
			while (true) {
				UnityEngine.Transform transform = FindEndPosition(EndPositions.Count);
				if (transform == null) {
					break;
				}

				EndPositions.Add(transform);
			}
		}
		
		private UnityEngine.Transform FindEndPosition(int index) {
			UnityEngine.GameObject gameObject = SkierPhysicsManager.FindTrackObject("EndPosition", index);
			if (gameObject == null) {
				return null;
			}
			return gameObject.transform;
		}
	}
}
