// Stand-in of the Java AdMobPlugin: no ad network; it reports a banner shown (its height) and nothing else.
namespace AndroidPlugins
{
	public class AdMobPlugin : JavaPlugin
	{
		/// <summary>Height in pixels that the shown banner reports.</summary>
		public int BannerHeight = 50;

		public AdMobPlugin() : base("AdMobPluginManager") { }

		public bool Initialized { get; private set; }

		public bool Visible { get; private set; }

		public void Init(string publisherId, string testMode)
		{
			Record("Init", publisherId, testMode);
			Initialized = true;
		}

		public void SetPosition(string visible, string alignment)
		{
			Record("SetPosition", visible, alignment);
			SetShown(visible == "true");
		}

		public void SetVisible(string visible)
		{
			Record("SetVisible", visible);
			SetShown(visible == "true");
		}

		public void RequestNewAd()
		{
			Record("RequestNewAd");
			if (Visible)
			{
				Answer("height", BannerHeight.ToString());
			}
		}

		public void DestroyAd()
		{
			Record("DestroyAd");
			Visible = false;
		}

		private void SetShown(bool shown)
		{
			bool wasVisible = Visible;
			Visible = shown && Initialized;
			if (Visible && !wasVisible)
			{
				Answer("height", BannerHeight.ToString());
			}
		}
	}
}
