/*
 * Lets a renderer stand in for the renderers under a set of target transforms. While active, it
 * saves and disables every renderer beneath each target and forces its own renderer on.
 * Deactivating puts the saved enabled flags back. A Restore call with transfer on also copies this
 * renderer's lightmap index and tiling offset onto them. Targets are kept both as transform
 * references and as scene paths, and SyncTargets rebuilds whichever list is behind from the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Globals;
using UnityEngine;

namespace LightmapTransfer
{
	public class LightmapSwitcher : MonoBehaviour
	{
		public bool transferEnabled = true;
		
		public List <Transform> targetTransforms = new List <Transform>();
		
		public List <string> targetPaths = new List <string>();
		
		/// <summary>
		/// For each key, the flag at index i belongs to the renderer at index i of the matching
		/// hiddenRenderers list.
		/// </summary>
		private Dictionary <Transform, List <bool>> savedEnabledStates = new Dictionary <Transform, List <bool>>();
		
		private Dictionary <Transform, List <Renderer>> hiddenRenderers = new Dictionary <Transform, List <Renderer>>();
		
		private bool ownRendererWasEnabled;
		
		private bool active;
		
		public bool Active
		{
			get
			{
				return this.active;
			}
			set
			{
				if (value == this.active)
				{
					return;
				}
				this.active = value;
				if (this.active)
				{
					this.HideTargets();
				}
				else
				{
					// Deactivating through the property restores the enabled flags only and copies
					// no lightmap data.
					this.Restore(false);
				}
			}
		}
		
		public void SyncTargets()
		{
			if (this.transform == null || this.transform.gameObject == null || !this.transform.gameObject.activeInHierarchy)
			{
				return;
			}
			// More transforms than paths, such as 3 against 2, means the paths are regenerated
			// from the transforms.
			if (this.targetTransforms.Count > this.targetPaths.Count)
			{
				this.targetPaths.Clear();
				foreach (Transform current in this.targetTransforms)
				{
					this.targetPaths.Add(this.GetPath(current));
				}
			}
			else if (this.targetPaths.Count > 0 && (this.targetPaths.Count > this.targetTransforms.Count || (this.targetTransforms.Count > 0 && this.targetTransforms[0] == null)))
			{
				// Paths win when they outnumber the transforms or the first transform reference is
				// null; a path that resolves to nothing adds a null entry.
				this.targetTransforms.Clear();
				foreach (string current2 in this.targetPaths)
				{
					this.targetTransforms.Add(this.FindTransform(current2));
				}
			}
		}
		
		public void Restore(bool transferLightmap = true)
		{
			Renderer renderer = base.renderer;
			// Without transfer or an own renderer, the saved state is dropped and the targets are
			// not re-enabled.
			if (!this.transferEnabled || renderer == null)
			{
				this.hiddenRenderers.Clear();
				this.savedEnabledStates.Clear();
				return;
			}
			foreach (var current in this.hiddenRenderers)
			{
				Transform key = current.Key;
				List <Renderer> value = current.Value;
				for (int i = 0; i < value.Count; i++)
				{
					if (value[i] != null)
					{
						value[i].enabled = this.savedEnabledStates[key][i];
						if (transferLightmap)
						{
							Global.LogInfo("Transfer lightmap from " + base.name + " -> " + value[i].name);
							value[i].lightmapIndex = renderer.lightmapIndex;
							value[i].lightmapTilingOffset = renderer.lightmapTilingOffset;
						}
					}
				}
			}
			this.hiddenRenderers.Clear();
			this.savedEnabledStates.Clear();
			renderer.enabled = this.ownRendererWasEnabled;
			// Clearing active here is why Refresh has to set it back afterwards.
			this.active = false;
		}
		
		public void Refresh()
		{
			if (this.active)
			{
				// Refresh re-applies the lightmap copy, then hides the targets again from a fresh
				// snapshot.
				this.Restore(true);
				this.active = true;
			}
			this.HideTargets();
		}
		
		private Transform FindTransform(string path)
		{
			GameObject gameObject = GameObject.Find(path);
			if (gameObject == null)
			{
				// Fallback on the last segment, so "/Level/Lamp" retries as "Lamp".
				int num = path.LastIndexOf("/");
				if (num >= 0 && path.Length > 1)
				{
					gameObject = GameObject.Find(path.Substring(num + 1));
					if (gameObject != null)
					{
						Global.LogWarning("Could not find " + path + ". Using fallback obj: " + this.GetPath(gameObject.transform), null);
					}
				}
			}
			if (gameObject != null)
			{
				return gameObject.transform;
			}
			return null;
		}
		
		private string GetPath(Transform target)
		{
			if (target.parent == null)
			{
				// The root gets the leading slash, so Lamp under root Level yields "/Level/Lamp".
				return "/" + target.name;
			}
			return this.GetPath(target.parent) + "/" + target.name;
		}
		
		private void HideTargets()
		{
			this.hiddenRenderers.Clear();
			this.savedEnabledStates.Clear();
			if (!this.transferEnabled || base.renderer == null)
			{
				return;
			}
			// Saved so that Restore can return the own renderer to its prior state.
			this.ownRendererWasEnabled = base.renderer.enabled;
			base.renderer.enabled = true;
			foreach (Transform current in this.targetTransforms)
			{
				if (current == null)
				{
					continue;
				}
				List <Renderer> list = (from Renderer x in current.GetComponentsInChildren<Renderer>()
				select x).ToList <Renderer>();
				List <bool> list2 = new List <bool>();
				foreach (Renderer current2 in list)
				{
					list2.Add(current2.enabled);
					current2.enabled = false;
				}
				this.hiddenRenderers.Add(current, list);
				this.savedEnabledStates.Add(current, list2);
			}
		}
	}
}
