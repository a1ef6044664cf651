using System.Collections.Generic;

namespace LightmapTransfer
{
	/// <summary>
	/// The volume of each group of sounds, the mute switch and the audio quality level that the sound emitters
	/// play by.
	/// </summary>
	public class AudioService : ServiceLocator
	{
		/// <summary>
		/// The groups whose volume the player sets apart.
		/// </summary>
		public enum SoundGroup
		{
			AMBIENCE,
			MUSIC,
		}

		private readonly Dictionary<SoundGroup, float> volumes = new Dictionary<SoundGroup, float>();

		private readonly Dictionary<SoundGroup, float> baseVolumes = new Dictionary<SoundGroup, float>();

		private bool muted;

		private int qualityLevel = 1;

		public void SetVolume(SoundGroup group, float volume)
		{
			volumes[group] = UnityEngine.Mathf.Clamp01(volume);
		}

		/// <summary>
		/// The game's own level of a group (its mix), which the volume the player set is scaled by.
		/// </summary>
		public void SetBaseVolume(SoundGroup group, float level)
		{
			baseVolumes[group] = UnityEngine.Mathf.Clamp01(level);
		}

		/// <summary>
		/// The volume a group plays at: 0 while muted, else its set volume (1 until set) at the group's base level.
		/// </summary>
		public float GetVolume(SoundGroup group)
		{
			float volume;
			float level;
			if (muted)
			{
				return 0f;
			}
			return (volumes.TryGetValue(group, out volume) ? volume : 1f) * (baseVolumes.TryGetValue(group, out level) ? level : 1f);
		}

		public void SetMuted(bool mute)
		{
			muted = mute;
		}

		public void SetQualityLevel(int level)
		{
			qualityLevel = UnityEngine.Mathf.Clamp(level, 0, 2);
		}
	}
}
