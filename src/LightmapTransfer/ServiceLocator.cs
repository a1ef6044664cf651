using System;
using System.Collections.Generic;
using App.Globals;
using Configuration;
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace LightmapTransfer
{
	/// <summary>
	/// A state of the application (the log calls it State): a node of the control tree with its GUI and its hooks.
	/// Each state class has one instance, got through Get; opened states hang below the state that opened them.
	/// </summary>
	public class ServiceLocator : GameMessage
	{
		/// <summary>
		/// Receives the tracking events of all states.
		/// </summary>
		public static ITrackingListener TrackingListener;

		private static readonly Dictionary<Type, ServiceLocator> instances = new Dictionary<Type, ServiceLocator>();

		private static int stateChangeFrame = -1;

		private static int transitioningStates;

		/// <summary>
		/// Controls that hold the input of this state for themselves (e.g. while dragged).
		/// </summary>
		public List<Control> lockedControls = new List<Control>();

		private readonly Scheduler scheduler = new Scheduler();

		private ScreenState screenState;

		private ScreenState initialScreenState;

		private bool screenReleased;

		private bool isInitialized;

		private bool isTransitioning;

		private bool lateEnablePending;

		/// <summary>
		/// The state is a modal popup over the screens below it: the MenuStack leaves them shown when it is pushed. Set
		/// while the state is open, it holds every state open at that moment (see IsTransitioning).
		/// </summary>
		public bool BlocksInput
		{
			get { return blocksInput; }
			set
			{
				if (value && openedPlace > 0)
				{
					openedPlace = ++openedCount;
				}
				blocksInput = value;
				treeOrderVersion = -1;
			}
		}

		private bool blocksInput;

		/// <summary>
		/// This state's place in the order the states were opened (0 while it is not open), the number of states opened,
		/// the place of the last opened state that blocks input, and the tree version that was read at.
		/// </summary>
		private int openedPlace;

		private static int openedCount;

		private static int lastBlockingPlace;

		private static int treeOrderVersion = -1;

		/// <summary>
		/// The state that opened or was replaced by this one.
		/// </summary>
		public ServiceLocator PreviousState { get; set; }

		/// <summary>
		/// The state outlives the levels that are loaded while it is open (as every state that Get made does).
		/// </summary>
		protected bool isPersistent;

		/// <summary>
		/// The timed actions of this state.
		/// </summary>
		public Scheduler Scheduler
		{
			get { return scheduler; }
		}

		/// <summary>
		/// Returns the one instance of T: the registered one, one found among the live objects, or a new one on its
		/// own game object. It is initialized when it is first opened (or started, see Start).
		/// </summary>
		public static T Get<T>() where T : ServiceLocator
		{
			ServiceLocator instance;
			if (!instances.TryGetValue(typeof(T), out instance) || instance == null)
			{
				instance = (T)FindObjectOfType(typeof(T));
				if (instance == null)
				{
					GameObject gameObject = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(gameObject);
					instance = gameObject.AddComponent<T>();
				}
				instances[typeof(T)] = instance;
			}
			return (T)instance;
		}

		public static void TrackEvent(string eventName, Dictionary<string, string> parameters)
		{
			Global.LogCategoryMessage(LogCat.TRACKING, "TrackEvent " + eventName, null);
			if (TrackingListener != null)
			{
				TrackingListener.LogEvent(eventName, parameters);
			}
		}

		public static void TrackScreen(string screenName, Dictionary<string, string> parameters = null)
		{
			Global.LogCategoryMessage(LogCat.TRACKING, "TrackScreen " + screenName, null);
			if (TrackingListener != null)
			{
				TrackingListener.LogPageView();
				TrackingListener.LogEvent(screenName, parameters);
			}
		}

		/// <summary>
		/// True while a state is in a transition: the GUI takes no input then.
		/// </summary>
		public static bool IsInputBlocked()
		{
			return transitioningStates > 0;
		}

		/// <summary>
		/// True in the frame in which a state was opened, replaced or closed: the click that did it is not handed to
		/// the GUI that comes up.
		/// </summary>
		public static bool IsClickHandled()
		{
			return stateChangeFrame == Time.frameCount;
		}

		/// <summary>
		/// Hands the back key to the active states, the most recently opened first, until one handles it or a state that
		/// blocks input got it; a state that such a dialog holds doesn't get it.
		/// </summary>
		public static bool PressBack()
		{
			bool handled = false;
			PressBack(GetRootNode(), ref handled);
			return handled;
		}

		private static void PressBack(GameMessage node, ref bool handled)
		{
			List<GameMessage> children = new List<GameMessage>(node.Children);
			for (int i = children.Count - 1; i >= 0 && !handled; i--)
			{
				if (children[i] != null && children[i].IsActive())
				{
					PressBack(children[i], ref handled);
				}
			}
			ServiceLocator state = node as ServiceLocator;
			if (!handled && state != null && !state.IsHeld())
			{
				state.HandleBackPressed(ref handled);
				// A dialog answers the key or does nothing: it never reaches the states the dialog holds.
				handled |= state.BlocksInput;
			}
		}

		/// <summary>
		/// Opens T below this state and returns it.
		/// </summary>
		public T PushState<T>() where T : ServiceLocator
		{
			T state = Get<T>();
			if (state == this)
			{
				return state;
			}
			state.PreviousState = this;
			stateChangeFrame = Time.frameCount;
			AddChild(state);
			return state;
		}

		/// <summary>
		/// Closes this state and opens T in its place.
		/// </summary>
		public T ChangeState<T>() where T : ServiceLocator
		{
			T state = Get<T>();
			ChangeState(state);
			return state;
		}

		/// <summary>
		/// Closes this state and opens the given one in its place.
		/// </summary>
		public void ChangeState(ServiceLocator state)
		{
			GameMessage parent = GetParentNode();
			if (state == null || state == this || parent == null)
			{
				return;
			}
			Global.LogCategoryMessage(LogCat.STATE, "State " + GetType().Name + " -> " + state.GetType().Name, null);
			state.PreviousState = this;
			stateChangeFrame = Time.frameCount;
			parent.ReplaceChild(this, state);
		}

		/// <summary>
		/// Closes this state; its parent hears of it through HandleMessage.
		/// </summary>
		public void NextState()
		{
			GameMessage parent = GetParentNode();
			if (parent == null)
			{
				return;
			}
			stateChangeFrame = Time.frameCount;
			parent.RemoveChild(this);
			ServiceLocator parentState = parent as ServiceLocator;
			if (parentState != null)
			{
				parentState.HandleMessage(this);
			}
		}

		/// <summary>
		/// Takes the GUI that GuiReader.LoadGui read for this state; each control whose id names a field of the state is set there.
		/// </summary>
		public void SetScreenState(ScreenState screen)
		{
			if ((screenState != null || screenReleased) && screenState != screen)
			{
				ReleaseControls();
			}
			screenReleased = false;
			screenState = screen;
			if (screen != null)
			{
				screen.PropagateState(this);
			}
		}

		/// <summary>
		/// Empties the fields that hold controls of this state's former GUI, so that the next GUI binds to them afresh.
		/// </summary>
		private void ReleaseControls()
		{
			foreach (System.Reflection.FieldInfo field in GetType().GetFields())
			{
				Control control = field.GetValue(this) as Control;
				if (control != null && control.GetState() == this)
				{
					field.SetValue(this, null);
				}
			}
		}

		public ScreenState GetScreenState()
		{
			return screenState;
		}

		/// <summary>
		/// True once the instance was initialized.
		/// </summary>
		public bool IsInited
		{
			get { return isInitialized; }
		}

		/// <summary>
		/// True while the state is open and its first update after opening ran (its GUI and data are read by then).
		/// </summary>
		public bool IsDataReaded
		{
			get { return isInitialized && IsActive() && !lateEnablePending; }
		}

		/// <summary>
		/// Set by a state whose data could not be read.
		/// </summary>
		public bool DataError { get; protected set; }

		/// <summary>
		/// True while this state is in a transition (e.g. a panel sliding) or an open state that blocks input was opened
		/// after it (drawn over it, as a modal popup, wherever it stands in the state tree): its controls take no input.
		/// </summary>
		public bool IsTransitioning()
		{
			return isTransitioning || IsHeld();
		}

		/// <summary>
		/// True while an open state that blocks input was opened, or showed its dialog, after this one.
		/// </summary>
		private bool IsHeld()
		{
			if (treeOrderVersion != TreeVersion)
			{
				lastBlockingPlace = 0;
				PlaceBelow(GetRootNode());
				treeOrderVersion = TreeVersion;
			}
			return openedPlace > 0 && openedPlace < lastBlockingPlace;
		}

		private static void PlaceBelow(GameMessage node)
		{
			foreach (GameMessage child in node.Children)
			{
				ServiceLocator state = child as ServiceLocator;
				if (state != null && state.BlocksInput)
				{
					lastBlockingPlace = Math.Max(lastBlockingPlace, state.openedPlace);
				}
				PlaceBelow(child);
			}
		}

		public void SetTransitioning(bool transitioning)
		{
			if (transitioning != isTransitioning)
			{
				transitioningStates += transitioning ? 1 : -1;
				isTransitioning = transitioning;
			}
		}

		/// <summary>
		/// Called once, when the instance is first used.
		/// </summary>
		public override void Initialize()
		{
		}

		/// <summary>
		/// Puts the instance's working values to their start; called before Initialize.
		/// </summary>
		public virtual void ResetState()
		{
		}

		/// <summary>
		/// Called when the instance goes away.
		/// </summary>
		public virtual void Shutdown()
		{
		}

		/// <summary>
		/// Called when the state is opened.
		/// </summary>
		public virtual void OnEnter()
		{
		}

		/// <summary>
		/// Called when the state is closed.
		/// </summary>
		public virtual void OnExit()
		{
		}

		/// <summary>
		/// Called once a frame while the state is open.
		/// </summary>
		public virtual void OnUpdate()
		{
		}

		/// <summary>
		/// Called when the state is completely enabled: at the first update after it was opened in which nothing that
		/// was asked for is still loading (the scenes of this state and of those it was opened with are there).
		/// </summary>
		protected virtual void OnLateEnable()
		{
		}

		/// <summary>
		/// True while a bundle, scene or post-loading action that was asked for is still loading.
		/// </summary>
		protected static bool HasPendingLoads()
		{
			int bundles;
			int totalBundles;
			int actions;
			int totalActions;
			Get<AssetStreaming.AssetBundleManager>().GetLoadCounts(out bundles, out totalBundles, out actions, out totalActions);
			return bundles < totalBundles || actions < totalActions;
		}

		/// <summary>
		/// Loads a scene through the asset bundles, added to the loaded ones or in their place; OnSceneLoaded follows.
		/// </summary>
		public void LoadScene(string sceneId, bool additive)
		{
			Get<AssetStreaming.AssetBundleManager>().LoadScene(this, sceneId, delegate
			{
				OnSceneLoaded(sceneId);
			}, delegate
			{
				Global.LogErrorMessage("State " + GetType().Name + " could not load scene " + sceneId, null);
			}, additive);
		}

		/// <summary>
		/// Asks for an asset bundle to be loaded for this state.
		/// </summary>
		public void LoadBundle(string bundleId)
		{
			Get<AssetStreaming.AssetBundleManager>().QueueBundleLoad(this, bundleId, delegate
			{
			}, delegate
			{
				Global.LogErrorMessage("State " + GetType().Name + " could not load bundle " + bundleId, null);
			});
		}

		/// <summary>
		/// Runs the action once every bundle and scene asked for is loaded.
		/// </summary>
		public void RunAfterLoading(string actionName, Json.PostLoadingAction action)
		{
			Get<AssetStreaming.AssetBundleManager>().SchedulePostLoadingAction(this, actionName, action, delegate
			{
			}, delegate
			{
				Global.LogErrorMessage("State " + GetType().Name + " could not run " + actionName + " after loading", null);
			});
		}

		/// <summary>
		/// Shows or hides the loading icon of the state's GUI (its ImageSpinner), where it has one.
		/// </summary>
		protected void SetLoadingIconVisibility(bool visible)
		{
			Image icon = screenState != null ? screenState.GetControlById<Image>("ImageSpinner") : null;
			if (icon != null)
			{
				icon.isVisible = visible;
			}
		}

		/// <summary>
		/// A scene that LoadScene asked for is loaded.
		/// </summary>
		protected virtual void OnSceneLoaded(string sceneId)
		{
		}

		/// <summary>
		/// Called when the application comes back to the foreground while the state is open.
		/// </summary>
		public virtual void OnResume()
		{
		}

		public virtual void OnApplicationPause(bool paused)
		{
			if (!paused && IsActive())
			{
				OnResume();
			}
		}

		/// <summary>
		/// A child state closed.
		/// </summary>
		public virtual void HandleMessage(GameMessage child)
		{
		}

		/// <summary>
		/// The back key was pressed; set handled to keep it from the states above.
		/// </summary>
		public virtual void HandleBackPressed(ref bool handled)
		{
		}

		/// <summary>
		/// A server command that this state sent got its answer.
		/// </summary>
		public virtual void OnCommandResult(object result)
		{
		}

		/// <summary>
		/// Draws the state's own status text over its GUI.
		/// </summary>
		public virtual void DrawStatus()
		{
		}

		/// <summary>
		/// A state's component runs (Update, OnGUI) only while the state is open.
		/// </summary>
		public override void Awake()
		{
			base.Awake();
			if (!IsActive())
			{
				enabled = false;
			}
		}

		/// <summary>
		/// A state that runs without being opened (an object of the scene) is initialized when the engine starts it.
		/// </summary>
		public override void Start()
		{
			base.Start();
			EnsureInitialized();
		}

		public override void Update()
		{
			base.Update();
			scheduler.Update();
			if (!IsActive())
			{
				return;
			}
			DeferredExecutor.RunPending(this);
			if (lateEnablePending && !HasPendingLoads())
			{
				lateEnablePending = false;
				OnLateEnable();
			}
			if (IsActive())
			{
				OnUpdate();
			}
		}

		public virtual void LateUpdate()
		{
			scheduler.EndOfFrame();
		}

		public virtual void OnGUI()
		{
			if (IsActive())
			{
				if (screenState != null)
				{
					screenState.Draw();
				}
				DrawStatus();
			}
		}

		/// <summary>
		/// Hands a broadcast message to the controls of the state's GUI (keys, navigation, locale changes).
		/// </summary>
		public override void HandleEvent(object message, ref bool handled)
		{
			base.HandleEvent(message, ref handled);
			if (!handled && screenState != null && IsActive())
			{
				screenState.DispatchEvent(message, ref handled);
			}
		}

		public override void OnDestroy()
		{
			Shutdown();
			SetTransitioning(false);
			if (instances.ContainsKey(GetType()) && instances[GetType()] == this)
			{
				instances.Remove(GetType());
			}
			if (TrackingListener == this as ITrackingListener)
			{
				TrackingListener = null;
			}
			base.OnDestroy();
		}

		protected override void OnNodeEntered()
		{
			Global.LogCategoryMessage(LogCat.STATE, "State " + GetType().Name + " entered", null);
			openedPlace = ++openedCount;
			treeOrderVersion = -1;
			EnsureInitialized();
			enabled = true;
			lateEnablePending = true;
			OnEnter();
		}

		protected override void OnNodeLeft()
		{
			Global.LogCategoryMessage(LogCat.STATE, "State " + GetType().Name + " left", null);
			openedPlace = 0;
			lateEnablePending = false;
			SetTransitioning(false);
			OnExit();
			if (screenState != initialScreenState)
			{
				// The GUI of this visit goes with it (the controls stay bound until the next GUI is set); one that
				// Initialize loaded stays for every visit.
				screenState = null;
				screenReleased = true;
			}
			if (!IsActive())
			{
				enabled = false;
			}
		}

		protected void EnsureInitialized()
		{
			if (!isInitialized)
			{
				isInitialized = true;
				ResetState();
				Initialize();
				initialScreenState = screenState;
			}
		}
	}
}
