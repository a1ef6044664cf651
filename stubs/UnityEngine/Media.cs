// Stand-in of the Unity engine: animation and sound components; they hold their values and play nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class AnimationClip : Object
	{
		public AnimationClip() { name = ""; }

		public float length { get; set; } = 1f;
	}

	public sealed partial class AnimationState : TrackedReference
	{
		internal AnimationState(string name, AnimationClip clip)
		{
			this.name = name;
			this.clip = clip;
		}

		public string name { get; set; }
		public AnimationClip clip { get; private set; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		internal int layer { get; set; }
		public float length { get { return clip == null ? 0f : clip.length; } }
	}

	public sealed partial class Animation : Behaviour
	{
		private List<AnimationState> m_States = new List<AnimationState>();

		public AnimationClip clip { get; set; }

		private AnimationState Find(string name)
		{
			foreach (AnimationState s in m_States)
			{
				if (s.name == name)
					return s;
			}
			return null;
		}

		/// <summary>The state of the clip of that name, or null when the animation has no such clip.</summary>
		public AnimationState this[string name] { get { return Find(name); } }

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState s = Find(newName);
			if (s != null)
				m_States.Remove(s);
			m_States.Add(new AnimationState(newName, clip));
			if (this.clip == null)
				this.clip = clip;
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState s = Find(name);
			return s == null ? null : s.clip;
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = Find(name);
			return s != null && s.enabled;
		}

		public bool Play() { return clip != null && Play(clip.name.Length > 0 && Find(clip.name) != null ? clip.name : FirstStateOf(clip)); }

		private string FirstStateOf(AnimationClip c)
		{
			foreach (AnimationState s in m_States)
			{
				if (s.clip == c)
					return s.name;
			}
			return null;
		}

		public bool Play(string animation)
		{
			AnimationState state = animation == null ? null : Find(animation);
			if (state == null)
				return false;
			foreach (AnimationState s in m_States)
			{
				if (s != state && s.layer == state.layer)
				{
					s.enabled = false;
					s.weight = 0f;
				}
			}
			state.enabled = true;
			state.weight = 1f;
			state.time = 0f;
			return true;
		}

		public void Stop()
		{
			foreach (AnimationState s in m_States)
			{
				s.enabled = false;
				s.time = 0f;
			}
		}

		public void Stop(string name)
		{
			AnimationState s = Find(name);
			if (s != null)
			{
				s.enabled = false;
				s.time = 0f;
			}
		}

		internal override void AfterClone(Component source)
		{
			m_States = new List<AnimationState>();
			foreach (AnimationState s in ((Animation)source).m_States)
				m_States.Add(new AnimationState(s.name, s.clip) { enabled = s.enabled, weight = s.weight, time = s.time, speed = s.speed, layer = s.layer });
		}
	}

	public sealed partial class AudioClip : Object
	{
		public AudioClip() { name = ""; }

		public float length { get; internal set; }
	}

	public sealed partial class AudioSource : Behaviour
	{
		private float m_PlayStart = -1f;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;

		/// <summary>Playing from Play until Stop, or until the clip's length has passed.</summary>
		public bool isPlaying
		{
			get
			{
				if (m_PlayStart < 0f)
					return false;
				if (clip == null || clip.length <= 0f)
					return m_PlayStart >= 0f;
				return (Time.time - m_PlayStart) * Mathf.Abs(pitch) < clip.length;
			}
		}

		public void Play()
		{
			m_PlayStart = Time.time;
		}

		public void Stop()
		{
			m_PlayStart = -1f;
		}

		public void Pause() { m_PlayStart = -1f; }

		public void PlayOneShot(AudioClip clip) { }
	}

	public sealed partial class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}
}
