using UnityEngine;
using Geometry;

namespace AmbientAudio
{
	/// <summary>
	/// Lets a transform's look direction sway slowly over time.
	/// </summary>
	public class SwayLookOrienter
	{
		private Transform target;
		private Quaternion baseRotation;
		private Quaternion swayedRotation;

		public SwayLookOrienter(Transform target)
		{
			this.target = target;
		}

		public void UpdateLookRotation(float time)
		{
			// current axes of the transform, without the sway set last time
			if (target.rotation != swayedRotation)
			{
				baseRotation = target.rotation;
			}
			DMatrix3 matrix = DMatrix3.FromQuaternion(baseRotation);
			Vector3Data forward = matrix.GetColumn(2);
			Vector3Data up = matrix.GetColumn(1);
			Vector3Data right = matrix.GetColumn(0);

			// sway the forward direction
			Vector3Data dir = forward + up * Mathf.Sin(time) * 0.2f + right * Mathf.Sin(time * 0.3f + 0.5f) * -0.2f;
			dir.NormalizeInPlace();

			Quaternion rotation = Quaternion.identity;
			rotation.SetLookRotation(dir.ToVector3(), Vector3.up);
			target.rotation = rotation;
			swayedRotation = rotation;
		}
	}
}
