/*
 * Steers with two side buttons on a single-axis pedal. The screen is split into a left steer area,
 * a central brake area and a right steer area. keyboardSteer is set to -1 or 1 while a side button
 * is touched.
 */
using UnityEngine;

namespace App.Controls
{	
	public class SideButtonsControl : PedalControl
	{
		private TouchArea m_touchesExtraLeft	= null;
		private TouchArea m_touchesExtraRight	= null;
		
		/// <summary>
		/// Passing true makes the control single-axis, so the pedal stays at 1 unless the brake is
		/// pressed.
		/// </summary>
		public SideButtonsControl(string a_prefix) : base(a_prefix,true)
		{
			m_touchesExtraLeft		= new TouchArea("Left"					,	new UnityEngine.Rect(0,0											,	Screen.width * 0.25f	, buttonHeight )	);
			brakeArea.Bounds		= new UnityEngine.Rect(Screen.width * 0.25f	,	0													,	Screen.width * 0.5f	, buttonHeight )	;
			m_touchesExtraRight		= new TouchArea("Right"					,	new UnityEngine.Rect(Screen.width * 0.75f	,	0												,	Screen.width		, buttonHeight )	);
		}
		
		public TouchArea GetLeftButtonArea()
		{
			return m_touchesExtraLeft;
		}
		
		public TouchArea GetRightButtonArea()
		{
			return m_touchesExtraRight;
		}
		
		protected override void ReleaseFinger( int a_fingerId )
		{
			base.ReleaseFinger( a_fingerId );
			m_touchesExtraRight.Release( a_fingerId );
			m_touchesExtraLeft.Release( a_fingerId );
		}
		
		protected override void HandleTouch(Touch a_touch)
		{
			base.HandleTouch( a_touch );
			
			// If a touch hits the left area, the right area's HandleTouch is not called for that
			// touch, and left steering wins.
			if( m_touchesExtraLeft.HandleTouch(a_touch) )
			{
				keyboardSteer = -1f;
			}
			else if( m_touchesExtraRight.HandleTouch(a_touch) )
			{
				keyboardSteer = 1f;
			}
		}	
	}
}
