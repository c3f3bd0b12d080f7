// Host helpers: build scene objects and set serialized fields as the editor would have saved them.
using System;
using System.Reflection;
using UnityEngine;

namespace Host
{
	public static class Kit
	{
		const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public static GameObject Go(string name, Transform parent = null)
		{
			var go = new GameObject(name);
			if (parent != null) go.transform.SetParent(parent, false);
			return go;
		}

		// A UI object: it gets a RectTransform, as the editor gives objects made under a Canvas.
		public static GameObject Ui(string name, Transform parent = null)
		{
			var go = new GameObject(name, typeof(RectTransform));
			if (parent != null) go.transform.SetParent(parent, false);
			return go;
		}

		// An asset that the engine would load from the project (fonts, mixers, data): made without a scene.
		public static T New<T>(string name = null) where T : UnityEngine.Object
		{
			var o = (T)Activator.CreateInstance(typeof(T), true);
			if (name != null) o.name = name;
			return o;
		}

		public static GameObject Go(string name, Transform parent, Vector3 localPos)
		{
			var go = Go(name, parent);
			go.transform.localPosition = localPos;
			return go;
		}

		// Adds a component (or takes the one already there) and sets its serialized fields (private fields of base classes included).
		public static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
		{
			var c = go.GetComponent<T>();
			if (c == null) c = go.AddComponent<T>();
			foreach (var (f, v) in fields) Set(c, f, v);
			return c;
		}

		// Always a new component, even if one of the type is already there.
		public static T AddNew<T>(GameObject go, params (string field, object value)[] fields) where T : Component
		{
			var c = go.AddComponent<T>();
			foreach (var (f, v) in fields) Set(c, f, v);
			return c;
		}

		public static void Set(object target, string field, object value)
		{
			for (var t = target.GetType(); t != null; t = t.BaseType)
			{
				var fi = t.GetField(field, F);
				if (fi != null) { fi.SetValue(target, Convert(value, fi.FieldType)); return; }
				var pi = t.GetProperty(field, F);
				if (pi != null && pi.CanWrite) { pi.SetValue(target, Convert(value, pi.PropertyType)); return; }
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}

		public static object Get(object target, string field)
		{
			for (var t = target.GetType(); t != null; t = t.BaseType)
			{
				var fi = t.GetField(field, F);
				if (fi != null) return fi.GetValue(target);
				var pi = t.GetProperty(field, F);
				if (pi != null && pi.CanRead) return pi.GetValue(target);
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}

		// Lets a GameObject stand for a component field (as the editor's object picker does) and ints for enums.
		static object Convert(object v, Type to)
		{
			if (v == null) return null;
			if (to.IsInstanceOfType(v)) return v;
			if (v is GameObject g && typeof(Component).IsAssignableFrom(to)) return g.GetComponent(to);
			if (v is Component c && to == typeof(GameObject)) return c.gameObject;
			if (to.IsEnum) return Enum.ToObject(to, v);
			if (to.IsArray && v is Array a)
			{
				var r = Array.CreateInstance(to.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(Convert(a.GetValue(i), to.GetElementType()), i);
				return r;
			}
			return System.Convert.ChangeType(v, to);
		}
	}
}
