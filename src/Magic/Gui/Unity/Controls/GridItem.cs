/*
 * Places one cell of a grid. Its bounds follow the item before it in the same row, its height is a
 * percentage of the row, and a percent width shares the row with fixed-width items using the
 * totals the parent Grid gathered from the first row.
 */
using System.Xml;
using App.Globals;
using LightmapTransfer;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	public class GridItem : Control
	{
		public string HorizontalAlign;
        /// <summary>
        /// GridRow.AddChild sets this to the item added just before this one, or null for the first
        /// item; copies start with null.
        /// </summary>
        public GridItem previousItem;
		public string VerticalAlign;
		
		//
		// Constructors
		//
		
		private GridItem(ServiceLocator application, XmlNode data) : base(application, data)
		{
			// The alignments default to "left" and "top" when the attributes are absent.
			GuiReader.TryGetAttribute(data, "horizontalAlign", out this.HorizontalAlign, "left");
			GuiReader.TryGetAttribute(data, "verticalAlign", out this.VerticalAlign, "top");
		}
		
		public GridItem(GridItem gridItem)
			: base(gridItem)
		{
			this.previousItem = null;
		}
		
		protected override void ComputeBounds(float width, float height)
		{
			GridRow row = this.GetParent() as GridRow;
			if (row == null)
			{
				Global.LogErrorCategory(LogCat.GUI, "GridItem needs a GridRow as parent ('" + this.GetId() + "')", null);
				return;
			}
			
			Grid grid = row.GetParent() as Grid;
			if (grid == null)
			{
				Global.LogErrorCategory(LogCat.GUI, "GridItem: failed to get according Grid ('" + this.GetId() + "')", null);
				return;
			}
			
			// Each item starts one horizontal gap to the right of the previous item's right edge,
			// so the previous item's bounds must already be computed.
			this.bounds.x = (previousItem != null ? previousItem.GetBounds().x + previousItem.GetBounds().width + grid.GetHorizontalGap() : row.GetBounds().x);
			this.bounds.y = row.GetBounds().y;
			
			if (this.GetWidth().HasValue && this.GetHeight().HasValue)
			{
				this.bounds.height = !this.heightIsPercent ? this.GetHeight().Value : row.GetBounds().height * this.GetHeight().Value / 100;
				if (this.widthIsPercent)
				{
					// Percent widths share the space left after fixed widths and gaps. If taking
					// their percent of the gap-free span would overflow that space, they are
					// scaled to fit instead. E.g. row width 400, gap 10, items 100, 50%, 50%:
					// fixed 120, available 280, span 380; 380 > 280, so each percent item gets 50
					// * 280 / 100 = 140, which fills 400 exactly.
					float availableWidth = row.GetBounds().width - grid.GetTotalFixedWidth();
					float spanWidth = row.GetBounds().width - (row.GetChildren().Count - 1) * grid.GetHorizontalGap();
					this.bounds.width = !(spanWidth * grid.GetTotalPercentWidth() / 100 > availableWidth) ? spanWidth * this.GetWidth().Value / 100 : this.GetWidth().Value * availableWidth / grid.GetTotalPercentWidth();
				}
				else
				{
					this.bounds.width = this.GetWidth().Value;
				}
			}
			else
			{
				// Without both sizes, the item's width and height are left as they were.
				Global.LogErrorCategory(LogCat.GUI, "GridRow: width and height attributes have to be set for '" + this.GetId() + "'", null);
			}
		}
		
		public override string ToString()
		{
			return base.ToString() + " hAlign " + this.HorizontalAlign + " vAlign " + this.VerticalAlign;
		}

		//
		// Static Methods
		//
		
		public static Control CreateGridItem(ServiceLocator application, XmlNode data)
		{
			if (data == null || data.Name != "mx:GridItem")
			{
				return null;
			}
			else
			{
				return new GridItem(application, data);
			}
		}
	}
}
