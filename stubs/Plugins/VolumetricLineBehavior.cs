// Stand-in for the VolumetricLines asset's line component: holds the line's colour, width and end points (nothing is drawn).
using UnityEngine;

namespace VolumetricLines
{
	public class VolumetricLineBehavior : MonoBehaviour
	{
		[SerializeField] Color m_LineColor = Color.white;
		[SerializeField] float m_LineWidth = 1f;
		[SerializeField] Vector3 m_EndPos = new Vector3(0f, 0f, 100f);

		public Color LineColor { get { return m_LineColor; } set { m_LineColor = value; } }
		public float LineWidth { get { return m_LineWidth; } set { m_LineWidth = value; } }
		public Vector3 EndPos { get { return m_EndPos; } set { m_EndPos = value; } }
	}
}
