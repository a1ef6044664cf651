using System.Collections.Generic;
using UnityEngine;

namespace AmbientAudio
{
    /// <summary>
    /// Plays one sound group on collision, chosen by impact velocity. While a sound counts as
    /// playing, only a higher threshold can interrupt it.
    /// </summary>
    public class ContactSoundPlayer : MonoBehaviour
    {
        /// <summary>
        ///     If true, a collision that is still going on keeps the current sound as the one to beat.
        /// </summary>
        public bool KeepPlaying;

        /// <summary>
        ///     If true, the clip length decides whether a sound is still playing, and sounds are played
        ///     at the first contact point.
        /// </summary>
        public bool UseClipTiming;

        /// <summary>
        ///     List of sounds, that are played on collision.
        /// </summary>
        public List<ScriptSoundGroup> SoundGroups = new List<ScriptSoundGroup>();

        /// <summary>
        ///     Velocity thresholds, one per sound. The sound with the highest threshold below the
        ///     impact velocity is played.
        /// </summary>
        public List<float> ImpactThresholds = new List<float>();

        float m_SoundEndTime;
        bool m_CollisionStart;
        int m_CurrentSoundIndex = -1;
        bool m_SkipCollisionCheck;

        /// <summary>
        ///     Checks for collision, determines fitting sound and plays it.
        /// </summary>
        /// <param name="collision">Collision Infos of OnCollisionEnter(Collison)</param>
        public void OnCollisionEnter(Collision collision)
        {
            // Requires exactly one threshold per group; otherwise nothing plays.
            if (SoundGroups.Count <= 0 || ImpactThresholds.Count != SoundGroups.Count)
                return;

            float velocity = collision.relativeVelocity.magnitude;

            // recognize if collision started while moving
            if (!m_SkipCollisionCheck)
                m_CollisionStart = false;

            // With KeepPlaying, a Stay received since the last Enter after a sound started also
            // counts as ongoing.
            bool collisionGoingOn = SoundIsPlaying() || KeepPlaying && m_SkipCollisionCheck && m_CollisionStart;
            // While ongoing, a candidate must beat the current sound's threshold. Otherwise any
            // threshold below the velocity qualifies.
            float currentVelType = !collisionGoingOn ? -1 : ImpactThresholds[m_CurrentSoundIndex];
            int newSoundIndex = -1;

            // find index
            for (int i = 0; i < ImpactThresholds.Count; i++)
            {
                // Strict comparison: a threshold equal to the velocity does not qualify. For
                // example, thresholds 1, 3 and 6 at velocity 4 pick index 1.
                if (ImpactThresholds[i] < velocity && ImpactThresholds[i] > currentVelType)
                {
                    currentVelType = ImpactThresholds[i];
                    newSoundIndex = i;
                }
            }

            // play if found
            if (newSoundIndex >= 0)
            {
                if (m_CurrentSoundIndex >= 0)
                    SoundGroups[m_CurrentSoundIndex].Stop();
                PlayAudio(newSoundIndex, collision);
                m_CurrentSoundIndex = newSoundIndex;
                m_CollisionStart = true;
            }
            // The next Enter counts as fresh unless an OnCollisionStay arrives before it.
            m_SkipCollisionCheck = false;
        }

        /// <summary>
        ///     Marks collision as going on.
        /// </summary>
        public void OnCollisionStay()
        {
            m_SkipCollisionCheck = true;
        }

        bool SoundIsPlaying()
        {
            bool isPlaying = false;
            if (UseClipTiming)
            {
                // Here "playing" comes from the clip length recorded at start, not from the
                // source's state.
                if (Time.time > m_SoundEndTime)
                    m_SoundEndTime = 0f;
                else
                    isPlaying = true;
            }
            else if (m_CurrentSoundIndex >= 0)
                isPlaying = SoundGroups[m_CurrentSoundIndex].IsPlaying;
            return isPlaying;
        }

        void PlayAudio(int soundIndex, Collision collision)
        {
            if (SoundGroups.Count <= soundIndex || SoundGroups[soundIndex] == null)
                return;

            if (UseClipTiming)
            {
                m_SoundEndTime = Time.time + SoundGroups[soundIndex].AudioSource.clip.length;
                // Only clip-timed playback is positioned, at the first contact point.
                SoundGroups[soundIndex].Play(collision.contacts[0].point);
            }
            else
            {
                SoundGroups[soundIndex].Play();
            }
        }
    }
}
