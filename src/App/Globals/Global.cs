using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using ClientFeatures;
using Configuration;
using LightmapTransfer;
using ProtoBuf;
using ProtoBuf.Meta;
using UnityEngine;

namespace App.Globals
{
	/// <summary>
	/// Contains static, global attributes, properties and methods.
	/// </summary>
	public class Global
	{
		private static readonly string[] ByteSizeUnits = new[] {"B", "kB", "MB", "GB", "TB", "PB" };

		/// <summary>
		/// Contains additional information about exceptions and errors that are logged.
		/// </summary>
		/// <returns>additional information</returns>
		public delegate string LogDetailProvider();

		/// <summary>
		/// Contains additional information about exceptions and errors that are logged.
		/// </summary>
		public static LogDetailProvider logDetails;

		/// <summary>
		/// Set to true once an error has been logged.
		/// </summary>
		public static bool hasLoggedError;

		/// <summary>
		/// Contains the first error message that was logged.
		/// </summary>
		public static string firstErrorMessage;

		public static bool showDebugOverlay;

		/// <summary>
		///  Bundle names that are simulated as invalid, set by InitCachedSettings.
		/// </summary>
		public static string[] invalidBundleNames;

		/// <summary>
		/// Returns true for messages that should not be written to the Unity console.
		/// </summary>
		public static Predicate<string> logFilter;

		/// <summary>
		/// dictionary for web player's Application.srcValue tuple parameters
		/// </summary>
		private static Dictionary<string, string> urlParameters = new Dictionary<string, string>();

		/// <summary>
		/// Keep platform for initial platform for which the game was started.
		/// This is used for platform-based substitution of strings and variables.
		/// </summary>
		private static MagicBuildTarget? initialBuildTarget;

		private static Dictionary<LogCat, bool> logCategories = new Dictionary<LogCat, bool>
		{{ LogCat.DEFAULT, true }};

		private static bool silent;

		private static bool debugOverride;

		/// <summary>
		/// lazily created device identity
		/// </summary>
		private static DeviceIdentity deviceIdentity;

		private static XmlLocalSettingsDialogApp settingsDialog;

		public static float PrimaryMetric { get { return ActionQueue.GetTime(); } }

		public static float SecondaryMetric { get { return ActionQueue.GetRealtimeSinceStartup(); } }

		/// <summary>
		/// Target platform of the current build.
		/// </summary>
		/// <value>current build target.</value>
		public static ApplicationPlatform CurrentPlatform {
			get {
				switch (Application.platform) {
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.WindowsEditor:
					return ApplicationPlatform.EDITOR;
				case RuntimePlatform.OSXPlayer:
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.LinuxPlayer:
					return ApplicationPlatform.STANDALONE;
				case RuntimePlatform.OSXWebPlayer:
				case RuntimePlatform.WindowsWebPlayer:
					return ApplicationPlatform.WEBPLAYER;
				case RuntimePlatform.IPhonePlayer:
				case RuntimePlatform.Android:
					return ApplicationPlatform.MOBILE;
				default:
					LogErrorMessage("unexpected platform " + Application.platform);
					return ApplicationPlatform.STANDALONE;
				}
			}
		}

		/// <summary>
		/// True when running in the macOS editor or the macOS player.
		/// </summary>
		/// <value>true on the macOS editor or player.</value>
		public static bool IsEditorOrMacStandalone { get { return Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer; } }

		/// <summary>
		/// Target platform based on device setting instead of unity build target (a PC build may run both Android, iOS and Standalone devices.
		/// </summary>
		/// <value>The build target.</value>
		public static MagicBuildTarget BuildTarget {
			get {
				if (Application.isEditor || CachedSettings.BsEmulationBuild) {
					MagicBuildTarget? bsPlatform = SettingsDialog.BsPlatform;
					if (!bsPlatform.HasValue) {
						LogErrorMessage("no platform set, see dialog Magic->Build");
						return MagicBuildTarget.StandaloneWindows;
					} else {
						return bsPlatform.Value;
					}
				} else
					return ToBuildTarget(Application.platform);
			}
		}

		/// <summary>
		/// Returns the data path of the package data.
		/// In the editor the path of the matching build output is used instead.
		/// </summary>
		/// <value>The data path.</value>
		public static string DataPath {
			get {
				string path = null;
				if (Application.isEditor) {
					switch (TargetPlatform) {
					case MagicPlatform.WEBPLAYER:
						break;
					case MagicPlatform.STANDALONE:
						path = Application.dataPath + "/../Build/" + (CachedSettings.BsEmulationBuild ? MagicBuildTarget.StandaloneOSXIntel : BuildTarget) + "/" + ProjectConfig.GetOrCreate<XmlLocalSettingsDialogApp>().BsSelectedPackage + (IsEditorOrMacStandalone ? "/Data" : "/Game_Data");
						break;
					case MagicPlatform.MOBILE:
						path = Application.dataPath + "/../Build/" + (CachedSettings.BsEmulationBuild ? MagicBuildTarget.StandaloneOSXIntel : BuildTarget) + "/" + ProjectConfig.GetOrCreate<XmlLocalSettingsDialogApp>().BsSelectedPackage + (IsEditorOrMacStandalone ? "/Data" : "/Game_Data");
						break;
					}

					if (path == null) {
						Fail("DataPath simulation not possible for platform " + TargetPlatform);
						return String.Empty;
					}
				} else {
					switch (Application.platform) {
					case RuntimePlatform.OSXEditor:
					case RuntimePlatform.OSXWebPlayer:
					case RuntimePlatform.OSXDashboardPlayer:
					case RuntimePlatform.WindowsWebPlayer:
					case RuntimePlatform.WiiPlayer:
					case RuntimePlatform.WindowsEditor:
					case RuntimePlatform.PS3:
					case RuntimePlatform.XBOX360:
					case RuntimePlatform.NaCl:
						break;

					case RuntimePlatform.OSXPlayer:
					case RuntimePlatform.WindowsPlayer:
					case RuntimePlatform.LinuxPlayer:
						path = Application.dataPath;
						if (Application.platform == RuntimePlatform.OSXPlayer) {
							path += "/Data";
						}
						break;

					case RuntimePlatform.IPhonePlayer:
					case RuntimePlatform.Android:
						if (Application.platform == RuntimePlatform.IPhonePlayer) {
							path = GetIosDocumentPath();
						}
						else if (Application.platform == RuntimePlatform.Android) {
							path = Application.persistentDataPath ?? Application.temporaryCachePath;
						}
						break;
					}

					if (path == null) {
						Fail("not supported for platform " + Application.platform);
						return String.Empty;
					}
				}

				return path;
			}
		}

