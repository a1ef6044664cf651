/*
 * Tracks open screens in push order and shows or hides each one through its "CanvasMenuBar"
 * canvas. Push hides every tracked screen unless the new one blocks input, so an input-blocking
 * screen appears over the ones below. Pop removes a screen and shows the one now last. Each
 * visibility change also sends MenuVisibilityArgs to the screen and toggles a header screen's
 * header. Awake must run before Push or Pop because it creates the list.
 */
using System;
using System.Collections.Generic;
using App.Flow;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;

namespace Geometry
{
		public class MenuStack : ServiceLocator
		{
			private List<ServiceLocator> m_screenStack;

			public List<ServiceLocator> GetMenuStack()
			{
				return this.m_screenStack;
			}

			public override void Awake()
			{
				base.Awake();
				this.m_screenStack = new List<ServiceLocator>();
			}

			public void HideAll()
			{
				using (List<ServiceLocator>.Enumerator enumerator = this.m_screenStack.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						ServiceLocator current = enumerator.Current;
						this.SetVisible(current, false);
					}
				}
			}

			public void Push(ServiceLocator screen)
			{
				if (!screen.BlocksInput)
				{
					// Hiding everything also hides this screen if it is already tracked; it is
					// shown again below.
					this.HideAll();
				}
				// A screen that is already tracked keeps its position and does not move to the
				// top.
				if (!this.m_screenStack.Contains(screen))
				{
					this.m_screenStack.Add(screen);
				}
				this.SetVisible(screen, true);
			}

			/// <summary>
			/// The removed screen is not hidden here; only the new last screen is shown.
			/// </summary>
			public void Pop(ServiceLocator screen)
			{
				this.m_screenStack.Remove(screen);
				if (this.m_screenStack.Count > 0)
				{
					this.SetVisible(this.m_screenStack[this.m_screenStack.Count - 1], true);
				}
			}

			public void SetVisible(ServiceLocator screen, bool visibility)
			{
				Canvas canvas;
				// A screen without that canvas is skipped entirely: no visibility change, no
				// message and no header update.
				if (this.getCanvasMenuBar(screen, out canvas))
				{
					canvas.isVisible = visibility;
					MenuStack.MenuVisibilityArgs args = new MenuStack.MenuVisibilityArgs();
					args.Visible = visibility;
					screen.Send(args, true, true);
					if (screen is HeaderScreen)
					{
						(screen as HeaderScreen).showHeader(visibility);
					}
				}
			}

			private bool getCanvasMenuBar(ServiceLocator screen, out Canvas canvas)
			{
				if (screen != null && screen.GetScreenState() != null)
				{
					canvas = screen.GetScreenState().GetControlById<Canvas>("CanvasMenuBar");
					return canvas != null;
				}
				canvas = null;
				return false;
			}

			public class MenuVisibilityArgs
			{
				public bool Visible;
			}
		}
}
