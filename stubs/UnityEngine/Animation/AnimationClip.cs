// Stand-in for the engine's AnimationClip and AnimationEvent: a named clip with a length and its events.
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