		/// <summary>
		/// Gets a value indicating whether to Set guigocontrol box outline colours to red, defaults to false.
		/// </summary>
		/// <value><c>true</c> if guigocontrol box outline colours set to red; otherwise, <c>false</c>.</value>
		public static bool ShowGuiDebugBorder { get { return SettingsDialog.GsGuiDebugBorder; } }

		/// <summary>
		/// Gets a value indicating whether display guigocontrol labels of guigocontrol type and status, defaults to false.
		/// </summary>
		/// <value><c>true</c> if display guigocontrol labels of guigocontrol type and status; otherwise, <c>false</c>.</value>
		public static bool ShowGuiDebugText { get { return SettingsDialog.GsGuiDebugText; } }

		/// <summary>
		/// Gets a value indicating whether hide all guigocontrols on the gui, defaults to false.
		/// </summary>
		/// <value><c>true</c> if hide all guigocontrols on the gui; otherwise, <c>false</c>.</value>
		public static bool HideGui { get { return SettingsDialog.GsGuiHide; } }

		/// <summary>
		/// Lazily created device identity.
		/// </summary>
		/// <value>device identity.</value>
		public static DeviceIdentity DialogState {
			get { return deviceIdentity ?? (deviceIdentity = new DeviceIdentity()); }
		}

		/// <summary>
		/// Returns a unique installation ID for this device, stored in PlayerPrefs.
		/// </summary>
		/// <value>The installation ID.</value>
		public static string InstallationId {
			get {
				var installationId = PlayerPrefs.GetString("InstallationId", null);

				if (string.IsNullOrEmpty(installationId)) {
					var guid = Guid.NewGuid();
					var guidArray = guid.ToByteArray();
					installationId = string.Empty;
					for (var i = 0; i < guidArray.Length; i++) {
						installationId += guidArray[i].ToString("X2");
					}

					PlayerPrefs.SetString("InstallationId", installationId);
				}

				return installationId;
			}
		}

		/// <summary>
		/// True if the current application is run in batchmode, false otherwise.
		/// </summary>
		/// <value><c>true</c> if in batchmode; otherwise, <c>false</c>.</value>
		public static bool IsBatchMode {
			get {
				if (Application.isWebPlayer) {
					return GetUrlParameter("batchmode") == "1";
				}

				var args = Environment.GetCommandLineArgs();
				return args != null && args.Any(IsBatchModeArgument);
			}
		}

		/// <summary>
		/// Shortcut for Global.SettingsDialog.Settings.
		/// </summary>
		/// <value>The settings.</value>
		public static XmlLocalSettingsApp CachedSettings { get { return (SettingsDialog != null) ? SettingsDialog.Settings : null; } }

		/// <summary>
		/// Gets the xml local settings dialog app.
		/// </summary>
		/// <value>The xml local settings dialog app.</value>
		public static XmlLocalSettingsDialogApp SettingsDialog { get { return settingsDialog; } }

		/// <summary>
		/// Returns the target platform even while still in the engine.
		/// 
		/// Notes: this is different from BuildTarget which tries to generate buildtargets
		/// analog to ingame simulations
		/// </summary>
		/// <value>current buildtarget</value>
		public static MagicBuildTarget EditorBuildTarget {
			get {
				if (Application.isEditor) {
					switch (Application.platform) {
					case RuntimePlatform.OSXEditor:
						return MagicBuildTarget.StandaloneOSXIntel;

					case RuntimePlatform.WindowsEditor:
						return MagicBuildTarget.StandaloneWindows;
					}
				}

				return ToBuildTarget(Application.platform);
			}
		}

		/// <summary>
		/// Get current platform, even during editor.
		/// </summary>
		public static MagicPlatform TargetPlatform {
			get {
				var runtimePlatform = Application.platform;

				if (runtimePlatform == RuntimePlatform.OSXPlayer || runtimePlatform == RuntimePlatform.WindowsPlayer || runtimePlatform == RuntimePlatform.LinuxPlayer) {
					if (CachedSettings.BsEmulationBuild) {
						runtimePlatform = RuntimePlatform.WindowsEditor;
					}
				}

				switch (runtimePlatform) {
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.WindowsEditor:
					if (initialBuildTarget == null) {
						initialBuildTarget = SettingsDialog.BsPlatform;
					}

					if (!initialBuildTarget.HasValue) {
						LogErrorMessage("no platform set, see dialog Magic->Build");
						return MagicPlatform.STANDALONE;
					} else {
						return ToPlatform(initialBuildTarget.Value);
					}

				case RuntimePlatform.OSXPlayer:
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.LinuxPlayer:
					return MagicPlatform.STANDALONE;

				case RuntimePlatform.OSXWebPlayer:
				case RuntimePlatform.WindowsWebPlayer:
					return MagicPlatform.WEBPLAYER;

				case RuntimePlatform.IPhonePlayer:
				case RuntimePlatform.Android:
					return MagicPlatform.MOBILE;
					
				default:
					LogErrorMessage("unexpected platform " + Application.platform);
					return MagicPlatform.STANDALONE;
				}
			}
		}

		/// <summary>
		/// Time in seconds since application was launched.
		/// </summary>
		/// <value>The time.</value>
		public static float ElapsedTime {
			get {
				if (Application.isEditor) {
					return Time.realtimeSinceStartup;
				} else {
					return ActionQueue.GetRealtimeSinceStartup();
				}
			}
		}

		/// <summary>
		/// Update server
		/// </summary>
		/// <value>update server</value>
		public static MagicUpdateServer UpdateServer {
			get { return (MagicUpdateServer) CachedSettings.GsUpdateServer; }
		}

		/// <summary>
		/// Logs the message as a failed assertion. The message is only logged in the editor.
		/// </summary>
		/// <param name="message">Message.</param>
		public static void Fail(string message)
		{
			AssertMessage(false, message);
		}

		/// <summary>
		/// Debug Assert method.
		/// </summary>
		/// <param name="condition">If set to <c>false</c> condition.</param>
		[MarkerAttribute]
		public static void Assert([GroupAttribute(AssertCondition.Rq)] bool condition)
		{
		}

		public static void Touch()
		{
		}

		/// <summary>
		/// Assert the specified condition and fail with an error message otherwise.
		/// </summary>
		/// <param name="condition">If set to <c>true</c> condition.</param>
		/// <param name="message">Message.</param>
		[MarkerAttribute]
		public static void AssertMessage([GroupAttribute(AssertCondition.Rq)] bool condition, string message)
		{
			if(!Application.isEditor) {
				return;
			}

			if (!condition)
			{
				LogErrorWithException(LogCat.DEFAULT, message, null);
			}
		}

		/// <summary>
		///  Computes a digest of the specified byte array and returns it as text.
		/// </summary>
		/// <param name="data">byte array to digest.</param>
		/// <returns>encoded digest</returns>
		public static string EncodeToText(byte[] data)
		{
			byte[] hash;
			DigestHelper.ComputeDigestAlt(out hash, data, data.Length);
			return ChecksumEngine.ToText(hash);
		}

