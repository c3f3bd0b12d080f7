using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System;
using UnityEngine.SceneManagement;

/// <summary>
/// Singleton that owns the level's sections, snapshots every ILevelEntity when a section starts,
/// and restores them on restart or section change.
/// </summary>
public class LevelController : MonoSingleton<LevelController>
{
	/// <summary>
	/// Implemented by components under a Section; SaveStateData is called once per section change
	/// and LoadStateData on every restart of a visible section.
	/// </summary>
	public interface ILevelEntity
	{
		StateData SaveStateData(bool isFirstSaveSinceSectionChange);
		void LoadStateData(StateData stateData, bool isCurrentSection);
	}

	private bool m_IsRestarting = false;
	private Dictionary<ILevelEntity, StateData> m_StateDataMap = new Dictionary<ILevelEntity, StateData>();
	bool m_WasCompleteCurrentSectionCalled = false;

	private int m_CurrentSectionIndex = 0;

	private List<Section> m_Sections = new List<Section>();
	private List<Section> m_ArtSections = new List<Section>();

	/// <summary>
	/// Per-entity snapshot keyed by string; each entity chooses its own keys and value types and
	/// reads them back with the same casts.
	/// </summary>
	public class StateData : Dictionary<string, System.Object>
	{
		public struct TransformData
		{
			public Vector3 position;
			public Vector3 eulerAngles;
		}

		public void ApplyToNativeTransform(string transformDataKey, Transform nativeTransform)
		{
			// Throws if the key was never recorded, or if it holds something other than
			// TransformData.
			TransformData transformData = (TransformData)this[transformDataKey];

			nativeTransform.position = transformData.position;
			nativeTransform.eulerAngles = transformData.eulerAngles;
		}

		public void RecordTransformData(string dicKey, Transform nativeTransform)
		{
			this[dicKey] = new TransformData { position = nativeTransform.position, eulerAngles = nativeTransform.eulerAngles };
		}

		public void ApplyToCubeReachabilities(string dicKey, NavigationCube cube)
		{
			// A missing key throws; a value of another type gives null here and the loop below
			// then throws.
			Dictionary<NavigationCube.Direction, NavigationCube.ReachabilityType> reachabilities = this[dicKey] as Dictionary<NavigationCube.Direction, NavigationCube.ReachabilityType>;

			foreach (KeyValuePair<NavigationCube.Direction, NavigationCube.ReachabilityType> pair in reachabilities)
			{
				cube.SetReachabilityByFaceID(pair.Key, pair.Value);
			}
		}

		public void RecordNavigationCubeReachabilities(string dicKey, NavigationCube cube)
		{
			Dictionary<NavigationCube.Direction, NavigationCube.ReachabilityType> reachabilities = new Dictionary<NavigationCube.Direction, NavigationCube.ReachabilityType>();

			// Records every Direction value, so a restore sets all faces, not only the ones that
			// changed.
			Array indices = Enum.GetValues(typeof(NavigationCube.Direction));
			foreach (NavigationCube.Direction index in indices)
			{
				reachabilities[index] = cube.GetReachabilityByFaceID(index);
			}

			this[dicKey] = reachabilities;
		}
	}

	public bool IsRestarting
	{
		get { return m_IsRestarting; }
	}

	// This function must be called each time we return to the main menu. This is to use with
	// DontDestroyOnLoad object to reset any state to the instance
	public void Reinit()
	{
		m_WasCompleteCurrentSectionCalled = false;
		m_StateDataMap.Clear();
		m_CurrentSectionIndex = 0;
		m_Sections.Clear();
		m_ArtSections.Clear();
	}

	public void StartLevel()
	{
		TimelineManager.Progression progression = GetComponent<TimelineManager>().CurrentProgression;

		// Resume at the saved section only when the saved progression belongs to this level;
		// otherwise start from section 0.
		m_CurrentSectionIndex = (MonoSingleton<TimelineManager>.Instance.CurrentLevelIndex == progression.LevelIndex) ? progression.SectionIndex : 0;
		InitDesignSectionsList();
		InitArtSectionsList();

		// The snapshot must be taken before the characters are reparented and before the restart,
		// so it holds the section's initial state.
		SaveEntitiesState(true);
		MoveMainCharactersToCurrentSection();

		RestartCurrentSection();
	}

	//This function move the main character (player and companion) to the section they should be in.
	private void MoveMainCharactersToCurrentSection()
	{
		// Reparenting ties the characters to the current section so that they stay active when
		// ToggleSection hides the other sections.
		Transform currentSection = Sections[m_CurrentSectionIndex].transform;

		//Player
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		if (player != null)
		{
			player.transform.parent = currentSection;
		}

		//Companion
		GameObject companion = GameObject.FindGameObjectWithTag("Companion");
		if (companion != null)
		{
			companion.transform.parent = currentSection;
		}
	}


