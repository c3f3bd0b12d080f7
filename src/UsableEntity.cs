using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// UsableEntity is an object that you can interact with using a switch, key or other LevelInteractiveEntity presses
/// </summary>
public sealed class UsableEntity : MonoBehaviour, LevelController.ILevelEntity
{
    public struct UseAttemptParam
    {
        public GameObject user;
        public UsableEntity useable;
        public bool hasSucceeded;
        public bool wasJustUnlocked;

        /// <summary>
        /// Packed into one struct because SendMessage passes a single argument.
        /// </summary>
        public UseAttemptParam(GameObject userGO, UsableEntity useableEntity, bool success, bool wasUnlocked)
        {
            user = userGO;
            useable = useableEntity;
            hasSucceeded = success;
            wasJustUnlocked = wasUnlocked;
        }
    }

    /// <summary>
    /// List of locations that a caller can be to use this UsableEntity
    /// </summary>
    public enum CallerLocation
    {
        SAME_TILE,
        ADJACENT_TILE,
    }

    public delegate bool UseableExtraCondition();

    /// <summary>
    /// List of modes for this UsableEntity. Only used to determine the correct animation to play on the MainCharacter.
    /// </summary>
    public enum UseableMode
    {
        USE,
        PICKUP,
        USE_PICKUP,
    }

    /// <summary>
    /// List of types for this Useable object.
    /// UNLOCK_ONLY : The UseableEntity can only be used Once to be Unlocked
    /// UNLOCK_AND_USE: The first time the UseableEntity is used, it will be unlock, then it can be used at free will.
    /// </summary>
    public enum UseableType
    {
        UNLOCK_ONLY, 
		UNLOCK_AND_USE,
        UNLOCK_EVERY_TIME,
    }

    /// <summary>
    /// A way to dynamically determine if this useable can be used. This useful for example when using a script dial.
    /// </summary>
    private UseableExtraCondition m_ExtraConditions = null;

    /// <summary>
    /// Specify where must be placed a caller to be able to Use this UsableEntity
    /// </summary>
    [FormerlySerializedAs("m_CallerLocationValue")]
    [SerializeField]
    [Tooltip("Specify where must be placed a caller to be able to Use this UsableEntity")]
    private CallerLocation m_UserLocation = CallerLocation.SAME_TILE;

    /// <summary>
    /// The mode of this UsableEntity. Only used to determine the correct animation to play on the MainCharacter.
    /// </summary>
    [Tooltip("The mode of this UsableEntity. Only used to determine the correct animation to play on the MainCharacter.")]
    [SerializeField]
    private UseableMode m_UseableMode = UseableMode.USE;

	/// <summary>
    /// Companion's ability needed to be Unlocked to use this useable.
	/// </summary>
    [SerializeField]
    [Tooltip("Companion's ability needed to be Unlocked to use this useable.")]
    private CompanionAbilityController.Ability m_AbilityNeededToUse;

    /// <summary>
    /// The FX that will be played when Entity is used.
    /// </summary>
	[Tooltip("The FX that will be played when Entity is used.")]
	[SerializeField]
    private ParticleSystem m_OnUseFX = null;

    /// <summary>
    /// Define a list of couple key-type and quantity that represent the keys needed to use this entity.
    /// </summary>
	[SerializeField]
    [Tooltip("Define a list of couple key-type and quantity that represent the keys needed to use this entity.")]
    [Header("Keys to use me")]
    private StringIntDictionary m_KeysRequirement = new StringIntDictionary();
        
    /// <summary>
    /// Specify if the keys defined in the 'Keys Requirement' will be removed from the actor who used me.
    /// </summary>
    [Tooltip("Specify if the keys defined in the 'Keys Requirement' will be removed from the actor who used me.")]
    [SerializeField]
    private bool m_ConsumeKeyWhenUse = true;

    /// <summary>
    /// A tranform where the player should go when he wants to use this useable (for example placement for activating a switch.
    /// </summary>
    [SerializeField]
    [Tooltip("A tranform where the player should go when he wants to use this useable (for example placement for activating a switch.")]
    private Transform m_UseTransformAnchor = null;

