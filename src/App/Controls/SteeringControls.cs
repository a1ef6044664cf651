/*
 * Touch overlay for left and right steering buttons plus a centred brake. The base class handles
 * the brake, and this class adds the side buttons, read through the controller cast to
 * SideButtonsControl. Update shows all three inputs once and, after three seconds, hands unpressed
 * buttons to BeginFade. On each press it moves the button under the finger after ClampPosition
 * adjusts the point.
 */
namespace App.Controls
{
	public class SteeringControls : TouchControls
	{
		private bool initialFadeDone = false;
		
		private bool leftHeld = false;
		private bool rightHeld = false;
		
		private float elapsed = 0f;
		
		private App.Controls.SideButtonsControl sideControl = null;
		
		private UnityEngine.Transform leftTransform;
		private UnityEngine.Transform rightTransform;
		
		private bool inputsShown = false;
		
		public SteeringControls(App.Controls.PedalControl controller) : base(controller)
		{
			sideControl = (controller as App.Controls.SideButtonsControl);
			leftTransform = LeftInput.transform;
			rightTransform = RightInput.transform;
			// Both side buttons start at the bottom corners and the brake at the bottom centre, in
			// normalized screen coordinates.
			leftTransform.position = new UnityEngine.Vector3(0.08f, 0.1f, 0f);
			rightTransform.position = new UnityEngine.Vector3(0.92f, 0.1f, 0f);
			BrakeTransform.position = new UnityEngine.Vector3(0.5f, 0.1f, 0f);
		}
		
		public override bool Update()
		{
			if (!base.Update())
			{
				return false;
			}
			if (!inputsShown)
			{
				App.Globals.Global.SetActiveRecursive(LeftInput, true);
				App.Globals.Global.SetActiveRecursive(RightInput, true);
				App.Globals.Global.SetActiveRecursive(BrakeInput, true);
				inputsShown = true;
			}
			this.elapsed += deltaTime;
			// The one-time fade covers all three buttons, skipping any that is held when the three
			// seconds are up.
			if (!initialFadeDone && elapsed >= 3f)
			{
				if (!sideControl.GetLeftButtonArea().IsPressed())
				{
					this.BeginFade(LeftButton);
				}
				if (!sideControl.GetRightButtonArea().IsPressed())
				{
					this.BeginFade(RightButton);
				}
				if (!Controller.GetBrakeArea().IsPressed())
				{
					this.BeginFade(BrakeButton);
				}
				initialFadeDone = true;
			}
			// Each side button keeps its own held flag, so press and release are each handled once
			// per change; the clamped Vector2 becomes a position with z 0.
			if (sideControl.GetRightButtonArea().IsPressed() != rightHeld)
			{
				rightHeld = sideControl.GetRightButtonArea().IsPressed();
				if (rightHeld)
				{
					this.EndFade(RightButton);
					App.Globals.Global.SetActiveRecursive(RightInput, true);
					UnityEngine.Vector2 vector = sideControl.GetRightButtonArea().NormalizedPosition;
					this.ClampPosition(RightButton, ref vector);
					rightTransform.position = vector;
				}
				else
				{
					this.BeginFade(RightButton);
				}
			}
			if (sideControl.GetLeftButtonArea().IsPressed() != leftHeld)
			{
				leftHeld = sideControl.GetLeftButtonArea().IsPressed();
				if (leftHeld)
				{
					this.EndFade(LeftButton);
					App.Globals.Global.SetActiveRecursive(LeftInput, true);
					UnityEngine.Vector2 vector2 = sideControl.GetLeftButtonArea().NormalizedPosition;
					this.ClampPosition(LeftButton, ref vector2);
					leftTransform.position = vector2;
				}
				else
				{
					this.BeginFade(LeftButton);
				}
			}
			return true;
		}
	}
}