	/// <summary>
	/// Every section is switched on first because GetLevelEntitiesBySection is lazy, and the map is
	/// filled only after that. Each entity gets one key, so an entity found twice makes Add throw.
	/// </summary>
	void SaveEntitiesState(bool isFirstSaveSinceSectionChange)
	{
		// BEGIN Saving
		List<IEnumerable<ILevelEntity>> IDatasExistingInEachSections = new List<IEnumerable<ILevelEntity>>(NumSections);
		for (int section = 0; section < NumSections; section++)
		{
			// Sections stay active after this loop; RestartCurrentSection then hides the ones that
			// are not visible.
			ToggleSection(section, true);
			IDatasExistingInEachSections.Add(GetLevelEntitiesBySection(section));
		}

		m_StateDataMap.Clear();

		for (int section = 0; section < NumSections; section++)
		{
			foreach (ILevelEntity ileveldata in IDatasExistingInEachSections[section])
			{
				StateData stateData = ileveldata.SaveStateData(isFirstSaveSinceSectionChange);
				m_StateDataMap.Add(ileveldata, stateData);
			}
		}
	}

	public void RestartCurrentSectionAfterCurtainFadeIn()
	{
		Singleton<AnalyticsManager>.Instance.LogRestartLevel();
		// The restart waits for the curtain to finish fading in, so the reset happens behind it.
		Singleton<EventManager>.Instance.StartListening(MonoSingleton<GlobalParameters>.Instance.FadingInEndEvent, OnRestartCurrentSection);
		MonoSingleton<HUD>.Instance.ShowCurtain();
	}

	void OnRestartCurrentSection(string eventID)
	{
		MonoSingleton<HUD>.Instance.HideCurtain();
		// Unsubscribing here makes this a one-shot handler, so the next fade does not restart
		// again.
		Singleton<EventManager>.Instance.StopListening(MonoSingleton<GlobalParameters>.Instance.FadingInEndEvent, OnRestartCurrentSection);
		RestartCurrentSection();
	}

	public void RestartGameObject(GameObject entity)
	{
		// Kept inactive while the state loads so its components do not react to half-restored
		// state.
		entity.SetActive(false);
		// Every entity under this object must have been saved by SaveEntitiesState, or the map
		// lookup throws KeyNotFoundException.
		IEnumerable<ILevelEntity> entityDatas = entity.GetComponentsInChildren<Component>(true).Where(arg => arg is ILevelEntity).Cast<ILevelEntity>();
		foreach (ILevelEntity d in entityDatas)
		{
			d.LoadStateData(m_StateDataMap[d], true);
		}

		// Active again before the messages below, which do not reach inactive objects.
		entity.SetActive(true);

		NavigationCubeConnector[] connectors = entity.GetComponentsInChildren<NavigationCubeConnector>(true);
		foreach (var connector in connectors)
		{
			connector.SendMessage("FinalizeCubeFaceConnection", SendMessageOptions.DontRequireReceiver);
		}

		entity.SendMessage("OnLevelEntitiesStateDataLoaded", true, SendMessageOptions.DontRequireReceiver);
	}

