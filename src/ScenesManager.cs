using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

public class ScenesManager : MonoSingleton<ScenesManager>
{
	[SerializeField]
	[Tooltip("Global scenes to load.")]
	List<string> m_GlobalSceneNames = new List<string>();

	[Tooltip("Level Design scenes to load.")]
	[SerializeField]
	List<string> m_LocalSceneNames = new List<string>();

	[SerializeField]
	[Tooltip("Art scenes to load.")]
	List<string> m_ArtSceneNames = new List<string>();

	string m_MyScenePath = string.Empty;

	public List<Scene> ArtSceneList
	{
		get
		{
			return GetSceneListFromScenePath(m_ArtSceneNames, m_MyScenePath);
		}
	}

	public List<Scene> DesignSceneList
	{
		get
		{
			List<Scene> ret = GetSceneListFromScenePath(m_LocalSceneNames, m_MyScenePath);
			// The manager's own scene counts as a design scene, so its sections are included too.
			ret.Add(gameObject.scene);
			return ret;
		}
	}

	private bool m_CanGoBackToMainMenu;

	private IEnumerable<GameObject> m_InactivatedRootObjects;

	void SetRootObjectsActive(bool areActive)
	{
		if(!areActive)
        {
            // The query is lazy and evaluated on every use; reactivation reruns it, which finds
            // the objects because they are still root objects in this scene.
            m_InactivatedRootObjects = FindObjectsOfType<GameObject>().Where(arg => arg != gameObject && arg.scene == gameObject.scene && arg.transform.parent == null);
        }
		foreach (var rootObject in m_InactivatedRootObjects)
		{
			rootObject.SetActive(areActive);
		}
	}

	protected override void Awake()
	{
		base.Awake();
		
        m_CanGoBackToMainMenu = false;
		// Root objects stay hidden until the loading finishes and StartGameLogic turns them back
		// on.
		SetRootObjectsActive(false);

		ComputeMyScenePath();
		LoadAllScenes();
	}

	protected virtual void Start()
	{
		StartCoroutine(StartGameLogic());
	}

    void Update()
    {
		//Since the only way to go back to the menu is after the level started
		//We don't care of the update, we can simply listen to an event
		if(Input.GetButtonUp("Cancel") && m_CanGoBackToMainMenu)
		{
			MonoSingleton<TimelineManager>.Instance.GoToMainMenu();
		}
    }

	void LevelStartedCallback(string eventId)
	{
		m_CanGoBackToMainMenu = true;
	}

	protected void ComputeMyScenePath()
	{
		// The level design scene name is considered to be the folder one level up the current scene. The art scene must be in a "Art" folder in this folder
		// Drop the absolute part of the path
		int firstSlashAfterProject = gameObject.scene.path.IndexOf('/') + 1;
		// This is a length, not an index. Example: "Assets/L1/Main.unity" gives start 7 and length
		// 3, which yields "L1/".
		int relativePathLength = gameObject.scene.path.LastIndexOf('/') - firstSlashAfterProject + 1;

        // relative path to the local scene
        m_MyScenePath = gameObject.scene.path.Substring(firstSlashAfterProject, relativePathLength);
	}

	protected void LoadAllScenes()
	{
		foreach (string sceneName in m_GlobalSceneNames)
		{
			LoadingScreen.LoadScene(sceneName, LoadSceneMode.Additive);
		}

		bool needArt = true;		//This is a false to comment it easilly
		LoadScenesWithPath(m_LocalSceneNames, m_MyScenePath);
		if(needArt)
			LoadScenesWithPath(m_ArtSceneNames, m_MyScenePath);
	}

	protected void LoadScenesWithPath(List<string> sceneNameList, string relativePath)
	{
		foreach (string sceneName in sceneNameList)
		{
			string fullSceneName = relativePath + sceneName;
			string fullScenePath = "Assets/" + fullSceneName + ".unity";

			// Scenes that are already loaded, and this scene itself, are skipped to avoid a double
			// additive load.
			if (SceneManager.GetSceneByPath(fullScenePath).isLoaded)
				continue;
			if (fullScenePath == gameObject.scene.path)
				continue;

			LoadingScreen.LoadScene(fullSceneName, LoadSceneMode.Additive);
		}
	}

	protected List<Scene> GetSceneListFromScenePath(List<string> sceneNameList, string relativePath)
	{
		List<Scene> sceneList = new List<Scene>();
		foreach (string sceneName in sceneNameList)
		{
			string fullSceneName = relativePath + sceneName;
			string fullScenePath = "Assets/" + fullSceneName + ".unity";

			// Scenes that are not loaded come back invalid and are still added; callers check
			// isLoaded.
			Scene sceneToAdd = SceneManager.GetSceneByPath(fullScenePath);
			sceneList.Add(sceneToAdd);
		}

		return sceneList;
	}

	protected System.Collections.IEnumerator StartGameLogic()
	{
		//if not ready yet wait
		while (!LoadingScreen.Instance.IsTotalLoadingComplete)
			yield return null;

		// Singletons that survive scene loads are reset before the level starts, and
		// LevelController is reset before StartLevel.
		MonoSingleton<InputManager>.Instance.Reinit();
		Singleton<EventManager>.Instance.Reinit();
		MonoSingleton<LevelController>.Instance.Reinit();
		MonoSingleton<SoundManager>.Instance.Reinit();
		Singleton<LaserManager>.Instance.Reinit();
		NavigationCube.Reinit();

		Singleton<EventManager>.Instance.StartListening(MonoSingleton<GlobalParameters>.Instance.LevelStartedEvent, LevelStartedCallback);

        SetRootObjectsActive(true);

		MonoSingleton<LevelController>.Instance.StartLevel();
		MonoSingleton<HUD>.Instance.ResetUICamera();
	}

}
