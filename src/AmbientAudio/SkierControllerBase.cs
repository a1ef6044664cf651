/*
 * Base for per-skier helpers. The constructor stores the skier and weather in protected fields for
 * subclasses, and Initialize, StopSounds and Update are empty virtual hooks for subclasses to
 * override.
 */
using UnityEngine;

namespace AmbientAudio 
{
    public class SkierControllerBase 
    {
        public SkierControllerBase(SkierPhysicsController skier, Magic.Game.Common.User.Weather weather)
        {
            Skier = skier;
            Weather = weather;
        }
                
        public virtual void Initialize()
        {
        }

        public virtual void StopSounds()
        {
        }

        public virtual void Update(bool triggerFlagSound)
        {            
        }
        
        protected SkierPhysicsController Skier;

        protected Magic.Game.Common.User.Weather Weather;
    }
}
