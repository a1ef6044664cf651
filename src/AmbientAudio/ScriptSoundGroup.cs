using System.Collections.Generic;
using UnityEngine;

namespace AmbientAudio
{
	/// <summary>
	/// A sound on its AudioSource: plays once, loops with a fade in and out, and picks one of its clips at random for each play.
	/// </summary>
	[RequireComponent(typeof(AudioSource))]
	public class ScriptSoundGroup : MonoBehaviour
	{
		/// <summary>
		/// The clips of the group; with none, the AudioSource's own clip plays.
		/// </summary>
		public List<AudioClip> Clips = new List<AudioClip>();

		private float volume = 1f;

		private float fade = 1f;

		private float fadeSpeed;

		public AudioSource AudioSource
		{
			get { return this.GetComponent<AudioSource>(); }
		}

		public bool IsPlaying
		{
			get { return this.AudioSource.isPlaying; }
		}

		/// <summary>
		/// Volume of the group; a fade scales it.
		/// </summary>
		public float Volume
		{
			get { return this.volume; }
			set
			{
				this.volume = value;
				this.ApplyVolume();
			}
		}

		public void Play()
		{
			this.fadeSpeed = 0f;
			this.fade = 1f;
			this.PickClip();
			this.ApplyVolume();
			this.AudioSource.Play();
		}

		/// <summary>
		/// Plays the sound at the given point.
		/// </summary>
		public void Play(Vector3 position)
		{
			this.transform.position = position;
			this.Play();
		}

		public void Stop()
		{
			this.fadeSpeed = 0f;
			this.AudioSource.Stop();
		}

		/// <summary>
		/// Starts the sound if it isn't playing and raises it to full volume within the given seconds.
		/// </summary>
		public void FadeIn(float fadeTime)
		{
			if (!this.AudioSource.isPlaying)
			{
				this.fade = 0f;
				this.PickClip();
				this.AudioSource.Play();
			}
			if (fadeTime > 0f)
			{
				this.fadeSpeed = 1f / fadeTime;
			}
			else
			{
				this.fadeSpeed = 0f;
				this.fade = 1f;
			}
			this.ApplyVolume();
		}

		/// <summary>
		/// Lowers the sound to silence within the given seconds, then stops it.
		/// </summary>
		public void FadeOut(float fadeTime)
		{
			if (fadeTime <= 0f)
			{
				this.Stop();
				return;
			}
			this.fadeSpeed = -1f / fadeTime;
		}

		public void Update()
		{
			if (this.fadeSpeed == 0f)
			{
				return;
			}
			this.fade = Mathf.Clamp01(this.fade + this.fadeSpeed * Time.deltaTime);
			this.ApplyVolume();
			if (this.fade >= 1f)
			{
				this.fadeSpeed = 0f;
			}
			else if (this.fade <= 0f)
			{
				this.Stop();
			}
		}

		private void PickClip()
		{
			if (this.Clips.Count > 0)
			{
				this.AudioSource.clip = this.Clips[Random.Range(0, this.Clips.Count)];
			}
		}

		private void ApplyVolume()
		{
			this.AudioSource.volume = this.volume * this.fade;
		}
	}
}