    /// <summary>
    /// The type of this Useable.
    /// UNLOCK_ONLY: The UseableEntity can only be used Once to be Unlocked.
    /// UNLOCK_AND_USE: The first time the UseableEntity is used, it will be unlock, then it can be used at free will.
    /// </summary>
	[SerializeField]
    [Tooltip("The type of this Useable.\nUNLOCK_ONLY: The UseableEntity can only be used Once to be Unlocked.\nUNLOCK_AND_USE: The first time the UseableEntity is used, it will be unlock, then it can be used at free will.")]
    private UseableType m_UseableType = UseableType.UNLOCK_AND_USE;

    /// <summary>
    /// This indicate if the lock is currently locked. Designer can use this to define default state at level's start
    /// </summary>
    [SerializeField]
    [Tooltip("This indicate if the lock is currently locked. Designer can use this to define default state at level's start")]
    private bool m_IsLocked = true;

    /// <summary>
    /// Where must be the caller to use this UsableEntity
    /// </summary>
    public CallerLocation UserLocation
    {
        get
        {
            return m_UserLocation;
        }
    }

    /// <summary>
    /// The keys required to use this Useable.
    /// </summary>
    public StringIntDictionary KeysRequirement
    {
        get
        {
            return m_KeysRequirement;
        }
    }

    /// <summary>
    /// The current type of this Useable.
    /// </summary>
    public UseableType UseableTypeOfEntity
    {
        get
        {
            return m_UseableType;
        }
        set
        {
            m_UseableType = value;
        }
    }

    /// <summary>
    /// This indicate the mode of this UsableEntity. Only used to know the correct animation to play.
    /// </summary>
    public UseableMode Mode
    {
        get
        {
            return m_UseableMode;
        }
    }

	/// <summary>
    /// The companion's ability to be Unlock to use this useable.
	/// </summary>
    public CompanionAbilityController.Ability AbilityNeededToUse
    {
        get
        {
            return m_AbilityNeededToUse;
        }
    }

    /// <summary>
    /// The flag telling if this useable entity is currently locked.
    /// </summary>
    public bool IsLocked
    {
        get
        {
            return m_IsLocked;
        }

        set
        {
            m_IsLocked = value;
        }
    }

    public Transform UseTransformAnchor
    {
        get
        {
            return m_UseTransformAnchor;
        }
    }

    public void RegisterExtraCondition(UseableExtraCondition extraCondition)
    {
        m_ExtraConditions += extraCondition;
    }

    public void UnregisterExtraCondition(UseableExtraCondition extraCondition)
    {
        m_ExtraConditions -= extraCondition;
    }

    /// <summary>
    /// Use this entity. Note that this doesn't check that the caller is physically at the usage location. (see CanBeUsed) to use this method.
    /// This method sends a OnUseAttempt message telling if the usage was successful.
    /// </summary>
    /// <param name="caller"> The game object using the entity. </param>
    /// <param name="checkCompanionAbility"> Check the companion ability needed to use this entity. </param>
    /// <returns> Return whether it could get used or not. </returns>
    public bool Use(GameObject caller, bool checkCompanionAbility = true)
    {
        bool canBeUsed = CanBeUsed(caller, checkCompanionAbility);

		bool unlocked = false;
        // Keys are consumed only on the use that unlocks; later uses of an unlocked UNLOCK_AND_USE
        // entity cost nothing.
        if (m_IsLocked && canBeUsed)
        {
            m_IsLocked = false;
			unlocked = true;

			LockKeysOwner launcherKeyList = caller.GetComponent<LockKeysOwner>();
			// A caller without LockKeysOwner can unlock only when no keys are required, since
			// CanBeUsed fails otherwise.
			if( launcherKeyList && m_ConsumeKeyWhenUse )
			{
				foreach(var pair in m_KeysRequirement)
				{
					launcherKeyList.ConsumeKey(pair.Key, pair.Value);
				}
			}   
        } 

        // Sent even when use failed, with hasSucceeded false, so receivers can react to failed
        // attempts too.
        SendMessage("OnUseAttempt", new UseAttemptParam(caller, this, canBeUsed, unlocked), SendMessageOptions.DontRequireReceiver);

        // The use FX plays on every call, failed ones included.
        if (m_OnUseFX != null)
        {
            m_OnUseFX.Play();
		}

        // Relocks right after use, so each use needs the keys and conditions again and consumes
        // keys again.
        if (m_UseableType == UseableType.UNLOCK_EVERY_TIME)
        {
            m_IsLocked = true;
        }

        return canBeUsed;
    }

