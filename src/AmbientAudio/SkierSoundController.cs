/*
 * Drives one skier's sounds from its physics state. The constructor takes ScriptSoundGroup
 * components from the skier's BaseSetup. Update runs each frame: while the status lies between
 * STARTANIMATION and RACING it drives wind and ski loops, and on status changes it stops
 * everything and may play the crash sound. The three ski loops are mixed from one-frame-smoothed
 * RollAngle and SlipSpeed values, scaled by speed.
 */
using System.Linq;

using UnityEngine;

using App.Replay;
using Magic.Game.Common.User;

namespace AmbientAudio
{
    public class SkierSoundController : SkierControllerBase
    {
        /// <summary>
        /// Index constants into skiSounds, shared by the constructor, StopSounds and
        /// UpdateSkiSounds.
        /// </summary>
        private const int SoftSkiSound = 0;

        private const int HardSkiSound = 1;

        private const int NormalSkiSound = 2;

        public SkierSoundController(SkierPhysicsController skier, Weather weather) : base(skier, weather)
        {
            this.landingSound = Skier.BaseSetup.SoundLanding.gameObject.GetComponent<ScriptSoundGroup>();
            this.crashSound = Skier.BaseSetup.SoundCrashing.gameObject.GetComponent<ScriptSoundGroup>();
            this.flagHitSound = Skier.BaseSetup.SoundFlagHit.gameObject.GetComponent<ScriptSoundGroup>();
                        
            this.windSound = Skier.BaseSetup.SoundWindDesktop.gameObject.GetComponent<ScriptSoundGroup>();

            this.skiSounds[HardSkiSound] = Skier.BaseSetup.SoundSkiDesktopHard.gameObject.GetComponent<ScriptSoundGroup>();
            this.skiSounds[NormalSkiSound] = Skier.BaseSetup.SoundSki.gameObject.GetComponent<ScriptSoundGroup>();
            this.skiSounds[SoftSkiSound] = Skier.BaseSetup.SoundSkiDesktopSoft.gameObject.GetComponent<ScriptSoundGroup>();
        }

        public override void Initialize()
        {
        }

        public override void StopSounds()
        {
            foreach (var sound in this.skiSounds)
                sound.Stop();
            this.skiSoundsPlaying = false;
            this.landingSound.Stop();
            this.crashSound.Stop();
            this.flagHitSound.Stop();

            this.windSound.Stop();
        }

        public override void Update(bool triggerFlagSound)
        {
            base.Update(triggerFlagSound);

            SkierBase.SkierStatus status = ((SkierBase)Skier).GetStatus();
            // The check relies on the numeric order of the status enum: every value from
            // STARTANIMATION through RACING counts as active skiing.
            if ((int)status >= (int)SkierBase.SkierStatus.STARTANIMATION && status <= SkierBase.SkierStatus.RACING)
            {
                this.UpdateSkiSounds();
            }

            // Comparing with the previous frame's status makes stop and crash actions fire once
            // per transition, not every frame.
            if (this.lastStatus != status)
            {
                SkierBase.SkierStatus skierStatus = status;
                switch(skierStatus)
                {
                    case SkierBase.SkierStatus.CRASHING:
                    case SkierBase.SkierStatus.FINISHEDCRASH:
                    {
                        this.StopSounds();                        
                        // The crash sound plays only for a crash with positive CrashSpeed;
                        // otherwise the crash is silent.
                        if (Skier.CrashSpeed > 0)
                        {
                            this.crashSound.Play();
                        }
                        break;
                    }
                    case SkierBase.SkierStatus.STOPPED:
                    case SkierBase.SkierStatus.FINISHANIMATION:
                    {
                        this.StopSounds();                            
                        break;
                    }
                }                
            }
  
            // A flag-hit sound is started whenever the caller asks, independent of status.
            if(triggerFlagSound)
                this.flagHitSound.Play();

            this.lastStatus = status;
        }

