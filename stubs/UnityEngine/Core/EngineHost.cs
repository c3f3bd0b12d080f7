// The stand-in's own host class (not an engine name), core part: object registry, lifecycle,
// frame loop, coroutines, Destroy queue, Instantiate, scenes and resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		public static float FrameTime = 1f / 30f;
		public static Action<string> Log = Console.WriteLine;
		public static Action<Exception> OnException = e => Print("Exception: " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		public static RuntimePlatform Platform = RuntimePlatform.WindowsPlayer;
		public static SystemLanguage Language = SystemLanguage.English;
		public static bool QuitRequested;
		public static string Version = "1.0";

		public static void Print(string message) => Log?.Invoke(message);
		internal static void Report(Exception e)
		{
			while (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
			OnException?.Invoke(e);
		}

		static partial void OnReset_Input();
		static partial void OnReset_Physics();
		static partial void OnReset_Animation();
		static partial void OnReset_Audio();
		static partial void OnReset_Rendering();
		static partial void OnReset_UI();

		// ---- registry ----
		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<Component> s_Components = new List<Component>();
		static int s_Suspend;
		static SceneData s_LoadingScene;

		internal static IEnumerable<GameObject> LiveObjects() { foreach (var g in s_Objects.ToArray()) if (!g.m_Destroyed) yield return g; }
		internal static void RegisterGameObject(GameObject go)
		{
			if (s_CreatingAsset > 0) { go.m_IsAsset = true; return; }
			go.m_Scene = s_LoadingScene ?? ActiveSceneOrDefault();
			s_Objects.Add(go);
		}
		internal static void RegisterComponent(Component c) { if (!c.m_GameObject.m_IsAsset) s_Components.Add(c); }
		internal static void SetScene(GameObject go, SceneData scene)
		{
			if (go.m_IsAsset) return;
			go.m_Scene = scene;
			foreach (var c in go.m_Transform.m_Children) SetScene(c.m_GameObject, scene);
		}
		internal static IEnumerable<Object> FindActive(Type type)
		{
			if (typeof(GameObject).IsAssignableFrom(type)) return LiveObjects().Where(g => g.activeInHierarchy);
			return s_Components.ToArray().Where(c => !c.m_Destroyed && type.IsInstanceOfType(c) && c.m_GameObject.activeInHierarchy);
		}

		// ---- lifecycle ----
		sealed class Messages
		{
			public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy;
		}
		static readonly Dictionary<Type, Messages> s_Messages = new Dictionary<Type, Messages>();
		static Messages MessagesOf(Type t)
		{
			if (!s_Messages.TryGetValue(t, out var m))
				s_Messages[t] = m = new Messages
				{
					Awake = FindMessage(t, "Awake", null), OnEnable = FindMessage(t, "OnEnable", null), Start = FindMessage(t, "Start", null),
					Update = FindMessage(t, "Update", null), LateUpdate = FindMessage(t, "LateUpdate", null), FixedUpdate = FindMessage(t, "FixedUpdate", null),
					OnDisable = FindMessage(t, "OnDisable", null), OnDestroy = FindMessage(t, "OnDestroy", null),
				};
			return m;
		}
		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), MethodInfo[]> s_MethodCache = new Dictionary<(Type, string), MethodInfo[]>();
		// The method a message calls: the most derived one named so, taking no argument or one that fits the value.
		internal static MethodInfo FindMessage(Type t, string name, object value)
		{
			if (!s_MethodCache.TryGetValue((t, name), out var ms))
			{
				var list = new List<MethodInfo>();
				for (var k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(object); k = k.BaseType)
					list.AddRange(k.GetMethods(AnyInstance).Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition));
				s_MethodCache[(t, name)] = ms = list.ToArray();
			}
			if (value != null)
				foreach (var m in ms) { var ps = m.GetParameters(); if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(value)) return m; }
			foreach (var m in ms) if (m.GetParameters().Length == 0) return m;
			if (value == null)
				foreach (var m in ms) { var ps = m.GetParameters(); if (ps.Length == 1 && ps[0].IsOptional) return m; }
			return null;
		}
		static void Call(MonoBehaviour mb, MethodInfo m)
		{
			if (m == null) return;
			// Any message method that returns an IEnumerator is started as a coroutine here,
			// including Awake, OnEnable and Update. Unity does not run Awake or Update as
			// coroutines.
			try { if (m.Invoke(mb, null) is IEnumerator e) mb.StartCoroutine(e); }
			catch (Exception e) { Report(e); }
		}
		internal static bool Internal_Invoke(GameObject go, string method, object arg)
		{
			bool any = false;
			foreach (var c in go.m_Components.ToArray())
			{
				if (c.m_Destroyed || !(c is MonoBehaviour mb)) continue;
				var m = FindMessage(c.GetType(), method, arg);
				if (m == null) continue;
				any = true;
				try
				{
					var ps = m.GetParameters();
					object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].IsOptional ? ps[0].DefaultValue : null) };
					if (m.Invoke(mb, args) is IEnumerator e && m.ReturnType == typeof(IEnumerator)) mb.StartCoroutine(e);
				}
				catch (Exception e) { Report(e); }
			}
			return any;
		}

		static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
		// Brings a component's Awake/OnEnable/OnDisable state in line with its object's state.
		internal static void Refresh(Component c)
		{
			var go = c.m_GameObject;
			if (c.m_Destroyed || s_Suspend > 0 || go == null || go.m_IsAsset) return;
			bool active = go.activeInHierarchy;
			if (active && !c.m_Awoken)
			{
				c.m_Awoken = true;
				if (c is MonoBehaviour a) Call(a, MessagesOf(a.GetType()).Awake);
				if (c.m_Destroyed) return;
				active = go.activeInHierarchy;
			}
			bool want = active && (!(c is Behaviour b) || b.m_Enabled);
			if (want && !c.m_Live)
			{
				c.m_Live = true;
				try { c.Internal_OnEnable(); } catch (Exception e) { Report(e); }
				if (c is MonoBehaviour mb)
				{
					Call(mb, MessagesOf(mb.GetType()).OnEnable);
					if (!mb.m_Started) s_StartQueue.Add(mb);
				}
			}
			else if (!want && c.m_Live)
			{
				c.m_Live = false;
				if (c is MonoBehaviour mb) Call(mb, MessagesOf(mb.GetType()).OnDisable);
				try { c.Internal_OnDisable(); } catch (Exception e) { Report(e); }
			}
			if (!active && c is MonoBehaviour m2) m2.StopAllCoroutines();
		}
		internal static void HierarchyActivationChanged(GameObject go)
		{
			if (s_Suspend > 0) return;
			foreach (var g in go.SelfAndDescendants(true).ToArray())
				foreach (var c in g.m_Components.ToArray()) Refresh(c);
		}
		static void RunStarts()
		{
			while (s_StartQueue.Count > 0)
			{
				var list = s_StartQueue.ToArray(); s_StartQueue.Clear();
				foreach (var mb in list)
					if (!mb.m_Started && mb.m_Live && !mb.m_Destroyed) { mb.m_Started = true; Call(mb, MessagesOf(mb.GetType()).Start); }
			}
		}
		static void ForEachStarted(Func<Messages, MethodInfo> pick)
		{
			foreach (var c in s_Components.ToArray())
				if (c is MonoBehaviour mb && mb.m_Live && mb.m_Started && !mb.m_Destroyed)
				{
					var m = pick(MessagesOf(mb.GetType()));
					if (m != null) Call(mb, m);
				}
		}

		// ---- destroy ----
		static readonly List<(Object obj, float time)> s_DestroyQueue = new List<(Object, float)>();
		internal static void QueueDestroy(Object o, float t) => s_DestroyQueue.Add((o, Time.time + Math.Max(0f, t)));
		internal static void DestroyNow(Object o)
		{
			if (o.m_Destroyed) return;
			if (o is GameObject go) DestroyGameObject(go);
			else if (o is Transform) Print("Error: Can't destroy Transform component of '" + o.name + "'.");
			else if (o is Component c) DestroyComponent(c, true);
			else o.m_Destroyed = true;
		}
		static void DestroyComponent(Component c, bool detach)
		{
			if (c.m_Destroyed) return;
			if (c.m_Live)
			{
				c.m_Live = false;
				if (c is MonoBehaviour mb) Call(mb, MessagesOf(mb.GetType()).OnDisable);
				try { c.Internal_OnDisable(); } catch (Exception e) { Report(e); }
			}
			FinishComponent(c);
			if (detach) c.m_GameObject.m_Components.Remove(c);
		}
		static void FinishComponent(Component c)
		{
			if (c.m_Destroyed) return;
			if (c is MonoBehaviour mb)
			{
				if (c.m_Awoken) Call(mb, MessagesOf(mb.GetType()).OnDestroy);
				mb.StopAllCoroutines();
				CancelInvoke(mb, null);
			}
			try { c.Internal_OnDestroy(); } catch (Exception e) { Report(e); }
			c.m_Destroyed = true;
		}
		static void DestroyGameObject(GameObject go)
		{
			if (go.m_Destroyed) return;
			var all = go.SelfAndDescendants(true).ToArray();
			foreach (var g in all)
				foreach (var c in g.m_Components.ToArray())
					if (c.m_Live)
					{
						c.m_Live = false;
						if (c is MonoBehaviour mb) Call(mb, MessagesOf(mb.GetType()).OnDisable);
						try { c.Internal_OnDisable(); } catch (Exception e) { Report(e); }
					}
			foreach (var g in all) foreach (var c in g.m_Components.ToArray()) FinishComponent(c);
			go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
			foreach (var g in all) { g.m_Destroyed = true; foreach (var c in g.m_Components) c.m_Destroyed = true; }
		}
		static void ProcessDestroyQueue()
		{
			var due = s_DestroyQueue.Where(d => d.time <= Time.time + 1E-5f).ToArray();
			s_DestroyQueue.RemoveAll(d => d.time <= Time.time + 1E-5f);
			foreach (var d in due) DestroyNow(d.obj);
			s_Objects.RemoveAll(g => g.m_Destroyed);
			s_Components.RemoveAll(c => c.m_Destroyed);
		}

		// ---- coroutines and Invoke ----
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static void StartCoroutine(Coroutine co)
		{
			s_Coroutines.Add(co);
			Advance(co);
		}
		static void Advance(Coroutine co)
		{
			co.m_WaitCoroutine = null; co.m_WaitOperation = null; co.m_EndOfFrame = false; co.m_WaitTime = float.NegativeInfinity;
			while (!co.m_Done)
			{
				var top = co.m_Stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Report(e); co.Stop(); break; }
				if (co.m_Done) break;
				if (!moved)
				{
					co.m_Stack.Pop();
					if (co.m_Stack.Count == 0) { co.Stop(); break; }
					continue;
				}
				co.m_YieldFrame = Time.frameCount;
				switch (top.Current)
				{
					case WaitForSeconds w: co.m_WaitTime = Time.time + w.m_Seconds; return;
					case WaitForEndOfFrame _: co.m_EndOfFrame = true; return;
					case Coroutine c: if (c.m_Done) continue; co.m_WaitCoroutine = c; return;
					case AsyncOperation op: if (op.m_Done) continue; co.m_WaitOperation = op; return;
					case IEnumerator e: co.m_Stack.Push(e); continue;
					default: return;
				}
			}
			s_Coroutines.Remove(co);
		}
		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var co in s_Coroutines.ToArray())
			{
				if (co.m_Done || co.m_EndOfFrame != endOfFrame) continue;
				if (co.m_Owner.m_Destroyed || !co.m_Owner.m_GameObject.activeInHierarchy) { co.Stop(); s_Coroutines.Remove(co); continue; }
				if (!endOfFrame)
				{
					if (co.m_YieldFrame >= Time.frameCount) continue;
					if (Time.time < co.m_WaitTime - 1E-5f) continue;
					if (co.m_WaitCoroutine != null && !co.m_WaitCoroutine.m_Done) continue;
					if (co.m_WaitOperation != null && !co.m_WaitOperation.m_Done) continue;
				}
				Advance(co);
			}
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		sealed class PendingInvoke { public MonoBehaviour owner; public string method; public float time, repeat; }
		static readonly List<PendingInvoke> s_Invokes = new List<PendingInvoke>();
		internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat) => s_Invokes.Add(new PendingInvoke { owner = mb, method = method, time = Time.time + time, repeat = repeat });
		internal static void CancelInvoke(MonoBehaviour mb, string method) => s_Invokes.RemoveAll(i => i.owner == (object)mb && (method == null || i.method == method));
		static void RunInvokes()
		{
			foreach (var i in s_Invokes.ToArray())
			{
				if (i.time > Time.time + 1E-5f || !s_Invokes.Contains(i)) continue;
				if (i.repeat > 0f) i.time += i.repeat; else s_Invokes.Remove(i);
				if (i.owner.m_Destroyed) { s_Invokes.Remove(i); continue; }
				var m = FindMessage(i.owner.GetType(), i.method, null);
				if (m != null) Call(i.owner, m);
			}
		}

		// ---- Instantiate ----
		static int s_CreatingAsset;
		// Builds an object that stays out of every scene, as a prefab asset does (for RegisterResource).
		public static GameObject CreatePrefab(string name, Action<GameObject> build = null)
		{
			s_CreatingAsset++;
			try { var go = new GameObject(name); build?.Invoke(go); return go; }
			finally { s_CreatingAsset--; }
		}
		internal static Object Clone(Object original, Transform parent, bool worldStays, bool hasPose, Vector3 pos, Quaternion rot)
		{
			if (ReferenceEquals(original, null) || original.m_Destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			var srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (srcGo == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, original.GetType(), map, 0);
				copy.m_Name = original.m_Name + "(Clone)";
				return copy;
			}
			GameObject root;
			var wp = srcGo.m_Transform.position; var wr = srcGo.m_Transform.rotation;
			s_Suspend++;
			try
			{
				var pairs = new List<(Component, Component)>();
				root = CloneTree(srcGo, map, pairs);
				root.m_Name = srcGo.m_Name + "(Clone)";
				foreach (var (s, d) in pairs)
				{
					if (s is Behaviour sb) ((Behaviour)d).m_Enabled = sb.m_Enabled;
					CopyFields(s, d, s.GetType(), map, 0);
				}
				foreach (var (s, d) in pairs) { try { d.Internal_OnCloned(s); } catch (Exception e) { Report(e); } }
				var t = root.m_Transform;
				if (parent != null) t.SetParent(parent, false);
				if (hasPose) { t.position = pos; t.rotation = rot; }
				else if (parent == null || worldStays) { t.position = wp; t.rotation = wr; }
			}
			finally { s_Suspend--; }
			HierarchyActivationChanged(root);
			return (Object)map[original];
		}
		static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			var go = new GameObject(src.m_Name);
			if (src.m_Transform.GetType() != typeof(Transform)) go.m_Transform.ReplaceWith((Transform)Activator.CreateInstance(src.m_Transform.GetType(), true));
			go.m_ActiveSelf = src.m_ActiveSelf; go.tag = src.tag; go.layer = src.layer;
			map[src] = go; map[src.m_Transform] = go.m_Transform;
			var st = src.m_Transform; var dt = go.m_Transform;
			dt.m_LocalPosition = st.m_LocalPosition; dt.m_LocalRotation = st.m_LocalRotation; dt.m_LocalScale = st.m_LocalScale;
			pairs.Add((st, dt));
			foreach (var c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(n);
				map[c] = n;
				pairs.Add((c, n));
			}
			foreach (var ch in st.m_Children)
			{
				if (ch.m_GameObject.m_Destroyed) continue;
				var cg = CloneTree(ch.m_GameObject, map, pairs);
				cg.m_Transform.m_Parent = dt;
				dt.m_Children.Add(cg.m_Transform);
			}
			return go;
		}
		static readonly Type[] s_StopTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject), typeof(object) };
		static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int depth)
		{
			for (var t = type; t != null && Array.IndexOf(s_StopTypes, t) < 0; t = t.BaseType)
				foreach (var f in t.GetFields(AnyInstance))
				{
					if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
					if (TryCopyValue(f.GetValue(src), map, depth, t.Assembly == typeof(Object).Assembly, out var v)) f.SetValue(dst, v);
				}
		}
		static bool IsOwnSerializable(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);
		// Copies one serialized value as the engine would: object references remapped inside the clone,
		// serializable classes, arrays and lists copied; types the engine does not serialize are left alone.
		static bool TryCopyValue(object v, Dictionary<object, object> map, int depth, bool engineOwned, out object result)
		{
			result = v;
			if (v == null) return true;
			if (v is Object uo) { if (map.TryGetValue(uo, out var m)) result = m; return true; }
			var t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string) return true;
			if (v is Delegate d)
			{
				if (!engineOwned) return false;
				Delegate r = null;
				foreach (var inv in d.GetInvocationList())
					r = Delegate.Combine(r, inv.Target is Object o && map.TryGetValue(o, out var nt) ? Delegate.CreateDelegate(inv.GetType(), nt, inv.Method) : inv);
				result = r; return true;
			}
			if (depth > 10) return false;
			if (t.IsArray)
			{
				var a = (Array)v; var na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) if (TryCopyValue(a.GetValue(i), map, depth + 1, engineOwned, out var e)) na.SetValue(e, i);
				result = na; return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(t);
				foreach (var x in (IList)v) nl.Add(TryCopyValue(x, map, depth + 1, engineOwned, out var e) ? e : null);
				result = nl; return true;
			}
			// A value type without [Serializable] is kept as it stands, so the clone gets the same
			// value. Unity leaves such a custom struct at its default instead. A class without the
			// attribute is not set at all, so the clone keeps whatever the constructor put there.
			if (!IsOwnSerializable(t)) return t.IsValueType;
			if (v is IDictionary dict)
			{
				var nd = (IDictionary)Activator.CreateInstance(t, true);
				foreach (DictionaryEntry e in dict)
					if (TryCopyValue(e.Key, map, depth + 1, engineOwned, out var k) && k != null && TryCopyValue(e.Value, map, depth + 1, engineOwned, out var val)) nd[k] = val;
				result = nd; return true;
			}
			var n = Activator.CreateInstance(t, true);
			CopyFields(v, n, t, map, depth + 1);
			result = n; return true;
		}

		// ---- scenes ----
		static readonly List<(string key, Action builder)> s_SceneBuilders = new List<(string, Action)>();
		internal static readonly List<SceneData> s_Scenes = new List<SceneData>();
		internal static SceneData s_ActiveScene;
		static SceneData s_DontDestroyScene;
		static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> s_PendingLoads = new List<(string, LoadSceneMode, AsyncOperation)>();

		static string SceneKey(string n)
		{
			if (n.StartsWith("Assets/", StringComparison.Ordinal)) n = n.Substring(7);
			if (n.EndsWith(".unity", StringComparison.Ordinal)) n = n.Substring(0, n.Length - 6);
			return n;
		}
		static string LastSegment(string k) => k.Substring(k.LastIndexOf('/') + 1);
		internal static bool SceneMatches(SceneData s, string n)
		{
			if (s == null || n == null) return false;
			var k = SceneKey(n);
			return s.key == k || (!k.Contains('/') && s.name == k);
		}
		static int BuilderIndex(string n)
		{
			var k = SceneKey(n);
			int i = s_SceneBuilders.FindIndex(b => b.key == k);
			if (i < 0 && !k.Contains('/')) i = s_SceneBuilders.FindIndex(b => LastSegment(b.key) == k);
			return i;
		}
		public static void RegisterScene(string name, Action builder)
		{
			var k = SceneKey(name);
			s_SceneBuilders.RemoveAll(b => b.key == k);
			s_SceneBuilders.Add((k, builder));
		}
		internal static string SceneKeyAt(int index) => index >= 0 && index < s_SceneBuilders.Count ? s_SceneBuilders[index].key : null;
		static SceneData ActiveSceneOrDefault()
		{
			if (s_ActiveScene == null)
			{
				s_ActiveScene = new SceneData { key = "Untitled", name = "Untitled", path = "", isLoaded = true, buildIndex = -1 };
				s_Scenes.Add(s_ActiveScene);
			}
			return s_ActiveScene;
		}
		internal static void MarkDontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.m_GameObject;
			if (go == null || go.m_IsAsset) return;
			if (s_DontDestroyScene == null) s_DontDestroyScene = new SceneData { key = "DontDestroyOnLoad", name = "DontDestroyOnLoad", path = "", isLoaded = true, buildIndex = -1 };
			// Called on a child, this moves the child's whole root tree into the DontDestroyOnLoad
			// scene. Unity only keeps root objects this way and gives a warning for a child.
			SetScene(go.m_Transform.root.m_GameObject, s_DontDestroyScene);
		}
		internal static AsyncOperation QueueSceneLoad(string name, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			if (BuilderIndex(name) < 0)
			{
				Print("Error: Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			s_PendingLoads.Add((name, mode, op));
			return op;
		}
		static void ProcessSceneLoads()
		{
			int n = s_PendingLoads.Count;
			for (int i = 0; i < n && s_PendingLoads.Count > 0; i++)
			{
				var p = s_PendingLoads[0];
				if (!p.op.allowSceneActivation) { p.op.m_Progress = 0.9f; break; }
				s_PendingLoads.RemoveAt(0);
				LoadSceneNow(p.name, p.mode);
				p.op.Complete();
			}
		}
		// Loads a scene at once (the host's entry point; the game's loads are queued to the frame end).
		public static void LoadSceneNow(string name, LoadSceneMode mode = LoadSceneMode.Single)
		{
			int bi = BuilderIndex(name);
			if (bi < 0) { Print("Error: Scene '" + name + "' couldn't be loaded because it has not been added to the build settings."); return; }
			if (mode == LoadSceneMode.Single)
			{
				foreach (var s in s_Scenes.ToArray())
				{
					foreach (var g in s_Objects.ToArray()) if (!g.m_Destroyed && g.m_Scene == s && g.m_Transform.m_Parent == null) DestroyGameObject(g);
					s.isLoaded = false;
				}
				s_Scenes.Clear();
				s_ActiveScene = null;
				s_Objects.RemoveAll(g => g.m_Destroyed);
				s_Components.RemoveAll(c => c.m_Destroyed);
			}
			var (key, builder) = s_SceneBuilders[bi];
			var sd = new SceneData { key = key, name = LastSegment(key), path = "Assets/" + key + ".unity", buildIndex = bi };
			s_Scenes.Add(sd);
			if (s_ActiveScene == null) s_ActiveScene = sd;
			var previous = s_LoadingScene;
			s_LoadingScene = sd;
			s_Suspend++;
			try { builder?.Invoke(); }
			catch (Exception e) { Report(e); }
			finally { s_Suspend--; s_LoadingScene = previous; }
			sd.isLoaded = true;
			foreach (var g in s_Objects.ToArray())
				if (!g.m_Destroyed && g.m_Scene == sd && g.m_Transform.m_Parent == null) HierarchyActivationChanged(g);
		}
		/// <summary>The roots kept with DontDestroyOnLoad (not a scene that SceneManager lists).</summary>
		public static GameObject[] DontDestroyOnLoadRoots() => RootsOf(s_DontDestroyScene);
		/// <summary>Every PlayerPrefs key and value (the engine offers no enumeration).</summary>
		public static IEnumerable<KeyValuePair<string, object>> PlayerPrefsEntries() => PlayerPrefs.Internal_Entries();
		internal static GameObject[] RootsOf(SceneData s) => s == null ? new GameObject[0] : s_Objects.Where(g => !g.m_Destroyed && g.m_Scene == s && g.m_Transform.m_Parent == null).ToArray();

		// ---- resources ----
		internal static readonly Dictionary<string, Object> s_Resources = new Dictionary<string, Object>();
		public static void RegisterResource(string path, Object asset)
		{
			var go = asset as GameObject ?? (asset as Component)?.m_GameObject;
			if (go != null && !go.m_IsAsset) MakeAsset(go);
			s_Resources[path] = asset;
		}
		static void MakeAsset(GameObject go)
		{
			foreach (var g in go.SelfAndDescendants(true).ToArray())
			{
				foreach (var c in g.m_Components.ToArray()) { if (c.m_Live) Print("Warning: resource '" + go.m_Name + "' was live when registered"); s_Components.Remove(c); }
				g.m_IsAsset = true; g.m_Scene = null; s_Objects.Remove(g);
			}
			go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
			go.m_Transform.m_Parent = null;
		}

		// ---- frame loop ----
		public static void Step()
		{
			// Each Step advances deltaTime, unscaledDeltaTime and realtimeSinceStartup by exactly
			// FrameTime, so time moves only as fast as Step is called. In Unity these follow the
			// real frame length and wall clock.
			float dt = FrameTime;
			Time.frameCount++;
			Time.unscaledDeltaTime = dt;
			Time.realtimeSinceStartup += dt;
			Time.deltaTime = dt * Time.timeScale;
			Time.time += Time.deltaTime;
			RunStarts();
			// FixedUpdate runs exactly once per Step, just before the physics step, whatever
			// Time.fixedDeltaTime is. Unity instead runs it zero or more times per frame, as many
			// fixed steps as fit into the elapsed time.
			ForEachStarted(m => m.FixedUpdate);
			Physics.Internal_Step();
			Input.Internal_DispatchMouseEvents();
			ForEachStarted(m => m.Update);
			RunCoroutines(false);
			RunInvokes();
			foreach (var c in s_Components.ToArray())
				if (!c.m_Destroyed && c.m_Live && (!(c is MonoBehaviour) || c is EventSystems.UIBehaviour))
					try { c.Internal_FrameUpdate(); } catch (Exception e) { Report(e); }
			ForEachStarted(m => m.LateUpdate);
			RunCoroutines(true);
			ProcessDestroyQueue();
			ProcessSceneLoads();
			Input.Internal_EndFrame();
			// Application.Quit ends the player after this frame: the scripts get OnApplicationQuit once.
			if (QuitRequested && !s_QuitSent)
			{
				s_QuitSent = true;
				foreach (var c in s_Components.ToArray())
					if (c is MonoBehaviour mb && mb.m_Live && !mb.m_Destroyed) Call(mb, FindMessage(mb.GetType(), "OnApplicationQuit", null));
			}
		}
		static bool s_QuitSent;
		public static void Run(float seconds)
		{
			int n = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1E-4));
			for (int i = 0; i < n; i++) Step();
		}

		public static void Reset()
		{
			foreach (var g in s_Objects) { g.m_Destroyed = true; foreach (var c in g.m_Components) c.m_Destroyed = true; }
			s_Objects.Clear(); s_Components.Clear(); s_StartQueue.Clear(); s_Coroutines.Clear(); s_Invokes.Clear();
			s_DestroyQueue.Clear(); s_PendingLoads.Clear(); s_Scenes.Clear(); s_SceneBuilders.Clear(); s_Resources.Clear();
			s_ActiveScene = null; s_DontDestroyScene = null; s_LoadingScene = null; s_Suspend = 0; s_CreatingAsset = 0;
			Time.Internal_Reset();
			QuitRequested = s_QuitSent = false;
			PlayerPrefs.Internal_Load();
			OnReset_Input(); OnReset_Physics(); OnReset_Animation(); OnReset_Audio(); OnReset_Rendering(); OnReset_UI();
		}
	}
}
