/*
 * Base of the touch overlays. It looks up the shared input objects and button textures by scene
 * name, registers each texture's starting alpha with the ElementFader base, scales the textures,
 * and tracks brake and throttle presses. Subclasses call base.Update first and stop when it
 * returns false. On a press change a button's texture goes to EndFade and its input is moved under
 * the finger; on release the texture goes to BeginFade.
 */
namespace App.Controls
{
	public class TouchControls : ElementFader
	{
		protected bool BrakeHeld = false;
		/// <summary>
		/// Set from IsSingleAxis; when true, throttle presses are ignored in Update.
		/// </summary>
		protected bool ThrottleAutomatic;
		
		protected UnityEngine.GameObject BrakeInput;
		protected UnityEngine.GameObject LeftInput;
		
		protected UnityEngine.GameObject PadInput;
		protected UnityEngine.GameObject RightInput;
		
		protected UnityEngine.GameObject InputRoot;
		protected UnityEngine.GameObject ThrottleInput;
		
		protected App.Controls.PedalControl Controller;
		
		protected UnityEngine.GUITexture BrakeButton;
		protected UnityEngine.GUITexture LeftButton;
		
		protected UnityEngine.GUITexture PadBackground;
		protected UnityEngine.GUITexture PadThumb;
		
		protected UnityEngine.GUITexture RightButton;
		protected UnityEngine.GUITexture ThrottleButton;
		
		protected bool ThrottleHeld = false;
		
		protected UnityEngine.Transform BrakeTransform;
		protected UnityEngine.Transform ThrottleTransform;
		
		public TouchControls(App.Controls.PedalControl controller) : base()
		{
			Controller = controller;
			ThrottleAutomatic = controller.IsSingleAxis();
			// The Input root is activated recursively before the Find calls because
			// GameObject.Find returns only active objects; every name looked up below must exist,
			// or the GetComponent and transform reads fail on null.
			InputRoot = UnityEngine.GameObject.Find("Input");
			App.Globals.Global.SetActiveRecursive(InputRoot, true);
			PadInput = UnityEngine.GameObject.Find("InputPad");
			BrakeInput = UnityEngine.GameObject.Find("InputBrake");
			ThrottleInput = UnityEngine.GameObject.Find("InputThrottle");
			LeftInput = UnityEngine.GameObject.Find("InputLeft");
			RightInput = UnityEngine.GameObject.Find("InputRight");
			LeftButton = UnityEngine.GameObject.Find("Left").GetComponent<UnityEngine.GUITexture>();
			RightButton = UnityEngine.GameObject.Find("Right").GetComponent<UnityEngine.GUITexture>();
			BrakeButton = UnityEngine.GameObject.Find("Brake").GetComponent<UnityEngine.GUITexture>();
			ThrottleButton = UnityEngine.GameObject.Find("Throttle").GetComponent<UnityEngine.GUITexture>();
			PadBackground = UnityEngine.GameObject.Find("InputPadBackground").GetComponent<UnityEngine.GUITexture>();
			PadThumb = UnityEngine.GameObject.Find("InputPadThumb").GetComponent<UnityEngine.GUITexture>();
			// Each texture's alpha as found in the scene is stored in the inherited baseAlphas,
			// keyed by texture.
			baseAlphas.Add(LeftButton, LeftButton.color.a);
			baseAlphas.Add(RightButton, RightButton.color.a);
			baseAlphas.Add(BrakeButton, BrakeButton.color.a);
			baseAlphas.Add(ThrottleButton, ThrottleButton.color.a);
			baseAlphas.Add(PadBackground, PadBackground.color.a);
			baseAlphas.Add(PadThumb, PadThumb.color.a);
			BrakeTransform = BrakeInput.transform;
			ThrottleTransform = ThrottleInput.transform;
		}
		
		public override void OnFrame()
		{
			// Leaves the Input root active but every child below it inactive; the
			// SetActiveRecursive calls in the Update methods turn inputs back on.
			App.Globals.Global.SetActiveRecursive(InputRoot, false);
			InputRoot.SetActive(true);
		}
		
		public override void ApplyValues(float scaleX, float scaleY)
		{
			base.ApplyValues(scaleX, scaleY);
			this.SetTextureScaleClamped(LeftButton, scaleX, scaleY);
			this.SetTextureScaleClamped(RightButton, scaleX, scaleY);
			this.SetTextureScaleClamped(BrakeButton, scaleX, scaleY);
			this.SetTextureScaleClamped(ThrottleButton, scaleX, scaleY);
			this.SetTextureScaleClamped(PadBackground, scaleX, scaleY);
			this.SetTextureScaleClamped(PadThumb, scaleX, scaleY);
		}
		
		public override bool Update()
		{
			if (!base.Update())
			{
				return false;
			}
			// Compares against the stored flag so the branch runs only on the frame the brake
			// press changes; the touch position passes through ClampPosition before it becomes the
			// brake input's position.
			if (Controller.GetBrakeArea().IsPressed() != BrakeHeld)
			{
				BrakeHeld = Controller.GetBrakeArea().IsPressed();
				if (BrakeHeld)
				{
					this.EndFade(BrakeButton);
					App.Globals.Global.SetActiveRecursive(BrakeInput, true);
					UnityEngine.Vector2 vector = Controller.GetBrakeArea().NormalizedPosition;
					this.ClampPosition(BrakeButton, ref vector);
					BrakeTransform.position = vector;
				}
				else
				{
					this.BeginFade(BrakeButton);
				}
			}
			// With an automatic throttle the whole check is skipped, so ThrottleHeld stays false
			// and the throttle input is never moved here.
			if (!ThrottleAutomatic && Controller.GetThrottleArea().IsPressed() != ThrottleHeld)
			{
				ThrottleHeld = Controller.GetThrottleArea().IsPressed();
				if (ThrottleHeld)
				{
					this.EndFade(ThrottleButton);
					App.Globals.Global.SetActiveRecursive(ThrottleInput, true);
					UnityEngine.Vector2 vector2 = Controller.GetThrottleArea().NormalizedPosition;
					this.ClampPosition(ThrottleButton, ref vector2);
					ThrottleTransform.position = vector2;
				}
				else
				{
					this.BeginFade(ThrottleButton);
				}
			}
			return true;
		}
	}
}
