/*
 * World-map screen that shows one world page at a time, with a row of dot buttons to switch pages.
 * Awake assigns timeline level indices to the level buttons. OnEnable opens the world holding the
 * current level, unlocks dots up to it and turns scene fog off until OnDisable restores the saved
 * setting. OpenWorldMap switches pages and recentres WorldMapCameraSwipe. Cancel returns to the
 * home page only while the map is enabled and no level has been started.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class WorldMap : MonoBehaviour
{
    [Tooltip("Map of worlds")]
    [SerializeField] private List<GameObject> m_WorldMaps;
    [Tooltip("List of dots icon representing worlds' pages")]
    [SerializeField] private List<Button> m_WorldDots;
    [Tooltip("Label to display world's name")]
    [SerializeField] private Text m_WorldNameLabel;
	private bool						m_FogState = true;

    [System.Serializable]
    public struct WorldDotColors{
        public Color Unlocked;
        public Color Locked;
    }

    [SerializeField] WorldDotColors m_WorldDotColor;

    bool m_IsBackButtonEnabled;

    int m_CurrentSelectedWorldMapIndex;

    private void Awake()
    {
        // Timeline levels whose name matches no button go to the last matched button, so one
        // button can cover several consecutive indices; e.g. levels [A, A2, B] with buttons A and
        // B give A {0, 1} and B {2}. Passing true includes buttons on inactive pages.
        var levelButtons = GetComponentsInChildren<WorldMapLevelButton>(true);
        WorldMapLevelButton currlevelButton = null;
        for (var idx = 0; idx < MonoSingleton<TimelineManager>.Instance.LevelsList.Count; ++idx)
        {
            var currentLevelName = MonoSingleton<TimelineManager>.Instance.LevelsList[idx];
            var w = levelButtons.FirstOrDefault(arg => arg.LevelName.Equals(currentLevelName));
            if (w != null)
            {
                w.AddLevelIndex(idx);
                currlevelButton = w;
            }
            else
                currlevelButton.AddLevelIndex(idx);
        }

        m_IsBackButtonEnabled = false;
    }

    private void Start()
    {
        foreach (var dot in m_WorldDots)
        {            
            // The dot's index is looked up at click time, and each lambda captures its own dot
            // because foreach gives a fresh variable per pass.
            dot.onClick.AddListener(() => OpenWorldMap(m_WorldDots.IndexOf(dot)));           
        }
    }

	private void OnEnable()
    {
        MonoSingleton<ExplorationItemManager>.Instance.RebuildExplorationItemCollected();

        bool unlockAll = false;
        var worldIndex = 0;
        var currentLevelButton = GetComponentsInChildren<WorldMapLevelButton>(true).FirstOrDefault(arg => arg.IsCurrentLevel);
        if (currentLevelButton != null)
            worldIndex = m_WorldMaps.FindIndex(arg => arg.GetComponentsInChildren<WorldMapLevelButton>(true).Contains(currentLevelButton));
        else
        {
            // With no button for the current level, every dot is unlocked and the map opens on
            // world 0, centred on the button holding level index 0.
            unlockAll = true;
            currentLevelButton = GetComponentsInChildren<WorldMapLevelButton>(true).FirstOrDefault(arg => arg.LevelIndex == 0);
            worldIndex = 0;
        }

        OpenWorldMap(worldIndex, currentLevelButton.transform);
        foreach (var dot in m_WorldDots)
        {
            // Dots up to and including the current world stay clickable; e.g. current world 1
            // enables dots 0 and 1 and tints dot 2 with the locked colour.
            bool interactable = worldIndex >= m_WorldDots.IndexOf(dot) || unlockAll;
            dot.interactable = interactable;
            dot.transform.Find("OFF").GetComponent<Image>().color = interactable ? m_WorldDotColor.Unlocked : m_WorldDotColor.Locked;
        }

		m_FogState = RenderSettings.fog;
		RenderSettings.fog = false;

		m_IsBackButtonEnabled = true;
    }

    private void OnDisable()
    {
		RenderSettings.fog = m_FogState;

        m_IsBackButtonEnabled = false;
    }

    public void OpenWorldMap(int worldIndex, Transform buttonToCenterOn = null)
    {
        m_CurrentSelectedWorldMapIndex = worldIndex;

        for (int i = 0; i < m_WorldMaps.Count; i++)
        {
            bool isCurrentWorld = i == worldIndex;
            m_WorldMaps[i].SetActive(isCurrentWorld);
            m_WorldDots[i].transform.Find("ON").gameObject.SetActive(isCurrentWorld);
            m_WorldDots[i].transform.Find("OFF").gameObject.SetActive(!isCurrentWorld);

            if (isCurrentWorld)
            {
                m_WorldNameLabel.text = LocalizationManager.GetString("UI_Chapter_Name" + (i + 1));
            }
        }

        FindObjectOfType<WorldMapCameraSwipe>().Reset(buttonToCenterOn);
    }

    public void SwitchWorld(bool isNext = true)
    {            
        // Wraps around both ways: with 3 worlds, previous from 0 gives -1 % 3 = -1, corrected to
        // 2, and next from 2 gives 3 % 3 = 0.
        var toOpen = (m_CurrentSelectedWorldMapIndex + (isNext ? 1 : -1)) % m_WorldMaps.Count;

        if (toOpen < 0)
            toOpen = m_WorldMaps.Count + toOpen;

        OpenWorldMap(toOpen);
    }

    public void GoBackToHomePage()
    {
        MonoSingleton<Launcher>.Instance.OpenScene("HomePage", false, false);
    }

    private void Update()
    {
        if(Input.GetButtonUp("Cancel") && m_IsBackButtonEnabled)
        {
            GoBackToHomePage();
        }
    }

    public void DisableBackButton()
    {
        m_IsBackButtonEnabled = false;
    }
}
