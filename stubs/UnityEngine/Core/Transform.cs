// Stand-in for the engine's Transform: a real parent/child hierarchy with local and world pose.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World, Self }

	/// <summary>
	/// Unity's Transform also has TransformDirection, InverseTransformDirection, TransformVector,
	/// localEulerAngles, SetPositionAndRotation and DetachChildren; none are defined here.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;
		internal Transform m_Parent;
		internal List<Transform> m_Children = new List<Transform>();
		bool m_HasChanged = true;

		internal Transform() { }

		void Changed()
		{
			m_HasChanged = true;
			foreach (var c in m_Children) c.Changed();
		}
		public bool hasChanged { get => m_HasChanged; set => m_HasChanged = value; }

		public Vector3 localPosition { get => m_LocalPosition; set { m_LocalPosition = value; Changed(); } }
		public Quaternion localRotation { get => m_LocalRotation; set { m_LocalRotation = Quaternion.Normalize(value); Changed(); } }
		public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; Changed(); } }

		public Vector3 position
		{
			get => m_Parent != null ? m_Parent.TransformPoint(m_LocalPosition) : m_LocalPosition;
			set => localPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value;
		}
		public Quaternion rotation
		{
			get => m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation;
			set => localRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale;

		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
		public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
		public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x != 0f ? a.x / b.x : 0f, b.y != 0f ? a.y / b.y : 0f, b.z != 0f ? a.z / b.z : 0f);
		public Vector3 TransformPoint(Vector3 p)
		{
			var r = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + m_LocalPosition;
			return m_Parent != null ? m_Parent.TransformPoint(r) : r;
		}
		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
			return Div(Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition), m_LocalScale);
		}
		public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));

		public void Translate(Vector3 t) => Translate(t, Space.Self);
		public void Translate(Vector3 t, Space relativeTo) => position += relativeTo == Space.Self ? rotation * t : t;
		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
		public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);
		public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			var q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
		public void Rotate(float x, float y, float z, Space relativeTo) => Rotate(new Vector3(x, y, z), relativeTo);
		public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self) localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
		public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
		public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			var d = worldPosition - position;
			if (d.sqrMagnitude > 1E-12f) rotation = Quaternion.LookRotation(d, worldUp);
		}

		public Transform parent { get => m_Parent; set => SetParent(value, true); }
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_Parent) return;
			if (p != null && (p == this || p.IsChildOf(this))) { EngineHost.Print("Error: cannot parent a transform to its own child"); return; }
			var wp = position; var wr = rotation; var ls = lossyScale;
			bool wasActive = m_GameObject.activeInHierarchy;
			m_Parent?.m_Children.Remove(this);
			m_Parent = p;
			if (p != null) { p.m_Children.Add(this); EngineHost.SetScene(m_GameObject, p.m_GameObject.m_Scene); }
			if (worldPositionStays)
			{
				m_LocalPosition = p != null ? p.InverseTransformPoint(wp) : wp;
				m_LocalRotation = p != null ? Quaternion.Inverse(p.rotation) * wr : wr;
				m_LocalScale = p != null ? Div(ls, p.lossyScale) : ls;
			}
			Changed();
			if (wasActive != m_GameObject.activeInHierarchy) EngineHost.HierarchyActivationChanged(m_GameObject);
		}

		public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
		public int childCount => m_Children.Count;
		public Transform GetChild(int index) => m_Children[index];
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (var part in n.Split('/'))
			{
				if (part == "..") { t = t.m_Parent; if (t == null) return null; continue; }
				Transform found = null;
				foreach (var c in t.m_Children) if (c.m_GameObject.m_Name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		public bool IsChildOf(Transform p)
		{
			for (var t = this; t != null; t = t.m_Parent) if (t == p) return true;
			return false;
		}
		/// <summary>
		/// A root transform always reports 0 here, whereas Unity gives its index among the scene's
		/// root objects.
		/// </summary>
		public int GetSiblingIndex() => m_Parent != null ? m_Parent.m_Children.IndexOf(this) : 0;
		public void SetSiblingIndex(int index)
		{
			// On a root transform this returns without effect, unlike Unity, which reorders the
			// root among the scene's root objects.
			if (m_Parent == null) return;
			var list = m_Parent.m_Children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}
		public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

		// Swaps this transform for another kind (RectTransform) keeping pose and hierarchy.
		internal void ReplaceWith(Transform t)
		{
			t.m_LocalPosition = m_LocalPosition; t.m_LocalRotation = m_LocalRotation; t.m_LocalScale = m_LocalScale;
			t.m_Parent = m_Parent; t.m_Children = m_Children;
			if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = t;
			foreach (var c in m_Children) c.m_Parent = t;
			var go = m_GameObject;
			t.m_GameObject = go;
			go.m_Components[0] = t;
			go.m_Transform = t;
			m_Destroyed = true;
			EngineHost.RegisterComponent(t);
		}
	}

	public partial class RectTransform : Transform
	{
	}
}
