/*
 * Feeds per-frame driving input from one of five selectable control schemes into the
 * CurrentControls array inherited from ControlStateSender. The constructor builds the scheme list
 * before loading profile settings, because LoadSettings walks Bindings both to load each scheme
 * and to find the saved active one. Each UpdateControls call updates the active scheme and copies
 * its pedal value into slot 0, its steering into slot 1 and its keyboard steer into slot 4. Those
 * values go in either directly or through a five-sample running average. SaveSettings writes
 * camera tilt, the scheme name and each scheme's own settings to the current profile, and reloads
 * when anything changed.
 */
namespace App.Screens
{
	using AmbientAudio;
	using App.Controls;
	using App.Flow;
	using App.Globals;
	using LightmapTransfer;
	using System.Collections.Generic;
	using UnityEngine;
	
	public class ControlSchemeInput : ControlStateSender
	{
		private const int SmoothingWindow = 5;
		
		private bool smoothingEnabled;
		
		/// <summary>
		/// Next write position shared by both sample buffers; it wraps from 5 back to 0 after each
		/// write.
		/// </summary>
		private int sampleIndex;
		
		private bool cameraTilt;
		
		/// <summary>
		/// Ring buffer of the last five GetSteering values; steerSamples below holds the matching
		/// GetPedal values, and both lengths must stay equal to the divisor 5 used in
		/// UpdateSmoothed.
		/// </summary>
		private float[] cameraSamples = new float[5];
		
		private float[] steerSamples = new float[5];
		
		public ControlSchemeInput()
		{
			this.smoothingEnabled = false;
			this.ActiveSlot = 0;

			// Bindings must exist before LoadSettings runs, since LoadSettings iterates it to load
			// each scheme and choose ActiveSlot.
			this.BuildSchemes();
			this.LoadSettings();
		}
		
		public PedalControl GetCurrentScheme()
		{
			// ActiveSlot is an index into Bindings; the constructor sets it to 0 and LoadSettings
			// only assigns loop indices, so it stays within the list built by BuildSchemes.
			return this.Bindings[this.ActiveSlot];
		}
		
		public int GetCurrentIndex()
		{
			return this.ActiveSlot;
		}
		
		public List<PedalControl> GetSchemes()
		{
			return this.Bindings;
		}
		
		public bool GetCameraTilt()
		{
			return this.cameraTilt;
		}

		/// <summary>
		/// List order defines ActiveSlot values: 0 TiltAuto, 1 TiltMan, 2 Digital, 3 PadAuto, 4
		/// PadMan; the saved scheme is matched by Name, not by position.
		/// </summary>
		public void BuildSchemes()
		{
			ControlSchemeInput controls = this;
			List<PedalControl> v = new List<PedalControl>();
			v.Add(new AccelerometerControl("TiltAuto", true));
			v.Add(new AccelerometerControl("TiltMan", false));
			v.Add(new SideButtonsControl("Digital"));
			v.Add(new SteeringWheelControl("PadAuto", true));
			v.Add(new SteeringWheelControl("PadMan", false));
			controls.Bindings = v;
		}

		public void LoadSettings()
		{
			XmlDictionary<string> myControls = ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Controls;
			string s = string.Empty;
			// Tilt defaults to off when the profile has no CameraTilt entry; bool.Parse throws if
			// the stored text is not a boolean.
			this.cameraTilt = false;
			if (myControls.TryGetValue("CameraTilt", out s))
			{
				this.cameraTilt = bool.Parse(s);
			}
			myControls.TryGetValue("CurrentScheme", out s);
			for (int i = 0; i < this.Bindings.Count; i++)
			{
				PedalControl item = this.Bindings[i];
				// Every scheme loads its own settings, whether or not it is the active one.
				item.LoadSettings();
				// If no scheme Name equals the stored value, ActiveSlot keeps its previous value
				// (0 right after construction).
				if (item.Name == s)
				{
					this.ActiveSlot = i;
				}
			}
		}
		