		/// <summary>
		///  Creates a (deep) copy of an input object.
		/// </summary>
		/// <param name="source">serializable object to copy.</param>
		/// <returns>A copy of the input object.</returns>
		public static T DeepClone<T>(T source)
		{
			if (!typeof(T).IsSerializable)
			{
				throw new ArgumentException("The type must be serializable.", "source");
			}

			if (ReferenceEquals(source, null))
			{
				return default(T);
			}

			IFormatter formatter = new BinaryFormatter();
			using (Stream stream = new MemoryStream()) {
				formatter.Serialize(stream, source);
				stream.Seek(0, SeekOrigin.Begin);
				return (T)formatter.Deserialize(stream);
			}
		}

		/// <summary>
		/// Colors from HSV.
		/// http://stackoverflow.com/a/3903364
		/// </summary>
		/// <returns>The color.</returns>
		/// <param name="h">The hue component.</param>
		/// <param name="s">The s component.</param>
		/// <param name="v">The v component.</param>
		public static Color HsvToColor(float h, float s, float v)
		{
			var hi = (int)(Mathf.Floor(h / 60)) % 6;
			var f = h / 60 - Mathf.Floor(h / 60);
			var p = v * (1 - s);
			var q = v * (1 - f * s);
			var t = v * (1 - (1 - f) * s);

			switch (hi)
			{
				case 0:
					return new Color(v, t, p);
				case 1:
					return new Color(q, v, p);
				case 2:
					return new Color(p, v, t);
				case 3:
					return new Color(p, q, v);
				case 4:
					return new Color(t, p, v);
				default:
					return new Color(v, p, q);
			}
		}

		/// <summary>
		/// Creates the path.
		/// </summary>
		/// <param name="path">Path.</param>
		public static void EnsureDirectory(string path)
		{
			CreateDirectoryRecursive(new DirectoryInfo(path));
		}


		public static AudioListener FindAudioListener(string name, bool enabled)
		{
			var go = GameObject.Find(name);
			if (go != null)
			{
				var listener = go.GetComponentInChildren<AudioListener>();
				if (listener != null)
				{
					listener.enabled = enabled;
					return listener;
				}
			}

			return null;
		}

		/// <summary>
		/// Sets a specific log category to some enabled/disabled state.
		/// </summary>
		/// <param name="category">Category.</param>
		/// <param name="enabled">If set to <c>true</c> enabled.</param>
		public static void SetCategoryEnabled(LogCat category, bool enabled)
		{
			logCategories[category] = enabled;
		}

		/// <summary>
		/// Encrypts a string with the storage key and returns it base64-encoded.
		/// </summary>
		/// <param name="encodeMe">plain text, <c>null</c> or empty string.</param>
		/// <returns>base 64 encoded version of the original string, always non-<c>null</c>.</returns>
		public static string EncodeForStorage(string encodeMe)
		{
			if (string.IsNullOrEmpty(encodeMe))
			{
				return string.Empty;
			}

			var cipher = new ByteCipher(new byte[24]); // placeholder key
			return Convert.ToBase64String(cipher.Encrypt(new ASCIIEncoding().GetBytes(encodeMe), 0));
		}

		/// <summary>
		///  Copies a file from one path to another, creating all non-existant targeted folders.
		/// </summary>
		/// <param name="source">source file.</param>
		/// <param name="target">target path.</param>
		/// <param name="overwrite">overwrite existing path.</param>
		public static void CopyFile(string source, string target, bool overwrite)
		{
			// ensure target path, FileInfo doesn't expose a method like DirectoryInfo's Create
			var lastBackslash = target.LastIndexOfAny(new[] { '/', '\\' });
			if (lastBackslash > 0) {
				var directoryName = target.Remove(lastBackslash);
				Directory.CreateDirectory(directoryName);
			}

			File.Copy(source, target, overwrite);
		}

		/// <summary>
		/// Copies a file to the path given by target, creates the directory if it does not exist.
		/// </summary>
		/// <param name="from">file source</param>
		/// <param name="to">file target</param>
		public static void CopyFileEnsuringDirectory(string from, string to) {
			{
				// create directory if it does not exist yet
				var dirName = GetParentDirectory(to);
				if (dirName.Length > 0)
					EnsureDirectory(dirName);
			}

			// copy file
			File.Copy(from, to);
		}

		/// <summary>
		///  Test if file exists.
		/// </summary>
		/// <param name="path">file.</param>
		/// <returns><c>true</c> if a file exists at the given path, <c>false</c> otherwise.</returns>
		public static bool FileExists(string path)
		{
			return File.Exists(path);
		}

		#region Content

		/// <summary>
		/// Gets the Behaviours in a GameObject of type T.
		/// </summary>
		/// <returns>list of components of given type, empty list if go is <c>null</c> or no Behaviours of type T are found.</returns>
		/// <param name="go">GameObject.</param>
		/// <typeparam name="T">component type derived from <see cref="Configuration.GameMessage"/></typeparam>
		public static List<T> GetComponentsInChildrenList<T>(GameObject go) where T : GameMessage
		{
			if (go == null) {
				return new List<T>();
			}

			return go.GetComponentsInChildren<T>().ToList();
		}
		#endregion

		#region Reflection

		/// <summary>
		/// Enumerates all fields of a type, traversing up the inheritance tree until System.Object.
		/// </summary>
		/// <returns>All fields of target type and all its parents.</returns>
		/// <param name="type">Target type.</param>
		public static IEnumerable<FieldInfo> GetAllDeclaredFields(Type type)
		{
			if (type == null) {
				return Enumerable.Empty<FieldInfo>();
			}

			var flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			return type.GetFields(flags).Union(GetAllDeclaredFields(type.BaseType));
		}

		/// <summary>
		/// Get the value of a tuple-based parameter given to the game from the server.
		/// </summary>
		/// <param name="paramName">parameter name</param>
		/// <returns>parameter value string, might be <c>null</c></returns>
		public static string GetUrlParameter(string paramName)
		{
			string paramValue;
			if (!urlParameters.TryGetValue(paramName, out paramValue))
			{
				return null;
			}

			return paramValue;
		}

		/// <summary>
		///  Obtains the value of a classic .Net style command-line argument
		///  eg. -game="MyGame".
		/// </summary>
		/// <param name="name">The name of the parameter to fetch, ie "game"</param>
		/// <returns>The value specified on the command-line for that paramter name
		///  or <c>null</c> if the param was not found. </returns>
		public static string GetCommandLineValue(string name)
		{
			// Get a list of the command-line args
			var args = Environment.GetCommandLineArgs();
			if (args == null) {
				return null;
			}

			foreach (var param in args) {
				// Split param name and value
				var pair = param.Split(new[] { '=' });
				if (pair.Length == 2 && pair[0].Equals(name))
				{
					// Return paramter value
					return pair[1];

				}
			}

			return null;
		}

