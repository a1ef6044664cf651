/*
 * Writes a skier's control values into a key event stream once per frame. A subclass fills
 * CurrentControls through UpdateControls; while the camera-target skier is stopped, all six values
 * are forced to zero instead. The first Update after construction or after ResetSent writes all
 * six controls. Later calls write only the controls that differ from the previous frame.
 */
using System;

namespace AmbientAudio {
	public abstract class ControlStateSender {
		public enum Controls {
			THROTTLE,
			STEERING_ANALOG,
			JUMP,
			QUICKCP,
			STEERING_DIGITAL,
			ACTION,
			QUANTITY
		}
		
		/// <summary>
		/// Indexed by the Controls values; QUANTITY is 6, so the array has one slot per control
		/// from THROTTLE to ACTION.
		/// </summary>
		protected float[] CurrentControls = new float[(int)Controls.QUANTITY];
		
		protected float[] PreviousControls = new float[(int)Controls.QUANTITY];

		/// <summary>
		/// False until the first full write; ResetSent clears it, so the next Update writes every
		/// control again.
		/// </summary>
		protected bool HasSent;

		protected RaceTrackController Input;

		protected int ActiveSlot;

		protected System.Collections.Generic.List<App.Controls.PedalControl> Bindings;
		
		public ControlStateSender() {
			Input = LightmapTransfer.ServiceLocator.Get<RaceTrackController>();
		}
		
		public void ResetSent() {
			HasSent = false;
		}
		
		public void Update(ref Geometry.KeyEventStream keyEvents, int frame) {
			if (keyEvents == null) {
				return;
			}

			if (((App.Replay.SkierBase) Input.World().CameraTargetSkier).IsStopped()) {
				for (int i = 0; i < 6; i++) {
					CurrentControls[i] = 0f;
				}
			} else {
				UpdateControls();
			}
			if (!HasSent) {
				HasSent = true;
				for (int control = 0; control < 6; control++) {
					keyEvents.AddKeyEvent(frame, control, CurrentControls[control]);
				}
			} else {
				for (int control = 0; control < 6; control++) {
					if (CurrentControls[control] != PreviousControls[control]) {
						keyEvents.AddKeyEvent(frame, control, CurrentControls[control]);
					}
				}
			}
			
			// The copy comes after the comparison so the next frame compares against the values
			// just written.
			CurrentControls.CopyTo(PreviousControls, 0);
		}

		protected abstract void UpdateControls();
	}
}
