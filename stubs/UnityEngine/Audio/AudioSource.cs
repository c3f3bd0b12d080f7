// Stand-in for the engine's AudioSource and AudioClip: records and prints what would play; nothing is heard.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		[SerializeField] float m_Length;
		public float length { get { return m_Length; } }
	}

	public class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		[SerializeField] Audio.AudioMixerGroup m_Output;
		[SerializeField] float m_Volume = 1f;
		[SerializeField] float m_Pitch = 1f;
		[SerializeField] bool m_Loop;
		[SerializeField] bool m_PlayOnAwake = true;
		bool m_Playing;
		float m_Time;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public Audio.AudioMixerGroup outputAudioMixerGroup { get { return m_Output; } set { m_Output = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public float time { get { return m_Time; } set { m_Time = value; } }
		public bool isPlaying { get { return m_Playing; } }

		public void Play()
		{
			if (!isActiveAndEnabled) return;
			m_Playing = m_Clip != null;
			m_Time = 0f;
			if (m_Playing) EngineHost.Print(string.Format(System.Globalization.CultureInfo.InvariantCulture, "audio: {0} plays {1} at pitch {2:0.###}", name, m_Clip.name, m_Pitch));
		}
		public void Stop() { m_Playing = false; m_Time = 0f; }

		internal override void Internal_OnEnable() { if (m_PlayOnAwake) Play(); }
		internal override void Internal_OnDisable() { m_Playing = false; }
		internal override void Internal_FrameUpdate()
		{
			if (!m_Playing) return;
			// Time advances by the pitch's magnitude, so a negative pitch still runs the clip
			// forward here, whereas Unity plays it backwards.
			m_Time += Time.deltaTime * Mathf.Abs(m_Pitch);
			if (m_Time >= m_Clip.length) { if (m_Loop && m_Clip.length > 0f) m_Time %= m_Clip.length; else Stop(); }
		}
	}
}
