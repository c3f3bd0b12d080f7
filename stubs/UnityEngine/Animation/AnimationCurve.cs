// Stand-in for the engine's AnimationCurve and Keyframe: a Hermite curve through keys with tangents.
namespace UnityEngine
{
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[System.Serializable]
	public class AnimationCurve
	{
		Keyframe[] m_Keys;
		public Keyframe[] keys { get { return m_Keys; } set { m_Keys = value ?? new Keyframe[0]; } }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		public int length { get { return m_Keys.Length; } }

		public float Evaluate(float time)
		{
			if (m_Keys.Length == 0) return 0f;
			if (time <= m_Keys[0].time) return m_Keys[0].value;
			for (int i = 1; i < m_Keys.Length; i++)
			{
				Keyframe a = m_Keys[i - 1], b = m_Keys[i];
				if (time > b.time) continue;
				float dt = b.time - a.time;
				if (dt <= 0f) return b.value;
				float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
				if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
				// Segments are always unweighted Hermite. Unity keys may also carry weighted
				// tangents, which this stub has no fields for.
				return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent
					+ (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
			}
			return m_Keys[m_Keys.Length - 1].value;
		}
	}
}
