/*
 * Drives the on-screen touch overlay for a layout with a movable steering pad plus brake and
 * throttle buttons, on top of the brake and throttle handling in TouchControls. The constructor
 * fixes the starting positions. Each Update first defers to the base class and then shows the
 * inputs once. After three seconds it hands any untouched element to BeginFade. While the pad is
 * held, the pad sits at the touch origin and the thumb follows the finger within the pad's width.
 */
namespace App.Controls
{
	public class PadControls : TouchControls
	{
		private bool initialFadeDone = false;
		
		protected App.Controls.SteeringWheelControl PadController;
		
		/// <summary>
		/// Thumb size as a fraction of the screen, taken once from the thumb's pixel inset; only
		/// its y is used, to keep the pad vertically on screen.
		/// </summary>
		private UnityEngine.Vector2 thumbSize;
		
		protected UnityEngine.Transform PadTransform;
		protected UnityEngine.Transform ThumbTransform;
		
		private bool padHeld = false;
		
		private float elapsed = 0f;
		
		private bool inputsShown = false;
		
		public PadControls(App.Controls.PedalControl controller) : base(controller)
		{
			PadTransform = PadBackground.transform;
			ThumbTransform = PadThumb.transform;
			thumbSize = new UnityEngine.Vector2(PadThumb.pixelInset.width / UnityEngine.Screen.width, PadThumb.pixelInset.height / UnityEngine.Screen.height);
			// The same controller cast to SteeringWheelControl; Update reads the thumb area and
			// the touch origin through it.
			PadController = (controller as App.Controls.SteeringWheelControl);
			// Pad input, pad and thumb all start at the same normalized screen point; the brake
			// sits lower right alone in single-axis mode, or above the throttle otherwise.
			UnityEngine.Vector3 vector = new UnityEngine.Vector3(0.25f, 0.2f, 0f);
			PadInput.transform.position = vector;
			PadTransform.position = vector;
			ThumbTransform.position = vector;
			if (controller.IsSingleAxis())
			{
				BrakeInput.transform.position = new UnityEngine.Vector3(0.92f, 0.1f, 0f);
			}
			else
			{
				BrakeInput.transform.position = new UnityEngine.Vector3(0.92f, 0.3f, 0f);
				ThrottleInput.transform.position = new UnityEngine.Vector3(0.92f, 0.1f, 0f);
			}
		}
		
		public UnityEngine.GUITexture PadBackgroundTexture()
		{
			return PadBackground;
		}
		
		public override bool Update()
		{
			if (!base.Update())
			{
				return false;
			}
			if (!inputsShown)
			{
				App.Globals.Global.SetActiveRecursive(BrakeInput, true);
				App.Globals.Global.SetActiveRecursive(ThrottleInput, !PadController.IsSingleAxis());
				App.Globals.Global.SetActiveRecursive(PadInput, true);
				inputsShown = true;
			}
			this.elapsed += deltaTime;
			// Runs once, after the accumulated deltaTime reaches three seconds; an element held at
			// that moment is skipped and handled later by the press-change checks.
			if (!initialFadeDone && elapsed >= 3f)
			{
				if (!PadController.GetBrakeArea().IsPressed())
				{
					this.BeginFade(BrakeButton);
				}
				if (!PadController.GetThrottleArea().IsPressed())
				{
					this.BeginFade(ThrottleButton);
				}
				if (!PadController.GetThumbArea().IsPressed())
				{
					this.BeginFade(PadThumb);
					this.BeginFade(PadBackground);
				}
				initialFadeDone = true;
			}
			// Acts only on a change of thumb press, so EndFade and BeginFade are called once per
			// press and once per release rather than every frame.
			if (PadController.GetThumbArea().IsPressed() != padHeld)
			{
				padHeld = PadController.GetThumbArea().IsPressed();
				if (padHeld)
				{
					this.EndFade(PadBackground);
					this.EndFade(PadThumb);
					App.Globals.Global.SetActiveRecursive(PadInput, true);
				}
				else
				{
					this.BeginFade(PadBackground);
					this.BeginFade(PadThumb);
				}
			}
			if (padHeld)
			{
				UnityEngine.Vector2 vector = PadController.TouchOrigin;
				UnityEngine.Vector2 vector2 = PadController.GetThumbArea().NormalizedPosition;
				float num = PadBackground.pixelInset.width * 0.5f / UnityEngine.Screen.width;
				float num2 = PadThumb.pixelInset.width * 0.5f / UnityEngine.Screen.width;
				// Pad y is clamped to [half thumb height, 1 - half thumb height] so the pad stays
				// on screen; x is not clamped.
				float num3 = thumbSize.y * 0.5f;
				float num4 = 1f - thumbSize.y * 0.5f;
				if (vector.y < num3)
				{
					vector.y = num3;
				}
				else if (vector.y > num4)
				{
					vector.y = num4;
				}
				this.PadTransform.position = new UnityEngine.Vector3(vector.x, vector.y, 0f);
				// The thumb may lie at most (pad half width - thumb half width) from the pad
				// centre in x. Example: a 200 px pad and an 80 px thumb on a 1000 px screen give a
				// limit of 0.06, so origin x 0.3 with the finger at 0.45 puts the thumb at 0.36.
				UnityEngine.Vector2 vector3 = vector - vector2;
				if (AppControl.MathUtil.Abs(vector3.x) > num - num2)
				{
					vector2.x = (vector.x += ((vector3.x <= 0f) ? (num - num2) : (-(num - num2))));
				}
				// The thumb moves only sideways: its y is locked to the clamped pad y.
				vector2.y = vector.y;
				this.ThumbTransform.position = new UnityEngine.Vector3(vector2.x, vector2.y, 0f);
			}
			return true;
		}
	}
}
