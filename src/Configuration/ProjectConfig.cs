using System.Security.Cryptography;
using System.Xml.Serialization;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Configuration {
	/// <summary>
	/// Project configuration class
	/// </summary>
	public class ProjectConfig {
	
		/// <summary>
		/// Bundle ID for project configuration
		/// </summary>
		public const string SectionName = "ProjectOptions";

		/// <summary>
		/// Project configuration (file) path
		/// </summary>
		public const string ProjectConfigFile = "Assets/Resources/__CONFIG_PROJECT__.xml";
	
		/// <summary>
		/// Project configuration (file) path
		/// </summary>
		public const string ProjectConfigBase = "Assets/Resources/__CONFIG_PROJECT__";

		//--------------------------------
		// Public (static) members
		//--------------------------------
		
		public static void Load( bool isEssential = true ) {
			// Unlike AppConfig, this passes SectionName first and the file path third.
			ConfigManager.GetInstance().Load<ProjectConfig>(SectionName,null,ProjectConfigFile,isEssential);
		}
				
		/// <summary>
		/// Get project section, creating and storing it if missing
		/// </summary>
		public static T GetOrCreate<T>()  where T : XmlSection {
			// Registers the project source before the lookup so HasSection below has data to test;
			// it is always marked essential here.
			ConfigManager.GetInstance().AddSource<ProjectConfig>(SectionName,null,ProjectConfigFile,true,false);
			T section;
			if ( ConfigManager.GetInstance().HasSection<T>(typeof(ProjectConfig)) ) {
				section = ConfigManager.GetInstance().GetSection<T>(typeof(ProjectConfig));
			}
			else {
				// T needs a public parameterless constructor, or Activator throws.
				section = Activator.CreateInstance(typeof(T)) as T;
				Save( section );
			}
			return section;
		}
		
		/// <summary>
		/// Load project XML config data from assets
		/// </summary>
		public static void LoadFromBytes( IEnumerable<byte[]> assetBytes, bool isEssential = true ) {
			ConfigManager.GetInstance().LoadFromBytes<ProjectConfig>(assetBytes, isEssential);
		}
		
		/// <summary>
		/// Store application config data
		/// </summary>
		public static void Save( XmlSection section ) { 
			ConfigManager.GetInstance().SaveSection<ProjectConfig>(section);
		}
		
		public static void SaveLocalSettings() {
			// If the section is missing, GetOrCreate already saves a default, so it is saved
			// twice.
			Save( GetOrCreate<XmlLocalSettingsAppShared>() );
		}
	}
}