		/// <summary>
		/// Extracts the directory name from the path (everything excluding the filename).
		/// </summary>
		/// <param name="path">complete path.</param>
		/// <returns>directory name or <c>string.Empty</c> if there is no parent directory.</returns>
		public static string GetParentDirectory(string path)
		{
			var lastBackslash = path.LastIndexOfAny(new[] { '/', '\\' });
			return (lastBackslash > 0) ? path.Remove(lastBackslash) : String.Empty;
		}

		/// <summary>
		///  Returns the files below a given path.
		/// </summary>
		/// <param name="path">target path.</param>
		/// <param name="topDirectoryOnly">if set to <c>true</c>, subdirectories are not searched.</param>
		/// <returns>list of files.</returns>
		public static IEnumerable<string> GetDirectoryContent2(string path, bool topDirectoryOnly = false)
		{
			if (!Directory.Exists(path)) {
				LogErrorMessage("GetDirectoryContent(" + path + "): Directory does not exist!");
				return new List<string>();
			}

			return CollectFiles(path, topDirectoryOnly).Select(NormalizeSlashes);
		}

		/// <summary>
		/// Return type that is the most deriving type of a list of types with the given base type.
		/// </summary>
		/// <param name="iface">interface type</param>
		/// <param name="types">list of types from which a matching should be found</param>
		/// <param name="strict">reserved for strict matching; types on the same inheritance level are ignored.</param>
		/// <returns>most deriving type, might be iface</returns>
		public static Type GetLeafType(Type iface, IEnumerable<Type> types, bool strict) {
			var tsuper = iface;
			foreach (var tsub in types.Where(iface.IsAssignableFrom))
			{
				if (tsuper.IsAssignableFrom(tsub)) {
					tsuper = tsub;
				}
			}

			return tsuper;
		}

		/// <summary>
		/// Returns the most deriving type that inherits from the type.
		/// </summary>
		/// <param name="type">super type</param>
		/// <returns>most deriving matching type of all types in the same assembly as the base type</returns>
		public static Type GetLeafTypeInAssembly(Type type) {
			return GetLeafType(type, type.Assembly.GetTypes(), true);
		}

		#endregion

		/// <summary>
		/// Return a formatted size string of a given number of bytes.
		/// </summary>
		/// <param name="byteCount">number of bytes</param>
		/// <returns>formatted size string like 10.5MB</returns>
		public static string FormatByteSize(int byteCount)
		{
			var index = (byteCount <= 0) ? 0 : Convert.ToInt32(Math.Floor(Math.Log(byteCount) / Math.Log(1024)));
			var num = Math.Round(byteCount / Math.Pow(1024, index), 1);
			return num + ByteSizeUnits[index];
		}

		/// <summary>
		/// Sets the silent state.
		/// </summary>
		/// <param name="value">New value.</param>
		public static void SetSilent(bool value)
		{
			silent = value;
		}

		/// <summary>
		/// Sets the debug override used by IsDebugEnabled.
		/// </summary>
		/// <param name="value">New value.</param>
		public static void SetDebugOverride(bool value)
		{
			debugOverride = value;
		}

		/// <summary>
		/// Search all command-line arguments for the given parameter (e.g. "-batchMode").
		/// </summary>
		/// <param name="name">parameter to search for</param>
		/// <returns><c>true</c> if the parameter is found (even without value, i.e. <c>-batchMode</c>), <c>false</c> if the parameters is not given.</returns>
		public static bool HasCommandLineArgument(string name) {
			if (Application.isWebPlayer)
				return false;

			// Get a list of the command-line args
			var args = Environment.GetCommandLineArgs();
			if (args == null) {
				return false;
			}

			// find parameter ignoring whether a value is given
			return args.Any(arg => arg.Equals(name));
		}

		/// <summary>
		/// Converts a tuple string of form AABBCCDDEE to a byte array {0xAA, 0xBB, 0xCC, 0xDD, 0xEE}.
		/// </summary>
		/// <param name="hex">even sequence of hexadecimal digits</param>
		/// <returns>converted byte array</returns>
		public static byte[] HexToBytes(string hex)
		{
			return Enumerable.Range(0, hex.Length).Where(IsEven).Select(delegate(int index)
			{ return Convert.ToByte(hex.Substring(index, 2), 16); }).ToArray();
		}

		/// <summary>
		/// Get settings from cache.
		/// </summary>
		public static void InitCachedSettings()
		{
			XmlLocalSettingsDialogApp dialogApp = ProjectConfig.GetOrCreate<XmlLocalSettingsDialogApp>();
			settingsDialog = dialogApp;
			if (settingsDialog == null)
			{
				LogErrorMessage("Global.InitCachedSettings: could not load XmlLocalSettingsApp");
				return;
			}
			LogWriter.Enabled = IsRuntimeFlagEnabled(AdConfig.LogToFile);
			
			if (!String.IsNullOrEmpty(settingsDialog.GsSimulateInvalidBundles)) {
				// could use something like XmlBundleSettings.Include, however that regex
				// will return null for an empty string (where a regex of empty string
				// would contain a single empty capture)
				var includedBundles = Regex.Matches(settingsDialog.GsSimulateInvalidBundles, @"\w*");
				invalidBundleNames = new string[includedBundles.Count];
				for (int i = 0; i < includedBundles.Count; i++)
				{
					Match match = includedBundles[i];
					invalidBundleNames[i] = match.Value;
				}
			} else {
				invalidBundleNames = null;
			}

			SyncRuntimeFlags();
		}

		/// <summary>
		/// Initializes tuple-style web arguments from the server.
		/// </summary>
		public static void ParseUrlParameters()
		{
			if (!Application.isWebPlayer) {
				return;
			}

			urlParameters.Clear();

			// Application.srcValue=/path/to/Game.html?key1=value1&key2=value2&key3=value3
			int index = Application.srcValue.IndexOf('?');
			if (index < 0) {
				return;
			}

			string src = Application.srcValue.Substring(index + 1);

			// Application.srcValue=?key1=value1&key2=value2&key3=value3
			string[] keys = src.Split(new char[] { '&' });
			foreach (var key in keys) {
				index = key.IndexOf('=');
				if (index < 0) {
					Fail("could not parse Application.srcValue, tuple '" + key + "'");
					continue;
				}

				string paramName = key.Substring(0, index);
				string paramValue = key.Substring(index + 1);

				urlParameters.Add(paramName, paramValue);
			}
		}

