using System;
using UnityEngine;

namespace LightmapTransfer
{
	/// <summary>
	/// Pointer, touches, screen size and clock as the GUI reads them, and the click action that waits for the
	/// pointer to be released.
	/// </summary>
	public static class ActionQueue
	{
		/// <summary>
		/// The action of the control that was clicked; it runs once the pointer is released.
		/// </summary>
		public static Action PendingAction;

		/// <summary>
		/// Runs the pending click action once no button or finger is down any more.
		/// </summary>
		public static void RunPendingAction()
		{
			if (PendingAction == null || Input.GetMouseButton(0) || Input.touchCount > 0)
			{
				return;
			}
			Action action = PendingAction;
			PendingAction = null;
			action();
		}

		public static Touch[] GetTouches()
		{
			return Input.touches;
		}

		public static Vector3 GetMousePosition()
		{
			return Input.mousePosition;
		}

		/// <summary>
		/// The position of the first touch, or else of the mouse, in GUI coordinates (origin top left).
		/// </summary>
		public static Vector2 GetPointerPosition()
		{
			Vector2 position = (Input.touchCount > 0) ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
			return new Vector2(position.x, Screen.height - position.y);
		}

		public static int GetScreenWidth()
		{
			return Screen.width;
		}

		/// <summary>
		/// The factor by which the GUI is drawn larger than on a screen of 160 dpi.
		/// </summary>
		public static float GetGuiScale()
		{
			return Mathf.Max(1f, Screen.dpi / 160f);
		}

		/// <summary>
		/// Game time in seconds of the current frame.
		/// </summary>
		public static float GetTime()
		{
			return Time.time;
		}

		/// <summary>
		/// Seconds since the application started, independent of the time scale.
		/// </summary>
		public static float GetRealtimeSinceStartup()
		{
			return Time.realtimeSinceStartup;
		}
	}
}
