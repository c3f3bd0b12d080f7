// Stand-in for the engine's LayoutGroup and GridLayoutGroup: each frame places the active children in cells, rows from the top-left, along x first.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
		protected RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

		[SerializeField] Vector2 m_CellSize = new Vector2(100f, 100f);
		[SerializeField] Vector2 m_Spacing = Vector2.zero;
		[SerializeField] Constraint m_Constraint = Constraint.Flexible;
		[SerializeField] int m_ConstraintCount = 2;

		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
		public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
		public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); } }

		/// <summary>
		/// Lays out every frame; Unity lays out only on a layout rebuild.
		/// </summary>
		internal override void Internal_FrameUpdate()
		{
			RectTransform self = rectTransform;
			if (self == null) return;
			var children = new System.Collections.Generic.List<RectTransform>();
			for (int i = 0; i < self.childCount; i++)
			{
				RectTransform c = self.GetChild(i) as RectTransform;
				if (c != null && c.gameObject.activeSelf) children.Add(c);
			}
			if (children.Count == 0) return;
			Rect r = self.rect;
			int cols;
			if (m_Constraint == Constraint.FixedColumnCount) cols = m_ConstraintCount;
			else if (m_Constraint == Constraint.FixedRowCount) cols = (children.Count + m_ConstraintCount - 1) / m_ConstraintCount;
			else cols = Mathf.Max(1, Mathf.FloorToInt((r.width + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
			// Always starts at the top-left corner and runs along x first, with no padding; Unity
			// also honours padding, startCorner, startAxis and childAlignment.
			for (int i = 0; i < children.Count; i++)
			{
				RectTransform c = children[i];
				int col = i % cols, row = i / cols;
				c.anchorMin = c.anchorMax = new Vector2(0f, 1f);
				c.sizeDelta = m_CellSize;
				float x = r.xMin + col * (m_CellSize.x + m_Spacing.x) + m_CellSize.x * c.pivot.x;
				float y = r.yMax - row * (m_CellSize.y + m_Spacing.y) - m_CellSize.y * (1f - c.pivot.y);
				c.localPosition = new Vector3(x, y, c.localPosition.z);
			}
		}
	}
}
