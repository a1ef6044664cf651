/*
 * Race HUD that binds named scene objects to HudElement wrappers and scales them against a 960×640
 * reference. It swaps the player panel texture as race states are entered, builds the
 * touch-control widget that matches the current control scheme, and reports taps on the camera and
 * pit areas. LoadLayout must run before Initialize, ResizeHud or any Show method, because they all
 * dereference the elements it creates. Initialize assigns the base panels, loads textures, then
 * resizes before setting fonts, since font sizes read the scale factors ResizeHud stores.
 */
namespace App.Screens
{
	using AmbientAudio;
	using App.Controls;
	using App.Globals;
	using App.Replay;
	using AssetStreaming;
	using LightmapTransfer;
	using System.Collections.Generic;
	using UnityEngine;
	
	public class RaceHud : global::AmbientAudio.RaceHud
	{
		public Texture2D TextureHudRacing;
		
		public Texture2D TextureHudTime;
		
		public Texture2D TextureHudTimeGreen;
		
		public Texture2D TextureHudTimeRed;
		
		public Texture2D TextureHudTimeSingle;

		private HudElement cameraButton;
		
		private HudElement ghostElement;
		
		private HudElement onlineTimeElement;
		
		private HudElement playerElement;
		
		private HudElement replayElement;
		
		private HudElement speedTextElement;
		
		private HudElement speedElement;
		
		private Rect pitArea;
		
		private Rect cameraArea;
		
		private SpeedButtonsControl replayButtons;
		
		private float scaleX;
		
		private float scaleY;
		
		/// <summary>
		/// Shared by all instances and built once, on the first OnRaceEvent that has a scheme name.
		/// </summary>
		private static Dictionary<string, int> schemeIndices;
		
		/// <summary>
		/// Padding placed after a name; ShowMessage and ShowStatus use the short one when their
		/// flag is true and the long one otherwise.
		/// </summary>
		private string shortPadding = "     ";
		
		private string longPadding = "          ";
		
		/// <summary>
		/// A negative value means the speed text's original line spacing has not been captured yet.
		/// </summary>
		private float baseLineSpacing = -1f;
		
		public SpeedControls GetReplayPlayer()
		{
			return this.Widget as SpeedControls;
		}
		
		public HudElement GetCameraButton()
		{
			return this.cameraButton;
		}
		
		/// <summary>
		/// The previous widget is reset first. Replay buttons are used when the race controller is
		/// in its active state or no control is given. Otherwise the current scheme's name selects
		/// the widget: both tilt schemes get PedalControls, both pad schemes get PadControls and
		/// Digital gets SteeringControls. A name not in the table leaves the old, reset widget in
		/// place.
		/// </summary>
		public override void OnRaceEvent(PedalControl activeCtrl)
		{
			base.OnRaceEvent(activeCtrl);
			RaceTrackController mg = ServiceLocator.Get<RaceTrackController>();
			if (this.Widget != null)
			{
				this.Widget.Reset();
			}
			if (mg.IsActiveState() || activeCtrl == null)
			{
				this.replayButtons = new SpeedButtonsControl("Replay");
				this.Widget = new SpeedControls(this.replayButtons);
				this.Widget.ApplyValues(this.scaleX, this.scaleY);
			}
			else
			{
				// Assumes the controller's Camera() is a ControlSchemeInput, as RaceSession
				// creates it.
				string scheme = (mg.Camera() as ControlSchemeInput).GetCurrentScheme().Name;
				if (scheme != null)
				{
					if (RaceHud.schemeIndices == null)
					{
						// These indices only select a switch case; they do not follow the Bindings
						// order in ControlSchemeInput, where Digital is index 2.
						schemeIndices = new Dictionary<string, int>(5);
						schemeIndices.Add("TiltAuto", 0);
						schemeIndices.Add("TiltMan", 1);
						schemeIndices.Add("PadAuto", 2);
						schemeIndices.Add("PadMan", 3);
						schemeIndices.Add("Digital", 4);
					}
					int index;
					if (RaceHud.schemeIndices.TryGetValue(scheme, out index))
					{
						switch (index)
						{
						case 0:
							this.Widget = new PedalControls(activeCtrl);
							break;
						case 1:
							this.Widget = new PedalControls(activeCtrl);
							break;
						case 2:
							this.Widget = new PadControls(activeCtrl);
							break;
						case 3:
							this.Widget = new PadControls(activeCtrl);
							break;
						case 4:
							this.Widget = new SteeringControls(activeCtrl);
							break;
						}
					}
				}
			}
			if (this.Widget != null)
			{
				this.Widget.ApplyValues(this.scaleX, this.scaleY);
				// OnFrame is called at once only outside the active state.
				if (!mg.IsActiveState())
				{
					this.Widget.OnFrame();
				}
			}
		}
		
