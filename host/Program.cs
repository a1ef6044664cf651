using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using App.Globals;
using HasOffers;
using LightmapTransfer;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Host
{
	/// <summary>
	/// The start program: sets up the engine stand-in, creates the objects that the game's scenes hold (the boot scene's
	/// BootLoader, then the Init scene's application object MagicGame once the boot loader loaded that scene), runs
	/// frames and feeds them the input of a script, printing the game's log and, on `screen`, what the GUI drew.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// The scene that the boot loader loads; it holds the application object.
		/// </summary>
		public static readonly string[] InitScenes = { "Init", "Init__PRECACHED__" };

		/// <summary>
		/// The application object of the Init scene.
		/// </summary>
		public const string ApplicationObject = "App.Screens.MagicGame";

		/// <summary>
		/// The asset bundle manager of the Init scene: an object of the scene that runs from the start (it loads the
		/// bundles and scenes asked for), not a state that waits to be opened.
		/// </summary>
		public const string BundleManagerObject = "AssetStreaming.AssetBundleManager";

		/// <summary>
		/// The states of the Init scene that stand there for the base classes the code asks for (Get&lt;Base&gt;() finds
		/// the subclass in the scene): for each base that the code asks for and that has a concrete subclass which
		/// nothing else creates, that subclass. The platform's in-app and push managers are added by LoadInitSceneStates.
		/// </summary>
		public static readonly string[] InitSceneObjects =
		{
			"ModeGameMenu",
			"App.Screens.MainMenuScreen",
			"App.Achievements.HelpPagesState",
			"App.Screens.GameOptionsState",
			"App.Achievements.SkiEconomy",
			"App.Achievements.LoadingState",
			"App.Achievements.EditionChooser",
			"App.Achievements.RedirectState",
			"App.Screens.GiftAwareProfileManager",
			"App.Screens.LoginRegisterScreen",
			"App.Screens.FacebookConnectState",
			"App.Screens.FbGiftState",
			"App.Screens.ShopScreen",
			"App.Screens.ItemPriceView",
			"App.Screens.RaceSession",
			"App.Screens.RankedRaceLoadState",
			"App.Screens.RaceStartState",
			"App.Screens.RaceHud",
			"App.Screens.RaceGameplayState",
			"App.Screens.RaceMemoryScreen",
			"App.Screens.RaceFinishedState",
			"App.Screens.GhostRaceState",
			"App.Screens.GhostTrainingState",
			"App.Screens.RepairMenuState",
		};

		/// <summary>
		/// The platform's billing plugin, in-app manager and push manager: the iOS ones on iPhone, else the Android
		/// ones, as the application picks them. The plugin stands first: a store answer ready in a frame reaches the
		/// game before the manager reads the server's redeem answers of that frame.
		/// </summary>
		public static readonly string[] IosSceneObjects = { "IabIosPlugin", "App.Commands.IabIosManager", "PushMessageIosManager" };

		public static readonly string[] OtherSceneObjects = { "IabAndroidPlugin", "App.Commands.IabAndroidManager", "PushMessageAndroidManager" };

		public const int DefaultWidth = 800;

		public const int DefaultHeight = 480;

		private static bool initSceneLoaded;

		/// <summary>
		/// Frames take the real time they stand for (the program's own runs), so that the server's answers come in
		/// the frames a player would see them.
		/// </summary>
		public static bool RealTime;

		/// <summary>
		/// The game's UI autotest (started by the application under TestMode) runs only when asked for (--autotest).
		/// </summary>
		public static bool Autotest;

		private static readonly Stopwatch clock = Stopwatch.StartNew();

		public static int Main(string[] args)
		{
			RuntimePlatform platform = DefaultPlatform();
			string dataPath = null;
			string persistentPath = null;
			string scriptPath = null;
			bool testMode = false;
			string profileFolder = null;
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--platform":
						platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[++i], true);
						break;
					case "--data":
						dataPath = args[++i];
						break;
					case "--persistent":
						persistentPath = args[++i];
						break;
					case "--test-mode":
						testMode = true;
						break;
					case "--autotest":
						testMode = Autotest = true;
						break;
					case "--upload-profile":
						profileFolder = Path.GetFullPath(args[++i]);
						break;
					default:
						scriptPath = args[i];
						break;
				}
			}
			Setup(dataPath ?? FindDataFolder(), persistentPath ?? Path.Combine(Path.GetTempPath(), "magic-ski-host", "persistent"), platform, DefaultWidth, DefaultHeight);
			SetTestMode(testMode);
			RealTime = true;
			TextReader script = scriptPath != null ? new StreamReader(scriptPath) : Console.In;
			Boot();
			if (profileFolder != null)
			{
				UploadProfile(profileFolder);
			}
			Run(script, Console.Out);
			EngineHost.Shutdown();
			return 0;
		}

		/// <summary>
		/// This machine's player, as the engine would run on it.
		/// </summary>
		public static RuntimePlatform DefaultPlatform()
		{
			if (OperatingSystem.IsWindows())
			{
				return RuntimePlatform.WindowsPlayer;
			}
			if (OperatingSystem.IsMacOS())
			{
				return RuntimePlatform.OSXPlayer;
			}
			return RuntimePlatform.LinuxPlayer;
		}

		/// <summary>
		/// The engine's part before the first scene: the data folder, a writable persistent folder, the platform and
		/// the screen; on Android the Java plugins are registered.
		/// </summary>
		public static void Setup(string dataPath, string persistentPath, RuntimePlatform platform, int width, int height)
		{
			EngineHost.Setup(dataPath, persistentPath, platform, width, height);
			EngineHost.LevelLoading = SceneTable.Load;
			initSceneLoaded = false;
			if (platform == RuntimePlatform.Android)
			{
				AndroidPlugins.AndroidPlugin.Register();
			}
		}

		/// <summary>
		/// Switches the game's TestMode runtime flag (in the project settings that the game reads its runtime flags
		/// from) and its local track activation (Resources/activetracks.xml) on or off, as a test build of the game has them.
		/// </summary>
		public static void SetTestMode(bool on)
		{
			if (Global.CachedSettings == null)
			{
				Global.InitCachedSettings();
			}
			if (on)
			{
				Global.CachedSettings.SetRuntimeFlags(new[] { AdConfig.TestMode });
			}
			else
			{
				Global.SetRuntimeFlag(AdConfig.TestMode, false);
			}
			Magic.Game.Common.User.XmlTrackActivatorContainer.UseLocalXml = on;
		}

		/// <summary>
		/// Loads the boot scene: its one object, the boot loader.
		/// </summary>
		public static void Boot()
		{
			new GameObject("BootLoader").AddComponent<BootLoader>();
		}

		/// <summary>
		/// The developers' profile upload (--upload-profile): once the Init scene stands, the game's ProfileUploader joins
		/// the root node and uploads the ProjectOptions folder of the given folder to the profile exchange server.
		/// </summary>
		public static void UploadProfile(string folder)
		{
			while (!initSceneLoaded && !EngineHost.QuitRequested)
			{
				Frame();
			}
			Directory.SetCurrentDirectory(folder);
			GameObject gameObject = new GameObject("ProfileUploader");
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
			Configuration.GameMessage.GetRootNode().AddChild(gameObject.AddComponent<Client.Network.ProfileUploader>());
		}

		/// <summary>
		/// Runs one frame.
		/// </summary>
		public static void Frame()
		{
			long start = clock.ElapsedMilliseconds;
			EngineHost.Frame();
			if (RealTime)
			{
				int rest = (int)(EngineHost.FrameStep * 1000f) - (int)(clock.ElapsedMilliseconds - start);
				if (rest > 0)
				{
					Thread.Sleep(rest);
				}
			}
			if (!Autotest && GameLauncher.Report != null)
			{
				UnityEngine.Object.DestroyImmediate(GameObject.Find("GameLauncher"));
				Global.logFilter = null;
			}
		}

		/// <summary>
		/// Creates the objects of the Init scene: its states, then the application.
		/// </summary>
		public static void LoadInitScene()
		{
			initSceneLoaded = true;
			CreateObject(BundleManagerObject).enabled = true;
			LoadInitSceneStates();
			CreateObject(ApplicationObject);
		}

		/// <summary>
		/// Creates the states of the Init scene, with the platform's managers; like the states the game creates, they
		/// outlive the levels it loads. A class that is not in the build is left out.
		/// </summary>
		public static void LoadInitSceneStates()
		{
			initSceneLoaded = true;
			foreach (string typeName in InitSceneObjects.Concat(Application.platform == RuntimePlatform.IPhonePlayer ? IosSceneObjects : OtherSceneObjects))
			{
				CreateObject(typeName);
			}
		}

		private static MonoBehaviour CreateObject(string typeName)
		{
			Type type = typeof(BootLoader).Assembly.GetType(typeName);
			if (type == null)
			{
				Debug.LogWarning("Init scene: " + typeName + " is not in the build");
				return null;
			}
			GameObject gameObject = new GameObject(type.Name);
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
			return (MonoBehaviour)gameObject.AddComponent(type);
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count && !EngineHost.QuitRequested; i++)
			{
				Frame();
			}
		}

		/// <summary>
		/// Runs the script's commands, one a line, until its end, `quit` or the game quits.
		/// </summary>
		public static void Run(TextReader script, TextWriter output)
		{
			Frame();
			string line;
			while (!EngineHost.QuitRequested && (line = script.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				output.WriteLine("> " + line);
				if (!Execute(line, output))
				{
					break;
				}
			}
		}

		/// <summary>
		/// Runs one command; false on `quit`.
		/// </summary>
		public static bool Execute(string line, TextWriter output)
		{
			int space = line.IndexOf(' ');
			string command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
			string rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
			string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			switch (command)
			{
				case "wait":
					Frames(words.Length > 0 ? int.Parse(words[0], CultureInfo.InvariantCulture) : 1);
					break;
				case "click":
					float x;
					float y;
					if (words.Length == 2 && float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
					{
						EngineHost.Click(x, y);
					}
					else if (!EngineHost.ClickText(rest))
					{
						output.WriteLine("nothing clickable shows \"" + rest + "\"");
						break;
					}
					Frames(2);
					break;
				case "key":
					foreach (string key in rest.Split('+'))
					{
						EngineHost.Key((KeyCode)Enum.Parse(typeof(KeyCode), key, true));
					}
					Frames(2);
					break;
				case "type":
					EngineHost.Type(rest);
					Frames(1);
					break;
				case "tilt":
					EngineHost.Tilt(new Vector3(Parse(words, 0), Parse(words, 1), Parse(words, 2)));
					break;
				case "check":
					App.Controls.RaceRunner checker = ServiceLocator.Get<App.Controls.RaceRunner>();
					checker.TrackName = words[0];
					checker.Nick = words[1];
					checker.Password = words[2];
					if (words.Length > 3)
					{
						checker.TrackWeather = (Magic.Game.Common.User.Weather)Enum.Parse(typeof(Magic.Game.Common.User.Weather), words[3], true);
					}
					App.Globals.AppRestarter.GetInstance().PushState<App.Controls.RaceRunner>();
					break;
				case "screen":
					output.Write(EngineHost.ScreenText());
					break;
				case "push":
					// A push message arrives on the device: "push Title | Text".
					if (Application.platform != RuntimePlatform.Android)
					{
						output.WriteLine("push messages arrive with --platform Android");
						break;
					}
					string[] message = rest.Split('|');
					AndroidPlugins.AndroidPlugin.PushMessagePlugin.Receive(message[0].Trim(), message.Length > 1 ? message[1].Trim() : string.Empty);
					Frames(2);
					break;
				case "quit":
					return false;
				default:
					output.WriteLine("unknown command: " + command);
					break;
			}
			return true;
		}

		private static float Parse(string[] words, int index)
		{
			return words.Length > index ? float.Parse(words[index], CultureInfo.InvariantCulture) : 0f;
		}

		private static string FindDataFolder()
		{
			for (string dir = Directory.GetCurrentDirectory(); dir != null; dir = Path.GetDirectoryName(dir))
			{
				string data = Path.Combine(dir, "data");
				if (Directory.Exists(data) && Directory.Exists(Path.Combine(dir, "host")))
				{
					return data;
				}
			}
			return Path.Combine(AppContext.BaseDirectory, "data");
		}
	}
}
