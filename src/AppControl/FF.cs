using App.Registration;

namespace AppControl
{
	/// <summary>
	/// The layer of the application whose services rest on the bundles asked for at the start: they are registered
	/// once those bundles are loaded or given up.
	/// </summary>
	public class FF : LocaleInitializer
	{
		protected override void OnBundlesLoaded()
		{
			base.OnBundlesLoaded();
			RegisterAdServices();
		}

		/// <summary>
		/// Registers the services that rest on the start's bundles.
		/// </summary>
		public virtual void RegisterAdServices()
		{
		}
	}
}
