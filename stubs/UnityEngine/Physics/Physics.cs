// Stand-in for the engine's Physics queries (rays and spheres against enabled colliders' world bounds),
// trigger enter/exit between overlapping colliders, LayerMask and QueryTriggerInteraction.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

	[Serializable]
	public struct LayerMask
	{
		[SerializeField] int m_Mask;

		// The project's layers: the engine's built-in ones, then the game's own names from 8.
		static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
			{ "Tile", 8 }, { "Actor", 9 }, { "Usable", 10 }, { "UI_3D", 11 }, { "MenuPagesTransitions", 12 },
		};

		public int value { get { return m_Mask; } set { m_Mask = value; } }
		public static implicit operator int(LayerMask m) { return m.m_Mask; }
		public static implicit operator LayerMask(int v) { return new LayerMask { m_Mask = v }; }

		/// <summary>
		/// Only the names in the fixed table above resolve here, while Unity reads the project's
		/// own layer settings. A null or unknown name gives -1.
		/// </summary>
		public static int NameToLayer(string name) { int l; return name != null && s_Layers.TryGetValue(name, out l) ? l : -1; }
		public static int GetMask(params string[] names)
		{
			int m = 0;
			foreach (var n in names) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
			return m;
		}
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;
		public static bool queriesHitTriggers = true;

		static List<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
		{
			bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
			var list = Collider.Live();
			list.RemoveAll(c => (layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !triggers));
			return list;
		}

		// Hits in collider creation order (unsorted, as the engine's RaycastAll); a ray that starts inside
		// a collider does not hit it.
		static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q)
		{
			var hits = new List<RaycastHit>();
			if (ray.direction == Vector3.zero) return hits;
			foreach (var c in Candidates(layerMask, q))
			{
				float enter, exit; Vector3 n;
				// This tests the enclosing world box, so a rotated BoxCollider is also hit in the
				// empty corners of that box, where Unity tests the box itself and misses. The
				// normal comes from the world box's faces, not from the box's own faces.
				if (!c.bounds.Slab(ray, out enter, out exit, out n) || enter < 0f || enter > maxDistance) continue;
				hits.Add(new RaycastHit { m_Collider = c, point = ray.GetPoint(enter), normal = n, distance = enter });
			}
			return hits;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = default(RaycastHit);
			bool found = false;
			foreach (var h in Cast(ray, maxDistance, layerMask, queryTriggerInteraction))
				if (!found || h.distance < hitInfo.distance) { hitInfo = h; found = true; }
			return found;
		}

		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Cast(ray, maxDistance, layerMask, queryTriggerInteraction).Count > 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Cast(ray, maxDistance, layerMask, queryTriggerInteraction).ToArray();
		}

		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			var hits = Cast(ray, maxDistance, layerMask, queryTriggerInteraction);
			int n = Math.Min(hits.Count, results.Length);
			for (int i = 0; i < n; i++) results[i] = hits[i];
			return n;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			var list = Candidates(layerMask, queryTriggerInteraction);
			// The same enclosing world box stands in for the shape here. A sphere near a corner of
			// a rotated box can therefore find it where Unity's test against the box itself would
			// not.
			list.RemoveAll(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude > radius * radius);
			return list.ToArray();
		}

		// Trigger pairs touching after the last step, with each collider's generation at the time.
		static readonly Dictionary<(Collider, Collider), (int, int)> s_Pairs = new Dictionary<(Collider, Collider), (int, int)>();

		internal static void Internal_ResetTriggers() { s_Pairs.Clear(); }

		// Sends OnTriggerEnter/OnTriggerExit(Collider other) to both objects (and to a parent Rigidbody's
		// object) when colliders start/stop overlapping and at least one is a trigger. Like the engine,
		// a collider that is disabled, deactivated or destroyed leaves its pairs without OnTriggerExit,
		// and enters again once it is back. No Rigidbody is required: src does not rely on that rule.
		internal static void Internal_Step()
		{
			var live = Collider.Live();
			var bounds = new Bounds[live.Count];
			for (int i = 0; i < live.Count; i++) bounds[i] = live[i].bounds;
			var now = new Dictionary<(Collider, Collider), (int, int)>();
			for (int i = 0; i < live.Count; i++)
			{
				if (!live[i].isTrigger) continue;
				for (int j = 0; j < live.Count; j++)
				{
					if (j == i || (j < i && live[j].isTrigger) || !bounds[i].Overlaps(bounds[j], 1e-4f)) continue;
					Collider a = live[Math.Min(i, j)], b = live[Math.Max(i, j)];
					now[(a, b)] = (a.m_Generation, b.m_Generation);
				}
			}

			var liveSet = new HashSet<Collider>(live);
			var exits = new List<(Collider, Collider)>();
			foreach (var kv in s_Pairs)
			{
				(Collider a, Collider b) = kv.Key;
				bool stillThere = liveSet.Contains(a) && liveSet.Contains(b) && kv.Value == (a.m_Generation, b.m_Generation);
				if (stillThere && !now.ContainsKey(kv.Key)) exits.Add(kv.Key);
			}
			var enters = new List<(Collider, Collider)>();
			foreach (var kv in now)
			{
				(int, int) old;
				if (!s_Pairs.TryGetValue(kv.Key, out old) || old != kv.Value) enters.Add(kv.Key);
			}
			s_Pairs.Clear();
			foreach (var kv in now) s_Pairs[kv.Key] = kv.Value;

			foreach (var p in exits) Send("OnTriggerExit", p.Item1, p.Item2);
			foreach (var p in enters) Send("OnTriggerEnter", p.Item1, p.Item2);
		}

		static void Send(string message, Collider a, Collider b)
		{
			SendTo(message, a, b);
			SendTo(message, b, a);
		}

		static void SendTo(string message, Collider self, Collider other)
		{
			if (self == null || other == null) return;
			GameObject go = self.gameObject;
			go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
			Rigidbody rb = self.attachedRigidbody;
			if (rb != null && rb.gameObject != go) rb.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
		}
	}
}
