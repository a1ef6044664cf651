using System.Xml.Serialization;

namespace App.Globals
{
	/// <summary>
	/// The developer's build and debug settings of the project configuration (the Build dialog): the platform and
	/// package that are emulated, the GUI debug switches, simulated delays, and the application settings.
	/// </summary>
	[XmlType("ProjectSectionLocalSettingsDialog")]
	public class XmlLocalSettingsDialogApp : XmlSection
	{
		public MagicBuildTarget? BsPlatform;

		public string BsSelectedPackage = string.Empty;

		public bool GsGuiDebugBorder;

		public bool GsGuiDebugText;

		public bool GsGuiHide;

		/// <summary>
		/// Seconds that each network answer is held back.
		/// </summary>
		public float GsSimulateNetworkDelay;

		/// <summary>
		/// Seconds that each bundle load is held back.
		/// </summary>
		public float GsSimulateLoadDelay;

		/// <summary>
		/// Names of bundles that are treated as invalid.
		/// </summary>
		public string GsSimulateInvalidBundles = string.Empty;

		public XmlLocalSettingsApp Settings = new XmlLocalSettingsApp();
	}
}
