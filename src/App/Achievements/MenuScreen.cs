using System;
using System.Collections.Generic;
using App.Globals;
using App.Registration;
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

		private readonly List<PanelSlider> sliders = new List<PanelSlider>();

		private ScreenState laidOutScreen;

		/// <summary>
		/// Opens a sub screen in place of the content; the one shown before is closed.
		/// </summary>
		protected void ShowSubScreen(ServiceLocator screen)
		{
			CloseSubScreen();
			currentSubScreen = screen;
			AddChild(screen);
		}

		/// <summary>
		/// Closes the sub screen; false if none was shown.
		/// </summary>
		protected bool CloseSubScreen()
		{
			ServiceLocator screen = currentSubScreen;
			currentSubScreen = null;
			if (screen == null || screen.GetParentNode() != this)
			{
				return false;
			}
			RemoveChild(screen);
			return true;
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
			sliders.Clear();
			laidOutScreen = null;
			base.OnExit();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			ScreenState screen = GetScreenState();
			if (screen != null && screen != laidOutScreen)
			{
				laidOutScreen = screen;
				if (screen.LayoutChanged == null)
				{
					screen.LayoutChanged = LayoutPages;
				}
			}
			foreach (PanelSlider slider in sliders.ToArray())
			{
				slider.Update(false);
			}
		}
	}
}
