/*
 * Plays sound groups found on this object and its children, one or more at a time, at random
 * intervals while the listener is close enough. Start collects the groups into a pool and finds an
 * enabled AudioListener. Update drops finished groups, counts down a delay, then starts a random
 * group from the pool. With RemoveAfterPlay set, the pool is drained and then refilled. SetPaused
 * pauses or resumes only the groups Update has started.
 */
using App.Globals;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AmbientAudio
{
	public class AmbientSoundLooper : MonoBehaviour
	{
		public bool SpawnEnabled = false;
		public bool RemoveAfterPlay = true;
		public bool LoopingEnabled = true;
		public float MaxListenDistance = 150f;
		public float MaxDelay = 5f;
		public float MinDelay = 3f;
		public int MaxSimultaneous = 1;
		public float Volume = 1f;
		/// <summary>
		/// Groups started by Update and not yet seen as finished; SetPaused acts only on these.
		/// </summary>
		private List<ScriptSoundGroup> playingGroups = new List<ScriptSoundGroup>();
		private Transform listenerTransform;
		private Transform cachedTransform;
		private float delayRemaining;
		private bool isPaused;
		private List<ScriptSoundGroup> allGroups;
		/// <summary>
		/// With RemoveAfterPlay, each group plays once before the pool refills from allGroups.
		/// </summary>
		private List<ScriptSoundGroup> availableGroups = new List<ScriptSoundGroup>();
		
		public void SetPaused(bool paused)
		{
			// Acts only when the state changes, so repeated calls do not call Pause or Play again.
			if (this.isPaused != paused)
			{
				this.isPaused = paused;
				for (int i = 0; i < this.playingGroups.Count; i++)
				{
					if (this.isPaused)
					{
						this.playingGroups[i].AudioSource.Pause();
					}
					else
					{
						this.playingGroups[i].AudioSource.Play();
					}
				}
			}
		}
		
		public void Start()
		{
			this.cachedTransform = this.transform;
			this.allGroups = this.transform.GetComponentsInChildren<ScriptSoundGroup>().ToList<ScriptSoundGroup>();
			for (int i = 0; i < this.allGroups.Count; i++)
			{
				this.allGroups[i].Volume = this.Volume;
			}
			this.availableGroups.AddRange(this.allGroups);
			AudioListener[] listeners = UnityEngine.Object.FindObjectsOfType(typeof(AudioListener)) as AudioListener[];
			if (listeners != null)
			{
				foreach (AudioListener listener in listeners)
				{
					if (listener.enabled)
					{
						this.listenerTransform = listener.transform;
						break;
					}
				}
			}
			if (this.listenerTransform == null)
			{
				Global.LogErrorMessage("No AudioListener found.", null);
			}
		}
		
		public void Update()
		{
			// Returning while paused also skips pruning and the countdown, so paused groups stay
			// listed for resuming.
			if (!this.LoopingEnabled || this.isPaused)
			{
				return;
			}
			for (int i = 0; i < this.playingGroups.Count; i++)
			{
				if (!this.playingGroups[i].IsPlaying)
				{
					this.playingGroups.RemoveAt(i);
					i--;
				}
			}
			if (this.delayRemaining > 0f)
			{
				this.delayRemaining -= Time.deltaTime;
			}
			// The delay keeps counting while SpawnEnabled is false, so re-enabling can start a
			// sound on the next frame.
			if (this.delayRemaining > 0f || this.allGroups == null || this.allGroups.Count <= 0)
			{
				return;
			}
			if (!this.SpawnEnabled)
			{
				return;
			}
			if (this.playingGroups.Count >= this.MaxSimultaneous)
			{
				return;
			}
			if (this.MaxListenDistance > 0f)
			{
				// Squared distances avoid a square root: with 150, a listener 160 away gives 25600
				// > 22500, so nothing starts.
				if ((this.cachedTransform.position - this.listenerTransform.position).sqrMagnitude > this.MaxListenDistance * this.MaxListenDistance)
				{
					return;
				}
			}
			// Raises MaxDelay for good so the random spread below is never negative.
			if (this.MinDelay > this.MaxDelay)
			{
				this.MaxDelay = this.MinDelay;
			}
			int index = UnityEngine.Random.Range(0, this.availableGroups.Count);
			this.playingGroups.Add(this.availableGroups[index]);
			this.availableGroups[index].Volume = this.Volume;
			this.availableGroups[index].Play();
			// With MinDelay 3, MaxDelay 5 and a draw of 0.5, the next sound waits 4 seconds.
			this.delayRemaining = this.MinDelay + UnityEngine.Random.Range(0f, 1f) * (this.MaxDelay - this.MinDelay);
			if (this.RemoveAfterPlay)
			{
				this.availableGroups.RemoveAt(index);
				if (this.availableGroups.Count <= 0)
				{
					this.availableGroups.AddRange(this.allGroups);
				}
			}
		}
	}
}
