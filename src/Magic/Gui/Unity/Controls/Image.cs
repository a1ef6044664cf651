/*
 * Builds an image control from an mx:Image XML node that is not flagged as a sequence, loading the
 * texture named by its source attribute into the background of a "box" style. Layout first runs
 * the base bounds computation. When the aspect ratio is kept, it then narrows the bounds on one
 * axis to match the texture's proportions and places them by the alignment attributes. Drawing
 * paints that style over the final bounds. The texture is read through GetBottom and replaced
 * through SetTexture, which subclasses use to swap frames.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LightmapTransfer;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	public class Image : Control
	{
		private string _horizontalAlignment;
		private bool _maintainAspectRatio;
		protected string source;
		private GUIStyle _textureBoxStyle;
		private string _verticalAlignment;
		
		protected Image(ServiceLocator application, XmlNode data) : base(application, data)
		{
			if (data == null)
			{
				return;
			}
			// The style must be found before SetTexture, which writes into its normal background.
			this._textureBoxStyle = GuiHelper.FindStyle("box");
			GuiReader.TryGetAttribute(data, "source", out this.source, string.Empty);
			GuiReader.TryGetBool(data, "maintainAspectRatio", out this._maintainAspectRatio, true);
			GuiReader.TryGetAttribute(data, "horizontalAlign", out this._horizontalAlignment, "left");
			GuiReader.TryGetAttribute(data, "verticalAlign", out this._verticalAlignment, "top");

			float tempAlpha;
			GuiReader.TryGetFloat(data, "alpha", out tempAlpha, 1);
			// Alpha defaults to 1 and changes only the alpha channel of the inherited tint.
			this.tintColor.a = tempAlpha;

			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			this.SetTexture(GuiHelper.CreateImage(this.GetState(), this.source, dictionary, true));
			// The border is zeroed, then the same dictionary that was passed to CreateImage is
			// handed on, with the loaded texture, to set its offsets.
			this._textureBoxStyle.border = new RectOffset(0, 0, 0, 0);
			GuiHelper.CopyRectOffsetValues(dictionary, this._textureBoxStyle.normal.background, this._textureBoxStyle.border);
			
			// The texture's pixel size is the default for any anchors the XML leaves out.
			if (this.GetBottom() != null)
			{
				this.FillMissingAnchors(this.GetBottom().width, this.GetBottom().height);
			}
		}
		
		public Image(Image image)
			: base(image)
		{
		}
		
		// the displayed texture
		public new Texture2D GetBottom()
		{
			return this._textureBoxStyle.normal.background;
		}
		
		public void SetTexture(Texture2D texture)
		{
			this._textureBoxStyle.normal.background = texture;
		}
		
		protected override void ComputeBounds(float width, float height)
		{
			base.ComputeBounds(width,height);
			// With no texture, or with the aspect ratio not kept, the base bounds stand as
			// computed.
			if (!this._maintainAspectRatio || this.GetBottom() == null)
			{
				return;
			}
			float width2;
			float height2;

			// When the bounds are relatively wider than the texture, the width shrinks to texture
			// width × bounds height ÷ texture height. For example, 200×100 bounds with a 100×100
			// texture give width2 = 100, and "center" moves x right by 50. An alignment other than
			// the three listed, or equal ratios, leaves the bounds unchanged.
			if (this.bounds.width / this.bounds.height > (float)this.GetBottom().width / (float)this.GetBottom().height) {
				width2 = this.GetBottom().width * this.bounds.height / this.GetBottom().height;

				switch (this._horizontalAlignment) {
				case "left":
					this.bounds.width = width2;
					// this.bounds.x stays as it is
					break;
				case "center":
					this.bounds.x = (this.bounds.x + this.bounds.width/2) - width2/2;
					this.bounds.width = width2;
					break;
				case "right":
					this.bounds.x = (this.bounds.x + this.bounds.width) - width2;
					this.bounds.width = width2;
					break;
				}
			} else if (this.bounds.width / this.bounds.height < (float)this.GetBottom().width / (float)this.GetBottom().height) {
				height2 = this.GetBottom().height * this.bounds.width / this.GetBottom().width;

				switch (this._verticalAlignment) {
				case "top":
					this.bounds.height = height2;
					// this.bounds.y stays as it is
					break;
				case "middle":
					this.bounds.y = (this.bounds.y + this.bounds.height/2) - height2/2;
					this.bounds.height = height2;
					break;
				case "bottom":
					this.bounds.y = (this.bounds.y + this.bounds.height) - height2;
					this.bounds.height = height2;
					break;
				}
			}
		}
		
		public override void DrawDebugOutline()
		{
			base.DrawDebugOutline();
			if (this.GetBottom() != null)
			{
				// GUI is enabled just for the box so it is not drawn in the disabled look, and the
				// earlier state is restored afterwards.
				bool enabled = GUI.enabled;
				GUI.enabled = true;
				GUI.Box(this.bounds, string.Empty, this._textureBoxStyle);
				GUI.enabled = enabled;
			}
		}
		
		public override string ToString()
		{
			return base.ToString() + " maintainAspectRatio " + this._maintainAspectRatio.ToString().ToLower() + " hAlign " + this._horizontalAlignment + " vAlign " + this._verticalAlignment;
		}
		
		public static Control CreateImage(ServiceLocator application, XmlNode data)
		{
			// Sequence images get null here so that ImageSequence.CreateImage builds them instead.
			if (data != null && data.Name == "mx:Image")
			{
				bool value;
				GuiReader.TryGetBool(data, "isSequence", out value, false);
				if (!value)
				{
					return new Image(application, data);
				}
			}
			return null;
		}
	}
}
