// Stand-in for the engine's Graphic, MaskableGraphic, Image and Text: they hold what would be drawn (colour, sprite, text, font).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public enum Type { Simple }

		[SerializeField] Sprite m_Sprite;
		[SerializeField] Type m_Type = Type.Simple;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Type type { get { return m_Type; } set { m_Type = value; } }
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		[SerializeField] Font m_Font;
		[SerializeField] int m_FontSize = 14;
		TextGenerator m_Generator;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public Font font { get { return m_Font; } set { m_Font = value; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }

		public TextGenerator cachedTextGenerator { get { return m_Generator ?? (m_Generator = new TextGenerator()); } }

		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			// Fills only font, size and extents; Unity also fills colour, alignment, pivot,
			// wrapping and the rest from this Text.
			return new TextGenerationSettings { font = m_Font, fontSize = m_FontSize, generationExtents = extents };
		}
	}
}
