/*
 * A label that wraps its text and can grow or shrink its bounds vertically to fit that text, at
 * the edge named by the autoHeight attribute. The height fit reruns on every position change and
 * whenever SetText stores a different string. When SetText changes the bounds, the nearest
 * scrolling Canvas above the label recalculates its scroll extents.
 */
using System;
using System.Xml;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	public class Text : Label
	{
		private string _autoHeightAlignment;
		private bool _expandParent;
		private string _expandParentUntil;

		private Text(ServiceLocator locator, XmlNode node) : base(locator, node, "label")
		{
			SetWordWrap(true);
			GuiReader.TryGetAttribute(node, "autoHeight", out _autoHeightAlignment, String.Empty);
			GuiReader.TryGetBool(node, "expandParent", out _expandParent, false);
			GuiReader.TryGetAttribute(node, "expandParentUntil", out _expandParentUntil, String.Empty);
			// Naming an ancestor to stop at implies expanding parents, even when expandParent is
			// false.
			if (!string.IsNullOrEmpty(_expandParentUntil))
			{
				_expandParent = true;
			}
			FillMissingAnchors(30f, 18f);
		}

		public Text(Text c) : base(c)
		{
		}

		public override Vector2 GetContentOffset()
		{
			return Vector2.zero;
		}

		/// <summary>
		/// Labels with an autoHeight value size themselves, so regular layout is skipped for them.
		/// </summary>
		protected override bool ShouldSkipLayout()
		{
			return !string.IsNullOrEmpty(_autoHeightAlignment);
		}

		protected override void OnPositionChanged(int numberOfParents, int numberOfSiblings, bool isChild = false)
		{
			// Font scaling runs before the height fit because CalcHeight measures with the style's
			// current font size.
			ScaleFontToBounds();
			CalculateAutoHeight();
			base.OnPositionChanged(numberOfParents, numberOfSiblings, isChild);
		}

		/// <summary>
		/// Walks up the parent chain and stops at the first scrolling Canvas. A Canvas that does
		/// not scroll is passed over.
		/// </summary>
		private void RefreshScrollingParent(Control current)
		{
			if (current == null)
			{
				return;
			}
			var canvas = current as Canvas;
			if (canvas != null && canvas.Scrolling)
			{
				canvas.UpdateScrollExtents();
				return;
			}
			RefreshScrollingParent(current.GetParent());
		}

		public override void SetText(string t)
		{
			// Setting the same text returns early, so no height fit or scroll refresh happens.
			if (GetText() != t)
			{
				base.SetText(t);
				if (CalculateAutoHeight())
				{
					RefreshScrollingParent(GetParent());
				}
			}
		}

		public static new Control CreateLabel(ServiceLocator locator, XmlNode node)
		{
			if (node == null || node.Name != "mx:Text")
			{
				return null;
			}

			return new Text(locator, node);
		}

		public void SetWordWrap(bool wordWrap)
		{
			style.wordWrap = wordWrap;
		}

		/// <summary>
		/// The delta is the height the text needs at the current width minus the current height. It
		/// is applied by alignment: top puts -delta on the first ExpandBounds vector, middle splits
		/// it between both vectors, and any other value puts +delta on the second. For example,
		/// needing 50 with a current height of 30 under middle gives (0,-10) and (0,10). Returns
		/// true only when the bounds were changed.
		/// </summary>
		private bool CalculateAutoHeight()
		{
			if (!string.IsNullOrEmpty(GetText()) && !string.IsNullOrEmpty(_autoHeightAlignment))
			{
				float height = style.CalcHeight(new GUIContent(GetText()), bounds.width) - bounds.height;
				if (height != 0)
				{
					if (_autoHeightAlignment == "top")
					{
						ExpandBounds(new Vector2(0, -height), Vector2.zero, _expandParent, _expandParentUntil);
					}
					else if (_autoHeightAlignment == "middle")
					{
						ExpandBounds(new Vector2(0, -(height / 2)), new Vector2(0, (height / 2)), _expandParent, _expandParentUntil);
					}
					else
					{
						ExpandBounds(Vector2.zero, new Vector2(0, height), _expandParent, _expandParentUntil);
					}
					return true;
				}
			}
			return false;
		}
	}
}
