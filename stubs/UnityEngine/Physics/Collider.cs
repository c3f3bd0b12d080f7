// Stand-in for the engine's Collider, BoxCollider and Rigidbody: shapes seen by physics
// queries and triggers through their world-space axis-aligned bounds (no dynamics).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		internal static readonly List<Collider> s_All = new List<Collider>();

		[SerializeField] bool m_Enabled = true;
		[SerializeField] bool m_IsTrigger;
		// Bumped whenever the collider stops being part of the physics world (disabled, deactivated), so
		// a pair that was touching starts over with a new OnTriggerEnter, as the engine does.
		internal int m_Generation;

		public Collider() { s_All.Add(this); }

		public bool enabled
		{
			get { return m_Enabled; }
			set { if (m_Enabled && !value) m_Generation++; m_Enabled = value; }
		}
		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		internal override void Internal_OnDisable() { m_Generation++; }

		// Enabled colliders of active objects, in creation order; destroyed ones are dropped.
		internal static List<Collider> Live()
		{
			s_All.RemoveAll(c => c == null);
			var list = new List<Collider>(s_All.Count);
			foreach (var c in s_All)
				if (c.m_Enabled && c.gameObject != null && c.gameObject.activeInHierarchy) list.Add(c);
			return list;
		}

		// The corners of a local box, transformed to world space, enclosed in an axis-aligned box.
		internal Bounds WorldBox(Vector3 center, Vector3 size)
		{
			Vector3 e = size * 0.5f;
			var b = new Bounds(transform.TransformPoint(center - e), Vector3.zero);
			for (int i = 1; i < 8; i++)
				b.Encapsulate(transform.TransformPoint(center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
			return b;
		}
	}

	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_Center = Vector3.zero;
		[SerializeField] Vector3 m_Size = Vector3.one;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }
		public override Bounds bounds { get { return WorldBox(m_Center, m_Size); } }
	}

	public class Rigidbody : Component
	{
		[SerializeField] bool m_IsKinematic;

		public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
	}
}
