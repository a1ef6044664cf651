/*
 * Base component whose weather-and-quality hook does nothing until a subclass overrides it.
 */
using AmbientAudio;
using Magic.Game.Common.User;
using UnityEngine;

namespace ClientFeatures
{
	public class WeatherAwareBehaviour : MonoBehaviour
	{
		public virtual void ApplyWeatherAndQuality(Weather weather, RaceTrackController.GameQuality? quality, bool force = false)
		{
		}
	}
}
