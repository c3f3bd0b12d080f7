// Stand-in for the engine's Object: identity, null semantics once destroyed, Destroy, Instantiate, Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextId;
		internal int m_InstanceID = ++s_NextId;
		internal bool m_Destroyed;
		internal string m_Name = "";

		public string name
		{
			get => this is Component c ? c.m_GameObject?.m_Name : m_Name;
			set { if (this is Component c) c.m_GameObject.m_Name = value; else m_Name = value; }
		}
		public int GetInstanceID() => m_InstanceID;

		static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;
		public static implicit operator bool(Object o) => Alive(o);
		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null), bn = ReferenceEquals(b, null);
			if (an && bn) return true;
			if (bn) return !Alive(a);
			if (an) return !Alive(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
		public override int GetHashCode() => m_InstanceID;
		public override string ToString() => Alive(this) ? name + " (" + GetType().FullName + ")" : "null";

		/// <summary>
		/// Unity also has DestroyImmediate; this class offers only this queued Destroy.
		/// </summary>
		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) { if (Alive(obj)) EngineHost.QueueDestroy(obj, t); }
		public static void DontDestroyOnLoad(Object target) => EngineHost.MarkDontDestroyOnLoad(target);

		public static Object Instantiate(Object original) => EngineHost.Clone(original, null, false, false, default, default);
		public static Object Instantiate(Object original, Transform parent) => EngineHost.Clone(original, parent, false, false, default, default);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => EngineHost.Clone(original, parent, instantiateInWorldSpace, false, default, default);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => EngineHost.Clone(original, null, true, true, position, rotation);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => EngineHost.Clone(original, parent, true, true, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

		public static Object[] FindObjectsOfType(Type type) => EngineHost.FindActive(type).ToArray();
		public static T[] FindObjectsOfType<T>() where T : Object => EngineHost.FindActive(typeof(T)).Cast<T>().ToArray();
		public static Object FindObjectOfType(Type type) => EngineHost.FindActive(type).FirstOrDefault();
		public static T FindObjectOfType<T>() where T : Object => (T)EngineHost.FindActive(typeof(T)).FirstOrDefault();
	}
}
