/*
 * Tracks which companion abilities are unlocked, saves them in PlayerPrefs under each ability's
 * enum name, and supplies the elemental cube keys held by the sibling LockKeysOwner.
 * OnSectionCompleted writes every unlocked ability. LoadOwnedCubes rebuilds the set from those
 * entries and gives each cube key a count based on the current section's crafting tables. Cube key
 * messages update the HUD counters, and ResetSaveState deletes both the cube entries and the
 * ability entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CompanionAbilityController : MonoBehaviour
{
    // If should unlock all abilities.
    private static bool m_ShouldUnlockAllAbilities = false;

    // If m_ShouldUnlockAllAbilities is true, the variable value is true after all abilities are unlocked.
    private bool m_AllAbilityUnlocked = false;

    public enum Ability
    {
        NONE,
        FIRE,
        WATER_EXTINGUISH,
        WATER_GROW,
        WATER_COOLDOWN,
        EARTH_PETRIFY,
        EARTH_TRAP,
        WIND_BLOW,
        WIND_GLIDE,
        VOID_SHOOT,
        HOVER
    }

    public enum Element
    {
        NONE,
        FIRE,
        WATER,
        EARTH,
        WIND,
        VOID,
        HOVER
    }

    /// <summary>
    /// Every Ability value has an entry here, so GetAbilityElement and the crafting-table count can
    /// index the table directly. An undefined value cast to Ability would throw
    /// KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<Ability, Element> m_AbilityElementMatrix = new Dictionary<Ability, Element>()
    {
        {Ability.NONE, Element.NONE},
        {Ability.FIRE, Element.FIRE},
        {Ability.WATER_EXTINGUISH, Element.WATER},
        {Ability.WATER_GROW, Element.WATER},
        {Ability.WATER_COOLDOWN, Element.WATER},
        {Ability.EARTH_PETRIFY, Element.EARTH},
        {Ability.EARTH_TRAP, Element.EARTH},
        {Ability.WIND_BLOW, Element.WIND},
        {Ability.WIND_GLIDE, Element.WIND},
        {Ability.VOID_SHOOT, Element.VOID},
        {Ability.HOVER, Element.HOVER}
    };
	// ELEMENTAL CUBE
	static readonly Dictionary<string, Element> s_ElementalCubeKeys = new Dictionary<string, Element>
    {
        { "fireCube",  Element.FIRE },
        { "waterCube", Element.WATER },
        { "earthCube", Element.EARTH },
        { "windCube",  Element.WIND },
        { "voidCube",  Element.VOID },
        { "hoverCube", Element.HOVER }
    };

	/// <summary>
	/// The set starts with NONE, so NONE always counts as owned. LoadOwnedCubes restores this same
	/// starting set when it rebuilds.
	/// </summary>
	private HashSet<Ability> m_UnlockedAbilities = new HashSet<Ability>() { Ability.NONE };

	// SINGLETON
	protected static CompanionAbilityController s_OptionnalInstance = null;

	public static CompanionAbilityController OptionnalInstance
	{
		// Finds the scene instance on first use and caches it. OnDestroy clears the cache, so a
		// later access searches again instead of returning a destroyed object.
		get { return s_OptionnalInstance ?? (s_OptionnalInstance = FindObjectOfType<CompanionAbilityController>()); }
	}

    public static CompanionAbilityController.Element GetAbilityElement(CompanionAbilityController.Ability ability)
    {
        return m_AbilityElementMatrix[ability];
    }

    /// <summary>
    /// Gets or sets a value indicating whether the companion should unlock all abilities.
    /// </summary>
    public static bool ShouldUnlockAllAbilities
    {
        get
        {
            return true;
        }
        set
        {
            m_ShouldUnlockAllAbilities = value;
        }
    }

    void Awake()
    {
        Singleton<EventManager>.Instance.StartListening(MonoSingleton<GlobalParameters>.Instance.SectionCompletedEvent, OnSectionCompleted);
    }

    void Start()
    {
        // Start reads the static field rather than the property, so the full unlock happens only
        // if the setter was called before Start.
        if (m_ShouldUnlockAllAbilities)
        {
            UnlockAllAbilities();
        }
    }


    void OnDestroy()
    {
        s_OptionnalInstance = null;
    }

	void KeyAdded(LockKeysOwner.KeyMessageParameter param)
	{
		if (s_ElementalCubeKeys.ContainsKey(param.KeyValue))
		{
            // If the key is added as a result of a level controller restart, don't update the companion color.
			if(false == MonoSingleton<LevelController>.Instance.IsRestarting)
			{
			  // The pickup message carries the dispenser object. DontRequireReceiver keeps the
			  // call silent if nothing on the companion handles OnPickup.
			  gameObject.GetComponent<CompanionEntity>().SendMessage("OnPickup", param.ModifiedKeyDispenser.gameObject, SendMessageOptions.DontRequireReceiver);
            }

			// If we are not in the middle of a restart, or if quantity on use is greater than zero, we want to update the counter.
			if (!MonoSingleton<LevelController>.Instance.IsRestarting || param.KeyQuantity.QuantityDispensedOnUse > 0)
			{
				UpdateCubeCounterInHUD(param.KeyValue, true);
			}
		}
	}

	void KeyConsumed(LockKeysOwner.KeyMessageParameter param)
	{
		if(s_ElementalCubeKeys.ContainsKey(param.KeyValue))
		{
			UpdateCubeCounterInHUD(param.KeyValue, false);
		}
	}


	string GetAbilityIdForHUD(string abilityKey)
	{
		// A HUD counter is named after its cube key: "waterCube" becomes "waterCubeCounter".
		return abilityKey + "Counter";
	}

	void UpdateCubeCounterInHUD(string key, bool isAdded)
	{
        MonoSingleton<HUD>.Instance.UpdateCubeCounter(GetAbilityIdForHUD(key), isAdded);
	}

    public bool IsAbilityUnlocked(Ability ability)
    {
        // Currently return true, since unlock function are deprecated.
        return true;
    }

    public void UnlockAbility(Ability ability)
    {
        m_UnlockedAbilities.Add(ability);
    }

    private void UnlockAllAbilities()
    {
        m_AllAbilityUnlocked = true;
        // Enum.GetValues includes NONE and HOVER, so every declared ability ends up in the set.
        // The flag is set first so that LoadOwnedCubes keeps the set instead of resetting it.
        var validAbilities = Enum.GetValues(typeof(Ability));
        foreach (var ability in validAbilities)
        {
            UnlockAbility((Ability)ability);
        }
    }

    public void LoadOwnedCubes()
    {
        var validAbilities = Enum.GetValues(typeof(Ability));
        // Without the unlock-all flag, the set goes back to its NONE-only start, so only abilities
        // saved in PlayerPrefs remain.
        if(false == m_AllAbilityUnlocked)
        {
            m_UnlockedAbilities = new HashSet<Ability>() { Ability.NONE };
        }

        foreach (var validAbility in validAbilities)
        {            
            // Each ability is looked up by its enum name, which is the key OnSectionCompleted
            // writes (for example "WIND_GLIDE"). A missing entry reads as 0 and unlocks nothing.
            if (PlayerPrefs.GetInt(validAbility.ToString(), 0) > 0)
            {
                UnlockAbility((Ability)validAbility);
            }
        }
        CraftingTable[] craftingTablesInCurrentSection = MonoSingleton<LevelController>.Instance.CurrentSection.GetComponentsInChildren<CraftingTable>(true);

        LockKeysOwner keysOwner = GetComponent<LockKeysOwner>();
        foreach (var keyNameAndElemnt in s_ElementalCubeKeys)
        {
            int cubeAmountToUnlockCurrentSection = GetCubeAmountINeedToUnlockTheCraftingTablesOfTheCurrentSection(craftingTablesInCurrentSection, keyNameAndElemnt.Value);
            keysOwner.AddKey(null, keyNameAndElemnt.Key, cubeAmountToUnlockCurrentSection);
        }        
    }

    /// <summary>
    /// Counts the section's crafting tables for which IsAbilityUnlocked returns false and whose
    /// ability maps to the given element. For example, two such WATER_GROW tables and one such FIRE
    /// table give 2 for WATER and 1 for FIRE.
    /// </summary>
    private int GetCubeAmountINeedToUnlockTheCraftingTablesOfTheCurrentSection(CraftingTable[] craftingTablesInCurrentSection, Element cubeElement)
    {
        int cubeINeed = 0;
        foreach (var craftingTable in craftingTablesInCurrentSection)
        {
            if (false == IsAbilityUnlocked(craftingTable.AbilityToUnlock))
            {                
                Element craftingTableElement = m_AbilityElementMatrix[craftingTable.AbilityToUnlock];
                if (cubeElement == craftingTableElement)
                {
                    cubeINeed++;
                }
            }
        }
        return cubeINeed;
    }

    void OnSectionCompleted(string eventId)
    {
        // Writes 1 for each unlocked ability, including NONE. This method only adds or keeps
        // entries across sections; it never writes 0.
        foreach (Ability ability in m_UnlockedAbilities)
        {
            PlayerPrefs.SetInt(ability.ToString(), 1);
        }

        PlayerPrefs.Save();
    }

    public static void ResetSaveState()
    {
        // Clear Elemental cube keys.
        foreach (var keyNameAndElemnt in s_ElementalCubeKeys)
        {
            PlayerPrefs.DeleteKey(keyNameAndElemnt.Key);
        }

        // Clear ability keys.
        foreach (Ability ability in m_AbilityElementMatrix.Keys)
        {
            PlayerPrefs.DeleteKey(ability.ToString());
        }

        PlayerPrefs.Save();
    }
}
