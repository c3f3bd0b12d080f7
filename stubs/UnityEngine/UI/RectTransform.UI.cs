// Stand-in for the engine's RectTransform layout members: anchors, pivot, size and the local rect, kept consistent with localPosition.
namespace UnityEngine
{
	public partial class RectTransform
	{
		[SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		[SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		[SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);
		[SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMin { get { return m_AnchorMin; } set { Vector2 p = anchoredPosition; m_AnchorMin = value; anchoredPosition = p; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { Vector2 p = anchoredPosition; m_AnchorMax = value; anchoredPosition = p; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

		// The parent's rect; a root (a screen-space canvas) lies on the screen.
		Rect ParentRect()
		{
			RectTransform p = parent as RectTransform;
			return p != null ? p.rect : new Rect(0f, 0f, Screen.width, Screen.height);
		}

		// The point in the parent's space that anchoredPosition is measured from.
		Vector2 AnchorReference()
		{
			Rect p = ParentRect();
			return new Vector2(p.xMin + p.width * Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
				p.yMin + p.height * Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
		}

		public Vector2 anchoredPosition
		{
			get { Vector3 l = localPosition; Vector2 r = AnchorReference(); return new Vector2(l.x - r.x, l.y - r.y); }
			set { Vector3 l = localPosition; Vector2 r = AnchorReference(); localPosition = new Vector3(r.x + value.x, r.y + value.y, l.z); }
		}

		// Size from the anchors' span of the parent plus sizeDelta; the rect is in local space, around the pivot.
		public Rect rect
		{
			get
			{
				Rect p = ParentRect();
				float w = m_SizeDelta.x + p.width * (m_AnchorMax.x - m_AnchorMin.x);
				float h = m_SizeDelta.y + p.height * (m_AnchorMax.y - m_AnchorMin.y);
				return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
			}
		}

		// Lower-left corner relative to the lower-left anchor.
		public Vector2 offsetMin
		{
			get { Vector2 a = anchoredPosition; return new Vector2(a.x - m_SizeDelta.x * m_Pivot.x, a.y - m_SizeDelta.y * m_Pivot.y); }
			set
			{
				Vector2 o = offsetMin, a = anchoredPosition;
				float dx = value.x - o.x, dy = value.y - o.y;
				m_SizeDelta = new Vector2(m_SizeDelta.x - dx, m_SizeDelta.y - dy);
				anchoredPosition = new Vector2(a.x + dx * (1f - m_Pivot.x), a.y + dy * (1f - m_Pivot.y));
			}
		}

		// Upper-right corner relative to the upper-right anchor.
		public Vector2 offsetMax
		{
			get { Vector2 a = anchoredPosition; return new Vector2(a.x + m_SizeDelta.x * (1f - m_Pivot.x), a.y + m_SizeDelta.y * (1f - m_Pivot.y)); }
			set
			{
				Vector2 o = offsetMax, a = anchoredPosition;
				float dx = value.x - o.x, dy = value.y - o.y;
				m_SizeDelta = new Vector2(m_SizeDelta.x + dx, m_SizeDelta.y + dy);
				anchoredPosition = new Vector2(a.x + dx * m_Pivot.x, a.y + dy * m_Pivot.y);
			}
		}
	}
}
