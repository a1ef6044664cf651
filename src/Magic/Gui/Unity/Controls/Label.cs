/*
 * Draws a line of text as a TextControl, using the "label" skin attribute unless a subclass passes
 * another, and is built from mx:Label XML elements.
 */
using System.Xml;
using LightmapTransfer;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	public class Label : TextControl
	{
		public Label(Label label) : base(label)
		{
		}
		
		protected Label(ServiceLocator application, XmlNode data)
			: this(application, data, "label")
		{
		}
		
		protected Label(ServiceLocator application, XmlNode data, string skinAtt)
			: base(application, data, skinAtt)
		{
			this.FillMissingAnchors(35, 18);
		}
		
		public override Vector2 GetContentOffset()
		{
			// Returns the size the current style needs to show the current text.
			return this.style.CalcSize(new GUIContent (this.GetText()));
		}
		
		public override void DrawDebugOutline()
		{
			base.DrawDebugOutline();
			
			// The debug outline also renders the text together with its tooltip.
			GUI.Label(this.bounds, new GUIContent(this.GetText(), this.tooltipText), this.style);
		}
		
		public static Control CreateLabel(ServiceLocator application, XmlNode data)
		{
			if (data == null || data.Name != "mx:Label")
			{
				return null;
			}
			else
			{
				return new Label(application, data);
			}
		}
	}
}
