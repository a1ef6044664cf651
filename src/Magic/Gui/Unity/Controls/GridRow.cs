/*
 * Holds the GridItem cells of one grid row and places the row below the previous one. AddChild
 * links each item to its predecessor and normalizes it. An item whose width differs from the item
 * in the same column of the previous row takes that row's width, and every item's height is forced
 * to 100% of the row. ComputeBounds sizes the row from its parent Grid's bounds, vertical gap and
 * totals.
 */
using System.Xml;
using App.Globals;
using LightmapTransfer;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	public class GridRow : Control
	{
		/// <summary>
		/// Grid.AddChild sets this to the row added before this one; copies start with null.
		/// </summary>
		public GridRow previousRow;
		
		//
		// Constructors
		//
		
		private GridRow(ServiceLocator application, XmlNode data)
			: base(application, data)
		{
		}
		
		public GridRow(GridRow gridRow)
			: base(gridRow)
		{
			previousRow = null;
		}
		
		public override void AddChild(Control child)
		{
			GridItem itemChild = child as GridItem;
			if (itemChild != null)
			{
				itemChild.previousItem = this.children.Count <= 0 ? null : this.children[this.children.Count-1] as GridItem;
				
				base.AddChild(child);
				
                // The check reads the previous row's item at index children.Count-1, taken after
                // base.AddChild has run. Columns beyond the length of the row above skip the
                // check.
                if (previousRow != null && previousRow.GetChildren().Count >= this.children.Count)
                {
					Control itemPrev = previousRow.GetChildren()[this.children.Count-1];
                    if (itemPrev != null && !(itemChild.widthIsPercent == itemPrev.widthIsPercent && itemChild.GetWidth() == itemPrev.GetWidth()))
                    {
						Global.LogMessage(string.Format("GridItems in the same column need to have the same width ('{0}' and '{1}')", itemPrev.GetId(), itemChild.GetId()), null);
						itemChild.widthIsPercent = itemPrev.widthIsPercent;
						itemChild.SetWidth(itemPrev.GetWidth());
					}
                }
				
                // Any height other than exactly 100% is logged and overwritten, so every item
                // fills the height of its row.
                if (!(itemChild.heightIsPercent && itemChild.GetHeight() == 100f))
                {
					Global.LogCategoryMessage(LogCat.GUI, string.Format("GridItem-height has to be 100% ('{0}')", itemChild.GetId()), null);
					itemChild.heightIsPercent = true;
					itemChild.SetHeight(100f);
				}
			}
			else
			{
				Global.LogErrorCategory(LogCat.GUI, string.Format("'{0}' needs to be a GridItem to be able to be added to a GridRow ('{1}')", child.GetId(), this.GetId()), null);
			}
		}
		
		protected override void ComputeBounds(float width, float height)
		{
			Grid grid = this.GetParent() as Grid;
			if (grid == null)
			{
				Global.LogErrorCategory(LogCat.GUI, "GridRow needs a Grid as parent ('" + this.GetId() + "')", null);
				return;
			}
			
			this.bounds.x = grid.GetBounds().x;
			// Rows stack downward: each starts one vertical gap below the previous row's bottom
			// edge.
			this.bounds.y = (previousRow != null ? previousRow.GetBounds().y + previousRow.GetBounds().height + grid.GetVerticalGap() : grid.GetBounds().y);
			
			if (this.GetWidth().HasValue && this.GetHeight().HasValue)
			{
				this.bounds.width = !this.widthIsPercent ? this.GetWidth().Value : grid.GetBounds().width * this.GetWidth().Value / 100;
				if (this.heightIsPercent)
				{
					// This uses the same scaling as GridItem widths, applied vertically. E.g. grid
					// height 300, gap 10, rows 60, 50%, 50% give fixed 80, available 220, span
					// 280; 280 > 220, so each percent row is 50 * 220 / 100 = 110.
					float availableHeight = grid.GetBounds().height - grid.GetTotalFixedHeight();
					float spanHeight = grid.GetBounds().height - (grid.GetChildren().Count - 1) * grid.GetVerticalGap();
					this.bounds.height = !(spanHeight * grid.GetTotalPercentHeight() / 100 > availableHeight) ? spanHeight * this.GetHeight().Value / 100 : this.GetHeight().Value * availableHeight / grid.GetTotalPercentHeight();
				}
				else
				{
					this.bounds.height = this.GetHeight().Value;
				}
			}
			else
			{
				Global.LogErrorCategory(LogCat.GUI, "GridRow: width and height attributes have to be set for '" + this.GetId() + "'", null);
			}
		}
		
		//
		// Static Methods
		//
		
		public static Control CreateGridRow(ServiceLocator application, XmlNode data)
		{
			if (data == null || data.Name != "mx:GridRow")
			{
				return null;
			}
			else
			{
				return new GridRow(application, data);
			}
		}
	}
}
