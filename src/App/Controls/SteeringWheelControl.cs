/*
 * Steers with a virtual thumb pad on the left half of the screen, with pedal areas on the right
 * half. On Began, a touch in the thumb area stores its normalized origin. Later moves turn the
 * horizontal offset into a steering value in [-1,1], scaled by a reach measured in physical size.
 */
using UnityEngine;
using App.Globals;
using Configuration;

namespace App.Controls
{
	public class SteeringWheelControl : PedalControl
	{
		public float ThumbWidth;
		
		private TouchArea m_touches		= null;
		private const float k_widthSteerFactor	= 0.86f;
		
		/// <summary>
		/// Full steering reach in pixels; keeps 200 only when the screen DPI is 0 and the device
		/// model is not in the hardware table.
		/// </summary>
		private float k_maxThreshold		= 200f;
		
		public Vector2 TouchOrigin		= Vector2.zero;
		
		/// <summary>
		/// The reach from k_maxThreshold expressed as a fraction of screen width.
		/// </summary>
		private float m_maxPixels;
		
		public SteeringWheelControl(string a_prefix, bool a_brakeTop) : base(a_prefix,a_brakeTop)
		{
			m_touches				= new TouchArea("Thumb"	, new UnityEngine.Rect(0,0,Screen.width * 0.5f	,	buttonHeight	)	);

			float a_dpi = Screen.dpi;
			if( 0 == a_dpi )
			{
				XmlAppSectionDeviceHardware a_info	= AppConfig.GetSection<XmlAppSectionDeviceHardware>();
				XmlHardwareDevice a_device = a_info.GetDevice( DeviceIdentity.GetDeviceModel() );
				
				if( null != a_device )
				{
					float a_diagonal							= a_device.Diagonal;
					Vector2 c									= new Vector2(Screen.width,Screen.height);
					float a_hypotenuse							= c.magnitude;
					// Estimates DPI from the pixel diagonal divided by the device's listed
					// diagonal size.
					a_dpi	= a_hypotenuse / a_diagonal;
					k_maxThreshold = k_widthSteerFactor * a_dpi;
				}
			}
			else
			{
				k_maxThreshold = k_widthSteerFactor * a_dpi;
			}
			
			// Example: DPI 300 gives a 258 px reach; on a 1000 px wide screen that is 0.258.
			m_maxPixels				= k_maxThreshold / Screen.width;
			
			if( isSingleAxis )
			{
				brakeArea.Bounds	= new UnityEngine.Rect(Screen.width * 0.5f	,	0						,	Screen.width * 0.5f	, buttonHeight	);
			}
			else
			{
				// Without single-axis, the right half is split by touch height: throttle covers 0
				// to 0.35 of buttonHeight and brake covers 0.35 to 1.
				brakeArea.Bounds	= new UnityEngine.Rect(Screen.width * 0.5f	,	buttonHeight * 0.35f		,	Screen.width * 0.5f	, buttonHeight * 0.65f	);
				throttleArea.Bounds	= new UnityEngine.Rect(Screen.width * 0.5f	,	0						,	Screen.width * 0.5f	, buttonHeight * 0.35f	);
			}
		}
		
		public TouchArea GetThumbArea()
		{
			return m_touches;
		}
		
		protected override void ReleaseFinger( int a_fingerId )
		{
			base.ReleaseFinger( a_fingerId );
			m_touches.Release( a_fingerId );
		}
		
		public override void SetThumbBounds(TouchControls a_state)
		{
			// Only PadControls supply a width; otherwise ThumbWidth keeps its previous value,
			// which is 0 by default.
			if( null != a_state && a_state is PadControls )
			{
				ThumbWidth			= (a_state as PadControls).PadBackgroundTexture().pixelInset.width;
			}
		}
		
		protected override void HandleTouch(Touch a_touch)
		{
			base.HandleTouch( a_touch );
			
			Vector2 touchPos		= a_touch.position;
			if( m_touches.HandleTouch(a_touch) )
			{
				// Keeps the touch at least half a pad width from the left edge so the pad cannot
				// sit partly off-screen.
				if( touchPos.x < ThumbWidth * 0.5f )
				{
					touchPos.x		= ThumbWidth * 0.5f;
				}
				
				if( a_touch.phase == TouchPhase.Began )
				{
					TouchOrigin	= touchPos;
					TouchOrigin.x /= (float)Screen.width;
					TouchOrigin.y /= (float)Screen.height;
				}
				else
				{
					float halfMaxPixels		= m_maxPixels * 0.5f;
					float distanceCoorX		= ( touchPos.x / (float)Screen.width ) - TouchOrigin.x;
					// Offset divided by half the reach, so moving half the reach gives 1 before
					// shaping. Example: a reach of 0.258 gives half 0.129, and an offset of 0.129
					// gives 1. The magnitude is shaped with exponent 1.5, the sign restored and
					// the result clamped.
					float distance			= distanceCoorX / halfMaxPixels;
					bool isNegative			= distance < 0f;
					distance				*= ((!isNegative)?1:-1f);
					distance				= AppControl.MathUtil.Exponentiate(distance,1.5f);
					distance				*= ((!isNegative)?1:-1f);
					distance				= (distance > 1f)?1f:distance;
					distance				= (distance < -1f)?-1f:distance;
					Steering				= distance;
				}
			}
		}
	}
}