		protected override void UpdateControls()
		{
			// Averaged input is used on iPhone and Android, or anywhere the SmoothedInput runtime
			// flag is on; other platforms take the raw path.
			if (Global.IsRuntimeFlagEnabled(AdConfig.SmoothedInput) || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
			{
				this.UpdateSmoothed();
			}
			else
			{
				this.UpdateRaw();
			}
		}
		
		protected void UpdateRaw()
		{
			this.GetCurrentScheme().Update();
			float h = this.GetCurrentScheme().GetPedal();
			float v = this.GetCurrentScheme().GetSteering();
			float vincr = this.GetCurrentScheme().GetKeyboardSteer();
			this.CurrentControls[0] = h;
			this.CurrentControls[4] = vincr;
			this.CurrentControls[1] = v;
			// Slot 3 is 1 while F5 is held and 0 otherwise; slot 2 is not written by this class.
			this.CurrentControls[3] = ((!UnityEngine.Input.GetKey(KeyCode.F5)) ? 0f : 1f);
		}
		
		/// <summary>
		/// Reads the values to save from the ControlsState service rather than from this instance,
		/// and returns true when any stored value differed or was missing. For example, a stored
		/// "False" compared with IsCamTiltEnabled() true gives "True", so the comparison fails and
		/// the result becomes true.
		/// </summary>
		public bool SaveSettings()
		{
			ControlsState mat = ServiceLocator.Get<ControlsState>();
			XmlDictionary<string> myControls = ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Controls;
			bool aa = false;
			string s = string.Empty;
			if (myControls.TryGetValue("CameraTilt", out s))
			{
				aa |= !s.Equals(mat.IsCamTiltEnabled().ToString());
			}
			else
			{
				aa = true;
			}
			myControls["CameraTilt"] = mat.IsCamTiltEnabled().ToString();
			string va = string.Empty;
			if (myControls.TryGetValue("CurrentScheme", out va))
			{
				aa |= !va.Equals(mat.selectedScheme.SchemeName);
			}
			else
			{
				aa = true;
			}
			myControls["CurrentScheme"] = mat.selectedScheme.SchemeName;
			using (List<ControlsState.SchemeEntry>.Enumerator enumerator = mat.GetSchemes().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ControlsState.SchemeEntry queue = enumerator.Current;
					PedalControl skillTick = queue.Scheme;
					// The non-short-circuit |= makes every scheme's SaveSettings run, even after a
					// change has already been found.
					aa |= skillTick.SaveSettings();
				}
			}
			if (aa)
			{
				// Reloading makes this instance pick up the new active scheme and tilt setting.
				this.LoadSettings();
			}
			// The profile is written even when nothing changed.
			ServiceLocator.Get<ProfileManager>().Save();
			return aa;
		}
		
		protected void UpdateSmoothed()
		{
			this.GetCurrentScheme().Update();
			float joystickValue = this.GetCurrentScheme().GetPedal();
			float cameraPositionValue = this.GetCurrentScheme().GetSteering();
			float vincr = this.GetCurrentScheme().GetKeyboardSteer();
			// With smoothing off, values pass straight through as in UpdateRaw, except that slot 3
			// is never written here.
			if (!this.smoothingEnabled)
			{
				this.CurrentControls[0] = joystickValue;
				this.CurrentControls[1] = cameraPositionValue;
			}
			else
			{
				// Example: samples 0, 0, 0, 0, 1 average to 0.2. Before five samples exist, the
				// initial zeros pull the average down, so a first sample of 1 also gives 0.2.
				this.steerSamples[this.sampleIndex] = joystickValue;
				this.cameraSamples[this.sampleIndex++] = cameraPositionValue;
				if (this.sampleIndex >= 5)
				{
					this.sampleIndex = 0;
				}
				float ojoy = 0f;
				float ocam = 0f;
				for (int i = 0; i < 5; i++)
				{
					ojoy += this.steerSamples[i];
					ocam += this.cameraSamples[i];
				}
				this.CurrentControls[0] = ojoy / 5f;
				this.CurrentControls[1] = ocam / 5f;
			}
			this.CurrentControls[4] = vincr;
		}
	}
}
