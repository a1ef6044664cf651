/*
 * Reads a horizontal or vertical slider from an mx:HSlider or mx:VSlider node, with its range,
 * starting value, step size and optional skin textures for the thumb states and the track. A
 * vertical slider is laid out as a horizontal one with its size swapped and a 270 degree rotation,
 * so drawing always goes through GUI.HorizontalSlider. Layout narrows the bounds to the thumb
 * height and, after the first layout, scales the thumb and track styles with the control. Dragging
 * or stepped arrow keys write Value and call ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using App.Globals;
using LightmapTransfer;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	public class Slider : Control
	{
		// callback action (similar to button)
		public Action<Slider> ValueChanged;

		// min/max values and current value
		public float Minimum;
		public float Maximum;
		public float Value;

		// can be used to step the slider in a fixed incremental value instead of travelling along its entire length; if <= 0, no stepping
		public float SnapInterval;

		//
		// Constructors
		//
		
		public Slider(Slider slider) : base(slider)
		{
		}
		
		protected Slider(ServiceLocator application, XmlNode data)
			: base(application, data)
		{
			// parse skins
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// Any node name other than mx:HSlider gives a vertical slider.
			this.SetHorizontal(data.Name == "mx:HSlider");
	
			GuiReader.TryGetFloat(data, "minimum", out Minimum, 0);
			GuiReader.TryGetFloat(data, "maximum", out Maximum, 10);
			GuiReader.TryGetFloat(data, "snapInterval", out SnapInterval, 0);
			// This is read after minimum so that its default can be Minimum.
			GuiReader.TryGetFloat(data, "value", out Value, Minimum);
			
			// parse skin attributes
			string skinThumbUp;
			GuiReader.TryGetAttribute(data, "thumbUpSkin", out skinThumbUp, string.Empty);
			string skinThumbOver;
			GuiReader.TryGetAttribute(data, "thumbOverSkin", out skinThumbOver, string.Empty);
			string skinThumbDown;
			GuiReader.TryGetAttribute(data, "thumbDownSkin", out skinThumbDown, string.Empty);
			string skinTrack;
			GuiReader.TryGetAttribute(data, "trackSkin", out skinTrack, string.Empty);
			
			this._sliderStyle = GuiHelper.FindStyle("horizontalslider");
			this.thumbStyle = GuiHelper.FindStyle("horizontalsliderthumb");
	
			if (this._sliderStyle == null || this.thumbStyle == null)
			{
				Global.LogErrorCategory(LogCat.GUI, "Slider: failed to get styles", null);
				// Without both styles, no skins are loaded and no default anchors are filled.
				return;
			}
			var thumbUpTexture = GuiHelper.CreateImage(this.GetState(), skinThumbUp, dictionary, true);
			var thumbOverTexture = GuiHelper.CreateImage(this.GetState(), skinThumbOver, dictionary, true);
			var thumbDownTexture = GuiHelper.CreateImage(this.GetState(), skinThumbDown, dictionary, true);
			// A skin that fails to load keeps the style's existing background.
			thumbStyle.normal.background = thumbUpTexture ?? thumbStyle.normal.background;
			thumbStyle.hover.background = thumbOverTexture ?? thumbStyle.hover.background;
			thumbStyle.active.background = thumbDownTexture ?? thumbStyle.active.background;
			if (thumbUpTexture != null)
			{
				defaultThumbSize = new Vector2(thumbUpTexture.width,thumbUpTexture.height);
			}
			
			// slider style
			Texture2D sliderTexture = GuiHelper.CreateImage(this.GetState(), skinTrack, dictionary, true);
			this._sliderStyle.normal.background = sliderTexture ?? this._sliderStyle.normal.background;
			if (sliderTexture != null)
			{
				GuiHelper.CopyRectOffsetValues(dictionary, sliderTexture, this._sliderStyle.border);
				// The default size covers the larger of the track and the thumb in each dimension.
				this.defaultSliderSize.x = Math.Max(sliderTexture.width, this.thumbStyle.normal.background.width);
				this.defaultSliderSize.y = Math.Max(sliderTexture.height, this.thumbStyle.normal.background.height);
			}
			
			// Missing anchors default to 160×12 when horizontal and 12×160 when vertical.
			this.FillMissingAnchors(!this.GetBottom() ? 12 : 160, !this.GetBottom() ? 160 : 12);
		}
		
		// whether the slider is horizontal
		public new bool GetBottom()
		{
			return this._isHorizontal;
		}
		
		private void SetHorizontal(bool value)
		{
			this._isHorizontal = value;
		}
		
		protected override void ComputeBounds(float width, float height)
		{
			base.ComputeBounds (width, height);
			
			if (!this.GetBottom())
			{
				// For example, vertical bounds (10, 20, 12, 160) become (10, 180, 160, 12): a
				// horizontal strip starting at the bottom edge, which the rotation turns upright.
				this.bounds = new Rect(this.bounds.x, this.bounds.y + this.bounds.height, this.bounds.height, this.bounds.width);
				this.SetRotationAngle(270, false);
			}
			
			// scale thumb image
			if (this.thumbStyle.normal.background != null)
			{
				// After the first layout, the thumb texture height scales by the ratio of current
				// to last bounds height. The bounds are then centred on that height; for example,
				// height 30 with a 20-pixel thumb moves y down 5 and sets the height to 20.
				float thumbHeight = (float)this.thumbStyle.normal.background.height * (!this.isFirstLayout ? this.GetBounds().height / this.GetLastBounds().height : 1);
				this.bounds.y += 0.5f * this.bounds.height - 0.5f * thumbHeight;
				this.bounds.height = thumbHeight;
			}
			if (!this.isFirstLayout)
			{
				// defaultThumbSize stays zero unless the up skin loaded. Only then is the thumb
				// style sized so its height equals the bounds height while keeping its
				// proportions.
				if (this.defaultThumbSize.x > 0 && this.defaultThumbSize.y != -1)
				{
					Rect relativeRect = this.GetBounds();
					float ratio = relativeRect.height / this.defaultThumbSize.y;
					this.thumbStyle.fixedWidth = this.defaultThumbSize.x * ratio;
					this.thumbStyle.fixedHeight = this.defaultThumbSize.y * ratio;
				}
				if (this.defaultSliderSize.y != -1)
				{
					this._sliderStyle.fixedHeight = this.defaultSliderSize.y * this.GetBounds().height / this.GetLastBounds().height;
				}
			}
		}
		
		public override void DrawDebugOutline()
		{
			
			base.DrawDebugOutline();
			
			// An occluded slider is drawn as two plain labels that take no input. The thumb is
			// offset by the value's fraction of the range: width 160, thumb 20, range 0–10 and
			// value 5 move it 70 to the right.
			if (this.isOccluded)
			{
				GUI.enabled = true;
				GUI.Label(this.bounds, string.Empty, this._sliderStyle);
				Rect thumbRect = new Rect(this.bounds);
				thumbRect.x += (thumbRect.width - this.thumbStyle.fixedWidth) * (this.Value - this.Minimum) / (this.Maximum - this.Minimum);
				GUI.Label(thumbRect, string.Empty, this.thumbStyle);
			}
			else
			{
				// Naming the control by its id lets focus handling target it.
				GUI.SetNextControlName(this.GetId());
				float val = GUI.HorizontalSlider(this.GetBounds(), this.Value, this.Minimum, this.Maximum, this._sliderStyle, this.ApplyFocusStyle(this.thumbStyle));
				// ValueChanged fires only when dragging actually changed the value.
				if (this.Value != val)
				{
					this.Value = val;
					if (this.ValueChanged != null)
					{
						this.ValueChanged(this);
					}
				}
			}
		}

		protected override void HandleKeyNavigation(UnityEngine.KeyCode keyCode)
		{
			// Stepping applies only when SnapInterval is positive and the arrow matches the
			// orientation; any other key goes to the base navigation.
			if (this.SnapInterval > 0)
			{
				bool condition_H = this.GetBottom() && (keyCode == KeyCode.LeftArrow || keyCode == KeyCode.RightArrow);
				bool condition_V = !this.GetBottom() && (keyCode == KeyCode.UpArrow || keyCode == KeyCode.DownArrow);
				
				if (condition_H || condition_V)
				{
					float tempValue = this.Value;
					tempValue += (keyCode != KeyCode.LeftArrow) ? this.SnapInterval : -this.SnapInterval;
					// For example, the right arrow at Value 9.5 with interval 1 and maximum 10
					// clamps 10.5 to 10. At the limit, the key is still consumed by the return
					// below.
					tempValue = Mathf.Clamp(tempValue, this.Minimum, this.Maximum);
					if (tempValue != this.Value && this.ValueChanged != null)
					{
						this.Value = tempValue;
						this.ValueChanged(this);
					}
					return;
				}
			}
			base.HandleKeyNavigation(keyCode);
		}

		public override string ToString()
		{
			return base.ToString() + (!this.GetBottom() ? " vertical" : " horizontal");
		}

		//
		// Static Methods
		//
		
		public static Control CreateSlider(ServiceLocator application, XmlNode data)
		{
			// Other node names return null so that another factory can handle them.
			if (data == null || (data.Name != "mx:HSlider" && data.Name != "mx:VSlider"))
			{
				return null;
			}
			else
			{
				return new Slider(application, data);
			}
		}

		//
		// Locals
		//
		
		private bool _isHorizontal;
		private GUIStyle thumbStyle;
		private GUIStyle _sliderStyle;	
		private Vector2 defaultThumbSize;
		/// <summary>
		/// -1 marks that no track skin was loaded, which skips the track height scaling in
		/// ComputeBounds.
		/// </summary>
		private Vector2 defaultSliderSize = new Vector2(-1, -1);
	}
}
