// Stand-in for the engine's ParticleSystem: play/stop state over time (emission for its duration, particles for their lifetime); nothing is drawn.
namespace UnityEngine
{
	public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

	public class ParticleSystem : Component
	{
		[SerializeField] bool m_Looping = true;
		[SerializeField] bool m_PlayOnAwake = true;
		[SerializeField] float m_Duration = 5f;
		[SerializeField] float m_StartLifetime = 5f;
		[SerializeField] float m_SimulationSpeed = 1f;
		bool m_Playing, m_Emitting, m_Alive;
		float m_Time, m_LastEmit;

		public struct MainModule
		{
			internal ParticleSystem m_System;
			public float simulationSpeed { get { return m_System.m_SimulationSpeed; } set { m_System.m_SimulationSpeed = value; } }
			public bool loop { get { return m_System.m_Looping; } set { m_System.m_Looping = value; } }
			public float duration { get { return m_System.m_Duration; } }
		}
		public MainModule main { get { return new MainModule { m_System = this }; } }

		public bool isPlaying { get { return m_Playing; } }
		/// <summary>
		/// Reports at most one particle while anything is alive, not the real count as in Unity.
		/// </summary>
		public int particleCount { get { return m_Alive ? 1 : 0; } }
		public bool IsAlive(bool withChildren = true)
		{
			if (m_Playing || m_Alive) return true;
			if (withChildren) foreach (var c in Children()) if (c != this && c.IsAlive(false)) return true;
			return false;
		}

		public void Play(bool withChildren = true)
		{
			foreach (var ps in withChildren ? Children() : new[] { this }) ps.PlayOne();
		}
		public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
		{
			foreach (var ps in withChildren ? Children() : new[] { this }) ps.StopOne(stopBehavior);
		}
		public void Clear(bool withChildren = true)
		{
			foreach (var ps in withChildren ? Children() : new[] { this }) ps.m_Alive = ps.m_Emitting;
		}

		ParticleSystem[] Children() { return GetComponentsInChildren<ParticleSystem>(); }

		void PlayOne()
		{
			if (!gameObject.activeInHierarchy) return;
			if (!m_Playing) m_Time = 0f;
			m_Playing = m_Emitting = m_Alive = true;
		}
		void StopOne(ParticleSystemStopBehavior behavior)
		{
			if (m_Emitting) m_LastEmit = m_Time;
			m_Playing = m_Emitting = false;
			if (behavior == ParticleSystemStopBehavior.StopEmittingAndClear) m_Alive = false;
		}

		// Play on awake: each time the object becomes active; deactivation stops and clears.
		internal override void Internal_OnEnable() { if (m_PlayOnAwake) PlayOne(); }
		internal override void Internal_OnDisable() { StopOne(ParticleSystemStopBehavior.StopEmittingAndClear); }

		internal override void Internal_FrameUpdate()
		{
			if (!m_Alive) return;
			m_Time += Time.deltaTime * m_SimulationSpeed;
			if (m_Emitting && !m_Looping && m_Time >= m_Duration) { m_Emitting = false; m_LastEmit = m_Duration; }
			if (!m_Emitting && m_Time >= m_LastEmit + m_StartLifetime) { m_Alive = false; m_Playing = false; }
		}
	}
}