	public void RestartCurrentSection()
	{
		// Guards against a second restart until a frame after this one finishes; see
		// SkipOneFrameToFinishRestart.
		if (m_IsRestarting)
			return;
		m_IsRestarting = true;

		MonoSingleton<TurnManager>.Instance.ResetRuntime();
		MonoSingleton<GameCamera>.Instance.ResetRuntime();
		MonoSingleton<WaterEffectManager>.Instance.ResetRuntime();
		UseIconButton.ResetRuntime();

		int numSection = NumSections;
		List<int> currentSectionVisibleSections = Sections[m_CurrentSectionIndex].VisibleSectionList;

		//Toggle sections visibility
		for (int i = 0; i < numSection; i++)
		{
			bool visibility = (i == m_CurrentSectionIndex || currentSectionVisibleSections.Contains(i));
			ToggleSection(i, visibility);
		}

		//-------------------------------------------
		// For the current active sections that will be restarted, send the message OnBeforeLoadLevelEntitiesState on
		// every level entities (there's an interface for that)
		// This will un-highlight the navigation cube and remove laser id.
		//-------------------------------------------
		for (int section = 0; section < numSection; section++)
		{
			// Only the activated section's entity will be initialized from the saved data.
			// Therefore, warn activated section to prepare themselves now.
			if (Sections[section].gameObject.activeSelf)
			{
				SendMessageToActiveAndInactiveEntities(section, "OnBeforeLoadLevelEntitiesState");
			}
		}

		for (int section = 0; section < numSection; section++)
		{
			// Only the activated section's entity will be initialized from the saved data.
			if (Sections[section].gameObject.activeSelf)
			{
				bool isCurrentSection = (section == m_CurrentSectionIndex);
				IEnumerable<ILevelEntity> sectionEntities = GetLevelEntitiesBySection(section);

				//If this entity's state data was saved in the section restarting or in its visible section, then load its initial
				//state of the section restarting.
				foreach (ILevelEntity entity in sectionEntities)
				{
					// Throws if the entity appeared after the last SaveEntitiesState.
					StateData stateData = m_StateDataMap[entity];
					entity.LoadStateData(stateData, isCurrentSection);
				}//End foreach level entities
			}
		}


		////-------------------------------------------
		//// 5 - Finalize cube face connection
		////-------------------------------------------
		NavigationCubeConnector[] connectors = null;
		// The steps must run in order for all active sections: prepare, load state, connect cubes,
		// notify, then send events.
		for (int section = 0; section < numSection; section++)
		{
			// Only the activated section's entity will be initialized from the saved data.
			if (Sections[section].gameObject.activeSelf)
			{
				// Finalize cubes connection
				connectors = Sections[section].GetComponentsInChildren<NavigationCubeConnector>(true);
				foreach (var connector in connectors)
				{
					connector.FinalizeCubeFaceConnection();
				}
			}
		}

		////-------------------------------------------
		//// 6 - Send OnLevelEntitiesStateDataLoaded to all entities in all section
		////-------------------------------------------
		for (int section = 0; section < numSection; section++)
		{
			// Only the activated section's entity will be initialized from the saved data.
			if (Sections[section].gameObject.activeSelf)
			{
				SendMessageToActiveAndInactiveEntities(section, "OnLevelEntitiesStateDataLoaded");
			}
		}

		//-------------------------------------------
		// 7 - Send Add/Remove events that triggers did miss because they were deactivated.
		//-------------------------------------------
		foreach (NavigationCubeConnector connector in Sections.Where(arg => arg.gameObject.activeSelf).SelectMany(arg => arg.GetComponentsInChildren<NavigationCubeConnector>(true)))
		{
			connector.SendAddRemoveEvents();
		}

		MonoSingleton<TurnManager>.Instance.StartFirstTurn();
		MonoSingleton<TurnManager>.Instance.StartInnerTurn();

		// m_IsRestarting is cleared one frame later, so calls made during this frame's updates are
		// ignored.
		StartCoroutine(SkipOneFrameToFinishRestart());
	}

	// For all objects who can be restarted when a level restarts, use this function to send the message
	// to the active section, the inactive section and the global scene.
	void SendMessageToActiveAndInactiveEntities(int sectionIndex, string functionName)
	{
		bool doesEntityInCurrentSection = sectionIndex == m_CurrentSectionIndex;
		object[] arguments = { doesEntityInCurrentSection };

		// Reflection reaches non-public instance methods and passes the boolean on every platform.
		IEnumerable<MonoBehaviour> entities = Sections[sectionIndex].GetComponentsInChildren<MonoBehaviour>(true).Where(arg => arg is ILevelEntity || arg is NavigationCube);
		foreach (MonoBehaviour entity in entities)
		{
			//Send message individually instead of with entity.gameObject.SendMessage(functionName, doesEntityInCurrentSection);
			//because the later way does not pass the boolean argument in iOS.
			Type entityType = entity.GetType();
			MethodInfo method = entityType.GetMethod(functionName, BindingFlags.NonPublic | BindingFlags.Instance);
			if (method != null)
			{
				method.Invoke(entity, arguments);
			}
		}
	}

	/// <summary>
	/// Keeps IsRestarting true for one extra frame after a restart.
	/// </summary>
	System.Collections.IEnumerator SkipOneFrameToFinishRestart()
	{
		yield return null;
		m_IsRestarting = false;
	}

	protected void ToggleSection(int index, bool flag)
	{
		Sections[index].gameObject.SetActive(flag);
		// There may be fewer art sections than design sections; those without one only toggle the
		// design section.
		if (index < ArtSections.Count)
		{
			ArtSections[index].gameObject.SetActive(flag);
		}
	}

	public void CompleteCurrentSection()
	{
		// Blocks repeated completions until the fade callback runs.
		if (m_WasCompleteCurrentSectionCalled)
			return;
		m_WasCompleteCurrentSectionCalled = true;

		Singleton<EventManager>.Instance.StartListening(MonoSingleton<GlobalParameters>.Instance.FadingInEndEvent, OnFadingInEndComplete);
		MonoSingleton<HUD>.Instance.ShowCurtain();
	}

