// Stand-in for the engine's Renderer family: an enabled flag and materials (reading .material makes this renderer's own copy).
namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material[] m_Materials = new Material[0];
		bool m_Instanced;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
		}

		public Material material
		{
			get
			{
				if (m_Materials.Length == 0) m_Materials = new[] { new Material(Shader.Find("Standard")) };
				if (!m_Instanced) Instance();
				return m_Materials[0];
			}
			set { sharedMaterial = value; m_Instanced = true; }
		}

		void Instance()
		{
			m_Instanced = true;
			for (int i = 0; i < m_Materials.Length; i++)
				if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		[SerializeField] Transform[] m_Bones = new Transform[0];
		[SerializeField] Transform m_RootBone;
		public Transform[] bones { get { return (Transform[])m_Bones.Clone(); } set { m_Bones = value ?? new Transform[0]; } }
		public Transform rootBone { get { return m_RootBone; } set { m_RootBone = value; } }
	}

	public class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite m_Sprite;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
	}
}
