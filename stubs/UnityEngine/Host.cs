// Stand-in of the Unity engine: the host that plays the engine's part (objects, frame loop, messages by name, input feeding).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
	/// <summary>One thing the GUI drew during the last frame (screen coordinates, top-left origin).</summary>
	public partial class DrawnItem
	{
		public string Kind;
		public string Text;
		public Rect Rect;
		public string Texture;
		public bool Enabled;
		public bool Clickable;
		public string Value;

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(Kind);
			if (!string.IsNullOrEmpty(Text))
				sb.Append(" \"").Append(Text.Replace("\n", "\\n")).Append('"');
			if (Value != null)
				sb.Append(" value=").Append(Value);
			if (!string.IsNullOrEmpty(Texture))
				sb.Append(" texture=").Append(Texture);
			sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, " [{0:0.#},{1:0.#} {2:0.#}x{3:0.#}]", Rect.x, Rect.y, Rect.width, Rect.height));
			if (!Enabled)
				sb.Append(" disabled");
			return sb.ToString();
		}
	}

	/// <summary>The engine's part: holds the scene's objects, runs frames and sends the engine's messages by name, takes the input fed by a caller.</summary>
	public static partial class EngineHost
	{
		private sealed class PendingDestroy
		{
			public Object Target;
			public float Due;
		}

		private sealed class InvokeEntry
		{
			public MonoBehaviour Target;
			public string Method;
			public float Due;
		}

		internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		private static readonly List<PendingDestroy> s_DestroyQueue = new List<PendingDestroy>();
		private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		private static readonly Dictionary<string, MethodInfo[]> s_MethodCache = new Dictionary<string, MethodInfo[]>();
		private static bool s_IsSetup;

		/// <summary>Exceptions thrown by the game's code inside engine messages (logged, as the engine does, and kept here).</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();

		/// <summary>Seconds of game time that one frame lasts (before Time.timeScale).</summary>
		public static float FrameStep = 1f / 30f;

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>The URLs that Application.OpenURL was given, in order.</summary>
		public static readonly List<string> OpenedUrls = new List<string>();

		/// <summary>Application.systemLanguage; null for this machine's language.</summary>
		public static SystemLanguage? Language
		{
			get { return Application.s_SystemLanguage; }
			set { Application.s_SystemLanguage = value; }
		}

		/// <summary>The scene table of the caller: called with a level's name when it loads, it brings the objects that the level holds (the stand-in has no scene files).</summary>
		public static Action<string> LevelLoading;

		/// <summary>True while a frame runs.</summary>
		public static bool InFrame { get; private set; }

		/// <summary>What the GUI drew during the last frame, in drawing order.</summary>
		public static List<DrawnItem> Drawn { get { return GUI.s_Drawn; } }

		public static void Setup(string dataPath, string persistentDataPath, RuntimePlatform platform, int width, int height)
		{
			Application.s_DataPath = Path.GetFullPath(dataPath);
			Application.s_PersistentDataPath = Path.GetFullPath(persistentDataPath);
			Directory.CreateDirectory(Application.s_PersistentDataPath);
			Application.s_Platform = platform;
			Screen.s_Width = width;
			Screen.s_Height = height;
			PlayerPrefs.Unload();
			s_IsSetup = true;
		}

		private static void EnsureSetup()
		{
			if (s_IsSetup)
				return;
			Setup(Directory.GetCurrentDirectory(), Path.Combine(Path.GetTempPath(), "UnityEngineStandIn", "persistent"), Application.DefaultPlatform(), Screen.s_Width, Screen.s_Height);
		}

		/// <summary>Destroys every object (sending OnDisable and OnDestroy) and clears the engine's state; the Setup values stay.</summary>
		public static void Reset()
		{
			foreach (GameObject go in s_GameObjects.ToArray())
			{
				if (!go.m_Destroyed && go.transform.parent == null)
					DestroyNow(go);
			}
			foreach (GameObject go in s_GameObjects.ToArray())
			{
				if (!go.m_Destroyed)
					DestroyNow(go);
			}
			s_GameObjects.Clear();
			s_DestroyQueue.Clear();
			s_Invokes.Clear();
			Exceptions.Clear();
			OpenedUrls.Clear();
			Language = null;
			QuitRequested = false;
			InFrame = false;
			FrameStep = 1f / 30f;
			Time.Reset();
			Input.Reset();
			GUI.Reset();
			Application.ResetState();
			PlayerPrefs.Unload();
			Resources.Reset();
			Camera.Reset();
			AssetBundle.Reset();
			RenderSettings.Reset();
			LightmapSettings.Reset();
			AudioListener.volume = 1f;
			Random.seed = Environment.TickCount;
		}

		/// <summary>Runs n frames.</summary>
		public static void Frames(int n)
		{
			for (int i = 0; i < n; i++)
				Frame();
		}

		/// <summary>Runs one frame: Start, FixedUpdate, Update, Invoke, LateUpdate, the GUI passes (one for each input event, then Repaint), then the destroys of the frame.</summary>
		public static void Frame()
		{
			EnsureSetup();
			InFrame = true;
			try
			{
				Time.BeginFrame(FrameStep);
				List<Event> events = Input.BeginFrame();

				RunStarts();

				while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1E-06f)
				{
					Time.s_FixedTime += Time.fixedDeltaTime;
					Time.s_InFixedStep = true;
					foreach (MonoBehaviour mb in LiveBehaviours())
					{
						if (mb.m_Started && IsRunning(mb))
							Call(mb, "FixedUpdate");
					}
					Time.s_InFixedStep = false;
				}

				foreach (MonoBehaviour mb in LiveBehaviours())
				{
					if (mb.m_Started && IsRunning(mb))
						Call(mb, "Update");
				}

				RunInvokes();

				foreach (MonoBehaviour mb in LiveBehaviours())
				{
					if (mb.m_Started && IsRunning(mb))
						Call(mb, "LateUpdate");
				}

				RunGui(events);

				RunDestroys(false);

				Application.RunPendingLevel();
			}
			finally
			{
				InFrame = false;
			}
		}

		/// <summary>Sends OnApplicationQuit to every live MonoBehaviour, then destroys every object, as the engine does when the player quits.</summary>
		public static void Shutdown()
		{
			foreach (MonoBehaviour mb in LiveBehaviours())
			{
				if (mb.m_Awoken)
					Call(mb, "OnApplicationQuit");
			}
			foreach (GameObject go in s_GameObjects.ToArray())
			{
				if (!go.m_Destroyed && go.transform.parent == null)
					DestroyNow(go);
			}
		}

		// ---- input feeding ----

		/// <summary>A click at (x, y) in GUI coordinates (top-left origin): mouse button 0 and a touch go down during the next frame and up during the frame after.</summary>
		public static void Click(float x, float y) { Input.FeedClick(new Vector2(x, y)); }

		/// <summary>Clicks the centre of the last drawn clickable item whose text is the given text; false if the last frame drew none.</summary>
		public static bool ClickText(string text)
		{
			DrawnItem item = FindDrawn(text);
			if (item == null)
				return false;
			Click(item.Rect.center.x, item.Rect.center.y);
			return true;
		}

		/// <summary>The last drawn clickable item whose text is the given text, or null.</summary>
		public static DrawnItem FindDrawn(string text)
		{
			for (int i = GUI.s_Drawn.Count - 1; i >= 0; i--)
			{
				DrawnItem item = GUI.s_Drawn[i];
				if (item.Clickable && item.Text == text)
					return item;
			}
			return null;
		}

		/// <summary>A key held down during the next frame and released during the frame after.</summary>
		public static void Key(KeyCode key) { Input.FeedKey(key); }

		/// <summary>Text typed during the next frame: Input.inputString and one keyboard event for each character.</summary>
		public static void Type(string text) { Input.FeedText(text ?? ""); }

		/// <summary>The device's acceleration (Input.acceleration) from now on.</summary>
		public static void Tilt(Vector3 acceleration) { Input.s_Acceleration = acceleration; }

		/// <summary>What the GUI drew during the last frame, one line an item.</summary>
		public static string ScreenText()
		{
			StringBuilder sb = new StringBuilder();
			foreach (DrawnItem item in GUI.s_Drawn)
				sb.AppendLine(item.ToString());
			return sb.ToString();
		}

		// ---- objects ----

		internal static void RegisterGameObject(GameObject go) { s_GameObjects.Add(go); }

		internal static IEnumerable<MonoBehaviour> LiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in s_GameObjects.ToArray())
			{
				if (go.m_Destroyed)
					continue;
				foreach (Component c in go.m_Components)
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null)
						list.Add(mb);
				}
			}
			return list;
		}

		private static bool IsRunning(MonoBehaviour mb)
		{
			return !mb.m_Destroyed && mb.m_Enabled && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy;
		}

		private static void RunStarts()
		{
			foreach (MonoBehaviour mb in LiveBehaviours())
			{
				if (!mb.m_Started && mb.m_Awoken && IsRunning(mb))
				{
					mb.m_Started = true;
					Call(mb, "Start");
				}
			}
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null)
				throw new ArgumentNullException("componentType");
			if ((object)go == null || go.m_Destroyed)
				throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
				throw new ArgumentException("AddComponent asking for invalid type " + type.FullName);
			if (type == typeof(Transform))
				return go.transform;
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (t != null && !t.IsAbstract && go.GetComponent(t) == null)
						AddComponent(go, t);
				}
			}
			Component c = CreateComponentInstance(type);
			c.m_GameObject = go;
			go.m_Components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && go.activeInHierarchy)
				Activate(mb);
			return c;
		}

		private static Component CreateComponentInstance(Type type)
		{
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null) != null)
			{
				try
				{
					return (Component)Activator.CreateInstance(type, true);
				}
				catch (TargetInvocationException e)
				{
					LogException(e.InnerException ?? e);
				}
			}
			return (Component)RuntimeHelpers.GetUninitializedObject(type);
		}

		private static void Activate(MonoBehaviour mb)
		{
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Call(mb, "Awake");
			}
			if (mb.m_Enabled && !mb.m_OnEnableSent && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
			{
				mb.m_OnEnableSent = true;
				Call(mb, "OnEnable");
			}
		}

		private static void Deactivate(MonoBehaviour mb)
		{
			if (mb.m_OnEnableSent)
			{
				mb.m_OnEnableSent = false;
				Call(mb, "OnDisable");
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy)
				return;
			if (mb.m_Enabled)
				Activate(mb);
			else
				Deactivate(mb);
		}

		private static void CollectTree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.transform.m_Children.ToArray())
				CollectTree(child.gameObject, list);
		}

		/// <summary>Runs a change of active flags or parents and sends OnEnable/OnDisable (and a first Awake) to what it activated or deactivated.</summary>
		internal static void ChangeHierarchy(GameObject root, Action change)
		{
			List<GameObject> tree = new List<GameObject>();
			CollectTree(root, tree);
			bool[] before = tree.Select(g => g.activeInHierarchy).ToArray();
			change();
			for (int i = 0; i < tree.Count; i++)
			{
				GameObject go = tree[i];
				if (go.m_Destroyed)
					continue;
				bool after = go.activeInHierarchy;
				if (before[i] == after)
					continue;
				foreach (Component c in go.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.m_Destroyed)
						continue;
					if (after && go.activeInHierarchy)
						Activate(mb);
					else if (!after)
						Deactivate(mb);
				}
			}
		}

		internal static void QueueDestroy(Object obj, float delay)
		{
			s_DestroyQueue.Add(new PendingDestroy { Target = obj, Due = Time.s_Time + delay });
		}

		private static void RunDestroys(bool all)
		{
			while (true)
			{
				PendingDestroy[] due = s_DestroyQueue.Where(d => all || d.Due <= Time.s_Time + 1E-06f).ToArray();
				if (due.Length == 0)
					break;
				foreach (PendingDestroy d in due)
				{
					s_DestroyQueue.Remove(d);
					if (!d.Target.m_Destroyed)
						DestroyNow(d.Target);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go != null)
			{
				List<GameObject> tree = new List<GameObject>();
				CollectTree(go, tree);
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.m_Components.ToArray())
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null)
							Deactivate(mb);
					}
				}
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.m_Components.ToArray())
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null && mb.m_Awoken && !mb.m_Destroyed)
							Call(mb, "OnDestroy");
						c.m_Destroyed = true;
					}
					g.m_Destroyed = true;
					s_GameObjects.Remove(g);
				}
				go.transform.DetachFromParentSilently();
				s_Invokes.RemoveAll(e => e.Target.m_Destroyed);
				return;
			}
			Component comp = obj as Component;
			if (comp != null)
			{
				if (comp is Transform)
				{
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					return;
				}
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null)
				{
					Deactivate(mb);
					if (mb.m_Awoken)
						Call(mb, "OnDestroy");
					s_Invokes.RemoveAll(e => e.Target == mb);
				}
				comp.m_Destroyed = true;
				if (comp.m_GameObject != null)
					comp.m_GameObject.m_Components.Remove(comp);
				return;
			}
			obj.m_Destroyed = true;
		}

		internal static List<Object> FindObjects(Type type)
		{
			List<Object> result = new List<Object>();
			foreach (GameObject go in s_GameObjects.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					result.Add(go);
				foreach (Component c in go.m_Components)
				{
					if (!c.m_Destroyed && type.IsInstanceOfType(c))
						result.Add(c);
				}
			}
			return result;
		}

		internal static GameObject FindGameObject(string name)
		{
			if (name == null)
				return null;
			bool rooted = name.StartsWith("/");
			string[] parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
				return null;
			foreach (GameObject go in s_GameObjects)
			{
				if (go.m_Destroyed || !go.activeInHierarchy || go.name != parts[parts.Length - 1])
					continue;
				Transform t = go.transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0; i--)
				{
					t = t.parent;
					if (t == null || t.name != parts[i])
					{
						match = false;
						break;
					}
				}
				if (match && (!rooted || t.parent == null))
					return go;
			}
			return null;
		}

		internal static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return s_GameObjects.Where(g => !g.m_Destroyed && g.activeInHierarchy && g.tag == tag).ToArray();
		}

		internal static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			MeshFilter filter = go.AddComponent<MeshFilter>();
			filter.sharedMesh = Mesh.CreatePrimitiveMesh(type);
			go.AddComponent<MeshRenderer>();
			MeshCollider collider = go.AddComponent<MeshCollider>();
			collider.sharedMesh = filter.sharedMesh;
			return go;
		}

		// ---- Instantiate ----

		internal static Object CloneObject(Object original, Vector3? position, Quaternion? rotation)
		{
			Component comp = original as Component;
			if (comp != null)
			{
				GameObject copy = (GameObject)CloneObject(comp.gameObject, position, rotation);
				int index = comp.gameObject.m_Components.IndexOf(comp);
				return copy.m_Components[index];
			}
			GameObject go = original as GameObject;
			if (go == null)
			{
				Object asset = original.CloneAsset();
				asset.name = original.name + "(Clone)";
				return asset;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(go, null, map, pairs);
			root.name = go.name + "(Clone)";
			root.transform.localPosition = position ?? go.transform.position;
			root.transform.localRotation = rotation ?? go.transform.rotation;
			root.transform.localScale = go.transform.localScale;
			foreach (KeyValuePair<Component, Component> pair in pairs)
				CopyFields(pair.Key, pair.Value, map);
			List<GameObject> tree = new List<GameObject>();
			CollectTree(root, tree);
			foreach (GameObject g in tree)
			{
				if (!g.activeInHierarchy)
					continue;
				foreach (Component c in g.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.m_Destroyed && g.activeInHierarchy)
						Activate(mb);
				}
			}
			return root;
		}

		private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject copy = new GameObject(source.name);
			copy.layer = source.layer;
			copy.tag = source.tag;
			copy.isStatic = source.isStatic;
			copy.m_ActiveSelf = source.m_ActiveSelf;
			map[source] = copy;
			map[source.transform] = copy.transform;
			if (parent != null)
			{
				parent.m_Children.Add(copy.transform);
				typeof(Transform).GetField("m_Parent", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy.transform, parent);
			}
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach (Component c in source.m_Components)
			{
				if (c is Transform || c.m_Destroyed)
					continue;
				Component n = CreateComponentInstance(c.GetType());
				n.m_GameObject = copy;
				Behaviour b = n as Behaviour;
				if (b != null)
					b.m_Enabled = ((Behaviour)c).m_Enabled;
				copy.m_Components.Add(n);
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (Transform child in source.transform.m_Children)
				CloneTree(child.gameObject, copy.transform, map, pairs);
			return copy;
		}

		private static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

		private static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
		{
			for (Type t = source.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				bool engineType = t.Assembly == s_EngineAssembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (!engineType && !f.IsPublic && f.GetCustomAttributes(true).All(a => a.GetType().Name != "SerializeField"))
						continue;
					object value = f.GetValue(source);
					object copied;
					if (CopyValue(value, f.FieldType, map, engineType, 0, out copied))
						f.SetValue(target, copied);
				}
			}
			target.AfterClone(source);
		}

		private static bool CopyValue(object value, Type declared, Dictionary<Object, Object> map, bool engineType, int depth, out object copied)
		{
			copied = value;
			if (value == null)
				return true;
			Object o = value as Object;
			if (o != null || value is Object)
			{
				Object mapped;
				if (map.TryGetValue((Object)value, out mapped))
					copied = mapped;
				return true;
			}
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType)
				return true;
			if (depth > 8)
				return false;
			Array array = value as Array;
			if (array != null)
			{
				Array a = (Array)array.Clone();
				for (int i = 0; i < a.Length; i++)
				{
					object e;
					if (CopyValue(a.GetValue(i), type.GetElementType(), map, engineType, depth + 1, out e))
						a.SetValue(e, i);
				}
				copied = a;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(type);
				foreach (object item in (System.Collections.IList)value)
				{
					object e;
					list.Add(CopyValue(item, type.GetGenericArguments()[0], map, engineType, depth + 1, out e) ? e : item);
				}
				copied = list;
				return true;
			}
			if (engineType)
				return true;
			if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(System.Type.EmptyTypes) != null)
			{
				object n = RuntimeHelpers.GetUninitializedObject(type);
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						object e;
						object v = f.GetValue(value);
						f.SetValue(n, CopyValue(v, f.FieldType, map, false, depth + 1, out e) ? e : v);
					}
				}
				copied = n;
				return true;
			}
			return false;
		}

		// ---- messages ----

		private static MethodInfo[] FindMethods(Type type, string name)
		{
			string key = type.AssemblyQualifiedName + ":" + name;
			MethodInfo[] found;
			lock (s_MethodCache)
			{
				if (s_MethodCache.TryGetValue(key, out found))
					return found;
			}
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsAbstract || m.ContainsGenericParameters || m.GetParameters().Length > 1)
						continue;
					MethodInfo b = m.GetBaseDefinition();
					if (list.Any(x => x.GetBaseDefinition() == b && m.IsVirtual))
						continue;
					list.Add(m);
				}
			}
			found = list.ToArray();
			lock (s_MethodCache)
				s_MethodCache[key] = found;
			return found;
		}

		internal static bool HasMethod(Type type, string name) { return FindMethods(type, name).Length > 0; }

		/// <summary>Calls the parameterless method of that name (public or private), as the engine sends its messages.</summary>
		internal static bool Call(object target, string name)
		{
			foreach (MethodInfo m in FindMethods(target.GetType(), name))
			{
				if (m.GetParameters().Length == 0)
				{
					Invoke(m, target, null);
					return true;
				}
			}
			return false;
		}

		/// <summary>SendMessage: the method of that name taking the value (or nothing).</summary>
		internal static bool SendMessageTo(object target, string name, object value)
		{
			MethodInfo[] methods = FindMethods(target.GetType(), name);
			foreach (MethodInfo m in methods)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
				{
					Invoke(m, target, new[] { value });
					return true;
				}
			}
			foreach (MethodInfo m in methods)
			{
				if (m.GetParameters().Length == 0)
				{
					Invoke(m, target, null);
					return true;
				}
			}
			return false;
		}

		private static void Invoke(MethodInfo m, object target, object[] args)
		{
			try
			{
				m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				LogException(e.InnerException ?? e);
			}
		}

		internal static void LogException(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogException(e);
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour target, string method, float delay)
		{
			s_Invokes.Add(new InvokeEntry { Target = target, Method = method, Due = Time.s_Time + delay });
		}

		private static void RunInvokes()
		{
			foreach (InvokeEntry e in s_Invokes.ToArray())
			{
				if (!s_Invokes.Contains(e) || e.Due > Time.s_Time + 1E-06f)
					continue;
				if (e.Target.m_Destroyed)
				{
					s_Invokes.Remove(e);
					continue;
				}
				if (!e.Target.m_GameObject.activeInHierarchy)
					continue;
				s_Invokes.Remove(e);
				if (!Call(e.Target, e.Method))
					Debug.LogError("Trying to Invoke method: " + e.Target.GetType().Name + "." + e.Method + " couldn't be called.");
			}
		}

		// ---- GUI passes ----

		private static void RunGui(List<Event> events)
		{
			List<MonoBehaviour> guiBehaviours = LiveBehaviours().Where(mb => mb.m_Started && IsRunning(mb) && HasMethod(mb.GetType(), "OnGUI")).ToList();
			foreach (Event e in events)
			{
				List<MonoBehaviour> front = guiBehaviours.Select((mb, i) => new { mb, i }).OrderBy(x => x.mb.m_GuiDepth).ThenByDescending(x => x.i).Select(x => x.mb).ToList();
				foreach (MonoBehaviour mb in front)
				{
					if (!IsRunning(mb))
						continue;
					GUI.BeginOnGUI(mb, e);
					Call(mb, "OnGUI");
					GUI.EndOnGUI();
				}
				GUI.AfterEvent(e);
			}
			GUI.s_Drawn.Clear();
			Event repaint = new Event { type = EventType.Repaint, screenMousePosition = Input.GuiMouse() };
			Event.current = repaint;
			GUI.RecordElements();
			Event.current = null;
			List<MonoBehaviour> back = guiBehaviours.Select((mb, i) => new { mb, i }).OrderByDescending(x => x.mb.m_GuiDepth).ThenBy(x => x.i).Select(x => x.mb).ToList();
			foreach (MonoBehaviour mb in back)
			{
				if (!IsRunning(mb))
					continue;
				repaint.type = EventType.Repaint;
				GUI.BeginOnGUI(mb, repaint);
				Call(mb, "OnGUI");
				GUI.EndOnGUI();
			}
		}
	}

	public partial class Component
	{
		/// <summary>Called on the copy after Instantiate copied the fields.</summary>
		internal virtual void AfterClone(Component source) { }
	}

	public partial class MissingReferenceException : Exception
	{
		public MissingReferenceException() { }
		public MissingReferenceException(string message) : base(message) { }
	}
}
