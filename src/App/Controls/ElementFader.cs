/*
 * Base for HUD helpers that briefly show GUI elements and then fade them out. BeginFade gives an
 * element one unit of remaining time. Each unpaused Update subtracts the frame's
 * Global.PrimaryMetric delta and sets alpha to base alpha times remaining. The element is
 * deactivated and dropped once the time runs out. baseAlphas must already hold each element used
 * with the fade calls, Reset or EndFade, because its entries are indexed directly. The helpers
 * also clamp and size GUITexture insets.
 */
using Magic.Gui.Unity.Controls;
using UnityEngine;
using AmbientAudio;
using App.Globals;
using LightmapTransfer;

namespace App.Controls
{
	public class ElementFader
	{
		protected const float MaxAlpha = 1f;

		/// <summary>
		/// -1 marks "no previous sample", so the first Update after construction or Reset yields a
		/// deltaTime of 0.
		/// </summary>
		private float m_globalTime		= -1f;
		protected float deltaTime		= -1f;
		
		protected const float FadeSeconds						= 3f;
		protected System.Collections.Generic.Dictionary<GUIElement,float> fadingElements
																= new System.Collections.Generic.Dictionary<GUIElement,float>();
		protected System.Collections.Generic.Dictionary<GUIElement,float> baseAlphas
																= new System.Collections.Generic.Dictionary<GUIElement,float>();
		
		protected RaceTrackController gameSession				= null;
		
		public ElementFader()
		{
			gameSession			= ServiceLocator.Get<RaceTrackController>();
		}
		
		/// <summary>
		/// Works in normalized screen coordinates: the element's half size in pixels is divided by
		/// the screen size. Example: a 100 px wide inset on a 1000 px screen gives halfWidth 0.05,
		/// so x 0.02 becomes 0.05.
		/// </summary>
		protected void ClampPosition(UnityEngine.GUITexture a_element, ref UnityEngine.Vector2 a_thumbPos)
		{
			float halfWidth				= a_element.pixelInset.width * 0.5f / (float)Screen.width;
			float halfHeight			= a_element.pixelInset.height * 0.5f / (float)Screen.height;
			
			if( a_thumbPos.x - halfWidth < 0f )
			{
				a_thumbPos.x			= halfWidth;
			}
			else if( a_thumbPos.x + halfWidth > 1f )
			{
				a_thumbPos.x			= 1f - halfWidth;
			}
			
			if( a_thumbPos.y - halfHeight < 0f )
			{
				a_thumbPos.y			= halfHeight;
			}
			else if( a_thumbPos.y + halfHeight > 1f )
			{
				 a_thumbPos.y			= 1f - halfHeight;
			}
		}
		
		/// <summary>
		/// Scales both dimensions by the width factor, capped at 1, and centres the inset on the
		/// element's position. Example: a 256 px texture at 0.5 gives Rect(-64,-64,128,128).
		/// </summary>
		protected void SetTextureScale(UnityEngine.GUITexture a_element, float a_scaleFactorWidth, float a_scaleFactorHeight)
		{
			if( a_element != null )
			{
				float finalWidth		= (float)a_element.texture.width * ((a_scaleFactorWidth > 1f)?1f:a_scaleFactorWidth);
				float finalHeight		= (float)a_element.texture.height * ((a_scaleFactorWidth > 1f)?1f:a_scaleFactorWidth);
				a_element.pixelInset	= new Rect(-finalWidth * 0.5f,-finalHeight * 0.5f,finalWidth,finalHeight);
			}
		}
		
