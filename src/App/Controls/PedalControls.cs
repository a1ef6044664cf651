/*
 * Touch overlay for a pedal-only layout: the base class tracks brake and throttle presses, while
 * this class places the buttons, shows them once, and after three seconds hands any unpressed
 * button to BeginFade.
 */
namespace App.Controls
{
	public class PedalControls : TouchControls
	{
		private bool singleAxis;
		
		private bool initialFadeDone = false;
		
		private float elapsed = 0f;
		
		private bool inputsShown = false;
		
		public PedalControls(App.Controls.PedalControl controller) : base(controller)
		{
			// The throttle input is only placed and shown when the controller has two axes.
			singleAxis = controller.IsSingleAxis();
			if (singleAxis)
			{
				BrakeInput.transform.position = new UnityEngine.Vector3(0.08f, 0.1f, 0f);
			}
			else
			{
				BrakeInput.transform.position = new UnityEngine.Vector3(0.08f, 0.1f, 0f);
				ThrottleInput.transform.position = new UnityEngine.Vector3(0.92f, 0.1f, 0f);
			}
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
				App.Globals.Global.SetActiveRecursive(ThrottleInput, !singleAxis);
				inputsShown = true;
			}
			this.elapsed += deltaTime;
			if (!initialFadeDone && elapsed >= 3f)
			{
				if (!Controller.GetBrakeArea().IsPressed())
				{
					this.BeginFade(BrakeButton);
				}
				if (!Controller.GetThrottleArea().IsPressed())
				{
					this.BeginFade(ThrottleButton);
				}
				initialFadeDone = true;
			}
			return true;
		}
	}
}
