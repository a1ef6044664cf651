/*
 * Plays a skier's audio from its physics state. The constructor picks a ski loop clip by weather
 * and loads it. Update drives that loop's volume, start and stop while the status lies in the
 * start-to-racing range. Outside that range, Update handles crash or stop once when the status
 * changes. The wasOnGround and lastStatus fields carry state between Update calls.
 */
namespace AmbientAudio
{
    using App.Globals;
    using App.Replay;
    using AssetStreaming;
    using UnityEngine;

    public class SkierSounds : SkierControllerBase
    {
        private const string IceSoundPath = "Sounds/Ski/ski_kurve_schnell3a_loop.mp3";
        private const string DefaultSoundPath = "Sounds/Ski/ski_carve2a_loop.mp3";
        private const string SnowSoundPath = "Sounds/Ski/ski_weich_langsamb_loop.mp3";
        private ScriptSoundGroup crashSound;
        private ScriptSoundGroup flagHitSound;
        /// <summary>
        /// Holds the IsBraking result from the previous in-range Update, so that Update can detect
        /// a change.
        /// </summary>
        private bool wasOnGround;
        private ScriptSoundGroup landingSound;
        private ScriptSoundGroup skiSound;
        /// <summary>
        /// Status seen on the previous Update. Status-change handling outside the racing range runs
        /// only when the new status differs from it.
        /// </summary>
        private SkierBase.SkierStatus lastStatus = SkierBase.SkierStatus.BEFORE_START;

        public SkierSounds(SkierPhysicsController skier, Magic.Game.Common.User.Weather weather) : base(skier, weather)
        {
            this.skiSound = Skier.BaseSetup.SoundSki.gameObject.GetComponent<ScriptSoundGroup>();
            this.landingSound = Skier.BaseSetup.SoundLanding.gameObject.GetComponent<ScriptSoundGroup>();
            this.crashSound = Skier.BaseSetup.SoundCrashing.gameObject.GetComponent<ScriptSoundGroup>();
            this.flagHitSound = Skier.BaseSetup.SoundFlagHit.gameObject.GetComponent<ScriptSoundGroup>();
            // Snow and ice each get their own loop, and any other weather uses the default path.
            var path = DefaultSoundPath;
            if (weather == Magic.Game.Common.User.Weather.SNOW)
            {
                path = SnowSoundPath;
            }
            else if (weather == Magic.Game.Common.User.Weather.ICE)
            {
                path = IceSoundPath;
            }
            var asset = AssetBundleManager.LoadTrackedAsset(null, path) as AudioClip;
            if (asset == null)
            {
                // A missing clip is only logged, and the null result is still assigned below.
                Global.LogErrorMessage("SkierSounds: Ski Sound not found: " + path, null);
            }
            // Any clip already on the source is unloaded before the new one replaces it.
            if ((this.skiSound.audio.clip != null))
            {
                Resources.UnloadAsset(this.skiSound.audio.clip);
            }
            this.skiSound.audio.clip = asset;
            this.skiSound.audio.Stop();
        }

        public override void Initialize()
        {
            base.Initialize();
            // After base initialization, this releases the clip loaded in the constructor and
            // leaves the loop without a clip.
            Resources.UnloadAsset(this.skiSound.audio.clip);
            this.skiSound.audio.clip = null;
        }

        public override void StopSounds()
        {
            base.StopSounds();
            this.skiSound.Stop();
        }

        public override void Update(bool triggerFlagSound)
        {
            base.Update(triggerFlagSound);
            var status = ((SkierBase) Skier).GetStatus();
            // Relies on enum ordering: every status from STARTANIMATION to RACING inclusive counts
            // as in-run.
            if (((status >= SkierBase.SkierStatus.STARTANIMATION) && (status <= SkierBase.SkierStatus.RACING)))
            {
                // Volume grows linearly with distance and saturates at 30. A distance of 15 gives
                // 0.5, and 45 is capped to 1.
                var num = Skier.GetDistance() / 30f;
                num = Mathf.Min(num, 1f);
                this.skiSound.Volume = num;
                var flag = Skier.IsBraking();
                // On a change, turning true stops the loop, while turning false fades the loop
                // back in and plays the landing sound once.
                if ((this.wasOnGround != flag))
                {
                    if (flag)
                    {
                        this.skiSound.Stop();
                    }
                    else
                    {
                        this.skiSound.FadeIn(0f);
                        this.landingSound.Play();
                    }
                }
                else
                {
                    var flag2 = !flag;
                    // When nothing changed, a loop that stopped while IsBraking stays false is
                    // restarted.
                    if ((flag2 && !this.skiSound.audio.isPlaying))
                    {
                        this.skiSound.FadeIn(0f);
                    }
                }
                this.wasOnGround = flag;
            }
            else if ((this.lastStatus != status))
            {
                // A skier passing from CRASHING to FINISHEDCRASH reaches this switch twice, so the
                // crash sound can play twice when CrashSpeed is positive.
                switch (status)
                {
                    case SkierBase.SkierStatus.CRASHING:
                    case SkierBase.SkierStatus.FINISHEDCRASH:
                        this.StopSounds();
                        if ((Skier.CrashSpeed > 0f))
                        {
                            this.crashSound.Play();
                        }
                        break;

                    case SkierBase.SkierStatus.STOPPED:
                    case SkierBase.SkierStatus.FINISHED:
                        this.StopSounds();
                        break;
                }
            }
            // The flag-hit sound plays whenever requested, regardless of status.
            if (triggerFlagSound)
            {
                this.flagHitSound.Play();
            }
            this.lastStatus = status;
        }
    }
}
