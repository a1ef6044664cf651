/*
 * Runs an on-screen log console as an app state. On enter it loads the console layout, wires the
 * clear, collapse and word-wrap buttons, and applies the current docking and display settings. On
 * each update, arrow keys pressed while the console key is held move the panel to that screen
 * edge, and the text is rebuilt when the log's message count changes. lastMessageCount works as a
 * dirty flag: changing collapse, word wrap or docking sets it to -1, which forces a rebuild on the
 * next update.
 */
namespace Client.Network
{
	using App.Globals;
	using Magic.Gui.Unity.Controls;
	using Magic.Gui.Unity.Reader;
	using UnityEngine;
	using Canvas = Magic.Gui.Unity.Controls.Canvas;

	public class ConsoleState : AppControl.StateBase
	{
		private int lastMessageCount = -1;
		private bool collapsed;
		public Button ButtonClear;
		public Button ButtonCollapse;
		public Button ButtonWordWrap;
		public Canvas Canvas;
		public Canvas CanvasText;
		private float dockSize;
		private bool wordWrap;
		private DockSide dockSide = DockSide.Bottom;
		public Text Text;

		public ConsoleState()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();

			SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateConsole"));

			GetScreenState().InvokeLayout();

			// The canvas height from the layout becomes the dock thickness for every side. If the
			// layout sets no height, 250 is used.
			dockSize = Canvas.GetHeight() ?? 250f;

			ButtonClear.SetText("Clear");
			ButtonClear.OnClick = (b) => ConsoleLog.Clear();
			ButtonCollapse.OnClick = ToggleCollapse;
			ButtonWordWrap.OnClick = ToggleWordWrap;

			// dockSide already starts as Bottom, so this call returns at once and the layout's own
			// placement stays until another side is chosen.
			SetDockSide(DockSide.Bottom);

			SetCollapse(collapsed);

			SetWordWrap(wordWrap);
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			if (AppRestarter.IsConsoleKeyHeld())
			{
				if (Input.GetKeyDown(KeyCode.LeftArrow))
				{
					SetDockSide(DockSide.Left);
				}
				else if (Input.GetKeyDown(KeyCode.RightArrow))
				{
					SetDockSide(DockSide.Right);
				}
				else if (Input.GetKeyDown(KeyCode.UpArrow))
				{
					SetDockSide(DockSide.Top);
				}
				else if (Input.GetKeyDown(KeyCode.DownArrow))
				{
					SetDockSide(DockSide.Bottom);
				}
			}
			
			if (lastMessageCount != ConsoleLog.MessageCount)
			{
				lastMessageCount = ConsoleLog.MessageCount;
				
				Text.SetText(ConsoleLog.GetText(collapsed));
				// An empty log clears the text and scrolls to the top.
				if (lastMessageCount == 0)
				{
					Text.SetText(string.Empty);
					CanvasText.ScrollToTop();
				}
				else
				{
					// The scroll only moves downward to reveal the end of the text. Example: text
					// 900 high in a 250-high canvas puts the scroll at 650 at least, and a larger
					// current position is kept.
					CanvasText.ScrollPosition.y = Mathf.Max(CanvasText.ScrollPosition.y, Text.GetBounds().height - CanvasText.GetBounds().height);
				}
			}
		}

		private void SetDockSide(DockSide side)
		{
			if (side == dockSide)
			{
				return;
			}
			dockSide = side;
			// Top and Bottom fix the height to dockSize and stretch across the full width. Left
			// and Right fix the width and stretch over the full height.
			switch (dockSide)
			{
				case DockSide.Top:
					Canvas.SetHeight(dockSize);
					Canvas.SetTop(0);
					Canvas.SetWidth(null);
					Canvas.SetRight(0);
					Canvas.SetLeft(0);
					break;
				case DockSide.Bottom:
					Canvas.SetHeight(dockSize);
					Canvas.SetBottom(0);
					Canvas.SetWidth(null);
					Canvas.SetRight(0);
					Canvas.SetLeft(0);
					break;
				case DockSide.Left:
					Canvas.SetWidth(dockSize);
					Canvas.SetLeft(0);
					Canvas.SetHeight(null);
					Canvas.SetBottom(0);
					Canvas.SetTop(0);
					break;
				case DockSide.Right:
					Canvas.SetWidth(dockSize);
					Canvas.SetRight(0);
					Canvas.SetHeight(null);
					Canvas.SetBottom(0);
					Canvas.SetTop(0);
					break;
			}

			Canvas.RefreshLayout();

			// Reapplying both settings resets lastMessageCount, so the text is rebuilt for the new
			// layout.
			SetCollapse(collapsed);
			SetWordWrap(wordWrap);
		}

		private void SetCollapse(bool newValue)
		{
			collapsed = newValue;
			lastMessageCount = -1;
			ButtonCollapse.SetText(!newValue ? "Collapse-" : "Collapse+");
		}

		private void SetWordWrap(bool newValue)
		{
			Text.SetWordWrap(wordWrap = newValue);
			lastMessageCount = -1;
			ButtonWordWrap.SetText(!newValue ? "Wordwrap-" : "Wordwrap+");
		}

		private void ToggleCollapse(Button button)
		{
			SetCollapse(!collapsed);
		}

		private void ToggleWordWrap(Button button)
		{
			SetWordWrap(!wordWrap);
		}

		private enum DockSide
		{
			Top,
			Bottom,
			Left,
			Right,
		}
	}
}
