using UnityEngine;

namespace LightmapTransfer
{
	/// <summary>
	/// The size of the screen in pixels, as the GUI lays itself out for it.
	/// </summary>
	public static class DisplayInfo
	{
		public static int GetScreenWidth()
		{
			return Screen.width;
		}

		public static int GetScreenHeight()
		{
			return Screen.height;
		}
	}
}
