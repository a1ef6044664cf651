// Stand-in of the Java LicenseForwarder (Google Play licence check): there is no licence server, so every check is refused.
using System;

namespace AndroidPlugins
{
	public class LicenseForwarder : JavaPlugin
	{
		/// <summary>Response code of the licence server for "not licensed".</summary>
		private const int NotLicensed = 1;

		/// <summary>The app's version code that Init reports.</summary>
		public string VersionCode = "1";

		private string packageName;

		public LicenseForwarder() : base("LicensePluginManager") { }

		public void Init(string package)
		{
			Record("Init", package);
			packageName = package;
			Answer("init", VersionCode);
		}

		/// <summary>Answers "not licensed", unsigned: nothing here holds the server's private key.</summary>
		public void CheckLicense(string nonce)
		{
			Record("CheckLicense", nonce);
			long timestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
			string signedData = NotLicensed + "|" + nonce + "|" + packageName + "|" + VersionCode + "|standin|" + timestamp;
			Answer("data", NotLicensed.ToString(), signedData, string.Empty);
		}
	}
}
