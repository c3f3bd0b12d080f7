// Stand-in for the engine's TextGenerator: splits text into lines by word wrap, each character taken as half the font size wide.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct UILineInfo
	{
		public int startCharIdx;
		public int height;
	}

	public struct TextGenerationSettings
	{
		public Font font;
		public int fontSize;
		public Vector2 generationExtents;
	}

	public sealed class TextGenerator
	{
		readonly List<UILineInfo> m_Lines = new List<UILineInfo>();

		public IList<UILineInfo> lines { get { return m_Lines; } }

		public bool Populate(string str, TextGenerationSettings settings)
		{
			m_Lines.Clear();
			str = str ?? "";
			float charWidth = Mathf.Max(1, settings.fontSize) * 0.5f;
			int maxChars = settings.generationExtents.x > 0f ? Mathf.Max(1, (int)(settings.generationExtents.x / charWidth)) : int.MaxValue;
			int start = 0, lastSpace = -1;
			AddLine(0, settings.fontSize);
			for (int i = 0; i < str.Length; i++)
			{
				char c = str[i];
				if (c == '\n') { start = i + 1; lastSpace = -1; AddLine(start, settings.fontSize); continue; }
				if (c == ' ') { lastSpace = i; continue; }
				if (i - start >= maxChars)
				{
					start = lastSpace >= start ? lastSpace + 1 : i;
					lastSpace = -1;
					AddLine(start, settings.fontSize);
				}
			}
			// This stub always returns true, whatever the font, while Unity's Populate reports
			// whether generation succeeded.
			return true;
		}

		void AddLine(int start, int height) { m_Lines.Add(new UILineInfo { startCharIdx = start, height = height }); }
	}
}
