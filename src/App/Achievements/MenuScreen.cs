using System;
using System.Collections.Generic;
using App.Globals;
using App.Registration;
using Configuration;
using Geometry;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Achievements
{
	/// <summary>
	/// A menu screen that shows one sub screen (options, avatar, achievements ...) in place of its content, has a
	/// sliding user menu and lays its pages out when its GUI's layout changed.
	/// </summary>
	public class MenuScreen : ProfileSaver
	{
		/// <summary>
		/// The sub screen shown in place of the content, or null.
		/// </summary>
		protected ServiceLocator currentSubScreen;

		/// <summary>
		/// The bar of menu buttons; the MenuStack shows it for the screen on top.
		/// </summary>
		public Canvas CanvasMenuBar;

		private Control focusedControl;

		private readonly List<PanelSlider> sliders = new List<PanelSlider>();

		/// <summary>
		/// Opens a sub screen in place of the content; the one shown before is closed.
		/// </summary>
		protected virtual void ShowSubScreen(ServiceLocator screen)
		{
			CloseSubScreen();
			currentSubScreen = screen;
			AddChild(screen);
		}

		/// <summary>
		/// Closes the sub screen; false if none was shown.
		/// </summary>
		protected virtual bool CloseSubScreen()
		{
			ServiceLocator screen = currentSubScreen;
			currentSubScreen = null;
			if (screen == null || screen.GetParentNode() != this)
			{
				return false;
			}
			RemoveChild(screen);
			if (focusedControl != null)
			{
				focusedControl.SetFocus(true);
				focusedControl = null;
			}
			return true;
		}

		/// <summary>
		/// Keeps the control that opened a sub screen: it takes the focus again when the sub screen closes.
		/// </summary>
		protected void RememberFocus(Control control)
		{
			focusedControl = control;
		}

		/// <summary>
		/// True while the screen's GUI is not shown.
		/// </summary>
		protected bool IsHidden()
		{
			return GetScreenState() == null || !GetScreenState().isVisible;
		}

		/// <summary>
		/// Shows the menu bar of the GUI just loaded as the MenuStack has it for this screen.
		/// </summary>
		protected void InitMenuBar()
		{
			MenuStack menuStack = Get<MenuStack>();
			bool onTop = menuStack.GetMenuStack() != null && menuStack.GetMenuStack().Count > 0 && menuStack.GetMenuStack()[menuStack.GetMenuStack().Count - 1] == this;
			menuStack.SetVisible(this, onTop && !IsHidden());
		}

		/// <summary>
		/// The screen's back button: closes the sub screen.
		/// </summary>
		protected virtual void OnBackRequested()
		{
			CloseSubScreen();
		}

		/// <summary>
		/// The layout of the screen's GUI changed: the pages are placed anew.
		/// </summary>
		protected virtual void LayoutPages()
		{
			foreach (PanelSlider slider in sliders.ToArray())
			{
				slider.Update(true);
			}
		}

		/// <summary>
		/// A user menu that slides open from its toggle button; it is moved each frame while the screen is open.
		/// </summary>
		protected PanelSlider CreateUserMenuSlider(Button button, Canvas canvas, Control arrow, Action toggled, Action<float> openPositionChanged)
		{
			PanelSlider slider = new PanelSlider(button, canvas, arrow, toggled, openPositionChanged);
			sliders.Add(slider);
			return slider;
		}

		/// <summary>
		/// Binds the screen's GUI to the screen: a change of its layout lays the pages out anew.
		/// </summary>
		protected void BindControls()
		{
			ScreenState screen = GetScreenState();
			if (screen != null && screen.LayoutChanged == null)
			{
				screen.LayoutChanged = LayoutPages;
			}
		}

		/// <summary>
		/// Moves from this screen to another one in its place.
		/// </summary>
		protected ScreenNavigator GetNavigator()
		{
			return new ScreenNavigator(this);
		}

		/// <summary>
		/// The state on top of this screen: its most recently opened open child state (the deepest one), else itself.
		/// </summary>
		protected ServiceLocator GetTopState()
		{
			ServiceLocator top = this;
			ServiceLocator child = LastOpenChild(top);
			while (child != null)
			{
				top = child;
				child = LastOpenChild(top);
			}
			return top;
		}

		/// <summary>
		/// True while a state other than the sub screen lies over this screen.
		/// </summary>
		protected bool GetOverlayState()
		{
			ServiceLocator top = GetTopState();
			return top != this && top != currentSubScreen;
		}

		private static ServiceLocator LastOpenChild(ServiceLocator state)
		{
			ServiceLocator last = null;
			foreach (GameMessage child in state.Children)
			{
				ServiceLocator childState = child as ServiceLocator;
				if (childState != null && childState.IsActive())
				{
					last = childState;
				}
			}
			return last;
		}

		/// <summary>
		/// The web view that the menus open pages in.
		/// </summary>
		protected WebViewPluginManager GetWeb()
		{
			return Get<WebViewPluginManager>();
		}

		public override void HandleBackPressed(ref bool handled)
		{
			base.HandleBackPressed(ref handled);
			if (!handled && currentSubScreen != null)
			{
				handled = true;
				OnBackRequested();
			}
		}

		public override void OnExit()
		{
			currentSubScreen = null;
			focusedControl = null;
			sliders.Clear();
			base.OnExit();
		}

		public override void OnGUI()
		{
			BindControls();
			base.OnGUI();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			foreach (PanelSlider slider in sliders.ToArray())
			{
				slider.Update(false);
			}
		}
	}
}
