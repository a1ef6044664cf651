/*
 * Sprays snow particles from a skier each frame, scaled by how far roll exceeds slip, using the
 * controller's particle systems and adjusted for the current weather.
 */
using UnityEngine;

using Magic.Game.Common.User;

namespace AmbientAudio {
	
	public class SnowEmitter {
		private App.Replay.Skier SkierBody;
		private bool Initialized;
		private SkierPhysicsController Controller;
		private float BaseSize;
		private Weather CurrentWeather;
		
		public SnowEmitter(SkierPhysicsController controller, App.Replay.Skier skier, Weather weather) {
			Controller = controller;
			SkierBody = skier;
			CurrentWeather = weather;
		}
		
		public void Emit(int frame) {
			// Caches the first system's minSize before the loop below overwrites it, falling back
			// to 0.5 when there are no systems.
			if (!Initialized) {
				Initialized = true;
				if (Controller.Setup.SkierSnowParticles.Length > 0) {
					BaseSize = Controller.Setup.SkierSnowParticles[0].minSize;
				}
				else {
					BaseSize = 0.5f;
				}
			}
			float slip = Mathf.Abs(SkierBody.Speed - SkierBody.Height);
			float intensity = 0f;
			// Example: roll 4 and slip speed 1.5 give intensity 0.5; a difference of 5 or more
			// caps intensity at 1.
			if (Mathf.Abs(Controller.RollAngle()) > Mathf.Abs(Controller.SlipSpeed())) {
				intensity = Mathf.Min(1f, Mathf.Abs(Controller.RollAngle() - Controller.SlipSpeed()) / 5f);
			}
			if (!Controller.IsBraking() && !Controller.IsCrashing() && intensity > 0f) {
				// Distance 20 gives 0.75; the result is clamped to the range 0.5–1.25.
				float speedScale = (Controller.GetDistance() - 5f) / 20f;
				speedScale = Mathf.Clamp(speedScale, 0.5f, 1.25f);
				// Sideways spray grows with slip on top of a unit forward push, and the whole
				// vector flips when Speed is below Height.
				Vector3 vector = SkierBody.Right().ToVector3() * slip * speedScale * 0.5f + SkierBody.Forward().ToVector3();
				float sizeScale = 1f;
				float largeScale = 1f;
				if (CurrentWeather == Weather.ICE) {
					sizeScale = 0.8f;
					largeScale = 0.7f;
				}
				else if (CurrentWeather == Weather.SNOW) {
					sizeScale = 1.2f;
					largeScale = 0.4f;
				}
				if (SkierBody.Speed - SkierBody.Height < 0f) {
					vector *= -1f;
				}
				
				foreach (var particle in Controller.Setup.SkierSnowParticles) {
					float size = BaseSize * speedScale * intensity * sizeScale;
					
					particle.minSize = size;
					particle.maxSize = size * 1.2f;
					particle.worldVelocity = vector;
					particle.Emit(1);
				}

				// On every 15th frame, spray stronger than 0.2 also throws large chunks moving at
				// half the skier's velocity.
				if (frame % 15 == 0 && intensity > 0.2f) {
					float largeSize = 2.5f * intensity * largeScale;
					foreach (var largeParticle in Controller.Setup.SkierLargeSnowParticles)
                    {
						largeParticle.minSize = largeSize;
						largeParticle.maxSize = largeSize * 1.2f;
						largeParticle.worldVelocity = SkierBody.Velocity().ToVector3() * 0.5f;
						largeParticle.Emit(1);
					}
				}
			}
		}
	}
}
