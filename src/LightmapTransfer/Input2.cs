using UnityEngine;

namespace LightmapTransfer
{
	/// <summary>
	/// The pointer (mouse button or touch) as the screens ask for it.
	/// </summary>
	public static class Input2
	{
		/// <summary>
		/// True while the mouse button or a finger is down.
		/// </summary>
		public static bool B()
		{
			return Input.GetMouseButton(0) || Input.touchCount > 0;
		}

		/// <summary>
		/// True in the frame in which the mouse button or a finger went down.
		/// </summary>
		public static bool E()
		{
			if (Input.GetMouseButtonDown(0))
			{
				return true;
			}
			foreach (Touch touch in Input.touches)
			{
				if (touch.phase == TouchPhase.Began)
				{
					return true;
				}
			}
			return false;
		}
	}
}
