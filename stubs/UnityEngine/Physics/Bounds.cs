// Stand-in for the engine's Bounds: an axis-aligned box (centre and extents).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Bounds : IEquatable<Bounds>
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
		public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
		public Vector3 min { get { return m_Center - m_Extents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return m_Center + m_Extents; } set { SetMinMax(min, value); } }

		public void SetMinMax(Vector3 min, Vector3 max) { m_Extents = (max - min) * 0.5f; m_Center = min + m_Extents; }

		public bool Contains(Vector3 p)
		{
			Vector3 a = min, b = max;
			return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z;
		}

		public bool Intersects(Bounds o)
		{
			Vector3 a = min, b = max, c = o.min, d = o.max;
			return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
		}

		// Overlap with positive volume (faces that only touch do not count); used for triggers.
		internal bool Overlaps(Bounds o, float eps)
		{
			Vector3 a = min, b = max, c = o.min, d = o.max;
			return a.x < d.x - eps && b.x > c.x + eps && a.y < d.y - eps && b.y > c.y + eps && a.z < d.z - eps && b.z > c.z + eps;
		}

		public void Encapsulate(Vector3 p) { SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p)); }
		public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }

		public Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 a = min, b = max;
			return new Vector3(Math.Clamp(p.x, a.x, b.x), Math.Clamp(p.y, a.y, b.y), Math.Clamp(p.z, a.z, b.z));
		}

		// Slab test: entry/exit distances along the ray and the normal of the entry face.
		internal bool Slab(Ray ray, out float enter, out float exit, out Vector3 normal)
		{
			Vector3 o = ray.origin, d = ray.direction, a = min, b = max;
			enter = float.NegativeInfinity; exit = float.PositiveInfinity; normal = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
				float lo = i == 0 ? a.x : i == 1 ? a.y : a.z, hi = i == 0 ? b.x : i == 1 ? b.y : b.z;
				if (Math.Abs(di) < 1e-12f)
				{
					if (oi < lo || oi > hi) return false;
					continue;
				}
				float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				if (t1 > enter)
				{
					enter = t1;
					float s = di > 0 ? -1f : 1f;
					normal = new Vector3(i == 0 ? s : 0f, i == 1 ? s : 0f, i == 2 ? s : 0f);
				}
				if (t2 < exit) exit = t2;
				if (enter > exit) return false;
			}
			return true;
		}

		public static bool operator ==(Bounds a, Bounds b) { return a.m_Center == b.m_Center && a.m_Extents == b.m_Extents; }
		public static bool operator !=(Bounds a, Bounds b) { return !(a == b); }
		/// <summary>
		/// Equals uses the approximate == here, so bounds that differ only by a tiny amount count
		/// as equal. Unity's Equals compares centre and extents exactly with Vector3.Equals. Two
		/// bounds that are equal here may still get different hash codes.
		/// </summary>
		public bool Equals(Bounds o) { return this == o; }
		public override bool Equals(object o) { return o is Bounds && this == (Bounds)o; }
		public override int GetHashCode() { return m_Center.GetHashCode() ^ (m_Extents.GetHashCode() << 2); }
		public override string ToString() { return "Center: " + m_Center + ", Extents: " + m_Extents; }
	}
}
