/*
 * Clickable level marker on the world map. It holds the timeline indices WorldMap assigns to it
 * and compares them with the current progression to show a lock, a next-level icon or its number.
 * A click on an unlocked button disables the map's back button and starts the button's first
 * index.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class WorldMapLevelButton : MonoBehaviour
{
    [Tooltip("LockIcon")]
    [SerializeField]
    private GameObject m_LockIcon;

    [SerializeField]
    [Tooltip("Icon for the last unlocked level")]
    private GameObject m_NextLevel;

    [Tooltip("Label displaying numbers of exploration items")]
    [SerializeField]
    private Text m_ExplorationItemsCountLabel;

    [Tooltip("Label displaying the level index")]
    [SerializeField]
    private Text m_LevelIndexLabel;

    [Tooltip("Name of the level")]
    [SerializeField]
    private string m_LevelName;

    [SerializeField, ReadOnly]
    private int m_LevelIndexInspector;

    private List<int> m_LevelIndices = new List<int>(5);

    public string LevelName { get { return m_LevelName; } }
    /// <summary>
    /// First assigned index, or -1 when none was assigned.
    /// </summary>
    public int LevelIndex { get { return m_LevelIndices.Count > 0 ? m_LevelIndices[0] : -1; } }
    private int CurrentLevelIndex { get { return MonoSingleton<TimelineManager>.Instance != null ? MonoSingleton<TimelineManager>.Instance.CurrentProgression.LevelIndex : -1; } }
    /// <summary>
    /// Locked when its first index is past the current progression; with no TimelineManager the
    /// current index is -1, so any button with an assigned index is locked.
    /// </summary>
    private bool IsLocked { get { return CurrentLevelIndex < LevelIndex; } }
    public bool IsCurrentLevel { get { return m_LevelIndices.Contains(CurrentLevelIndex); } }

    private void OnMouseUpAsButton()
    {
        if(!IsLocked)
            StartMyLevel();
    }

    private void StartMyLevel()
    {
        var worldMap = GetComponentInParent<WorldMap>();
        if(worldMap != null)
        {
            worldMap.DisableBackButton();
        }
        MonoSingleton<TimelineManager>.Instance.StartLevel(LevelIndex);
    }

    private void OnEnable()
    {
        var levelIndex = LevelIndex;
        var isCurrentLevel = IsCurrentLevel;

        m_LevelIndexInspector = levelIndex;

        var isLocked = IsLocked;

        m_NextLevel.SetActive(!isLocked && isCurrentLevel);
        m_LockIcon.SetActive(isLocked);
        m_LevelIndexLabel.gameObject.SetActive(!isLocked && !isCurrentLevel);
        // The number shown is this button's rank by LevelIndex among active buttons under the same
        // parent, starting at 1; buttons with indices 4, 0 and 7 make this one, with 4, show 2.
        var globalIndex = transform.parent.GetComponentsInChildren<WorldMapLevelButton>().OrderBy(arg => arg.LevelIndex).ToList().IndexOf(this) + 1;

        m_LevelIndexLabel.text = globalIndex.ToString();

        ExplorationItemManager.LevelItemsCollectionProgress levelCollectedItems = MonoSingleton<ExplorationItemManager>.Instance.GetItemsPerLevelGlobalIndex(levelIndex);
        m_ExplorationItemsCountLabel.text = levelCollectedItems.NumCollected.Total + "/" + levelCollectedItems.NumRequired.Total;
    }

    public void AddLevelIndex(int levelIndex)
    {
        if (!m_LevelIndices.Contains(levelIndex))
            m_LevelIndices.Add(levelIndex);
    }
}
