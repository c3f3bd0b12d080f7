/*
 * Chooses, instantiates and tracks the skin worn by a character of one skin type. On Awake it
 * reads the saved skin name from PlayerPrefs, looks it up in SkinManager, and falls back to the
 * skin mapped to the current level's world when no entry matches. The chosen prefab is
 * instantiated as a child after the previous skin is destroyed. On objects with a
 * CinematicCharacter the skin already exists, so only the table entry is recorded and CurrentSkin
 * is read from that component. Static helpers save, clear and read the saved skin name under a
 * per-type key.
 */
using UnityEngine;

public class SkinController : MonoBehaviour
{
    #region Public propertes

    public SkinManager.SkinType SkinType
    {
        get
        {
            return m_SkinType;
        }
    }

    public SkinManager.SkinTableEntry CurrentSkinTableEntry
    {
        get
        {
            return m_CurrentSkinTableEntry;
        }
    }

    public Skin CurrentSkin
    {
        get
        {
            // With no adopted instance, this falls back to the skin held by a CinematicCharacter
            // on the same object, if one exists.
            if (m_CurrentSkin == null)
            {
                CinematicCharacter cinematicChar = GetComponent<CinematicCharacter>();
                if (cinematicChar != null)
                {
                    m_CurrentSkin = cinematicChar.CurrentSkin;
                }
            }
            return m_CurrentSkin;
        }
    }
    #endregion

    #region Monobehaviour methods

    private void Awake()
    {
        AdoptCurrentSkin();
    }

    #endregion

    #region Public methods

    public void ShowHideSkin(bool shouldShown)
    {
        // This reads the field rather than CurrentSkin, so on a cinematic character the skin is
        // toggled only if CurrentSkin has already cached it.
        if (m_CurrentSkin != null)
        {
            m_CurrentSkin.ShowHideSkin(shouldShown);
        }

        // The list includes this SkinController itself, so hiding also disables it. Components on
        // child objects are not affected.
        var components = gameObject.GetComponents<MonoBehaviour>();
        foreach (var component in components)
        {
            component.enabled = shouldShown;
        }
    }

    public static void SaveCurrentSkinInPlayerPref(string skinName, SkinManager.SkinType skinType)
    {
        // The key is the enum name followed by SKIN_KEY, so Player gives "PlayerCurrentSkin" and
        // Companion gives "CompanionCurrentSkin".
        PlayerPrefs.SetString(skinType + SKIN_KEY, skinName);
        PlayerPrefs.Save();
    }

    public static void ResetToDefaultSkin(SkinManager.SkinType skinType)
    {
        // An empty value marks that no skin has been chosen. IsResetToDefaultSkin reports it, and
        // AdoptCurrentSkin then falls back to the level-based skin.
        PlayerPrefs.SetString(skinType + SKIN_KEY, string.Empty);
        PlayerPrefs.Save();
    }

    public static bool IsResetToDefaultSkin(SkinManager.SkinType skinType = SkinManager.SkinType.Player)
    {
        // This returns true both when the key was never written and after ResetToDefaultSkin.
        return string.IsNullOrEmpty(PlayerPrefs.GetString(skinType + SKIN_KEY));
    }

    public static string GetCurrentSkinInPlayerPref(SkinManager.SkinType skinType)
    {
        return PlayerPrefs.GetString(skinType + SKIN_KEY, string.Empty);
    }
    #endregion

    #region Protected methods
    /// <summary>
    /// Release current skin
    /// </summary>
    protected void TakeOffCurrentSkin()
    {
        // Nothing is worn, so there is nothing to destroy.
        if (m_CurrentSkin == null)
        {
            return;
        }

        // Destroy takes effect at the end of the frame. The reference is cleared right away so the
        // old instance is not used again.
        GameObject.Destroy(m_CurrentSkin.gameObject);

        m_CurrentSkin = null;
    }

    /// <summary>
    /// Adopt skin
    /// </summary>
    protected bool AdoptSkin(SkinManager.SkinTableEntry skinTableEntry)
    {
        // A null entry leaves the current skin and entry untouched and reports failure.
        if (skinTableEntry == null)
        {
            return false;
        }

        // In cinematic world, skin already been instantiated
        CinematicCharacter cinematicCharacter = GetComponent<CinematicCharacter>();
        // Without a CinematicCharacter the old skin is replaced. With one, the existing skin is
        // kept and only the table entry below changes.
        if (cinematicCharacter == null)
        {
            TakeOffCurrentSkin();

            // Instantiate the fetched skin as a child object of this object
            Skin skinInstance = GameObject.Instantiate(skinTableEntry.SkinObject);
            // The instance is parented first, then its local pose is reset so it sits exactly at
            // this object's origin and orientation.
            skinInstance.transform.parent = this.transform;
            skinInstance.transform.localPosition = Vector3.zero;
            skinInstance.transform.localRotation = Quaternion.identity;
            
            m_CurrentSkin = skinInstance;
        }

        m_CurrentSkinTableEntry = skinTableEntry;

        return true;
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Adopt the skin
    /// </summary>
    public bool AdoptCurrentSkin()
    {
        // A missing key gives an empty name, which leads to the level-based fallback when no entry
        // matches it.
        string skinName = GetCurrentSkinInPlayerPref(m_SkinType);

        // Player's skin
        SkinManager.SkinTableEntry skinToAdopt = MonoSingleton<SkinManager>.Instance.GetSkinTableEntry(skinName, m_SkinType);

        // Player hasn't equip skin or not able to find that
        if (skinToAdopt == null)
        {
            // Main menu
            if (TimelineManager.Instance.CurrentLevelIndex == -1)
            {
                // This uses the default level name, so the world index comes from
                // TimelineManager's handling of an empty name.
                skinToAdopt = MonoSingleton<SkinManager>.Instance.GetSkinTableEntryByLevelName(m_SkinType);
            }

            // In level
            else
            {
                // The current level's name selects the world, and that world's mapped skin is
                // adopted.
                skinToAdopt = MonoSingleton<SkinManager>.Instance.GetSkinTableEntryByLevelName(m_SkinType, TimelineManager.Instance.LevelsList[TimelineManager.Instance.CurrentLevelIndex]);
            }
        }

        return AdoptSkin(skinToAdopt);
    }

    public bool AdoptSkinByType(ExplorationItemData.ExplorationItemWorldType worldType)
    {
        var skinToAdopt = MonoSingleton<SkinManager>.Instance.GetSkinTableEntryByItemWorld(m_SkinType, worldType);
        if (skinToAdopt == null)
        {
            return false;
        }

        return AdoptSkin(skinToAdopt);
    }

    public bool AdoptSkinByName(string skinName)
    {
        // An unknown name yields null, so AdoptSkin returns false and the current skin stays.
        SkinManager.SkinTableEntry skinToAdopt = MonoSingleton<SkinManager>.Instance.GetSkinTableEntry(skinName, m_SkinType);
        return AdoptSkin(skinToAdopt);
    }
    #endregion

    #region Protected members
    [SerializeField, Tooltip("The type of skin that this Skin Controller will use.")]
    protected SkinManager.SkinType m_SkinType;

    /// <summary>
    /// This suffix is appended to the skin type name to form each PlayerPrefs key.
    /// </summary>
    private static string SKIN_KEY = "CurrentSkin";

    protected SkinManager.SkinTableEntry m_CurrentSkinTableEntry;
    protected Skin m_CurrentSkin;
    #endregion
}
