// Stand-in of the Java class <package>.AndroidPlugin, whose static fields hold the game's plugin objects; Register() hands it to the engine stand-in.
using UnityEngine;

namespace AndroidPlugins
{
	/// <summary>The plugin objects the game's PluginManager reaches by GetStatic(name).</summary>
	public class AndroidPlugin
	{
		/// <summary>Java class name that the engine resolves (the game looks up "&lt;package&gt;.AndroidPlugin").</summary>
		public const string JavaClassName = "AndroidPlugin";

		public static AdMobPlugin AdMobPlugin { get; private set; }
		public static FacebookPlugin FacebookPlugin { get; private set; }
		public static FlurryPlugin FlurryPlugin { get; private set; }
		public static HasOffersPlugin HasOffersPlugin { get; private set; }
		public static LicenseForwarder LicenseForwarder { get; private set; }
		public static NativeToolsPlugin NativeToolsPlugin { get; private set; }
		public static WebViewPlugin WebViewPlugin { get; private set; }
		public static AudioPlugin AudioPlugin { get; private set; }
		public static PushMessagePlugin PushMessagePlugin { get; private set; }
		public static BillingPlugin BillingPlugin { get; private set; }

		/// <summary>Creates fresh plugin objects and registers the class with the engine stand-in (call after EngineHost.Setup, for the Android platform).</summary>
		public static void Register()
		{
			AdMobPlugin = new AdMobPlugin();
			FacebookPlugin = new FacebookPlugin();
			FlurryPlugin = new FlurryPlugin();
			HasOffersPlugin = new HasOffersPlugin();
			LicenseForwarder = new LicenseForwarder();
			NativeToolsPlugin = new NativeToolsPlugin();
			WebViewPlugin = new WebViewPlugin();
			AudioPlugin = new AudioPlugin();
			PushMessagePlugin = new PushMessagePlugin();
			BillingPlugin = new BillingPlugin();
			EngineHost.RegisterJavaClass(JavaClassName, typeof(AndroidPlugin));
		}
	}
}
