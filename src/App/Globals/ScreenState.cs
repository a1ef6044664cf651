using System;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;

namespace App.Globals
{
	/// <summary>
	/// The GUI of a state as GuiReader.LoadGui gives it: the root of its control tree, with its visibility and layout.
	/// </summary>
	public abstract class ScreenState
	{
		public bool isVisible = true;
		public Action LayoutChanged;

		/// <summary>
		/// Draws the screen (called from the state's OnGUI).
		/// </summary>
		public abstract void Draw();

		/// <summary>
		/// Hands a message (key, navigation, locale change) to the controls; set skipDefaultHandler once one took it.
		/// </summary>
		public abstract void DispatchEvent(object evt, ref bool skipDefaultHandler);

		/// <summary>
		/// Sets each control whose id names a public field of the state into that field.
		/// </summary>
		public abstract void PropagateState(ServiceLocator state);

		public abstract void InvokeLayout();

		public abstract bool NeedsLayoutUpdate();

		public abstract TType GetControlById<TType>(string id) where TType : Control;

		/// <summary>
		/// Makes the screen visible and lays it out for the current screen size.
		/// </summary>
		public void Show()
		{
			isVisible = true;
			InvokeLayout();
		}
	}
}