		public override void Release()
		{
			// Zeroed scales make the next ResizeHud recompute, since it returns early only when
			// both scales already match.
			this.scaleX = 0f;
			this.scaleY = 0f;
			this.speedElement = null;
			this.playerElement = null;
			this.ghostElement = null;
			this.onlineTimeElement = null;
			this.replayElement = null;
			this.cameraButton = null;
			this.speedTextElement = null;
			
			base.Release();
		}
		
		protected override void EnterBeforeStart()
		{
			base.EnterBeforeStart();
			
			bool isReplay = ServiceLocator.Get<RaceTrackController>().IsActiveState();
			this.replayElement.SetVisible(isReplay);
			
			// The two-racer time texture is used when an opponent exists, the single one
			// otherwise.
			this.SetHudTexture((this.Opponent != null) ? this.TextureHudTime : this.TextureHudTimeSingle);
		}
		
		protected override void EnterCheckpoint(int intAvgElapsedTimeMS, int oldTime)
		{
			base.EnterCheckpoint(intAvgElapsedTimeMS, oldTime);
			
			if (this.Opponent != null)
			{
				// Example: 41000 against 42000 chooses the green texture, while any equal or
				// larger value chooses red.
				bool isAhead = intAvgElapsedTimeMS >= oldTime;
				this.SetHudTexture((!isAhead) ? this.TextureHudTimeGreen : this.TextureHudTimeRed);
			}
		}
		
		protected override void EnterFinished()
		{
			base.EnterFinished();
			
			this.cameraButton.SetVisible(false);
			if (this.Opponent != null)
			{
				// Compares the two racers' final times the same way, so a tie selects the red
				// texture.
				bool isAhead = this.LocalRacer.Context.GetCurrentRound().FinalTime >= this.Opponent.Context.GetCurrentRound().FinalTime;
				this.SetHudTexture((!isAhead) ? this.TextureHudTimeGreen : this.TextureHudTimeRed);
			}
		}
		
		protected override void EnterFocus()
		{
			base.EnterFocus();
			
			this.SetHudTexture(this.TextureHudTimeSingle);
		}
		
		protected override void EnterPreCheckpoint(int distance)
		{
			base.EnterPreCheckpoint(distance);
			
			this.SetHudTexture((this.Opponent != null) ? this.TextureHudTime : this.TextureHudTimeSingle);
		}
		
		protected override void EnterRacing()
		{
			base.EnterRacing();
			
			this.SetHudTexture(this.TextureHudRacing);
		}
		
		protected override void EnterStarting()
		{
			base.EnterStarting();
			
			this.cameraButton.SetVisible(true);
			this.SetHudTexture((this.Opponent != null) ? this.TextureHudTime : this.TextureHudTimeSingle);
		}
		
		public override void Initialize()
		{
			base.Initialize();

			PlayerPanel = playerElement;
			OpponentPanel = ghostElement;
			SpeedPanel = speedElement;
			TimePanel = onlineTimeElement;
			// Each texture is loaded with the race controller as the owning host; the as cast
			// yields null if an asset is not a Texture2D.
			ServiceLocator us = ServiceLocator.Get<RaceTrackController>();
			this.TextureHudTime = (AssetBundleManager.LoadTrackedAsset((AdSlotHost)us, "Gui/Textures/Hud/HudTime.png") as Texture2D);
			this.TextureHudTimeSingle = (AssetBundleManager.LoadTrackedAsset((AdSlotHost)us, "Gui/Textures/Hud/HudTimeSingle.png") as Texture2D);
			this.TextureHudTimeRed = (AssetBundleManager.LoadTrackedAsset((AdSlotHost)us, "Gui/Textures/Hud/HudTimeRed.png") as Texture2D);
			this.TextureHudTimeGreen = (AssetBundleManager.LoadTrackedAsset((AdSlotHost)us, "Gui/Textures/Hud/HudTimeGreen.png") as Texture2D);
			this.TextureHudRacing = (AssetBundleManager.LoadTrackedAsset((AdSlotHost)us, "Gui/Textures/Hud/HudRacing.png") as Texture2D);
			
			// The first resize always proceeds because both scales start at 0.
			ResizeHud();
			UpdateFontSizes();
		}
		
