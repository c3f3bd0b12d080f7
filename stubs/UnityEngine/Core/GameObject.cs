// Stand-in for the engine's GameObject: name, tag, layer, active state, components, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Keeps a game object's Transform as the first entry of its component list and registers the
	/// object, and each attached component, with EngineHost. AddComponent adds RequireComponent
	/// types first, then asks EngineHost to refresh the new component, and every lookup skips
	/// destroyed components. activeInHierarchy walks up the parents and is false for asset objects,
	/// and SetActive notifies EngineHost only when that value flips. Messages, and Find by name,
	/// path or tag, go through EngineHost's invoke and its live-object list.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;
		internal SceneData m_Scene;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, Type.EmptyTypes) { }
		public GameObject(string name, params Type[] components)
		{
			m_Name = name;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			EngineHost.RegisterGameObject(this);
			foreach (var t in components) AddComponent(t);
		}

		public Transform transform => m_Transform;
		public GameObject gameObject => this;
		public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }
		public int layer { get; set; }
		public bool CompareTag(string tag) => m_Tag == tag;
		public Scene scene => new Scene(m_Scene);

		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed || m_IsAsset) return false;
				for (var t = m_Transform; t != null; t = t.m_Parent) if (!t.m_GameObject.m_ActiveSelf) return false;
				return true;
			}
		}
		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			if (was != activeInHierarchy) EngineHost.HierarchyActivationChanged(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type != m_Transform.GetType()) m_Transform.ReplaceWith((Transform)Activator.CreateInstance(type, true));
				return m_Transform;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			EngineHost.Refresh(c);
			return c;
		}
		internal void Attach(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
			EngineHost.RegisterComponent(c);
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>()
		{
			foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) return t;
			return default;
		}
		public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray();
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
		public Component[] GetComponents(Type type) => m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();

		internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (var ch in m_Transform.m_Children.ToArray())
				foreach (var g in ch.m_GameObject.SelfAndDescendants(includeInactive)) yield return g;
		}
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		// The object searched from counts whatever its state (a script that hides its own object in Awake still
		// finds its children's parts); below it, objects active in themselves.
		IEnumerable<GameObject> SelfAndActiveSelfDescendants(bool includeInactive, bool root = true)
		{
			if (!includeInactive && !root && !m_ActiveSelf) yield break;
			yield return this;
			foreach (var ch in m_Transform.m_Children.ToArray())
				foreach (var g in ch.m_GameObject.SelfAndActiveSelfDescendants(includeInactive, false)) yield return g;
		}
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			foreach (var g in SelfAndActiveSelfDescendants(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; }
			return default;
		}
		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			foreach (var g in SelfAndDescendants(includeInactive)) { var c = g.GetComponent(type); if (c != null) return c; }
			return null;
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
		public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();

		IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
		{
			for (var t = m_Transform; t != null; t = t.m_Parent)
				if (includeInactive || t.m_GameObject.activeInHierarchy) yield return t.m_GameObject;
		}
		public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
		public T GetComponentInParent<T>(bool includeInactive)
		{
			foreach (var g in SelfAndAncestors(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; }
			return default;
		}
		public Component GetComponentInParent(Type type) => SelfAndAncestors(false).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
		public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
		public T[] GetComponentsInParent<T>(bool includeInactive) => SelfAndAncestors(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

		// Calls a method by name on the object's scripts (private too); true when one had it.
		internal static bool Internal_Invoke(GameObject go, string method, object arg) => EngineHost.Internal_Invoke(go, method, arg);
		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		// As in the engine, a message does not reach an inactive object.
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!(activeInHierarchy && EngineHost.Internal_Invoke(this, methodName, value)) && options == SendMessageOptions.RequireReceiver)
				EngineHost.Print("Error: SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName) => SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessageUpwards(string methodName, object value) => SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			foreach (var g in SelfAndAncestors(true).ToArray()) any |= EngineHost.Internal_Invoke(g, methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver) EngineHost.Print("Error: SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool any = false;
			foreach (var g in SelfAndDescendants(false).ToArray()) any |= EngineHost.Internal_Invoke(g, methodName, parameter);
			if (!any && options == SendMessageOptions.RequireReceiver) EngineHost.Print("Error: BroadcastMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (var g in EngineHost.LiveObjects())
					if (g.m_Transform.m_Parent == null && g.m_Name == parts[0] && g.activeInHierarchy)
					{
						var t = parts.Length > 1 ? g.m_Transform.Find(parts[1]) : g.m_Transform;
						if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
					}
				return null;
			}
			return EngineHost.LiveObjects().FirstOrDefault(g => g.m_Name == name && g.activeInHierarchy);
		}
		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
		public static GameObject FindGameObjectWithTag(string tag) => EngineHost.LiveObjects().FirstOrDefault(g => g.m_Tag == tag && g.activeInHierarchy);
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
