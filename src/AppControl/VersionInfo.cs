/*
 * Outside the editor, loads build info from cVersionXml once through XmlTools and caches it;
 * WriteVersion saves the info to the same path and returns that path.
 */
using UnityEngine;

using App.Globals;

namespace AppControl
{
	public class VersionInfo
	{
		private const string cVersionXml = "Assets/Resources/__VERSION__.txt";
		private static XmlBuildInfo cachedInfo = null;

		public static XmlBuildInfo ReadVersion()
		{
			if ( Application.isEditor )
			{
				Global.LogErrorMessage( "VersionInfo.ReadVersion is not available in editor mode" );
				return null;
			}

			// A failed load leaves the cache null, so the next call tries loading again.
			if ( cachedInfo != null )
				return cachedInfo;

			cachedInfo = XmlTools.LoadXml< XmlBuildInfo >( cVersionXml, true );
			if ( cachedInfo == null )
			{
				Global.LogErrorMessage( "VersionInfo.ReadVersion failed" );
				return null;
			}

			return cachedInfo;
		}

		public static string WriteVersion(XmlBuildInfo info)
		{
			XmlTools.SaveXml( cVersionXml, info );
			return cVersionXml;
		}
	} // VersionInfo
} // AppControl