		public override void LoadLayout()
		{
			this.speedElement = new HudElement("HudSpeed");
			this.playerElement = new HudElement("HudPlayer");
			this.ghostElement = new HudElement("HudGhost");
			this.onlineTimeElement = new HudElement("HudOnlineTime");
			this.replayElement = new HudElement("HudReplay");
			this.cameraButton = new HudElement("ButtonCamera");
			this.speedTextElement = new HudElement("SpeedText");
		}
		
		protected override void ShowMessage(string s, bool flag)
		{
			GUIText text = this.ghostElement.Text;
			if (text != null)
			{
				// Example: with flag false the text reads the opponent name, a colon, ten spaces,
				// then the message.
				text.text = this.OpponentName + ":" + ((!flag) ? this.longPadding : this.shortPadding) + s;
			}
		}
		
		protected override void ShowLabel(string s)
		{
			GUIText text = this.ghostElement.Text;
			if (text)
			{
				text.text = s;
			}
		}
		
		protected override void ShowInfo(string s)
		{
			// Info lines are appended under the speed text only while the speed panel is visible.
			if (!this.SpeedPanel.IsVisible())
			{
				return;
			}
			GUIText text = this.speedElement.Text;
			text.text = text.text + "\n" + s;
		}
		
		protected override void ShowSpeedText(string s)
		{
			this.speedElement.Text.text = s;
		}
		
		protected override void ShowStatus(string s, bool flag)
		{
			GUIText text = this.playerElement.Text;
			if (text == null)
			{
				return;
			}
			// The player name prefix is shown in every state except RACING.
			bool flag2 = this.CurrentState != HudState.RACING;
			text.text = string.Empty;
			if (flag2)
			{
				text.text = text.text + this.PlayerName + ":" + ((!flag) ? this.longPadding : this.shortPadding);
			}
			text.text += s;
		}
		
		public override void ShowLapText(string s)
		{
			this.speedTextElement.Text.text = s;
		}
		
		protected override void ShowClock(string s)
		{
			GUIText text = this.onlineTimeElement.Text;
			if (text)
			{
				text.text = s;
			}
		}
		
		protected override void UpdateDistance()
		{
			if (!this.SpeedPanel.IsVisible())
			{
				return;
			}
			base.UpdateDistance();
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			if (!this.IsActive())
			{
				return;
			}
			if (Application.isEditor)
			{
				// In the editor the HUD is rescaled each frame so it follows window size changes;
				// ResizeHud returns early when nothing changed.
				this.ResizeHud();
			}
		}
		
		/// <summary>
		/// Taps count only on the frame the primary button goes down and only while not paused. The
		/// camera area is checked first and only while its button is visible. In the active state
		/// the replay buttons are polled, using the control built by OnRaceEvent for that case.
		/// </summary>
		public HudTouchAction GetTouchAction()
		{
			if (!this.Session.IsPausedState())
			{
				if (Input.GetMouseButtonDown(0))
				{
					if (this.cameraButton.IsVisible() && this.cameraArea.Contains(ActionQueue.GetPointerPosition()))
					{
						return HudTouchAction.Camera;
					}
					if (this.pitArea.Contains(ActionQueue.GetPointerPosition()))
					{
						return HudTouchAction.Pit;
					}
				}
				if (this.Session.IsActiveState())
				{
					this.replayButtons.Update();
					if (this.replayButtons.FasterPressed)
					{
						return HudTouchAction.Restart;
					}
					if (this.replayButtons.SlowerPressed)
					{
						return HudTouchAction.Finish;
					}
				}
			}
			return HudTouchAction.None;
		}
		
		public void ResizeHud()
		{
			// Example: a 1920×1280 screen gives scales of 2 and 2; an unchanged size returns
			// without touching any element.
			float newWidth = (float)Screen.width / 960f;
			float newHeight = (float)Screen.height / 640f;
			if (this.scaleX == newWidth && this.scaleY == newHeight)
			{
				return;
			}
			this.scaleX = newWidth;
			this.scaleY = newHeight;
			// The pit area spans the right half of the width and the band from 80% to 100% of the
			// height.
			this.pitArea = new Rect
			{
				x = (float)Screen.width * 0.5f,
				y = 0.8f * (float)Screen.height,
				width = (float)Screen.width * 0.5f,
				height = 0.2f * (float)Screen.height
			};
			// The camera area covers the left fifth of the width in the same height band, so it
			// does not overlap the pit area.
			this.cameraArea = new Rect
			{
				x = 0f,
				y = 0.8f * (float)Screen.height,
				width = 0.2f * (float)Screen.width,
				height = 0.2f * (float)Screen.height
			};
			this.playerElement.ResizeElement(this.scaleX, this.scaleY);
			this.speedElement.ResizeElement(this.scaleX, this.scaleY);
			this.onlineTimeElement.ResizeElement(this.scaleX, this.scaleY);
			this.cameraButton.ResizeElement(this.scaleX, this.scaleY);
			this.replayElement.ResizeElement(this.scaleX, this.scaleY);
			if (this.Widget != null)
			{
				this.Widget.ApplyValues(this.scaleX, this.scaleY);
			}
			
			// Outside the editor, font sizes are set only by Initialize.
			if (Application.isEditor)
			{
				this.UpdateFontSizes();
			}
		}
		
