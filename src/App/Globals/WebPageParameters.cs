using UnityEngine;

namespace App.Globals
{
	/// <summary>
	/// The parameters that the web page hosting the player gave the game (its URL's key=value tuples); there is none
	/// outside the web player.
	/// </summary>
	public class WebPageParameters
	{
		private static WebPageParameters current;

		/// <summary>
		/// The page's parameters, or null where the game does not run in a web page.
		/// </summary>
		public static WebPageParameters Current
		{
			get
			{
				if (current == null && Application.isWebPlayer)
				{
					Global.ParseUrlParameters();
					current = new WebPageParameters();
				}
				return current;
			}
		}

		/// <summary>
		/// The value the page gave for the key, or an empty string.
		/// </summary>
		public string Get(string key)
		{
			return Global.GetUrlParameter(key) ?? string.Empty;
		}
	}
}
