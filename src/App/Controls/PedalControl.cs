/*
 * Adds throttle, brake and steering outputs to InputControl. Update zeroes the outputs each frame,
 * then the base routes input to keyboard or touch handling to fill them. Both touch areas start
 * with zero-size bounds, which subclass constructors replace.
 */
using UnityEngine;

namespace App.Controls
{
	public class PedalControl : InputControl
	{
		protected bool isSingleAxis;
		protected TouchArea brakeArea;
		protected TouchArea throttleArea;
		protected float Steering;
		protected float keyboardSteer;
		protected float pedalValue;
		
		/// <summary>
		/// a_singleAxis means there is no throttle input: the pedal rests at full throttle and only
		/// braking changes it.
		/// </summary>
		public PedalControl(string a_name, bool a_singleAxis) : base(a_name)
		{
			isSingleAxis	= a_singleAxis;
			brakeArea		= new TouchArea("Brake", new Rect(0f, 0f, 0f, 0f));
			throttleArea	= new TouchArea("Throttle", new Rect(0f, 0f, 0f, 0f));
		}
		
		public bool IsSingleAxis()
		{
			return isSingleAxis;
		}
		
		public TouchArea GetBrakeArea()
		{
			return brakeArea;
		}
		
		public TouchArea GetThrottleArea()
		{
			return throttleArea;
		}
		
		public float GetSteering()
		{
			return Steering;
		}
		
		public float GetKeyboardSteer()
		{
			return keyboardSteer;
		}
		
		public float GetPedal()
		{
			return pedalValue;
		}
		
		protected override void ReleaseFinger(int a_fingerId)
		{
			base.ReleaseFinger(a_fingerId);
			brakeArea.Release(a_fingerId);
			throttleArea.Release(a_fingerId);
		}
		
		/// <summary>
		/// Outputs are reset every frame before input is read, so a value lasts only for the frame
		/// it was produced in.
		/// </summary>
		public override void Update()
		{
			pedalValue		= 0f;
			Steering		= 0f;
			keyboardSteer	= 0f;
			if( isSingleAxis )
			{
				pedalValue	= 1f;
			}
			base.Update();
		}
		
		protected override void UpdateKeyboard()
		{
			keyboardSteer = 0f;
			if( Input.GetKey(KeyCode.LeftArrow) )
			{
				keyboardSteer = -1f;
			}
			else if( Input.GetKey(KeyCode.RightArrow) )
			{
				keyboardSteer = 1f;
			}
			// Up gives 1 and down gives -1; if both are held, up wins. Left likewise wins over
			// right above.
			pedalValue = Input.GetKey(KeyCode.UpArrow) ? 1f : (Input.GetKey(KeyCode.DownArrow) ? -1f : 0f);
		}
		
		protected override void UpdateTouches()
		{
			base.UpdateTouches();
			// Brake is checked first, so it overrides throttle when both are held.
			if( brakeArea.IsPressed() )
			{
				pedalValue = -1f;
			}
			else if( throttleArea.IsPressed() )
			{
				pedalValue = 1f;
			}
		}
		
		protected override void HandleTouch(Touch a_touch)
		{
			base.HandleTouch(a_touch);
			brakeArea.HandleTouch(a_touch);
			throttleArea.HandleTouch(a_touch);
		}
		
		public virtual void LoadSettings()
		{
		}
		
		public virtual bool SaveSettings()
		{
			return false;
		}
		
		public virtual void SetThumbBounds(TouchControls a_controls)
		{
		}
	}
}