		public void UpdateFontSizes()
		{
			if (this.baseLineSpacing < 0f)
			{
				// Captured once so repeated rescaling always starts from the original spacing
				// instead of compounding.
				this.baseLineSpacing = this.speedElement.Text.lineSpacing;
			}
			// Example: scaleX 2 gives size 36 for most texts, while the speed text is capped at 18
			// once scaleX reaches 1; scaleX 0.5 gives 9 for all of them.
			int fsize = 18;
			int tfsize = (int)((float)fsize * this.scaleX);
			int sfsize = (int)((float)fsize * this.scaleX);
			this.playerElement.Text.fontSize = tfsize;
			this.ghostElement.Text.fontSize = tfsize;
			this.onlineTimeElement.Text.fontSize = tfsize;
			this.speedElement.Text.fontSize = sfsize;
			int sspeedfsize = (int)((float)fsize * ((this.scaleX >= 1f) ? 1f : this.scaleX));
			this.speedTextElement.Text.fontSize = sspeedfsize;
			// The result equals base × (1 − scaleX + scaleY); for example base 1 with scales 2 and
			// 1.5 gives 0.5, and equal scales keep the base spacing.
			float offx = this.baseLineSpacing * (this.scaleX - 1f) * -1f;
			float offy = this.baseLineSpacing * (this.scaleY - 1f);
			this.speedElement.Text.lineSpacing = this.baseLineSpacing + offx + offy;
		}
		
		private void SetHudTexture(Texture2D texture)
		{
			// Textures are skipped in batch mode or when the element has no GUITexture.
			if (this.playerElement.guiTexture != null && !Global.IsBatchMode)
			{
				this.playerElement.guiTexture.texture = texture;
			}
		}
		
		/// <summary>
		/// Wraps a scene object found by name. Text and guiTexture stay null when the object or
		/// component is missing, while IsVisible and SetVisible need the object itself to exist.
		/// </summary>
		public class HudElement : global::AmbientAudio.RaceHud.PanelController
		{
			public GUITexture guiTexture;
			public string elementName;
			public Rect baseInset;
			public GameObject rootObject;
			public GUIText Text;
			public HudElement(string s)
			{
				this.elementName = s;
				this.rootObject = GameObject.Find(s);
				if (this.rootObject != null)
				{
					this.Text = this.rootObject.GetComponentInChildren<GUIText>();
					this.guiTexture = this.rootObject.GetComponentInChildren<GUITexture>();
					if (this.guiTexture != null)
					{
						// The authored inset is kept as the unscaled size that every later resize
						// multiplies.
						this.baseInset = this.guiTexture.pixelInset;
					}
				}
			}
			
			public override bool IsVisible()
			{
				return this.rootObject.activeSelf;
			}
			
			public override void SetVisible(bool flag)
			{
				this.rootObject.SetActive(flag);
			}
			
			public void ResizeElement(float f, float f1)
			{
				if (this.guiTexture != null)
				{
					// Example: a 200×50 base at scales 2 and 1 becomes 400×50. By default it is
					// placed at (−400, −50), so it extends left and down from the anchor.
					float flx = this.baseInset.width * f;
					float fly = this.baseInset.height * f1;
					this.guiTexture.pixelInset = new Rect
					{
						x = -flx,
						y = -fly,
						width = flx,
						height = fly
					};
					if (this.elementName.Equals("HudOnlineTime"))
					{
						// The online time panel is centered horizontally and starts at y 0
						// instead.
						this.guiTexture.pixelInset = new Rect
						{
							x = -flx * 0.5f,
							y = 0f,
							width = flx,
							height = fly
						};
					}
					else
					{
						if (this.elementName.Equals("ButtonCamera") || this.elementName.Equals("HudReplay"))
						{
							// The camera button and replay panel extend right from the anchor
							// while still extending down.
							this.guiTexture.pixelInset = new Rect
							{
								x = 0f,
								y = -fly,
								width = flx,
								height = fly
							};
						}
					}
				}
			}
		}
		
		public enum HudTouchAction
		{
			None, 
			Pit, 
			Camera, 
			Restart, 
			Finish
		}
	}
}
