/*
 * Base for control schemes. Each Update routes input either to keyboard handling or to per-touch
 * handling. Touch is used when the TouchInput runtime flag is on or the platform is iPhone or
 * Android. Active touches go to HandleTouch, and ended or canceled ones go to ReleaseFinger, both
 * of which subclasses override.
 */
using UnityEngine;
using App.Globals;
using LightmapTransfer;

namespace App.Controls
{
	public class InputControl : System.ICloneable
	{
		public string Name;
		protected float buttonHeight;
		
		public InputControl(string a_name)
		{
			// Fixed at construction, so later screen-size changes are not reflected; subclasses
			// size their touch areas from it.
			buttonHeight	= Screen.height * 0.8f;
			Name			= a_name;
		}
		
		public object Clone()
		{
			// MemberwiseClone is shallow, so reference fields such as touch areas are shared with
			// the copy.
			return MemberwiseClone();
		}
		
		protected virtual void ReleaseFinger(int a_fingerId)
		{
		}
		
		public virtual void Update()
		{
			if( Global.IsRuntimeFlagEnabled(AdConfig.TouchInput) || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android )
			{
				UpdateTouches();
			}
			else
			{
				UpdateKeyboard();
			}
		}
		
		protected virtual void UpdateKeyboard()
		{
		}
		
		protected virtual void UpdateTouches()
		{
			for( int i = 0; i < ActionQueue.GetTouches().Length; ++i )
			{
				Touch touch		= ActionQueue.GetTouches()[i];
				int fingerId	= touch.fingerId;
				if( touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled )
				{
					HandleTouch(touch);
				}
				else
				{
					ReleaseFinger(fingerId);
				}
			}
		}
		
		protected virtual void HandleTouch(Touch a_touch)
		{
		}
	}
}