        private void UpdateSkiSounds()
        {
            const float fadeTime = 0.2f;
            float minSpeed = 10f;
            float maxSpeed = 40f;
            float fullVolumeSpeed = 15f;
            // Speed is the absolute GetDistance value.
            float speed = Mathf.Abs(Skier.GetDistance());
            // Wind volume is (speed - 10) / 30, capped at 0.2. For example, speed 14 gives 0.133,
            // and speed 25 gives 0.5, which is capped to 0.2.
            float windVolume = (speed - minSpeed) / (maxSpeed - minSpeed);
            if (windVolume > 0.2f)
            {
                windVolume = 0.2f;
            }
            // Pitch is (25500 + 300 * speed) / 25500, truncated before dividing. Speed 25 gives
            // 33000 / 25500, about 1.294.
            int pitch = (int)(25500f + speed * 300f);
            if (!this.windSound.IsPlaying)
            {
                this.windSound.Play();
            }
            this.windSound.Volume = windVolume;
            this.windSound.AudioSource.pitch = (float)pitch / 25500f;
            // Each value is averaged with the previous frame's reading, e.g. roll 2 then 4 gives
            // 3.
            float smoothedFirst = (this.lastFirstValue + Skier.RollAngle()) * 0.5f;
            float smoothedSecond = (lastSecondValue + Skier.SlipSpeed()) * 0.5f;
            this.lastFirstValue = Skier.RollAngle();
            lastSecondValue = Skier.SlipSpeed();
            float hardVolume = 0f;
            // Hard volume is nonzero only when roll outweighs slip. With roll 4 and slip 1.5, hard
            // is 0.5, normal 0.3 and soft 0.2, each then scaled by speed / 15, capped at 1.
            if (Mathf.Abs(smoothedFirst) > Mathf.Abs(smoothedSecond))
            {
                hardVolume = Mathf.Abs(smoothedFirst - smoothedSecond) / 5f;
            }
            float normalVolume = Mathf.Abs(smoothedSecond) / 5f;
            if (hardVolume > 1f)
            {
                hardVolume = 1f;
            }
            if (normalVolume > 1f)
            {
                normalVolume = 1f;
            }
            float softVolume = 1f - (hardVolume + normalVolume);
            float speedFactor = speed / fullVolumeSpeed;
            if (speedFactor > 1f)
            {
                speedFactor = 1f;
            }
            // When braking starts, all ski loops fade out. While not braking, the landing sound
            // plays on the first frame after braking if speed exceeds 1, volumes are updated, and
            // the loops fade in once until stopped.
            bool racing = Skier.IsBraking();
            if (racing && !this.wasRacing)
            {
                var enumerator = this.skiSounds.AsEnumerable().GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var sound = enumerator.Current;
                    sound.FadeOut(fadeTime);
                }
                this.skiSoundsPlaying = false;
            }
            else if (!racing)
            {
                if (this.wasRacing && speed > 1f && this.landingSound != null)
                {
                    this.landingSound.Play();
                }

                this.skiSounds[SoftSkiSound].Volume = softVolume * speedFactor;
                this.skiSounds[HardSkiSound].Volume = hardVolume * speedFactor;
                this.skiSounds[NormalSkiSound].Volume = normalVolume * speedFactor;

                if (!this.skiSoundsPlaying)
                {
                    this.skiSoundsPlaying = true;
                    this.skiSounds[SoftSkiSound].FadeIn(fadeTime);
                    this.skiSounds[HardSkiSound].FadeIn(fadeTime);
                    this.skiSounds[NormalSkiSound].FadeIn(fadeTime);
                }
            }
            this.wasRacing = racing;
        }        

        private ScriptSoundGroup crashSound;

        private ScriptSoundGroup flagHitSound;

        private ScriptSoundGroup[] skiSounds = new ScriptSoundGroup[3];

        private bool wasRacing;

        private bool skiSoundsPlaying;
        
        private ScriptSoundGroup landingSound;

        private float lastSecondValue;

        private float lastFirstValue;
        
        /// <summary>
        /// Starts at the enum's default value, so the first Update may already count as a status
        /// change.
        /// </summary>
        private SkierBase.SkierStatus lastStatus;

        private ScriptSoundGroup windSound;
    }
}
