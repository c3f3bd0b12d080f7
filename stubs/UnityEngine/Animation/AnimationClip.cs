// Stand-in for the engine's AnimationClip and AnimationEvent: a named clip with a length, its events and the curves
// that animate its objects' serialized fields (legacy clips: the Animation component samples them).
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		[SerializeField] internal float m_Length;
		[SerializeField] internal bool m_Loop;
		[SerializeField] internal AnimationEvent[] m_Events = new AnimationEvent[0];
		public float length { get { return m_Length; } }
		public bool isLooping { get { return m_Loop; } }
		public AnimationEvent[] events { get { return (AnimationEvent[])m_Events.Clone(); } set { m_Events = value ?? new AnimationEvent[0]; } }
		internal readonly List<(string path, System.Type type, string property, AnimationCurve curve)> m_Curves = new List<(string, System.Type, string, AnimationCurve)>();

		// relativePath: the animated object under the Animation's one ("" for itself); property: a serialized field of the component.
		public void SetCurve(string relativePath, System.Type type, string propertyName, AnimationCurve curve)
		{
			m_Curves.RemoveAll(c => c.path == relativePath && c.type == type && c.property == propertyName);
			if (curve != null) m_Curves.Add((relativePath, type, propertyName, curve));
		}
	}

	public class AnimationEvent
	{
		public string functionName;
		public float time;
		public int intParameter;
		public float floatParameter;
		public string stringParameter = "";
		public Object objectReferenceParameter;
	}
}