	void OnFadingInEndComplete(string eventid)
	{
		// The curtain stays down after the last section.
		if (!IsLastSection)
		{
			MonoSingleton<HUD>.Instance.HideCurtain();
		}

		Singleton<EventManager>.Instance.StopListening(MonoSingleton<GlobalParameters>.Instance.FadingInEndEvent, OnFadingInEndComplete);

		// Sent to this GameObject's components before the index moves, so they still see the
		// section that was completed.
		SendMessage("OnCompleteCurrentSection");

		Singleton<EventManager>.Instance.SendEvent(MonoSingleton<GlobalParameters>.Instance.SectionCompletedEvent);

		m_WasCompleteCurrentSectionCalled = false;

		if (IsLastSection)
			return;

		++m_CurrentSectionIndex;

		SaveEntitiesState(true);
		MoveMainCharactersToCurrentSection();

		RestartCurrentSection();
	}

	IEnumerable<ILevelEntity> GetLevelEntitiesBySection(int sectionIndex)
	{
		// Checks the index now, before the result is enumerated lazily.
		if (sectionIndex >= NumSections || sectionIndex < 0)
		{
			throw new ArgumentOutOfRangeException("sectionIndex", "Section index is out of range");
		}

		Section section = Sections[sectionIndex];
		return section.GetComponentsInChildren<Component>(true).Where(arg => arg is ILevelEntity).Cast<ILevelEntity>();
	}

	public Section CurrentSection
	{
		get
		{
			return (m_CurrentSectionIndex < m_Sections.Count) ? m_Sections[m_CurrentSectionIndex] : null;
		}
	}

	public Section NextSection
	{
		get
		{
			return (m_CurrentSectionIndex + 1 < m_Sections.Count) ? m_Sections[m_CurrentSectionIndex + 1] : null;
		}
	}

	List<Section> Sections
	{
		get { return m_Sections; }
	}

	List<Section> ArtSections
	{
		get {
			return m_ArtSections;
		}
	}

	void InitSectionsList(List<Section> sectionList, List<Scene> sceneList)
	{
		sectionList.Clear();
		foreach (Scene scene in sceneList)
		{
			if (scene.isLoaded)
			{
				// Get all the root objects in the scene
				GameObject[] rootGameObjects = scene.GetRootGameObjects();

				// Get the root containing the final static scene
				List<Section> sections = rootGameObjects.Select(arg => arg.GetComponent<Section>()).Where(arg => arg != null).ToList();
				sectionList.AddRange(sections);
			}
		}

		// Sort the section
		sectionList.Sort((a, b) => { return a.Index - b.Index; });
	}

	void InitDesignSectionsList()
	{
		InitSectionsList(m_Sections, MonoSingleton<ScenesManager>.Instance.DesignSceneList);
	}

	protected void InitArtSectionsList()
	{
		InitSectionsList(m_ArtSections, MonoSingleton<ScenesManager>.Instance.ArtSceneList);

		if (MonoSingleton<ScenesManager>.Instance.ArtSceneList.Count > 0)
		{
			if (MonoSingleton<ScenesManager>.Instance.ArtSceneList.Last().isLoaded)
			{
				SceneManager.SetActiveScene(MonoSingleton<ScenesManager>.Instance.ArtSceneList.Last());
			}
		}
	}

	/// <summary>
	/// Falls back to scanning only the LevelController's own scene when the list is empty or the
	/// game is not in play mode. Returns 0 when there is no instance.
	/// </summary>
	public static int NumSections
	{
		get
		{
			// Use the right script as texture are not always trigerring the OnAwake function
			int numSections = 0;
			if (MonoSingleton<LevelController>.Instance != null)
			{
				numSections = MonoSingleton<LevelController>.Instance.Sections.Count;

				// In the editor call this static non-runtime function has not been initialized, we need to initialize it
				if (numSections == 0 || !Application.isPlaying)
				{
					List<Section> sectionList = new List<Section>();
					List<Scene> sceneList = new List<Scene>();
					// In MonoSingleton, gameobject == global scene. So use it not to load all the scene from the ScenemManager.
					sceneList.Add(MonoSingleton<LevelController>.Instance.gameObject.scene);
					MonoSingleton<LevelController>.Instance.InitSectionsList(sectionList, sceneList);
					numSections = sectionList.Count;
				}
			}

			return numSections;
		}
	}

	public bool IsLastSection
	{
		// True when there are no sections and the index is -1... but the index is never negative
		// here, so zero sections means this stays false.
		get { return m_CurrentSectionIndex == NumSections - 1; }
	}

	public NavigationCube.Face GetCurrentSectionStartingFace()
	{
		IEnumerable<CheckpointTrigger> triggers = CurrentSection.GetComponentsInChildren<CheckpointTrigger>();
		NavigationCube startingCube = null;
		foreach (CheckpointTrigger trigger in triggers)
		{
			if (trigger.Type == CheckpointTrigger.Sequence.SECTION_START)
			{
				startingCube = trigger.GetComponent<NavigationCube>();
				break;
			}
		}

		// startingCube is null when the current section has no START checkpoint.
		return new NavigationCube.Face(startingCube, NavigationCube.Direction.UP);
	}
}
