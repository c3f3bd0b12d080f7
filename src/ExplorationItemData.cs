/*
 * Describes one collectible asset and records which instances were found, as ';'-joined keys in
 * one PlayerPrefs string plus a pick counter per level and type. Keys combine the current level,
 * the section, the asset name and the instance name. SaveState appends a key only when
 * GetSaveState finds none.
 */
using UnityEngine;
using System.Linq;

[CreateAssetMenu(menuName = "Little Buddha/Exploration/Exploration Item Data")]
public class ExplorationItemData : ScriptableObject
{
    public enum ExplorationItemDataType
    {
        GEM,
        MEMORY_FRAGMENT
    }

    public enum ExplorationItemWorldType
    {
        W1_W2,
        W3,
        W4,
        W5,
        W6,
        W7,
        W8,
        All
    }

    public const string EXPLO_ITEM_SAVE_KEY = "ExplorationItemsSaveState";

    [SerializeField]
    private GameObject m_ExplorationItemRepresentation;

    [SerializeField]
    private ExplorationItemDataType m_Type;

    [SerializeField]
    private LocalizedString m_ItemName;

    [SerializeField]
    private LocalizedString m_Description;

    public string ItemName
    {
        get { return m_ItemName; }
    }

    public string Description
    {
        get { return m_Description; }
    }

    public GameObject ExplorationItemRepresentation
    {
        get { return this.m_ExplorationItemRepresentation; }
    }

    public ExplorationItemDataType Type
    {
        get { return this.m_Type; }
    }

    /// <summary>
    /// When true, GetSaveState reports every item as found, so items start hidden and SaveState
    /// writes nothing.
    /// </summary>
    private static bool m_ShouldUnlockAllExplorationItems = false;

    public static bool ShouldUnlockAllExplorationItems
    {
        get { return m_ShouldUnlockAllExplorationItems; }
        set { m_ShouldUnlockAllExplorationItems = value; }
    }

    /// <summary>
    /// Builds '{levelKey}_{section}_{assetName}_{instanceName}'; e.g. level key W3_2_GEM, section
    /// 4, asset Gem01 and instance Item give W3_2_GEM_4_Gem01_Item. Without an instance, section is
    /// 0 and the key ends with '_'.
    /// </summary>
    public string GetSaveStateKey(ExplorationItem itemInstance = null)
    {
        string couchWaterFallKey = GetExplorationItemPlayerPrefsKeyForOneLevel(WorldLevelIndexesPair, m_Type);
        int sectionIndex = 0;
        string itemName = string.Empty;

        if (itemInstance != null)
        {
            //  Before release, items where remnants of a design reorganisation.
            //  To retro-compatibility, we check if a section index was set for this item instance to build save key properly.
            if (itemInstance.OriginalSection < 0)
            {
                // Takes the first Section among the instance and its parents, inactive ones
                // included; with no Section above the item the array is empty and indexing it
                // throws.
                sectionIndex = itemInstance.GetComponentsInParent<Section>(true)[0].Index;
            }
            else
            {
                sectionIndex = itemInstance.OriginalSection;
            }            

            itemName = itemInstance.name;
        }

        return string.Format("{0}_{1}_{2}_{3}", couchWaterFallKey, sectionIndex, this.name, itemName);
    }

    public static string GetExplorationItemPlayerPrefsKeyForOneLevel(ExplorationItemManager.WorldLevelIndexesPair indexesPair, ExplorationItemDataType itemType)
    {
        // Also serves as the key of the per-level pick counter and as the prefix of every item
        // key.
        return string.Format("{0}_{1}_{2}", indexesPair.WorldType, indexesPair.LevelIndexRelativeToWorld, itemType);
    }

    private ExplorationItemManager.WorldLevelIndexesPair WorldLevelIndexesPair
    {
        get
        {
            // Keys follow the level currently set in TimelineManager, not the level the item was
            // placed in.
            int levelGlobalIndex = TimelineManager.Instance.CurrentLevelIndex;
            return ExplorationItemManager.Instance.GetWorldLevelIndexesPairFromLevelGlobalIndex(levelGlobalIndex);
        }
    }

    public void SaveState(ExplorationItem itemInstance)
    {
        // This check keeps repeated calls from adding duplicate entries or counting the same item
        // twice.
        if (GetSaveState(itemInstance))
        {
            return;
        }

        string newSaveState = PlayerPrefs.GetString(EXPLO_ITEM_SAVE_KEY, string.Empty);

        if(newSaveState != string.Empty)
        {
            newSaveState += ";";
        }

        newSaveState += GetSaveStateKey(itemInstance);

        PlayerPrefs.SetString(EXPLO_ITEM_SAVE_KEY, newSaveState);

        string pickedColectiblePerLevelKey = GetExplorationItemPlayerPrefsKeyForOneLevel(WorldLevelIndexesPair, m_Type);
        int pickedCollectibleSoFar = PlayerPrefs.GetInt(pickedColectiblePerLevelKey, 0);
        // Read with 0 as default and raised by one per newly saved item.
        PlayerPrefs.SetInt(pickedColectiblePerLevelKey, pickedCollectibleSoFar + 1);

        PlayerPrefs.Save();
    }

    public bool GetSaveState(ExplorationItem itemInstance = null)
    {
        if (m_ShouldUnlockAllExplorationItems)
        {
            return true;
        }
        string[] saveKeys = GetAllExplorationItemSaveState();
        string saveStateKey = GetSaveStateKey(itemInstance);

        // Gems match only their exact key, so instances are told apart by section and name; other
        // types match any entry containing '_assetName_', so one pick marks that asset as found in
        // every level and section.
        return saveKeys.Any(arg =>
        {
            if (m_Type == ExplorationItemDataType.GEM)
            {
                //  dirty : Use section index and item name present in the key to identify the item
                return arg == saveStateKey;
            }

            return arg.Contains("_" + this.name + "_");
        });
    }

    private static string[] GetAllExplorationItemSaveState()
    {
        string allSaveKeys = PlayerPrefs.GetString(EXPLO_ITEM_SAVE_KEY, string.Empty);
        // An empty stored string splits into one empty entry, which matches no key.
        return allSaveKeys.Split(';');
    }

    public static int GetSavedMemoriesCount()
    {
        // Matches the type segment of the level prefix, e.g. in W3_2_MEMORY_FRAGMENT_4_...,
        // counting entries from every level.
        string memoryTypeTag = string.Format("_{0}_", ExplorationItemDataType.MEMORY_FRAGMENT);
        var count = GetAllExplorationItemSaveState().Where(arg =>
        {
            return arg.Contains(memoryTypeTag);
        }).Count();

        return count;

    }
}
