// Stand-in for the engine's ScrollRect: content and viewport references, and a velocity that moves the content and decays each frame (inertia).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] bool m_Inertia = true;
		[SerializeField] float m_DecelerationRate = 0.135f;
		Vector2 m_Velocity;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		// Content units per second; the host may set it to stand for a flick.
		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

		public void StopMovement() { m_Velocity = Vector2.zero; }

		internal override void Internal_FrameUpdate()
		{
			if (m_Content == null || (m_Velocity.x == 0f && m_Velocity.y == 0f)) return;
			if (!m_Inertia) { m_Velocity = Vector2.zero; return; }
			float dt = Time.unscaledDeltaTime;
			Vector3 p = m_Content.localPosition;
			m_Content.localPosition = new Vector3(p.x + m_Velocity.x * dt, p.y + m_Velocity.y * dt, p.z);
			float k = Mathf.Pow(m_DecelerationRate, dt);
			m_Velocity = new Vector2(m_Velocity.x * k, m_Velocity.y * k);
			if (Mathf.Abs(m_Velocity.x) < 1f && Mathf.Abs(m_Velocity.y) < 1f) m_Velocity = Vector2.zero;
		}
	}
}
