/*
 * Input control for replay speed. The screen is split into a slower touch area on the left half
 * and a faster one starting at the middle, and the Plus and Minus keys do the same job.
 * FasterPressed and SlowerPressed are cleared on each keyboard update and each touch, then set
 * only on the frame a key or the mouse button goes down.
 */
using System;
namespace App.Replay
{
	public class SpeedButtonsControl : App.Controls.InputControl
	{
		public App.Controls.TouchArea FasterButton;
		
		public App.Controls.TouchArea SlowerButton;
		
		public bool FasterPressed = false;
		
		public bool SlowerPressed = false;
		
		public SpeedButtonsControl(string name) : base(name)
		{
			// Both areas start at the bottom edge with the inherited buttonHeight; the faster area
			// starts at half the screen width.
			SlowerButton = new App.Controls.TouchArea("Slower", new UnityEngine.Rect(0f, 0f, (float)UnityEngine.Screen.width * 0.5f, buttonHeight));
			FasterButton = new App.Controls.TouchArea("Faster", new UnityEngine.Rect((float)UnityEngine.Screen.width * 0.5f, 0f, (float)UnityEngine.Screen.width, buttonHeight));
		}
		
		protected override void ReleaseFinger(int finger)
		{
			base.ReleaseFinger(finger);
			SlowerButton.Release(finger);
			FasterButton.Release(finger);
		}
		
		protected override void UpdateKeyboard()
		{
			base.UpdateKeyboard();
			this.FasterPressed = false;
			this.SlowerPressed = false;
			// Plus is checked first, so if both keys go down on the same frame only FasterPressed
			// is set.
			if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Plus) || UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.KeypadPlus))
			{
				this.FasterPressed = true;
			}
			else if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Minus) || UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.KeypadMinus))
			{
				this.SlowerPressed = true;
			}
		}
		
		protected override void HandleTouch(UnityEngine.Touch touch)
		{
			base.HandleTouch(touch);
			SlowerButton.HandleTouch(touch);
			FasterButton.HandleTouch(touch);
			this.FasterPressed = false;
			this.SlowerPressed = false;
			// This pointer test is separate from the touch areas' own state and sets a flag only
			// on the mouse-down frame; the slower area is tested first.
			if (UnityEngine.Input.GetMouseButtonDown(0))
			{
				if (SlowerButton.Bounds.Contains(LightmapTransfer.ActionQueue.GetPointerPosition()))
				{
					this.SlowerPressed = true;
				}
				else if (FasterButton.Bounds.Contains(LightmapTransfer.ActionQueue.GetPointerPosition()))
				{
					this.FasterPressed = true;
				}
			}
		}
	}
}
