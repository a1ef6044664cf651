/*
 * A rectangular screen region that holds on to a single touch. FingerId is -1 when free. A touch
 * that begins inside Bounds claims the region, and later updates from that finger are followed
 * even outside Bounds. The last position is kept in both pixel and normalized form.
 */
using UnityEngine;

namespace App.Controls
{
	public class TouchArea
	{
		public int FingerId;
		public string Name;
		public Vector2 NormalizedPosition;
		public Rect Bounds;
		public Vector2 ScreenPosition;
		
		public TouchArea(string a_name, Rect a_bounds)
		{
			Name				= a_name;
			FingerId			= -1;
			NormalizedPosition	= Vector2.zero;
			Bounds				= a_bounds;
		}
		
		public bool IsPressed()
		{
			return FingerId > -1;
		}
		
		public bool Release(int a_fingerId)
		{
			if( a_fingerId == FingerId )
			{
				FingerId = -1;
				return true;
			}
			return false;
		}
		
		public bool OnMouseDown(Vector2 mousePos)
		{
			if( Bounds.Contains(mousePos) )
			{
				// The mouse path always uses finger id 0.
				FingerId				= 0;
				ScreenPosition			= mousePos;
				NormalizedPosition		= ScreenPosition;
				NormalizedPosition.x	/= Screen.width;
				NormalizedPosition.y	/= Screen.height;
				return true;
			}
			return false;
		}
		
		public bool OnMouseUp()
		{
			if( FingerId > -1 )
			{
				FingerId = -1;
				return true;
			}
			return false;
		}
		
		public bool HandleTouch(Touch a_touch)
		{
			// A hit is a touch beginning inside the bounds or any touch from the held finger. A
			// new touch beginning inside takes over FingerId.
			bool isHit = a_touch.phase == TouchPhase.Began && Bounds.Contains(a_touch.position) || a_touch.fingerId == FingerId;
			if( isHit )
			{
				FingerId				= a_touch.fingerId;
				ScreenPosition			= a_touch.position;
				NormalizedPosition		= ScreenPosition;
				NormalizedPosition.x	/= Screen.width;
				NormalizedPosition.y	/= Screen.height;
				return true;
			}
			return false;
		}
	}
}
