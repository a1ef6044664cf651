using System.Security.Cryptography;
using System.Xml.Serialization;
using UnityEngine;
using System.Linq;

namespace Configuration {
	/// <summary>
	/// Application configuration class for Minomex framework
	/// </summary>
	public class AppConfig {
	
		/// <summary>
		/// App configuration folder path, same for project and local settings
		/// </summary>	
		public const string ConfigPath = "Assets/AppConfig";
		
		//--------------------------------
		// Public (static) members
		//--------------------------------
		
		/// <summary>
		/// Test if application configuration is loaded
		/// </summary>
		/// <returns></returns>
		public static bool IsLoaded() {
			// Every loader in this class registers under the AppConfig type argument, which is
			// what this checks.
			return ConfigManager.GetInstance().HasSource<AppConfig>();
		}
	
		/// <summary>
		/// Load application configuration data from folder
		/// </summary>
		public static void Load(bool isEssential = true) {
			// Reads from the fixed ConfigPath folder under the name "AppConfig"; LoadFrom below
			// takes the folder from the caller and passes no name.
			ConfigManager.GetInstance().Load<AppConfig>(ConfigPath, "AppConfig", null, isEssential);
		}
		
		/// <summary>
		/// Get section configuration
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public static T GetSection<T>()  where T : XmlSection {
			// Sections are keyed by typeof(AppConfig); ProjectConfig passes its own type to the
			// same calls.
			return ConfigManager.GetInstance().GetSection<T>(typeof(AppConfig));
		}
		
		/// <summary>
		/// Test if section data is available
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public static bool HasSection<T>()  where T : XmlSection {
			return ConfigManager.GetInstance().HasSection<T>(typeof(AppConfig));
		}
		
		/// <summary>
		/// Load application configuration data from folder unless already loaded
		/// </summary>
		public static void ForceLoad(bool isEssential = true) {
			// Uses AddSource rather than Load, with the same folder and name as Load.
			ConfigManager.GetInstance().AddSource<AppConfig>(ConfigPath, "AppConfig", null, isEssential, false);
		}
		
		/// <summary>
		/// Load application configuration data from given folder
		/// </summary>
		public static void LoadFrom(string folderPath, bool isEssential) {
			ConfigManager.GetInstance().Load<AppConfig>(folderPath, null, null, isEssential);
		}
	}
	
	/// <summary>
	/// RSA key configuration
	/// </summary>
	public class RsaKeys {
		
		/// <summary>
		/// Public RSA key, hardcoded here for projects that use obfuscation
		/// </summary>
		public static readonly string PublicKey = "YOUR_RSA_PUBLIC_KEY";
		public static readonly bool IsEnabled = false;
	}
}
