using System.Collections.Generic;
using Configuration;
using LightmapTransfer;
using UnityEngine;

namespace App.Globals
{
	/// <summary>
	/// The application (the log calls it MagicApplication): the state below the root that starts the services,
	/// holds the main state and answers the keys of the whole game. The engine starts it as the boot scene's object.
	/// </summary>
	public class AppRestarter : ServiceLocator
	{
		private static AppRestarter instance;

		/// <summary>
		/// The GUI skin of the application.
		/// </summary>
		public GUISkin Skin;

		private ServiceLocator mainState;

		/// <summary>
		/// The address of the server that takes uploaded profiles; null where the game has none.
		/// </summary>
		public virtual string ProfileExchangeServer
		{
			get { return null; }
		}

		public static AppRestarter GetInstance()
		{
			if (instance == null)
			{
				instance = ServiceLocator.Get<AppRestarter>();
			}
			return instance;
		}

		/// <summary>
		/// True while the modifier key of the console and debug keys is held.
		/// </summary>
		public static bool IsConsoleKeyHeld()
		{
			return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
		}

		/// <summary>
		/// Tears the running application down and starts it again as the engine starts it: services and states are
		/// closed, then the boot loader destroys them and loads the Init scene anew, whose objects start the application.
		/// </summary>
		public static void Restart()
		{
			Global.LogMessage("restarting application");
			GetInstance().RegisterScreens();
			GameMessage root = GetRootNode();
			foreach (GameMessage node in root.Children)
			{
				root.RemoveChild(node);
			}
			new GameObject("BootLoader").AddComponent<BootLoader>();
		}

		public override void Awake()
		{
			base.Awake();
			enabled = true;
			instance = this;
			if (Skin == null)
			{
				Skin = GUI.skin;
			}
			DontDestroyOnLoad(gameObject);
		}

		/// <summary>
		/// The engine starts the application: it hangs itself below the root and initializes.
		/// </summary>
		public override void Start()
		{
			base.Start();
			EnsureInitialized();
			if (GetParentNode() == null)
			{
				GetRootNode().AddChild(this);
			}
		}

		/// <summary>
		/// Starts the services; subclasses extend it after calling it.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			instance = this;
			InitializeServices();
		}

		/// <summary>
		/// Loads what the services need before the application sets itself up.
		/// </summary>
		public virtual void InitializeServices()
		{
		}

		/// <summary>
		/// Takes the application's screens and services down, when it quits or restarts.
		/// </summary>
		public virtual void RegisterScreens()
		{
		}

		/// <summary>
		/// Called each frame for the debug keys: the console key with the console's modifier opens or closes the log
		/// console.
		/// </summary>
		public virtual void HandleDebugKey()
		{
			if (IsConsoleKeyHeld() && Input.GetKeyDown(KeyCode.BackQuote))
			{
				Client.Network.ConsoleState console = ServiceLocator.Get<Client.Network.ConsoleState>();
				if (console.IsActive())
				{
					console.NextState();
				}
				else
				{
					AddChild(console);
				}
			}
		}

		/// <summary>
		/// A broadcast message reached the application (the licence answer among them).
		/// </summary>
		public virtual void OnLicenseResult(object message, ref bool handled)
		{
		}

		/// <summary>
		/// Closes the main state and opens T as the new one.
		/// </summary>
		public T B<T>() where T : ServiceLocator
		{
			T state = ServiceLocator.Get<T>();
			if (mainState != null && mainState != state && mainState.GetParentNode() == this)
			{
				RemoveChild(mainState);
			}
			mainState = state;
			PushState<T>();
			return state;
		}

		public override void ReplaceChild(GameMessage child, GameMessage replacement)
		{
			if (child == mainState)
			{
				mainState = replacement as ServiceLocator;
			}
			base.ReplaceChild(child, replacement);
		}

		public override void HandleEvent(object message, ref bool handled)
		{
			base.HandleEvent(message, ref handled);
			if (!handled)
			{
				OnLicenseResult(message, ref handled);
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			HandleDebugKey();
			if (Input2.GetKeyDown(KeyCode.Escape) && !GameMessage.Broadcast(new EscapeKeyCommand(), true))
			{
				ServiceLocator.PressBack();
			}
			foreach (KeyCode key in NavigationKeys)
			{
				if (Input2.GetKeyDown(key))
				{
					GameMessage.Broadcast(new KeyCommand(key), true);
				}
			}
			if (Input2.GetKeyDown(KeyCode.Return) || Input2.GetKeyDown(KeyCode.KeypadEnter))
			{
				GameMessage.Broadcast(new KeyInput(KeyCode.Return), true);
			}
		}

		public override void LateUpdate()
		{
			base.LateUpdate();
			ActionQueue.RunPendingAction();
		}

		public override void OnApplicationQuit()
		{
			base.OnApplicationQuit();
			RegisterScreens();
		}

		private static readonly KeyCode[] NavigationKeys = new KeyCode[] { KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow };
	}
}
