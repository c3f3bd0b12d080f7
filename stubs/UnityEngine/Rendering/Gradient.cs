// Stand-in for the engine's Gradient: colour and alpha keys blended linearly.
namespace UnityEngine
{
	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	public struct GradientAlphaKey
	{
		public float alpha, time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[System.Serializable]
	public class Gradient
	{
		[SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		[SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		/// <summary>
		/// The arrays are kept as passed, not copied, so later edits to them change this gradient;
		/// Unity copies the keys when they are set.
		/// </summary>
		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { m_ColorKeys = colorKeys; m_AlphaKeys = alphaKeys; }

		public Color Evaluate(float time)
		{
			Color c = Color.white;
			int n = m_ColorKeys.Length;
			if (n > 0)
			{
				c = m_ColorKeys[n - 1].color;
				if (time <= m_ColorKeys[0].time) c = m_ColorKeys[0].color;
				else for (int i = 1; i < n; i++)
					if (time <= m_ColorKeys[i].time)
					{
						var a = m_ColorKeys[i - 1]; var b = m_ColorKeys[i];
						c = Color.Lerp(a.color, b.color, b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f);
						break;
					}
			}
			float alpha = 1f;
			n = m_AlphaKeys.Length;
			if (n > 0)
			{
				alpha = m_AlphaKeys[n - 1].alpha;
				if (time <= m_AlphaKeys[0].time) alpha = m_AlphaKeys[0].alpha;
				else for (int i = 1; i < n; i++)
					if (time <= m_AlphaKeys[i].time)
					{
						var a = m_AlphaKeys[i - 1]; var b = m_AlphaKeys[i];
						alpha = Mathf.Lerp(a.alpha, b.alpha, b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f);
						break;
					}
			}
			c.a = alpha;
			return c;
		}
	}
}
