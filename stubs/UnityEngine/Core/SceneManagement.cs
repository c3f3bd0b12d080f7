// Stand-in for the engine's SceneManager, Scene and LoadSceneMode: scenes built by the host's registered builders.
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	internal sealed class SceneData
	{
		public string key, name, path;
		public bool isLoaded;
		public int buildIndex;
	}

	public struct Scene
	{
		internal readonly SceneData m_Data;
		internal Scene(SceneData data) { m_Data = data; }
		public string name => m_Data?.name;
		public string path => m_Data?.path;
		public bool isLoaded => m_Data != null && m_Data.isLoaded;
		public int buildIndex => m_Data?.buildIndex ?? -1;
		public bool IsValid() => m_Data != null;
		public GameObject[] GetRootGameObjects() => EngineHost.RootsOf(m_Data);
		public static bool operator ==(Scene a, Scene b) => a.m_Data == b.m_Data;
		public static bool operator !=(Scene a, Scene b) => a.m_Data != b.m_Data;
		public override bool Equals(object o) => o is Scene s && s.m_Data == m_Data;
		public override int GetHashCode() => m_Data?.GetHashCode() ?? 0;
	}

	/// <summary>
	/// Unity's SceneManager also has UnloadSceneAsync and the sceneLoaded, sceneUnloaded and
	/// activeSceneChanged events; none are defined here.
	/// </summary>
	public static class SceneManager
	{
		public static int sceneCount => EngineHost.s_Scenes.Count;
		public static Scene GetSceneAt(int index) => new Scene(EngineHost.s_Scenes[index]);
		public static Scene GetActiveScene() => new Scene(EngineHost.s_ActiveScene);
		public static bool SetActiveScene(Scene scene)
		{
			if (scene.m_Data == null || !scene.m_Data.isLoaded || !EngineHost.s_Scenes.Contains(scene.m_Data)) return false;
			EngineHost.s_ActiveScene = scene.m_Data;
			return true;
		}
		public static Scene GetSceneByName(string name) => new Scene(EngineHost.s_Scenes.FirstOrDefault(s => EngineHost.SceneMatches(s, name)));
		public static Scene GetSceneByPath(string scenePath) => new Scene(EngineHost.s_Scenes.FirstOrDefault(s => s.path == scenePath));
		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => EngineHost.QueueSceneLoad(sceneName, mode);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadScene(EngineHost.SceneKeyAt(sceneBuildIndex) ?? "#" + sceneBuildIndex, mode);
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => EngineHost.QueueSceneLoad(sceneName, mode);
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(EngineHost.SceneKeyAt(sceneBuildIndex) ?? "#" + sceneBuildIndex, mode);
	}
}
