using UnityEngine;

namespace App.Globals
{
	/// <summary>
	/// A key press handed to the states and their controls as a broadcast message.
	/// </summary>
	public abstract class KeyBindingBase
	{
		protected KeyCode key;

		/// <summary>
		/// True when the key was already down in the frame before.
		/// </summary>
		protected bool repeated;

		public KeyCode Key
		{
			get { return key; }
		}
	}
}
