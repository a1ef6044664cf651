using UnityEngine;

namespace LightmapTransfer
{
	/// <summary>
	/// The pointer (mouse button or touch) and keys as the screens ask for them, with the presses that a test script
	/// feeds in (a pointer held down for a while, a key pressed): they count from the frame after the call.
	/// </summary>
	public static class Input2
	{
		private static int simulatedPointerFrame = -1;

		private static float simulatedPointerUntil = -1f;

		private static int simulatedKeyFrame = -1;

		private static KeyCode simulatedKey = KeyCode.None;

		/// <summary>
		/// True while the mouse button or a finger is down.
		/// </summary>
		public static bool B()
		{
			return Input.GetMouseButton(0) || Input.touchCount > 0 || IsSimulatedPointerDown();
		}

		/// <summary>
		/// True in the frame in which the mouse button or a finger went down.
		/// </summary>
		public static bool E()
		{
			if (Input.GetMouseButtonDown(0) || Time.frameCount == simulatedPointerFrame + 1)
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

		/// <summary>
		/// Holds the pointer down for the given seconds, from the next frame on.
		/// </summary>
		public static void A(float duration)
		{
			simulatedPointerFrame = Time.frameCount;
			simulatedPointerUntil = Time.time + duration;
		}

		/// <summary>
		/// Presses the key: it is down in the next frame.
		/// </summary>
		public static void b(KeyCode key)
		{
			simulatedKey = key;
			simulatedKeyFrame = Time.frameCount;
		}

		/// <summary>
		/// True in the frame in which the key went down.
		/// </summary>
		public static bool GetKeyDown(KeyCode key)
		{
			return Input.GetKeyDown(key) || (key == simulatedKey && Time.frameCount == simulatedKeyFrame + 1);
		}

		private static bool IsSimulatedPointerDown()
		{
			return simulatedPointerFrame >= 0 && Time.frameCount > simulatedPointerFrame && Time.time <= simulatedPointerUntil;
		}
	}
}