		protected void SetTextureScaleClamped(UnityEngine.GUITexture a_element, float a_scaleFactorWidth, float a_scaleFactorHeight)
		{
			if( a_element != null )
			{
				// Factors above 1 grow by only half their excess; for example 2 becomes 1.5.
				// Factors at or below 1 are used as given.
				float finalWidthFactor	= a_scaleFactorWidth;
				if( a_scaleFactorWidth > 1f )
				{
					float extra = a_scaleFactorWidth - 1f;
					extra *= 0.5f;
					finalWidthFactor = 1f + extra;
				}
				
				float finalWidth		= (float)a_element.texture.width * finalWidthFactor;
				float finalHeight		= (float)a_element.texture.height * finalWidthFactor;
				a_element.pixelInset	= new Rect(-finalWidth * 0.5f,-finalHeight * 0.5f,finalWidth,finalHeight);
			}
		}

		virtual public void OnFrame()
		{
		}
		
		/// <summary>
		/// Reactivates every element that has a base alpha and restores that alpha, then drops all
		/// running fades.
		/// </summary>
		public void Reset()
		{
			m_globalTime			= deltaTime = -1f;
			foreach(System.Collections.Generic.KeyValuePair<GUIElement,float> x in baseAlphas)
			{
				// init or reset object visibility
				x.Key.gameObject.SetActive(true);
				SetAlpha(x.Key,x.Value);
			}
			fadingElements.Clear();
		}
		
		virtual public void ApplyValues(float gameWidth, float yButtonHalfWidth)
		{
		}
		
		protected void SetAlpha(UnityEngine.GUIElement a_element, float a_alpha)
		{
			if ( a_element is GUITexture )
			{
				GUITexture element4		= a_element as GUITexture;
				Color color1			= element4.color;
				color1.a				= a_alpha;
				element4.color			= color1;
			} 
			else if ( a_element is GUIText )
			{
				GUIText element1		= a_element as GUIText;
				Color color2			= element1.material.color;
				color2.a				= a_alpha;
				element1.material.color	= color2;
			}
		}
		
		/// <summary>
		/// Starting a fade on an element that is already fading restarts its remaining time at 1.
		/// </summary>
		protected void BeginFade(UnityEngine.GUIElement a_element)
		{
			float timeToShow;
			if( !fadingElements.TryGetValue(a_element,out timeToShow) )
			{
				fadingElements.Add(a_element,1f);
			}
			else
			{
				// display the element a little longer
				fadingElements[a_element] = 1f;
			}
		}
		
		/// <summary>
		/// Ends a fade early and leaves the element active at full base alpha.
		/// </summary>
		protected void EndFade(UnityEngine.GUIElement a_element)
		{
			float opacity					= baseAlphas[a_element];
			SetAlpha(a_element,opacity);
			a_element.gameObject.SetActive(true);
			fadingElements.Remove(a_element);
		}
		
		/// <summary>
		/// Time is sampled before the pause check so the first frame after a pause does not count
		/// the paused time. It returns false while paused and leaves fades untouched.
		/// </summary>
		virtual public bool Update()
		{
			if( m_globalTime < 0f ) m_globalTime = Global.PrimaryMetric;
			deltaTime						= Global.PrimaryMetric - m_globalTime;
			m_globalTime					= Global.PrimaryMetric;
			if( gameSession.IsPausedState() )	return false;
			
			for( int i = 0; i < fadingElements.Count; ++i )
			{
				System.Collections.Generic.KeyValuePair<GUIElement,float> x
											=  System.Linq.Enumerable.ElementAt<System.Collections.Generic.KeyValuePair<GUIElement,float>>(fadingElements,i);
				
				float timeToStayThere		= fadingElements[x.Key] - deltaTime;
				
				// remove or fade out the element
				if( timeToStayThere <= 0f )
				{
					x.Key.gameObject.SetActive(false);
					// Steps the index back to account for the entry removed on the next line.
					--i;
					fadingElements.Remove(x.Key);
				}
				else
				{
					float opacity				= baseAlphas[x.Key];
					// Example: base alpha 0.8 with 0.75 remaining gives alpha 0.6.
					float attenuation			= timeToStayThere / MaxAlpha;
					SetAlpha(x.Key,opacity * attenuation);
					fadingElements[x.Key] = timeToStayThere;
				}
			}
			
			return true;
		}

	}
}
