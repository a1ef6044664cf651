/*
 * Lays out a table of GridRow children, each holding GridItem children, inside the grid's own
 * bounds, with gaps read from the horizontalGap and verticalGap attributes. AddChild accepts only
 * rows and links each row to the one before it, and GridRow.AddChild links items the same way.
 * ComputeBounds sums the fixed and percent heights of the rows and the widths of the first row's
 * items. GridRow and GridItem read these totals and the gaps in their own ComputeBounds to size
 * percent entries, so the grid's totals must be computed before its children's bounds.
 */
using System.Xml;
using App.Globals;
using LightmapTransfer;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	public class Grid : Control
	{
		private float _horizontalGap;
		private float _verticalGap;
		private float _totalFixedWidth;
		private float _totalFixedHeight;
		private float _totalPercentWidth;
		private float _totalPercentHeight;
		
		//
		// Public Properties
		//
		
		// sum of the percent widths of the items in the first row
		public float GetTotalPercentWidth()
		{
			return this._totalPercentWidth;
		}
		
		private void SetTotalPercentWidth(float value)
		{
			this._totalPercentWidth = value;
		}
		
		// sum of the fixed widths of the items in the first row, gaps included
		public float GetTotalFixedWidth()
		{
			return this._totalFixedWidth;
		}
		
		private void SetTotalFixedWidth(float value)
		{
			this._totalFixedWidth = value;
		}
		
		// sum of the fixed heights of the rows, gaps included
		public float GetTotalFixedHeight()
		{
			return this._totalFixedHeight;
		}
		
		private void SetTotalFixedHeight(float value)
		{
			this._totalFixedHeight = value;
		}
		
		// horizontal gap
		public float GetHorizontalGap()
		{
			return this._horizontalGap;
		}
		
		// sum of the percent heights of the rows
		public float GetTotalPercentHeight()
		{
			return this._totalPercentHeight;
		}
		
		private void SetTotalPercentHeight(float value)
		{
			this._totalPercentHeight = value;
		}
		
		//
		// Constructors
		//
		
		private Grid(ServiceLocator application, XmlNode data)
			: base(application, data)
		{
			// With no XML node, both gaps keep their field default of 0, the same value used when
			// an attribute is missing.
			if (data == null)
			{
				return;
			}
			
			GuiReader.TryGetFloat(data, "horizontalGap", out this._horizontalGap, 0);
			GuiReader.TryGetFloat(data, "verticalGap", out this._verticalGap, 0);
		}
		
		public Grid(Grid grid)
			: base(grid)
		{
		}
		
		// vertical gap
		public float GetVerticalGap()
		{
			return this._verticalGap;
		}

		protected override bool CanDrawDebugBox()
		{
			return false;
		}

		#region implemented abstract members of Container
		
		public override void AddChild(Control child)
		{
			GridRow row = child as GridRow;
			if (row != null)
			{
				// The new row's previousRow is the last row already held, or null for the first
				// row; GridRow uses it to stack itself below that row.
				row.previousRow = (this.children.Count <= 0 ? null : this.children[this.children.Count-1] as GridRow);
				
				base.AddChild (row);
			}
			else
			{
				// Any other control is logged and not passed to base.AddChild, so it never joins
				// the grid.
				Global.LogErrorCategory(LogCat.GUI, string.Format("'{0}' needs to be a GridRow to be able to be added to a Grid ('{1}')", child.GetId(), this.GetId()), null);
			}
		}
		
		protected override void ComputeBounds(float width, float height)
		{
			base.ComputeBounds (width,height);
			// The totals are reset on every pass so that repeated layouts don't keep adding to old
			// sums.
			this.SetTotalFixedHeight(0);
			this.SetTotalPercentHeight(0);
			this.SetTotalFixedWidth(0);
			this.SetTotalPercentWidth(0);
			
			for (int y = 0; y < this.children.Count; y++)
			{
				float? rowHeight = this.children[y].GetHeight();
				
				if (rowHeight.HasValue)
				{
					if (this.children[y].heightIsPercent)
					{
						this.SetTotalPercentHeight(this.GetTotalPercentHeight() + this.children[y].GetHeight().Value);
					}
					else
					{
						this.SetTotalFixedHeight(this.GetTotalFixedHeight() + this.children[y].GetHeight().Value);
					}
					
					// A gap is counted only before rows after the first, and only when that row
					// has a height. For example, rows of 50 (fixed), 30% and 70% with verticalGap
					// 5 give fixed 60 and percent 100.
					if (y > 0) this.SetTotalFixedHeight(this.GetTotalFixedHeight() + this._verticalGap);
				}

				// Widths come from the first row only. GridRow.AddChild copies each item's width
				// from the same column of the row above, so later rows follow these totals.
				if (y == 0)
				{
					for (int x = 0; x < this.children[y].GetChildren().Count; x++)
					{
						float? itemWidth = this.children[y].GetChildren()[x].GetWidth();
						
						if (itemWidth.HasValue)
						{
							if (this.children[y].GetChildren()[x].widthIsPercent)
							{
								this.SetTotalPercentWidth(this.GetTotalPercentWidth() + this.children[y].GetChildren()[x].GetWidth().Value);
							}
							else
							{
								this.SetTotalFixedWidth(this.GetTotalFixedWidth() + this.children[y].GetChildren()[x].GetWidth().Value);
							}
							
							// Gaps between items are counted by the same rule as gaps between
							// rows.
							if (x > 0) this.SetTotalFixedWidth(this.GetTotalFixedWidth() + this._horizontalGap);
						}
					}
				}
			}
		}
		
		public override string ToString()
		{
			return base.ToString() + " hGap " + this._horizontalGap + " vGap " + this._verticalGap;
		}

		#endregion
		
		public static Control CreateGrid(ServiceLocator application, XmlNode data)
		{
			// Returns null for a missing node or for any element other than mx:Grid.
			if (data == null || data.Name != "mx:Grid")
			{
				return null;
			}
			else
			{
				return new Grid(application, data);
			}
		}
	}
}