    /// <summary>
    /// Check if we need the given type of key, or that all keys are satisfied and there are no keys needed.
    /// </summary>
    /// <param name="key">The key to check against.</param>
    /// <param name="returnValueIfNoRequirement">Flag to indicate what to return if requirement is null or empty.</param>
    /// <returns>True if the given key is part of the requirement. If key requirement is null or empty, return returnValueIfNoRequirement.</returns>
    public bool DoesKeyRequirementContains(string key, bool returnValueIfNoRequirement = false)
    {
        if (m_KeysRequirement == null || m_KeysRequirement.Count == 0)
        {
            return returnValueIfNoRequirement;
        }
        return m_KeysRequirement.ContainsKey(key);
    }
    
    /// <summary>
    /// Returns true if the given caller can use this entity.
    /// </summary>
    /// <param name="caller"> The game object using the entity. </param>
    /// <param name="checkCompanionAbility"> Check the companion ability needed to use this entity. </param>
    /// <returns> Return whether it could get used or not. </returns>
    public bool CanBeUsed(GameObject caller, bool checkCompanionAbility = true)
    {
        if (!IsLocked)
        {
            // An unlocked UNLOCK_ONLY or UNLOCK_EVERY_TIME entity refuses use; only UNLOCK_AND_USE
            // stays usable once open.
            if (m_UseableType == UseableType.UNLOCK_ONLY ||
                 m_UseableType == UseableType.UNLOCK_EVERY_TIME)
            {
                return false;
            }
            else if (m_UseableType == UseableType.UNLOCK_AND_USE)
            {
                return true;
            }
        }

        if (checkCompanionAbility)
        {
            CompanionAbilityController controller = caller.GetComponent<CompanionAbilityController>();

            // A caller with no CompanionAbilityController passes the ability check.
            if (controller != null && !controller.IsAbilityUnlocked(m_AbilityNeededToUse))
            {
                return false;
            }
        }

        if (m_KeysRequirement.Count != 0)
        {
            LockKeysOwner launcherKeyList = caller.GetComponent<LockKeysOwner>();

            if (launcherKeyList == null)
            {
                return false;
            }

            StringQuantityDictionary ownedKeys = launcherKeyList.OwnedKeys;

            // Every required key type must be owned in at least the required count; for example, a
            // requirement of 2 fails with 1 owned.
            bool hasKeyRequirement = m_KeysRequirement.All(arg => {
                LockKeyDispenser.Quantity quantity = new LockKeyDispenser.Quantity();
                ownedKeys.TryGetValue(arg.Key, out quantity);

                if (quantity == null)
                {
                    return false;
                }

                return quantity.QuantityOwned >= arg.Value;
            });

            if (!hasKeyRequirement)
            {
                return false;
            }
        }

        bool extraConditionsFulfilled = true;
        if (m_ExtraConditions != null)
        {
            foreach (var extraCondition in m_ExtraConditions.GetInvocationList())
            {
                // Every registered condition is evaluated, because the delegate's combined return
                // would give only the last condition's result.
                extraConditionsFulfilled = extraConditionsFulfilled && ((UseableExtraCondition) extraCondition)();
            }
        }
        
        return extraConditionsFulfilled;
    }

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
		LevelController.StateData state = new LevelController.StateData();

		state["isLocked"] = m_IsLocked;
		// The type is saved too because it can be changed at runtime through UseableTypeOfEntity.
		state["useableType"] = m_UseableType;

		return state;
    }

	public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
	{
		m_IsLocked = (bool) stateData["isLocked"];
		m_UseableType = (UseableType) stateData["useableType"];

        //Stops all FX because the Useable is "closed"
        if (m_OnUseFX != null)
        {
            m_OnUseFX.Stop();
        }
    }
}
