// Stand-in for the engine's AudioMixer and AudioMixerGroup: exposed parameters kept in a dictionary, groups found by path.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }

	public class AudioMixer : Object
	{
		[SerializeField] List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

		public bool SetFloat(string name, float value) { m_Floats[name] = value; return true; }
		public bool GetFloat(string name, out float value) { return m_Floats.TryGetValue(name, out value); }

		// The groups that the host gives the mixer, named by their path ("Master/SFX"), addressed by name or path.
		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			return m_Groups.FindAll(g => g.name == subPath || g.name.EndsWith("/" + subPath) || g.name.StartsWith(subPath + "/")).ToArray();
		}
	}
}
