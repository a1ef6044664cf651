// Stand-in of the Java WebViewPlugin: no web view is shown; it records the page and reports the view closed.
using System.Collections.Generic;

namespace AndroidPlugins
{
	public class WebViewPlugin : JavaPlugin
	{
		public readonly List<string> OpenedUrls = new List<string>();

		public WebViewPlugin() : base("WebViewPluginManager") { }

		public void Open(string url)
		{
			Record("Open", url);
			OpenedUrls.Add(url);
			Answer("close");
		}

		/// <summary>Forgets the login that the web view's pages hold; no page is held here, so it is only recorded.</summary>
		public void ResetAuthToken()
		{
			Record("ResetAuthToken");
		}
	}
}
