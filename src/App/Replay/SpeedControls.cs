/*
 * Replay speed overlay that shows slower and faster buttons and a speed indicator made of a
 * texture and a text, with fading through the ElementFader base. Button state comes from the
 * SpeedButtonsControl passed in. Update shows the buttons once and, after three seconds, hands
 * unpressed elements to BeginFade. It moves a button under the finger on press and keeps the speed
 * indicator shown while either button is held.
 */
namespace App.Replay
{
	public class SpeedControls : App.Controls.ElementFader
	{
		public UnityEngine.GUIText TextSpeed;
		
		protected SpeedButtonsControl SpeedButtons;
		
		private bool fasterHeld = false;
		
		/// <summary>
		/// Starts at its default false until the one-time fade runs.
		/// </summary>
		private bool initialFadeDone;
		
		protected UnityEngine.GameObject FasterButtonObject;
		protected UnityEngine.GameObject ReplayObject;
		
		protected UnityEngine.GameObject SlowerButtonObject;
		protected UnityEngine.GameObject ReplaySpeedObject;
		
		private bool slowerHeld = false;
		
		protected UnityEngine.GUITexture FasterTexture;
		protected UnityEngine.GUITexture SlowerTexture;
		
		protected UnityEngine.GUITexture SpeedTexture;
		
		private float elapsed = 0f;
		
		private UnityEngine.Transform fasterTransform;
		private UnityEngine.Transform slowerTransform;
		
		private bool inputsShown = false;
		
		public SpeedControls(App.Replay.SpeedButtonsControl buttons) : base()
		{
			SpeedButtons = buttons;
			// The Input hierarchy is activated so GameObject.Find can see the objects under it; at
			// the end it is deactivated again, with only its root and the Replay object switched
			// back on.
			UnityEngine.GameObject gameObject = UnityEngine.GameObject.Find("Input");
			App.Globals.Global.SetActiveRecursive(gameObject, true);
			ReplayObject = UnityEngine.GameObject.Find("Replay");
			SlowerButtonObject = UnityEngine.GameObject.Find("ButtonSlower");
			FasterButtonObject = UnityEngine.GameObject.Find("ButtonFaster");
			ReplaySpeedObject = UnityEngine.GameObject.Find("ReplaySpeed");
			SlowerTexture = UnityEngine.GameObject.Find("Slower").GetComponent<UnityEngine.GUITexture>();
			FasterTexture = UnityEngine.GameObject.Find("Faster").GetComponent<UnityEngine.GUITexture>();
			SpeedTexture = UnityEngine.GameObject.Find("Speed").GetComponent<UnityEngine.GUITexture>();
			TextSpeed = UnityEngine.GameObject.Find("SpeedText").GetComponent<UnityEngine.GUIText>();
			baseAlphas.Add(SlowerTexture, SlowerTexture.color.a);
			baseAlphas.Add(FasterTexture, FasterTexture.color.a);
			baseAlphas.Add(SpeedTexture, SpeedTexture.color.a);
			// The text's alpha comes from its material colour, while the textures use their own
			// colour.
			baseAlphas.Add(TextSpeed, TextSpeed.material.color.a);
			slowerTransform = SlowerButtonObject.transform;
			fasterTransform = FasterButtonObject.transform;
			// Slower starts at the bottom left and faster at the bottom right, in normalized
			// screen coordinates.
			slowerTransform.position = new UnityEngine.Vector3(0.08f, 0.1f, 0f);
			fasterTransform.position = new UnityEngine.Vector3(0.92f, 0.1f, 0f);
			App.Globals.Global.SetActiveRecursive(gameObject, false);
			gameObject.SetActive(true);
			ReplayObject.SetActive(true);
		}
		
		public override void OnFrame()
		{
			// Leaves Replay active but every child under it inactive; Update's SetActiveRecursive
			// calls turn the pressed inputs back on.
			App.Globals.Global.SetActiveRecursive(ReplayObject, false);
			ReplayObject.SetActive(true);
		}
		
		public override void ApplyValues(float scaleX, float scaleY)
		{
			base.ApplyValues(scaleX, scaleY);
			this.SetTextureScaleClamped(FasterTexture, scaleX, scaleY);
			this.SetTextureScaleClamped(SlowerTexture, scaleX, scaleY);
			this.SetTextureScaleClamped(SpeedTexture, scaleX, scaleY);
		}
		
		public override bool Update()
		{
			if (!base.Update())
			{
				return false;
			}
			if (!inputsShown)
			{
				App.Globals.Global.SetActiveRecursive(SlowerButtonObject, true);
				App.Globals.Global.SetActiveRecursive(FasterButtonObject, true);
				App.Globals.Global.SetActiveRecursive(ReplaySpeedObject, true);
				inputsShown = true;
			}
			this.elapsed += deltaTime;
			if (!initialFadeDone && elapsed >= 3f)
			{
				// The speed indicator is faded only if neither button is held at the three-second
				// mark, while each button is checked on its own.
				if (!SpeedButtons.SlowerButton.IsPressed() && !SpeedButtons.FasterButton.IsPressed())
				{
					this.BeginFade(SpeedTexture);
					this.BeginFade(TextSpeed);
				}
				if (!SpeedButtons.SlowerButton.IsPressed())
				{
					this.BeginFade(SlowerTexture);
				}
				if (!SpeedButtons.FasterButton.IsPressed())
				{
					this.BeginFade(FasterTexture);
				}
				initialFadeDone = true;
			}
			// flag and flag2 record whether the slower or the faster press changed this frame, so
			// the speed indicator is updated only on a change.
			bool flag = false;
			bool flag2 = false;
			if (SpeedButtons.SlowerButton.IsPressed() != slowerHeld)
			{
				flag = true;
				slowerHeld = SpeedButtons.SlowerButton.IsPressed();
				if (slowerHeld)
				{
					this.EndFade(SlowerTexture);
					App.Globals.Global.SetActiveRecursive(SlowerButtonObject, true);
					UnityEngine.Vector2 vector = SpeedButtons.SlowerButton.NormalizedPosition;
					this.ClampPosition(SlowerTexture, ref vector);
					slowerTransform.position = vector;
				}
				else
				{
					this.BeginFade(SlowerTexture);
				}
			}
			if (SpeedButtons.FasterButton.IsPressed() != fasterHeld)
			{
				flag2 = true;
				fasterHeld = SpeedButtons.FasterButton.IsPressed();
				if (fasterHeld)
				{
					this.EndFade(FasterTexture);
					App.Globals.Global.SetActiveRecursive(FasterButtonObject, true);
					UnityEngine.Vector2 vector2 = SpeedButtons.FasterButton.NormalizedPosition;
					this.ClampPosition(FasterTexture, ref vector2);
					fasterTransform.position = vector2;
				}
				else
				{
					this.BeginFade(FasterTexture);
				}
			}
			// Example: with slower still held and faster just released, only flag2 is set;
			// slowerHeld is true, so the indicator stays shown. Once both are released it goes to
			// BeginFade.
			if (flag || flag2)
			{
				if (slowerHeld || fasterHeld)
				{
					this.EndFade(TextSpeed);
					this.EndFade(SpeedTexture);
					App.Globals.Global.SetActiveRecursive(ReplaySpeedObject, true);
				}
				else
				{
					this.BeginFade(TextSpeed);
					this.BeginFade(SpeedTexture);
				}
			}
			return true;
		}
	}
}
