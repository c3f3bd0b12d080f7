// Stand-in for the engine's legacy Animation component: named clips played forward or backward over time.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour
	{
		[SerializeField] AnimationClip m_Clip;
		[SerializeField] List<AnimationClip> m_Clips = new List<AnimationClip>();
		[SerializeField] bool m_PlayAutomatically = true;
		readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();

		public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; } }

		public void AddClip(AnimationClip clip, string newName)
		{
			var c = clip;
			if (clip.name != newName) { c = EngineHost.CreateClip(newName, clip.length, clip.isLooping); c.events = clip.events; c.m_Curves.AddRange(clip.m_Curves); }
			m_Clips.RemoveAll(x => x != null && x.name == newName);
			m_Clips.Add(c);
			m_States.Remove(newName);
			if (m_Clip == null) m_Clip = c;
		}

		public AnimationState this[string name] { get { return State(name); } }

		AnimationState State(string name)
		{
			if (name == null) return null;
			if (m_States.TryGetValue(name, out var st)) return st;
			AnimationClip c = m_Clip != null && m_Clip.name == name ? m_Clip : m_Clips.Find(x => x != null && x.name == name);
			if (c == null) return null;
			return m_States[name] = new AnimationState(c, name);
		}

		public bool Play() { return m_Clip != null && Play(m_Clip.name); }
		public bool Play(string animation)
		{
			AnimationState st = State(animation);
			if (st == null || !isActiveAndEnabled) return false;
			foreach (var o in m_States.Values) if (o != st) o.m_Playing = false;
			st.m_Playing = true;
			return true;
		}
		public bool isPlaying { get { foreach (var s in m_States.Values) if (s.m_Playing) return true; return false; } }
		public bool IsPlaying(string name) { return m_States.TryGetValue(name, out var s) && s.m_Playing; }
		public void Stop() { foreach (var s in m_States.Values) { s.m_Playing = false; s.time = 0f; } }

		internal override void Internal_OnEnable() { if (m_PlayAutomatically) Play(); }
		internal override void Internal_OnDisable() { Stop(); }

		internal override void Internal_FrameUpdate()
		{
			foreach (var s in m_States.Values)
			{
				if (!s.m_Playing) continue;
				s.time += Time.deltaTime * s.speed;
				if (s.clip.isLooping) { if (s.length > 0f) s.time = ((s.time % s.length) + s.length) % s.length; }
				Sample(s.clip, Mathf.Clamp(s.time, 0f, s.length));
				if (!s.clip.isLooping && (s.time >= s.length && s.speed > 0f || s.time <= 0f && s.speed < 0f)) { s.m_Playing = false; s.time = 0f; }
			}
		}

		// Writes the clip's curves at time t into the animated fields (a bool field is true where the curve is not 0).
		void Sample(AnimationClip clip, float t)
		{
			foreach (var (path, type, property, curve) in clip.m_Curves)
			{
				Transform target = string.IsNullOrEmpty(path) ? transform : transform.Find(path);
				Component c = target != null ? target.GetComponent(type) : null;
				if (c == null) continue;
				float v = curve.Evaluate(t);
				for (System.Type ty = c.GetType(); ty != null; ty = ty.BaseType)
				{
					// Only an instance field named exactly as the curve's property is set, on the
					// component or one of its base classes. Unity's legacy clips also drive dotted
					// paths such as m_LocalPosition.x; here these find no field and change
					// nothing.
					var f = ty.GetField(property, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
					if (f == null) continue;
					if (f.FieldType == typeof(bool)) f.SetValue(c, v != 0f);
					else if (f.FieldType == typeof(int)) f.SetValue(c, Mathf.RoundToInt(v));
					else f.SetValue(c, v);
					break;
				}
			}
		}
	}

	public class AnimationState
	{
		internal bool m_Playing;
		internal AnimationState(AnimationClip c, string n) { clip = c; name = n; }
		public AnimationClip clip { get; }
		public string name { get; }
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public float length { get { return clip.length; } }
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
		public bool enabled { get { return m_Playing; } set { m_Playing = value; } }
	}
}
