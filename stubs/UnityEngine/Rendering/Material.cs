// Stand-in for the engine's Material and Shader: named properties (colours, floats, textures) and keywords, recorded.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		public static Shader Find(string name)
		{
			// Any name yields a shader, made on first request and cached after, where Unity gives
			// null for a name it cannot find.
			if (!s_Shaders.TryGetValue(name, out var s)) s_Shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object
	{
		[SerializeField] Shader m_Shader;
		readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		readonly HashSet<string> m_Keywords = new HashSet<string>();

		public Material(Shader shader) { m_Shader = shader; }
		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			name = source.name;
			m_Colors = new Dictionary<string, Color>(source.m_Colors);
			m_Floats = new Dictionary<string, float>(source.m_Floats);
			m_Textures = new Dictionary<string, Texture>(source.m_Textures);
			m_Keywords = new HashSet<string>(source.m_Keywords);
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public void SetColor(string name, Color value) { m_Colors[name] = value; }
		public Color GetColor(string name) { return m_Colors.TryGetValue(name, out var c) ? c : Color.white; }
		public void SetFloat(string name, float value) { m_Floats[name] = value; }
		public float GetFloat(string name) { return m_Floats.TryGetValue(name, out var f) ? f : 0f; }
		public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
		/// <summary>
		/// True only for names set on this material; Unity asks the shader instead.
		/// </summary>
		public bool HasProperty(string name) { return m_Colors.ContainsKey(name) || m_Floats.ContainsKey(name) || m_Textures.ContainsKey(name); }
		public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
	}
}
