/*
 * Singleton that holds the Inspector-configured skin table and two mappings: item world to skin
 * name, and world-index range to skin name. Lookups filter the table by name and type and return
 * the first match in table order, or null. It also keeps two comma-joined PlayerPrefs lists of
 * unlocked skin names, "old" for skins already acknowledged and "new" for unacknowledged ones.
 * UpdateNewSkinUnlockedHUDIcon appends newly qualifying names to "new" and shows the HUD icon
 * while that list is non-empty. MarkPlayerPrefsNewSkinsAsOld then moves them to "old", which hides
 * the icon on the next update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SkinManager : MonoSingleton<SkinManager>
{
    #region Enum
    public enum SkinType
    {
        Player,
        Companion,
    }
    #endregion

    #region Nested types
    [Serializable]
    public class SkinTableEntry
    {
        public string SkinName;
        public Skin SkinObject;
        public SkinType SkinType;
    }

    [Serializable]
    public class UnlockItemSkinMapping
    {
        public ExplorationItemData.ExplorationItemWorldType World;
        public string SkinName;
    }

    [Serializable]
    public class WorldSkinMapping
    {
        public int WorldFrom;
        public int WorldTo;
        public string SkinName;
    }
    #endregion

    #region Public properties
    public static bool ShouldUnlockAllSkins
    {
        get
        {
            return m_ShouldUnlockAllSkins;
        }
        set
        {
            m_ShouldUnlockAllSkins = value;
        }
    }
    #endregion

    #region Public methods
    public Skin GetSkin(string skinName, SkinType skinType)
    {
        // This uses the same criteria as GetSkinTableEntry. When several entries share a name and
        // type, the earliest in the table wins.
        var entry = m_SkinTable.Find(arg => arg.SkinName.Equals(skinName) && arg.SkinType == skinType);
        if (entry == null)
        {
            return null;
        }

        return entry.SkinObject;
    }

    public SkinTableEntry GetSkinTableEntry(string skinName, SkinType skinType)
    {
        return m_SkinTable.Find(arg => arg.SkinType == skinType && arg.SkinName.Equals(skinName));
    }

    public SkinTableEntry GetSkinTableEntry(SkinType skinType, ExplorationItemData.ExplorationItemWorldType itemWorld)
    {
        // The first mapping for the world gives the skin name, and the table entry of the
        // requested type with that name is returned. The result is null if either step finds
        // nothing.
        var mapping = m_UnlockItemSkinMapping.Find(arg => arg.World == itemWorld);
        if (mapping == null)
        {
            return null;
        }

        return m_SkinTable.Find(arg => arg.SkinType == skinType && arg.SkinName.Equals(mapping.SkinName));
    }

    public List<SkinTableEntry> GetSkinTable(SkinType skinType)
    {
        return m_SkinTable.FindAll(arg => arg.SkinType == skinType);
    }

    public SkinTableEntry GetSkinTableEntryByItemWorld(SkinType skinType, ExplorationItemData.ExplorationItemWorldType itemWorld)
    {
        SkinTableEntry skinTableEntry = GetSkinTableEntry(skinType, itemWorld);
        if (skinTableEntry == null)
        {
            return null;
        }

        return skinTableEntry;
    }

    public SkinTableEntry GetSkinTableEntryByLevelName(SkinType skinType, string levelName = "")
    {
        // TimelineManager turns the level name into the world index that is matched against the
        // ranges below.
        int worldIndex = TimelineManager.GetWorldIndexFromLevelName(levelName, 0);
        // Both bounds are inclusive. For example, a mapping with WorldFrom 2 and WorldTo 4 matches
        // world index 3, and several mappings may match at once.
        var mappings = m_WorldSkinMapping.FindAll(arg => worldIndex >= arg.WorldFrom && worldIndex <= arg.WorldTo);
        // Table order decides the result, not mapping order: the first entry of the right type
        // whose name appears in any matching mapping is returned.
        var entry = m_SkinTable.Find(arg => arg.SkinType == skinType && mappings.Any(arg1 => arg1.SkinName.Equals(arg.SkinName)));
        if (entry == null)
        {
            return null;
        }

        return entry;
    }

    public ExplorationItemData.ExplorationItemWorldType GetSkinWorldType(string skinName)
    {
        var mapping = GetUnlockItemSkinMapping(skinName);
        // A skin with no unlock-item mapping is reported as belonging to All worlds.
        return mapping != null ? mapping.World : ExplorationItemData.ExplorationItemWorldType.All;
    }

    public bool IsUnlocked(string skinName)
    {
        return true;
    }

    public List<Skin> GetSkinList(SkinType skinType)
    {
        List<Skin> returnList = new List<Skin>();
        // The prefabs are returned in table order for the requested type.
        m_SkinTable.FindAll(arg => arg.SkinType == skinType).ForEach(arg => returnList.Add(arg.SkinObject));
        return returnList;
    }
    #endregion

    #region Protected methods

    protected UnlockItemSkinMapping GetUnlockItemSkinMapping(string skinName)
    {
        return m_UnlockItemSkinMapping.Find(arg => arg.SkinName.Equals(skinName));
    }

    public WorldSkinMapping GetWorldSkinMapping(string skinName)
    {
        return m_WorldSkinMapping.Find(arg => arg.SkinName.Equals(skinName));
    }
    #endregion

    #region New skins unlocked. 

    private static string GetUnlockedSkinsPlayerPrefsKey(bool areNewSkins)
    {
        // The two lists are stored under the keys "unlockedSkins_new" and "unlockedSkins_old".
        return "unlockedSkins_" + (areNewSkins ? "new" : "old");
    }

    public IEnumerable<string> GetUnlockedSkinsPlayerPrefs(bool areNewSkins)
    {
        var key = GetUnlockedSkinsPlayerPrefsKey(areNewSkins);
        // PlayerPrefs.GetString returns an empty string when nothing is stored; splitting it
        // would give a list with one empty element instead of an empty list.
        var concatSkins = PlayerPrefs.GetString(key);
        return concatSkins != string.Empty ? concatSkins.Split(',').ToList() : (new List<string>());
    }

    private void SetUnlockedSkinsPlayerPrefs(IEnumerable<string> skins, bool areNewSkins)
    {
        var key = GetUnlockedSkinsPlayerPrefsKey(areNewSkins);
        // Aggregate throws on an empty sequence, so an empty list is stored as an empty string,
        // which GetUnlockedSkinsPlayerPrefs reads back as an empty list.
        var concatSkins = skins.Count() > 0 ? skins.Aggregate((a, b) => a + ',' + b) : string.Empty;
        PlayerPrefs.SetString(key, concatSkins);
    }

    public void ResetUnlockedSkinsPlayerPrefs()
    {
        SetUnlockedSkinsPlayerPrefs(new List<string>(), false);
        SetUnlockedSkinsPlayerPrefs(new List<string>(), true);
    }

    public void UpdateNewSkinUnlockedHUDIcon()
    {
        var playerPrefsOldSkins = GetUnlockedSkinsPlayerPrefs(false);
        var playerPrefsNewSkins = GetUnlockedSkinsPlayerPrefs(true);
        // The collected exploration items are rebuilt before the new-skin set is computed.
        MonoSingleton<ExplorationItemManager>.Instance.RebuildExplorationItemCollected();
        // Candidates are table skin names that have an unlock-item mapping, count as unlocked, and
        // appear in neither list. For example, with old [A], new [B] and mapped names A, B and C,
        // only C qualifies.
        var newUnlockedSkins = m_SkinTable.Select(arg => arg.SkinName)
                                   .Where
                                   (arg => GetUnlockItemSkinMapping(arg) != null && IsUnlocked(arg)
                                            && !playerPrefsOldSkins.Contains(arg) && !playerPrefsNewSkins.Contains(arg)
                                   );
        // ToList runs the query while the variable still holds the earlier new list. In the
        // example the new list becomes [B, C].
        playerPrefsNewSkins = playerPrefsNewSkins.Concat(newUnlockedSkins).ToList();
        SetUnlockedSkinsPlayerPrefs(playerPrefsNewSkins, true);
        // The icon stays visible while any name is in the new list, including names added by
        // earlier calls.
        bool show = playerPrefsNewSkins.Count() > 0;
        MonoSingleton<HUD>.Instance.GetHUDElement("newOutfitUnlocked").SetActive(show);
    }

    public void MarkPlayerPrefsNewSkinsAsOld()
    {
        var concatNewPlayerPrefs = GetUnlockedSkinsPlayerPrefs(true);
        // New names are appended after the old ones. The old list is written before the new list
        // is cleared.
        var concatJointOldNew = GetUnlockedSkinsPlayerPrefs(false).Concat(concatNewPlayerPrefs);
        SetUnlockedSkinsPlayerPrefs(concatJointOldNew, false);
        SetUnlockedSkinsPlayerPrefs(new List<string>(), true);
    }
    #endregion

    #region Protected members
    /// <summary>
    /// The list of all skins that can be unlocked.
    /// </summary>
    [SerializeField, Tooltip("The list of all player and companion skins that can be unlocked.")]
    protected List<SkinTableEntry> m_SkinTable = new List<SkinTableEntry>();

    /// <summary>
    /// The mapping between unlocked item of a certain world and a specific skin
    /// </summary>
    [SerializeField, Tooltip("The list of mapping between unlocked item of a certain world and a specific skin")]
    protected List<UnlockItemSkinMapping> m_UnlockItemSkinMapping = new List<UnlockItemSkinMapping>();

    /// <summary>
    /// The mapping between story line and a specific skin
    /// </summary>
    [SerializeField, Tooltip("The list of mapping between story line and a specific skin")]
    protected List<WorldSkinMapping> m_WorldSkinMapping = new List<WorldSkinMapping>();

    private static bool m_ShouldUnlockAllSkins = false;
    #endregion
}