		/// <summary>
		/// Check if a given RuntimeFlag feature is enabled.
		/// </summary>
		/// <param name="flag">The flag to check.</param>
		/// <returns>True, if the given RuntimeFlag is enabled, false otherwise.</returns>
		public static bool IsRuntimeFlagEnabled(AdConfig flag)
		{
			if (CachedSettings == null) {
				Fail("Global.IsEnabled called without prior Global.InitCachedSettings");
				return false;
			}

			int index = (int) flag;
			if (CachedSettings.GsRuntimeFlags == null || CachedSettings.GsRuntimeFlags.Length <= index) {
				return false;
			}

			return CachedSettings.GsRuntimeFlags[index];
		}

		/// <summary>
		/// Returns if a specific log category is activated and allowed to be logged.
		/// </summary>
		/// <param name="category">log category.</param>
		/// <returns>true when messages of this category should be logged.</returns>
		public static bool IsCategoryEnabled(LogCat category)
		{
			if (category == LogCat.DEFAULT) {
				return true;
			}

			bool isActive;
			if (!logCategories.TryGetValue(category, out isActive)) {
				isActive = false;
			}

			return isActive;
		}

		/// <summary>
		/// True if the debug runtime flag or the debug override is set.
		/// </summary>
		/// <returns><c>true</c>, if debugging is enabled, <c>false</c> otherwise.</returns>
		public static bool IsDebugEnabled()
		{
			// use GsRuntimeFlags here to support iPhone/Android headless
			if (IsRuntimeFlagEnabled(AdConfig.Debug)) {
				return true;
			}

			return debugOverride;
		}

		/// <summary>
		/// Gets the silent state set by SetSilent.
		/// </summary>
		/// <value><c>true</c> if silent; otherwise, <c>false</c>.</value>
		public static bool IsSilent()
		{
			return silent;
		}

		/// <summary>
		/// Logs a message using the log category <c>LogCat.DEFAULT</c>.
		/// </summary>
		/// <param name="text">logging text.</param>
		public static void LogInfo(string text)
		{
			LogCategory(LogCat.DEFAULT, text);
		}

		/// <summary>
		///  Logs the ToString representation of an object.
		///  Serialization includes sub-elements up to a predfined depth value.
		/// </summary>
		/// <param name="value">Any object.</param>
		public static void Log(object value)
		{
			LogCategory(LogCat.DEFAULT, FormatKeyValue(string.Empty, value));
		}

		/// <summary>
		///  Displays a message to the console and the world space logger. Also logs the message to a logging file.
		///  Does nothing if the category is not enabled.
		/// </summary>
		/// <param name="category">logging category.</param>
		/// <param name="text">logging information.</param>
		public static void LogCategory(LogCat category, string text)
		{
			LogCategoryMessage(category, text);
		}

		/// <summary>
		/// Log the specified object and every child.
		/// </summary>
		/// <param name="obj">object, null for the root</param>
		/// <param name="lvl">indent</param>
		public static void DumpHierarchy(GameMessage obj = null, int lvl = 0) {
			if (obj == null) {
				obj = GameMessage.GetRootNode();
			}

			var sb = new StringBuilder();
			for (var i = 0; i < lvl; i++) {
				sb.Append('-');
			}

			sb.Append(obj.GetType().Name);
			LogMessage(sb.ToString());

			foreach (var child in obj.Children)
			{
				DumpHierarchy(child, lvl + 1);
			}
		}

		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		public static void LogEditorMessage(string text, UnityEngine.Object context = null)
		{
		}

		/// <summary>
		///  Displays a message to the console and the world space logger. Also logs the message to a logging file.
		///  Does nothing if the category is not enabled.
		/// </summary>
		/// <param name="category">The logging category to use.</param>
		/// <param name="text">The logging information.</param>
		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		public static void LogCategoryEditor(LogCat category, string text, UnityEngine.Object context = null)
		{
			if (!IsCategoryEnabled(category)) {
				return;
			}

			var msg = FormatLogMessage(category, text, null);
			if (Global.logFilter == null || !logFilter(text)) {
				Debug.Log(msg, context);
			}

			LogWriter.Write(msg);
			ConsoleLog.AddMessage(msg);
		}

		/// <summary>
		///  Logs an error message.
		///  Uses the log category <c>LogCat.DEFAULT</c>.
		/// </summary>
		/// <param name="text">The logging information.</param>
		public static void LogErrorMessage(string text, UnityEngine.Object context = null)
		{
			// for convenience
			LogErrorWithException(LogCat.DEFAULT, text, null, context);
		}

		/// <summary>
		///  Logs an error message.
		/// </summary>
		/// <param name="category">The logging category to user.</param>
		/// <param name="text">The logging information to log.</param>
		public static void LogErrorCategory(LogCat category, string text, UnityEngine.Object context = null)
		{
			// for convenience
			LogErrorWithException(category, text, null, context);
		}

		/// <summary>
		/// Logs the error message..
		/// Uses the log category <c>LogCat.DEFAULT</c>.
		/// </summary>
		/// <param name="text">Text to log.</param>
		/// <param name="ex">exception to log</param>
		public static void LogErrorException(string text, Exception ex, UnityEngine.Object context = null)
		{
			LogErrorWithException(LogCat.DEFAULT, text, ex, context);
		}

		/// <summary>
		/// Logs the error message.
		/// </summary>
		/// <param name="category">logging category to use.</param>
		/// <param name="text">Text to log.</param>
		/// <param name="ex">exception to log</param>
		public static void LogErrorWithException(LogCat category, string text, Exception ex, UnityEngine.Object context = null)
		{
			var msg = FormatLogMessage(category, text, ex);

			LogWriter.Write(msg);
			ConsoleLog.AddError(msg);

			if (Global.logFilter == null || !logFilter(text)) {
				Debug.LogError(msg, context);
			
				if (!hasLoggedError) {
					firstErrorMessage = msg;
					hasLoggedError = true;
				}
			}
		}

		/// <summary>
		///  Displays a message to the console and the world space logger. Also logs the message to a logging file.
		///  Uses the log category <c>LogCat.DEFAULT</c>.
		/// </summary>
		/// <param name="text">The logging information.</param>
		public static void LogMessage(string text, UnityEngine.Object context = null)
		{
			LogCategoryMessage(LogCat.DEFAULT, text, context);
		}

		/// <summary>
		///  Displays a message to the console and the world space logger. Also logs the message to a logging file.
		///  Does nothing if the category is not enabled.
		/// </summary>
		/// <param name="category">The logging category to use.</param>
		/// <param name="text">The logging information.</param>
		public static void LogCategoryMessage(LogCat category, string text, UnityEngine.Object context = null)
		{
			if (!IsCategoryEnabled(category)) {
				return;
			}

			var msg = FormatLogMessage(category, text, null);
			if (Global.logFilter == null || !logFilter(text)) {
				Debug.Log(msg, context);
			}

			LogWriter.Write(msg);
			ConsoleLog.AddMessage(msg);
		}

