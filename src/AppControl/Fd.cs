using System.Collections.Generic;
using App.Flow;
using App.Globals;
using Configuration;
using AssetStreaming;
using LightmapTransfer;

namespace AppControl
{
	/// <summary>
	/// The services layer of the application: once the application initialized, it registers the services and asks
	/// for the asset bundles they need; when each of them is loaded or given up, the services that rest on them follow.
	/// </summary>
	public class Fd : AppRestarter
	{
		private readonly List<string> pendingBundles = new List<string>();

		private bool bundlesDone;

		private bool registering;

		private App.Registration.SplashScreen splash;

		/// <summary>
		/// The application hangs itself below the root before it initializes, so that the states its services open
		/// are entered at once.
		/// </summary>
		public override void Start()
		{
			if (GetParentNode() == null)
			{
				GetRootNode().AddChild(this);
			}
			base.Start();
		}

		/// <summary>
		/// Reads the project settings and the application configuration, then initializes the application; its splash
		/// shows first.
		/// </summary>
		public override void Initialize()
		{
			Global.InitCachedSettings();
			Get<AssetStreaming.AppConfig>().Load();
			base.Initialize();
			splash = PushState<App.Registration.SplashScreen>();
			pendingBundles.Clear();
			bundlesDone = false;
			registering = true;
			RegisterServices();
			registering = false;
			CheckBundles();
		}

		/// <summary>
		/// The application waits while its splash shows: its first update, which opens the start checks
		/// (OnLateEnable), comes once the splash is done.
		/// </summary>
		public override void Update()
		{
			if (!splash.IsActive())
			{
				base.Update();
			}
		}

		/// <summary>
		/// Once the start's checks closed (the country check, or the state it handed over to), the application opens
		/// its mode menu, and the device registers for push messages (StateInitPushMessage).
		/// </summary>
		public override void HandleMessage(GameMessage message)
		{
			base.HandleMessage(message);
			ServiceLocator state = message as ServiceLocator;
			if (state is CountryCheckState || (state != null && state.PreviousState is CountryCheckState))
			{
				Global.LogMessage("start checks done, opening the mode menu");
				B<ModeMenu>();
				PushState<PushMessageState>();
			}
		}

		/// <summary>
		/// Registers the services of the application and asks for the bundles they need (through I).
		/// </summary>
		public virtual void RegisterServices()
		{
		}

		/// <summary>
		/// Called once every bundle asked for in RegisterServices is loaded or given up.
		/// </summary>
		protected virtual void OnBundlesLoaded()
		{
		}

		/// <summary>
		/// A bundle that the start needs could not be loaded: the start does not go on.
		/// </summary>
		protected virtual void OnBundleLoadFailed(string bundleName)
		{
			Global.LogErrorMessage("could not load bundle " + bundleName);
		}

		/// <summary>
		/// Asks for a bundle that the start waits for.
		/// </summary>
		protected void I(string bundleName)
		{
			pendingBundles.Add(bundleName);
			Global.LogCategoryMessage(LogCat.STREAMING, "requesting bundle " + bundleName, null);
			ServiceLocator.Get<AssetBundleManager>().QueueBundleLoad(this, bundleName, delegate
			{
				k(bundleName);
			}, delegate
			{
				OnBundleLoadFailed(bundleName);
			});
		}

		/// <summary>
		/// The start no longer waits for the bundle.
		/// </summary>
		protected void k(string bundleName)
		{
			if (pendingBundles.Remove(bundleName))
			{
				CheckBundles();
			}
		}

		private void CheckBundles()
		{
			if (!registering && !bundlesDone && pendingBundles.Count == 0)
			{
				bundlesDone = true;
				OnBundlesLoaded();
			}
		}
	}
}
