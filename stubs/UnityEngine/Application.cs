// Stand-in of the Unity engine: Application, Time, Screen, PlayerPrefs, SystemInfo, Debug and Profiler.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		OSXDashboardPlayer = 4,
		WindowsWebPlayer = 5,
		WiiPlayer = 6,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		PS3 = 9,
		XBOX360 = 10,
		Android = 11,
		NaCl = 12,
		LinuxPlayer = 13
	}

	public enum SystemLanguage
	{
		Afrikaans = 0,
		Arabic = 1,
		Basque = 2,
		Belarusian = 3,
		Bulgarian = 4,
		Catalan = 5,
		Chinese = 6,
		Czech = 7,
		Danish = 8,
		Dutch = 9,
		English = 10,
		Estonian = 11,
		Faroese = 12,
		Finnish = 13,
		French = 14,
		German = 15,
		Greek = 16,
		Hebrew = 17,
		Icelandic = 19,
		Indonesian = 20,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Latvian = 24,
		Lithuanian = 25,
		Norwegian = 26,
		Polish = 27,
		Portuguese = 28,
		Romanian = 29,
		Russian = 30,
		SerboCroatian = 31,
		Slovak = 32,
		Slovenian = 33,
		Spanish = 34,
		Swedish = 35,
		Thai = 36,
		Turkish = 37,
		Ukrainian = 38,
		Vietnamese = 39,
		Hungarian = 18,
		Unknown = 40
	}

	public sealed partial class Application
	{
		internal static string s_DataPath = Directory.GetCurrentDirectory();
		internal static string s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "UnityEngineStandIn", "persistent");
		internal static RuntimePlatform s_Platform = DefaultPlatform();
		internal static SystemLanguage? s_SystemLanguage;
		private static string s_LoadedLevelName = "";
		private static int s_LoadedLevel;

		internal static RuntimePlatform DefaultPlatform()
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				return RuntimePlatform.WindowsPlayer;
			if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
				return RuntimePlatform.OSXPlayer;
			return RuntimePlatform.LinuxPlayer;
		}

		internal static void ResetState()
		{
			s_LoadedLevelName = "";
			s_LoadedLevel = 0;
			s_PendingLevel = null;
			s_LevelIndexes.Clear();
			targetFrameRate = -1;
		}

		public static RuntimePlatform platform { get { return s_Platform; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isWebPlayer { get { return s_Platform == RuntimePlatform.OSXWebPlayer || s_Platform == RuntimePlatform.WindowsWebPlayer; } }
		internal static bool isMobilePlatform { get { return s_Platform == RuntimePlatform.Android || s_Platform == RuntimePlatform.IPhonePlayer; } }
		public static string dataPath { get { return s_DataPath; } }
		public static string persistentDataPath { get { return s_PersistentDataPath; } }

		public static string temporaryCachePath
		{
			get
			{
				string path = Path.Combine(s_PersistentDataPath, "cache");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>The src parameter of the web player's object tag: none outside a web page.</summary>
		public static string srcValue { get { return ""; } }

		/// <summary>The URL of the web player's data: none outside a web page.</summary>
		public static string absoluteURL { get { return ""; } }

		public static int targetFrameRate { get; set; } = -1;

		public static SystemLanguage systemLanguage
		{
			get
			{
				if (s_SystemLanguage.HasValue)
					return s_SystemLanguage.Value;
				try
				{
					System.Globalization.CultureInfo c = System.Globalization.CultureInfo.CurrentUICulture;
					if (string.IsNullOrEmpty(c.Name) || c.TwoLetterISOLanguageName == "iv")
						return SystemLanguage.English;
					string english = new System.Globalization.CultureInfo(c.TwoLetterISOLanguageName).EnglishName;
					SystemLanguage lang;
					if (Enum.TryParse(english.Split(' ')[0], out lang))
						return lang;
				}
				catch (System.Globalization.CultureNotFoundException)
				{
				}
				return SystemLanguage.Unknown;
			}
		}

		public static string loadedLevelName { get { return s_LoadedLevelName; } }

		public static void OpenURL(string url)
		{
			EngineHost.OpenedUrls.Add(url);
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit() { EngineHost.QuitRequested = true; }

		private static string s_PendingLevel;
		private static readonly Dictionary<string, int> s_LevelIndexes = new Dictionary<string, int>();
		private static bool s_PendingAdditive;

		/// <summary>Unloads every object not marked DontDestroyOnLoad and records the level (at the end of the frame when called during one); the level's objects come from EngineHost.LevelLoading.</summary>
		public static void LoadLevel(string name)
		{
			if (EngineHost.InFrame)
			{
				s_PendingLevel = name;
				s_PendingAdditive = false;
				return;
			}
			UnloadScene();
			RecordLevel(name);
		}

		public static void LoadLevelAdditive(string name)
		{
			if (EngineHost.InFrame)
			{
				s_PendingLevel = name;
				s_PendingAdditive = true;
				return;
			}
			RecordLevel(name);
		}

		public static AsyncOperation LoadLevelAsync(string name)
		{
			LoadLevel(name);
			return new AsyncOperation();
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			LoadLevelAdditive(name);
			return new AsyncOperation();
		}

		internal static void RunPendingLevel()
		{
			string level = s_PendingLevel;
			if (level == null)
				return;
			s_PendingLevel = null;
			if (!s_PendingAdditive)
				UnloadScene();
			RecordLevel(level);
		}

		private static void UnloadScene()
		{
			foreach (GameObject go in EngineHost.s_GameObjects.ToArray())
			{
				if (!go.m_Destroyed && go.transform.parent == null && !go.m_DontDestroyOnLoad)
					EngineHost.DestroyNow(go);
			}
		}

		private static void RecordLevel(string name)
		{
			s_LoadedLevelName = name;
			if (!s_LevelIndexes.ContainsKey(name))
				s_LevelIndexes[name] = s_LevelIndexes.Count;
			s_LoadedLevel = s_LevelIndexes[name];
			if (EngineHost.LevelLoading != null)
				EngineHost.LevelLoading(name);
			foreach (MonoBehaviour mb in EngineHost.LiveBehaviours())
			{
				if (mb.m_Awoken && !mb.m_Destroyed)
					EngineHost.SendMessageTo(mb, "OnLevelWasLoaded", s_LoadedLevel);
			}
		}
	}

	public sealed partial class Time
	{
		internal static float s_Time;
		internal static float s_DeltaTime;
		internal static float s_FixedTime;
		internal static float s_RealTime;
		internal static int s_FrameCount;
		internal static bool s_InFixedStep;
		private static float s_TimeScale = 1f;

		internal static void Reset()
		{
			s_Time = 0f;
			s_DeltaTime = 0f;
			s_FixedTime = 0f;
			s_RealTime = 0f;
			s_FrameCount = 0;
			s_TimeScale = 1f;
			s_InFixedStep = false;
			fixedDeltaTime = 0.02f;
			maximumDeltaTime = 0.3333333f;
		}

		internal static void BeginFrame(float step)
		{
			s_FrameCount++;
			s_RealTime += step;
			s_DeltaTime = Mathf.Min(step, maximumDeltaTime) * s_TimeScale;
			s_Time += s_DeltaTime;
		}

		public static float time { get { return s_InFixedStep ? s_FixedTime : s_Time; } }
		public static float deltaTime { get { return s_InFixedStep ? fixedDeltaTime : s_DeltaTime; } }
		public static float fixedTime { get { return s_FixedTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static int frameCount { get { return s_FrameCount; } }

		/// <summary>Unscaled time since start: the sum of the frames' steps (frames are run by the host, not the clock).</summary>
		public static float realtimeSinceStartup { get { return s_RealTime; } }

		public static float timeScale
		{
			get { return s_TimeScale; }
			set
			{
				if (value < 0f)
					throw new ArgumentException("Time.timeScale is out of range");
				s_TimeScale = value;
			}
		}
	}

	public sealed partial class Screen
	{
		internal static int s_Width = 1024;
		internal static int s_Height = 768;

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
		public static float dpi { get; internal set; } = 160f;
	}

	/// <summary>Kept in a file in persistentDataPath, written on each Set and on Save.</summary>
	public sealed partial class PlayerPrefs
	{
		private static Dictionary<string, JsonElement> s_Values;
		private static readonly object s_Lock = new object();

		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		internal static void Unload()
		{
			lock (s_Lock)
				s_Values = null;
		}

		private static Dictionary<string, JsonElement> Values
		{
			get
			{
				if (s_Values == null)
				{
					s_Values = new Dictionary<string, JsonElement>();
					if (File.Exists(FilePath))
					{
						try
						{
							Dictionary<string, JsonElement> read = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath));
							if (read != null)
								s_Values = read;
						}
						catch (Exception e)
						{
							Debug.LogError("PlayerPrefs: unreadable file " + FilePath + ": " + e.Message);
						}
					}
				}
				return s_Values;
			}
		}

		private static void Set(string key, JsonElement value)
		{
			lock (s_Lock)
			{
				Values[key] = value;
				Save();
			}
		}

		public static void Save()
		{
			lock (s_Lock)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
				File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
			}
		}

		public static void SetString(string key, string value) { Set(key, JsonSerializer.SerializeToElement(value ?? "")); }
		public static void SetInt(string key, int value) { Set(key, JsonSerializer.SerializeToElement(value)); }

		public static string GetString(string key) { return GetString(key, ""); }

		public static string GetString(string key, string defaultValue)
		{
			lock (s_Lock)
			{
				JsonElement e;
				if (Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String)
					return e.GetString();
				return defaultValue;
			}
		}

		public static bool HasKey(string key)
		{
			lock (s_Lock)
				return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			lock (s_Lock)
			{
				if (Values.Remove(key))
					Save();
			}
		}
	}

	public sealed partial class SystemInfo
	{
		private static string s_DeviceId;

		/// <summary>A stable identifier of this machine and user.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_DeviceId == null)
				{
					byte[] hash = System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
					s_DeviceId = Convert.ToHexString(hash).ToLowerInvariant();
				}
				return s_DeviceId;
			}
		}

		public static string deviceModel { get { return "PC"; } }
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
		public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		public static int graphicsMemorySize { get { return 256; } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static string graphicsDeviceVendor { get { return "None"; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static int graphicsDeviceVendorID { get { return 0; } }
		public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
		public static int graphicsShaderLevel { get { return 30; } }
		public static bool supportsShadows { get { return false; } }
		public static bool supportsRenderTextures { get { return false; } }
		public static bool supportsImageEffects { get { return false; } }
	}

	public sealed partial class Debug
	{
		private static readonly object s_Lock = new object();

		private static void Write(string kind, object message, Object context)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (s_Lock)
				Console.Out.WriteLine(kind.Length == 0 ? text : kind + ": " + text);
		}

		internal static void Log(object message) { Write("", message, null); }
		public static void Log(object message, Object context) { Write("", message, context); }
		public static void LogWarning(object message) { Write("Warning", message, null); }
		public static void LogWarning(object message, Object context) { Write("Warning", message, context); }
		public static void LogError(object message) { Write("Error", message, null); }
		public static void LogError(object message, Object context) { Write("Error", message, context); }
		internal static void LogException(Exception exception) { Write("Exception", exception, null); }
	}

	public sealed partial class Profiler
	{
		public static uint usedHeapSize { get { return (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false)); } }
	}
}
