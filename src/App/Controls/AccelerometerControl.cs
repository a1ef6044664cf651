/*
 * Turns the device's sideways tilt into a steering value and adds a saved sensitivity setting on
 * top of the pedal touch areas. Update scales Input.acceleration.x by a factor that SetSensitivity
 * derives from a 0..1 sensitivity. LoadSettings and SaveSettings keep that sensitivity in the
 * current profile's Controls dictionary under Name + "Sensitivity". The factor and sensitivity are
 * static, so every instance shares them.
 */
using UnityEngine;
using App.Flow;
using LightmapTransfer;

namespace App.Controls
{
	public class AccelerometerControl : PedalControl 
	{
		private const float k_threshold				= 4f;
		private const float k_neutralPoint			= 0.5f;
		
		
		/// <summary>
		/// a_brakeTop reaches the base as its single-axis flag. In single-axis mode, brake covers
		/// the full screen width. Otherwise brake takes the left half and throttle the right half,
		/// both buttonHeight tall.
		/// </summary>
		public AccelerometerControl(string a_prefix, bool a_brakeTop) : base(a_prefix,a_brakeTop)
		{
			if( isSingleAxis ) brakeArea.Bounds = new UnityEngine.Rect(0		,	0,	Screen.width				, buttonHeight );
			else
			{
				brakeArea.Bounds	= new UnityEngine.Rect(0					,	0	,	Screen.width * 0.5f	, buttonHeight );
				throttleArea.Bounds	= new UnityEngine.Rect(	Screen.width * 0.5f	,	0	,	Screen.width * 0.5f	, buttonHeight );
			} 
		}

		/// <summary>
		/// Shared by all instances; written only by SetSensitivity.
		/// </summary>
		static float steerFactor					= 1f;
		static float steerSensibility				= k_neutralPoint;
		/// <summary>
		/// Maps sensitivity piecewise so 0.5 gives a factor of 1. Below 0.5 it goes 0.5→1; above,
		/// 1→k_threshold. Example: 0.25 gives t 0.5 and factor 0.75, while 0.75 gives t 0.5 and
		/// factor 2.5. Mathf.Lerp clamps t, so inputs above 1 give 4.
		/// </summary>
		public void SetSensitivity(float a_sensibility)
		{
			steerSensibility						= a_sensibility;
			if( a_sensibility < k_neutralPoint )
			{
				float factor						= a_sensibility * 2f;
				steerFactor							= Mathf.Lerp(k_neutralPoint,1f,factor);
			}
			else
			{
				float factor						= (a_sensibility - 0.5f) * 2f;
				steerFactor							= Mathf.Lerp(1f,k_threshold,factor);
			}
		}
		
		public float GetSensitivity()
		{
			return steerSensibility;
		}
		
		public override void LoadSettings ()
		{
			base.LoadSettings ();
			XmlDictionary<string> userData	= ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Controls;
			string strValue;
			if( userData.TryGetValue(Name + "Sensitivity",out strValue) )
			{
				SetSensitivity( float.Parse(strValue) );
			}
			else
			{
				// assume neutral level
				SetSensitivity( k_neutralPoint );
			}
		}
		
		/// <summary>
		/// Always writes the current value as a string. Returns true only when the stored entry was
		/// missing or its text differs.
		/// </summary>
		override public bool SaveSettings()
		{
			base.SaveSettings();
			XmlDictionary<string> userData	= ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Controls;
			string strValue;
			bool a_needToSync;
			if( userData.TryGetValue(Name + "Sensitivity",out strValue) )
			{
				a_needToSync				= ( !strValue.Equals(GetSensitivity().ToString()) );
			}
			else
			{
				a_needToSync				= true;
			}
			userData[Name + "Sensitivity"]	= GetSensitivity().ToString();
			return a_needToSync;
		}
		
		public override void Update()
		{
			base.Update();
			// Example: tilt 0.3 with factor 2.5 gives 1.5, which the next lines clamp to 1.
			Steering		= Input.acceleration.x * 2f * steerFactor;
			float threshold				= 0.0f;
			if( System.Math.Abs(Steering) < threshold ) Steering = 0f;
			Steering		= System.Math.Min(Steering - threshold,1f);
			Steering		= System.Math.Max(Steering + threshold,-1f);
		}
	}
}