		/// <summary>
		///  Displays a message as a warning on the console and the world space logger. Also logs the message to a logging file.
		///  Always shows the message, no matter whether the category is enabled.
		///  Uses the log category <c>LogCat.DEFAULT</c>.
		/// </summary>
		/// <param name="text">The logging text.</param>
		public static void LogWarning(string text, UnityEngine.Object context = null)
		{
			Global.LogWarningCategory(LogCat.DEFAULT, text, context);
		}

		/// <summary>
		///  Displays a message as a warning on the console and the world space logger. Also logs the message to a logging file.
		///  Always shows the message, no matter whether the category is enabled.
		/// </summary>
		/// <param name="category">The logging category to use.</param>
		/// <param name="text">The logging text.</param>
		public static void LogWarningCategory(LogCat category, string text, UnityEngine.Object context = null)
		{
			var msg = FormatLogMessage(category, text, null);
			if (Global.logFilter == null || !logFilter(text)) {
				Debug.LogWarning(msg, context);
			}

			LogWriter.Write(msg);
			ConsoleLog.AddWarning(msg);
		}

		/// <summary>
		/// Compute the positive modulo, since the % operator returns negative result for negative values.
		/// </summary>
		/// <param name="v">value.</param>
		/// <param name="m">modulo.</param>
		/// <returns>Positive returns.</returns>
		public static int PositiveModulo(int v, int m)
		{
			var result = v % m;
			if (result < 0) {
				result += m;
			}

			return result;
		}

		/// <summary>
		/// Converts enumeration from string.
		/// </summary>
		/// <returns><c>true</c>, if enum from string was converted, <c>false</c> otherwise.</returns>
		/// <param name="stringValue">String value.</param>
		/// <param name="value">The converted value, only valid if the function returns <c>true</c>.</param>
		/// <typeparam name="T">The enum type to determine names or values.</typeparam>
		public static bool TryParseEnum<T>(string stringValue, ref T value)
		{
			return TryParseEnumIgnoreCase<T>(stringValue, ref value, false);
		}

		/// <summary>
		/// Converts enumeration from string.
		/// </summary>
		/// <returns><c>true</c>, if enum from string was converted, <c>false</c> otherwise.</returns>
		/// <param name="stringValue">String value.</param>
		/// <param name="value">The converted value, only valid if the function returns <c>true</c>.</param>
		/// <param name="ignoreCase">If set to <c>true</c>, case is ignored.</param>
		/// <typeparam name="T">The enum type to determine names or values.</typeparam>
		public static bool TryParseEnumIgnoreCase<T>(string stringValue, ref T value, bool ignoreCase)
		{
			try
			{
				value = (T) Enum.Parse(typeof (T), stringValue, ignoreCase);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Uses Google's protobufer library to serialize and deserialize an object.
		/// 
		/// Always returns a copy, even for value types.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="source"></param>
		/// <returns></returns>
		public static T ProtoClone<T>(T source)
		{
			using (var stream = new MemoryStream())
			{
				Serializer.Serialize(stream, source);
				stream.Seek(0, SeekOrigin.Begin);
				return (T) RuntimeTypeModel.Default.Deserialize(stream, null, source.GetType());
			}
		}

		/// <summary>
		/// Close the application on all platforms.
		/// </summary>
		public static void Quit()
		{
			if (Application.isEditor) {
				AssetLoader.StopPlaying();
			}
			else if (Application.isWebPlayer) {
				var exitUrl = Localization.Get("ExitUrl");
				LogCategoryMessage(LogCat.NETWORK, "opening ExitUrl " + exitUrl);
				Application.OpenURL(exitUrl);
			}
			else {
				Application.Quit();
			}
		}

		/// <summary>
		/// Reads the whole file.
		/// Returns null if the file does not exist.
		/// </summary>
		/// <param name="file">File to read.</param>
		/// <returns>file contents, <c>null</c> if the file does not exist.</returns>
		public static byte[] ReadAllBytes(FileInfo file)
		{
			if (!file.Exists)
			{
				return null;
			}

			byte[] data;
			FileStream inputFile = null;
			try
			{
				inputFile = File.Open(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				data = new byte[inputFile.Length];
				int writePos = 0, remainingBytes = data.Length;
				while (remainingBytes > 0)
				{
					var read = inputFile.Read(data, writePos, remainingBytes);
					if (read <= 0)
						break;

					remainingBytes -= read;
					writePos += read;
				}
			}
			finally
			{
				if (inputFile != null)
				{
					inputFile.Close();
				}
			}

			return data;
		}

		/// <summary>
		/// Reads the text file as utf-8, uses StreamReader.ReadToEnd().
		/// Logs an error when the file could not be opened or read.
		/// </summary>
		/// <param name="path">File name to read.</param>
		/// <returns>text of file, <c>null</c>on error</returns>
		public static string ReadTextFile2(string path)
		{
			return ReadTextFileOrLog(path, true);
		}

		/// <summary>
		/// Reads the text file as utf-8, uses StreamReader.ReadToEnd().
		/// Logs an error when the file could not be opened or read if an optional parameter is set.
		/// </summary>
		/// <param name="path">File name to read.</param>
		/// <param name="printError">If set to <c>true</c>, an error message is logged on failure.</param>
		/// <returns>text of file, <c>null</c>on error</returns>
		public static string ReadTextFileOrLog(string path, bool printError)
		{
			try
			{
				if (path.StartsWith("Assets/Resources/"))
				{
					string resourcePath = path.Substring("Assets/Resources/".Length);
					int dotIndex = resourcePath.LastIndexOf('.');
					if (dotIndex > 0)
						resourcePath = resourcePath.Remove(dotIndex);
					
					var asset = Resources.Load(resourcePath) as TextAsset;
					if (asset == null)
					{
						LogErrorMessage("ReadTextFile(" + path + "): could not load TextAsset");

						return null;
					}

					using (var reader = new StringReader(asset.text)) {
						return reader.ReadToEnd();
					}
				}
				else
				{
					using (var inputFile = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
						using (var stream = new StreamReader(inputFile)) {
							return stream.ReadToEnd();
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (printError)
				{
					LogErrorException("Failed to load " + path, ex.InnerException ?? ex);
				}
				return null;
			}
		}

		/// <summary>
		/// Transposes a drawing rectangle from GUI to visual space to avoid using GUI.matrix.
		/// </summary>
		/// <param name="r">GUI Rectangle.</param>
		/// <returns>Screen drawing rectangle.</returns>
		public static Rect ToScreenRect(Rect r)
		{
			return new Rect(r.x, Screen.height - (r.y + r.height), r.width, r.height);
		}

		/// <summary>
		/// Activate or deactivate a node of the game tree. Check GameObject.SetActive for further details.
		/// </summary>
		/// <param name="go">Root GameObject in the tree.</param>
		/// <param name="flag">Active status for the node and the whole tree.</param>
		public static void SetActiveRecursive(GameObject go, bool flag)
		{
			go.SetActive(flag);
			for (var i = 0; i < go.transform.childCount; i++)
			{
				SetActiveRecursive(go.transform.GetChild(i).gameObject, flag);
			}
		}

		/// <summary>
		/// Set a specific feature to the enabled state.
		/// </summary>
		/// <param name="flag">Feature to set.</param>
		/// <param name="enabled">If true, enable.</param>
		public static void SetRuntimeFlag(AdConfig flag, bool enabled)
		{
			if (CachedSettings == null) {
				Fail("Global.SetEnabled called without prior Global.InitCachedSettings");
				return;
			}

			int index = (int) flag;
			if (CachedSettings.GsRuntimeFlags == null || CachedSettings.GsRuntimeFlags.Length <= index) {
				return;
			}

			CachedSettings.GsRuntimeFlags[index] = enabled;
		}

		/// <summary>
		/// A stringify method.
		/// </summary>
		/// <param name="name">Prefix name to be added if not empty.</param>
		/// <param name="obj">Object to serialize.</param>
		/// <returns></returns>
		public static string FormatKeyValue(string name, object obj)
		{
			return (string.IsNullOrEmpty(name) ? string.Empty : name + @"=") + Stringify(obj, 0, 5);
		}

		/// <summary>
		/// Converts a string to a double value.
		/// </summary>
		/// <param name="input">string to convert</param>
		/// <param name="defaultValue">default value to return on error</param>
		/// <returns>conversion result, default value if Convert.ToDouble fails</returns>
		public static double ParseDoubleOrDefault(string input, double defaultValue)
		{
			double retVal;
			try
			{
				retVal = Convert.ToDouble(input);
			}
			catch (Exception)
			{
				retVal = defaultValue;
			}

			return retVal;
		}

		/// <summary>
		///  Converts a string to a float value.
		/// </summary>
		/// <param name="input">string to convert</param>
		/// <param name="defaultValue">default value to return on error</param>
		/// <returns>conversion result, default value if Convert.ToSingle fails</returns>
		public static float ParseFloatOrDefault(string input, float defaultValue)
		{
			float retVal;
			try
			{
				retVal = Convert.ToSingle(input);
			}
			catch (Exception)
			{
				retVal = defaultValue;
			}

			return retVal;
		}

		/// <summary>
		///  Converts a string to a int32 value.
		/// </summary>
		/// <param name="input">string to convert</param>
		/// <param name="defaultValue">default value to return on error</param>
		/// <param name="numBase">number base</param>
		/// <returns>conversion result, default value if Convert.ToInt32 fails</returns>
		public static int ParseIntOrDefault(string input, int defaultValue, int numBase = 10)
		{
			if (input == null) {
				return defaultValue;
			}

			int retVal;
			try
			{
				retVal = Convert.ToInt32(input, numBase);
			}
			catch (Exception)
			{
				retVal = defaultValue;
			}

			return retVal;
		}

		/// <summary>
		/// Writes a file to disk.
		/// </summary>
		/// <param name="file">Path to the file.</param>
		/// <param name="data">Data to be written.</param>
		public static void WriteAllBytes(FileInfo file, byte[] data) {
			FileStream outputFile = null;
			try {
				outputFile = File.Create(file.FullName);
				outputFile.Write(data, 0, data.Length);
			} finally {
				if (outputFile != null) {
					outputFile.Close();
				}
			}
		}

		/// <summary>
		/// Writes the file.
		/// </summary>
		/// <param name="filepath">Filepath.</param>
		/// <param name="data">Data.</param>
		public static void WriteFile2(string filepath, byte[] data)
		{
			try
			{
				{
					// create directory if it does not exist yet
					var dirName = GetParentDirectory(filepath);
					if (dirName.Length > 0)
						EnsureDirectory(dirName);
				}

				// write file
				using (var stream = new FileStream(filepath, FileMode.Create))
				{
					stream.Write(data, 0, data.Length);
				}
			}
			catch (Exception ex)
			{
				LogErrorException("WriteFile('" + filepath + "') failed", ex);
			}
		}

		private static void CreateDirectoryRecursive(DirectoryInfo directory)
		{
			if (directory.Exists) {
				return;
			}

			if (directory.Parent != null) {
				CreateDirectoryRecursive(directory.Parent);
			}

			directory.Create();
		}

		private static string FormatLogMessage(LogCat category, string text, Exception ex)
		{
			var stringBuilder = new StringBuilder();

			// append time
			if (AssetLoader.LogsTime())
			{
				stringBuilder.Append(ElapsedTime.ToString("000.000"));
				stringBuilder.Append("|");
			}

			// append category
			if (category != LogCat.DEFAULT)
			{
				stringBuilder.Append(category);
			}

			stringBuilder.Append("|");
			stringBuilder.Append(text);
			stringBuilder.AppendLine();

			// append exception details
			if (ex != null)
			{
				stringBuilder.AppendLine(ex.Message);
				stringBuilder.AppendLine(ex.StackTrace);
			}

			// print additional information
			if (logDetails != null)
			{
				stringBuilder.AppendLine(logDetails());
			}

			var message = stringBuilder.ToString();
			return message;
		}

		private static IEnumerable<string> CollectFiles(string path, bool topDirectoryOnly)
		{
			var files = Directory.GetFiles(path);
			var strlist = files.Where(IsNotSvnPath).ToList();
			if (topDirectoryOnly)
			{
				return strlist;
			}

			var directories = Directory.GetDirectories(path);
			foreach (var dir in directories)
			{
				strlist.AddRange(CollectFiles(dir, topDirectoryOnly));

			}

			return strlist;
		}

		private static string GetIosDocumentPath()
		{
			var result = Application.dataPath.Substring(0, Application.dataPath.Length - 5); // remove "/Data"
			result = result.Substring(0, result.LastIndexOf('/')); // remove intermediate directory, e.g. "/Game_Data" or "/publish/Game.app"

			return result + @"/Documents";
		}

		private static MagicPlatform ToPlatform(MagicBuildTarget target)
		{
			switch (target)
			{
				case MagicBuildTarget.StandaloneOSXIntel:
				case MagicBuildTarget.StandaloneWindows:
				case MagicBuildTarget.StandaloneLinux:
					return MagicPlatform.STANDALONE;
				case MagicBuildTarget.iPhone:
				case MagicBuildTarget.Android:
					return MagicPlatform.MOBILE;
				case MagicBuildTarget.WebPlayer:
				case MagicBuildTarget.WebPlayerStreamed:
					return MagicPlatform.WEBPLAYER;
			}

			LogErrorMessage("unexpected MagicBuildTarget " + target);
			return MagicPlatform.STANDALONE;
		}

		/// <summary>
		/// Update cached runtime flags from the runtime groups chosen in the build dialog.
		/// </summary>
		private static void SyncRuntimeFlags()
		{
			// verify that caches are non-null and have equal size
			if (CachedSettings.GsRuntimeGroups == null || CachedSettings.RuntimeFlagsGroup == null ||
			    CachedSettings.GsRuntimeFlags != null && (CachedSettings.GsRuntimeFlags.Length != CachedSettings.RuntimeFlagsGroup.Length))
			{
				LogErrorMessage(string.Format("cached settings out of date, open/focus the build dialog for automatic synchronization ({0}, {1}, {2})",
							   (CachedSettings.GsRuntimeGroups != null) ? CachedSettings.GsRuntimeGroups.ToString() : "null",
							   (CachedSettings.RuntimeFlagsGroup != null) ? CachedSettings.RuntimeFlagsGroup.ToString() : "null",
							   (CachedSettings.GsRuntimeFlags != null) ? CachedSettings.GsRuntimeFlags.ToString() : "null"));

				return;
			}

			// populate GsRuntimeFlags from dialog choice as it is more convenient to access
			if (CachedSettings.GsRuntimeFlags == null) {
				CachedSettings.GsRuntimeFlags = new bool[CachedSettings.RuntimeFlagsGroup.Length];
			}

			for (int Idx = 0; Idx < CachedSettings.GsRuntimeFlags.Length; Idx++) {
				int groupIdx = CachedSettings.RuntimeFlagsGroup[Idx];
				if (CachedSettings.GsRuntimeGroups.Length > groupIdx) {
					switch ((RuntimeGroup) CachedSettings.GsRuntimeGroups[groupIdx]) {
					case RuntimeGroup.ENABLED:
						CachedSettings.GsRuntimeFlags[Idx] = true;
						break;
					case RuntimeGroup.DISABLED:
						CachedSettings.GsRuntimeFlags[Idx] = false;
						break;
					}
				} else {
					LogErrorMessage("cached settings out of date, open/focus the build dialog for automatic synchronization (groupIdx > RuntimeGroups.Length)");
				}
			}
		}

		private static string Stringify(object obj, int depth, int maxDepth)
		{
			if (depth == maxDepth) {
				return "...";
			}

			if (obj == null) {
				return "null";
			}

			var type = obj.GetType();
			var temp = new StringBuilder();

			// special processing for typed arrays
			if (obj is Array) {
				var array = obj as Array;
				var elementType = type.GetElementType();
				Assert(!(elementType == null));

				temp.Append(elementType.Name);
				temp.Append("[" + array.Length + "]");
				temp.Append(@"{");
				for (var i = 0; i < array.Length; i++) {
					if (i != 0) {
						temp.Append(", ");
					}

					var value = array.GetValue(i);
					temp.Append(Stringify(value, depth + 1, maxDepth));
				}

				temp.Append(@"}");
			} else if (obj is ICollection) {
				var collection = (ICollection) obj;
				temp.Append(type.ToString());
				temp.Append("[" + collection.Count + "]");
				temp.Append(@"{");

				var first = true;
				foreach (var subValue in collection) {
					if (!first) {
						temp.Append(", ");
					}

					first = false;

					temp.Append(Stringify(subValue, depth + 1, maxDepth));
				}

				temp.Append(@"}");
			} else if (obj is Enum) {
				return obj.ToString();
			} else if (type.Namespace == null || !type.Namespace.StartsWith("System")) {
				// walk all fields for own classes
				temp.Append(type.ToString());
				temp.Append(@"{");

				var first = true;
				var fields = type.GetFields().Where(IsPublicField);
				foreach (var field in fields) {
					if (!first) {
						temp.Append(", ");
					}

					first = false;
					temp.Append(field.Name + @"=" + Stringify(field.GetValue(obj), depth + 1, maxDepth));
				}

				temp.Append(@"}");
			}

			// stop walking on primitives and primitive structs, such as `System.String`, `System.Int32`, `System.DateTime` etc
			else {
				return obj.ToString();
			}

			return temp.ToString();
		}

		/// <summary>
		/// Maps a runtime platform to its build target.
		/// </summary>
		/// <param name="platform">automatic platform, i.e. the current platform the engine is running on.</param>
		/// <returns>Mapped build target enum.</returns>
		private static MagicBuildTarget ToBuildTarget(RuntimePlatform platform)
		{
			switch (platform)
			{
			case RuntimePlatform.OSXPlayer:
				return MagicBuildTarget.StandaloneOSXIntel;
			case RuntimePlatform.WindowsPlayer:
				return MagicBuildTarget.StandaloneWindows;
			case RuntimePlatform.LinuxPlayer:
				return MagicBuildTarget.StandaloneLinux;
			case RuntimePlatform.OSXDashboardPlayer:
				return MagicBuildTarget.DashboardWidget;
			case RuntimePlatform.OSXWebPlayer:
			case RuntimePlatform.WindowsWebPlayer:
				return MagicBuildTarget.WebPlayer;
			case RuntimePlatform.WiiPlayer:
				return MagicBuildTarget.Wii;
			case RuntimePlatform.IPhonePlayer:
				return MagicBuildTarget.iPhone;
			case RuntimePlatform.XBOX360:
				return MagicBuildTarget.XBOX360;
			case RuntimePlatform.PS3:
				return MagicBuildTarget.PS3;
			case RuntimePlatform.Android:
				return MagicBuildTarget.Android;
			case RuntimePlatform.NaCl:
				return MagicBuildTarget.NaCl;
			}

			LogErrorMessage("Global.BuildTarget invalid, platform=" + Application.platform);
			return MagicBuildTarget.StandaloneWindows;
		}

		private static bool IsBatchModeArgument(string arg)
		{
			return arg.Equals("-batchmode");
		}

		private static string NormalizeSlashes(string path, int index)
		{
			return path.Replace('\\', '/');
		}

		/// <summary>
		/// Tests whether a value is even.
		/// </summary>
		/// <param name="testValue">test value.</param>
		/// <returns><c>true</c> if even, <c>false</c> otherwise.</returns>
		private static bool IsEven(int testValue)
		{
			return testValue%2 == 0;
		}

		private static bool IsNotSvnPath(string path)
		{
			// ignore SVN backup files
			if (path.Contains(".svn"))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Field predicate.
		/// </summary>
		/// <returns><c>true</c>, if field is public <c>false</c> otherwise.</returns>
		/// <param name="fi">Field.</param>
		private static bool IsPublicField(FieldInfo fi)
		{
			return fi.IsPublic;
		}
	}
}
