/*
 * Acts as a usable table that unlocks one companion ability for the user that uses it
 * successfully, shows the unlock page while gameplay input is locked, and sends its EventSender
 * events. It refuses use once the ability is already unlocked. When the level starts or a fade-out
 * ends, it sends its events again if that ability is already unlocked.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UsableEntity),typeof(UseIconButton))]
public class CraftingTable : MonoBehaviour
{
    #region Inspector Attributes

    [SerializeField]
    [Tooltip("Which ability to unlock on this crafting table.")]
    private CompanionAbilityController.Ability m_AbilityToUnlock;
    
    #endregion // Inspector Attributes

    #region Properties
    public CompanionAbilityController.Ability AbilityToUnlock { get { return m_AbilityToUnlock; } }
    #endregion Properties

    #region MonoBehaviour

    private void Awake()
    {
        // Both events share EventCallback, which ignores the event id.
        Singleton<EventManager>.Instance.StartListening(MonoSingleton<GlobalParameters>.Instance.LevelStartedEvent, EventCallback);
        Singleton<EventManager>.Instance.StartListening(MonoSingleton<GlobalParameters>.Instance.FadingOutEndEvent, EventCallback);
    }

    private void Start()
    {
        UsableEntity useable = GetComponent<UsableEntity>();

        CompanionAbilityController abilityController = CompanionAbilityController.OptionnalInstance;
        // The extra condition is added only if a controller instance exists at Start. Without one,
        // use is not restricted by unlock state.
        if (abilityController != null)
            useable.RegisterExtraCondition(() => { return !abilityController.IsAbilityUnlocked(m_AbilityToUnlock); });

        // Only the first key's requirement is replaced, with the unlock cube count from
        // GlobalParameters. The break stops after one entry.
        foreach (string key in useable.KeysRequirement.Keys)
        {
            useable.KeysRequirement[key] = MonoSingleton<GlobalParameters>.Instance.GetCompanionAbilityUnlockCubeCount(key);
            break;
        }
    }

    #endregion // MonoBehaviour

    #region Callbacks

    private void OnUseAttempt(UsableEntity.UseAttemptParam param)
    {
        if (param.hasSucceeded)
        {
            StartCoroutine(ProcessCameraTransition());

            CompanionAbilityController abilityController = param.user.GetComponent<CompanionAbilityController>();
            if (abilityController != null)
                abilityController.UnlockAbility(m_AbilityToUnlock);

            EventSender eventSender = GetComponent<EventSender>();
            if (eventSender != null)
                eventSender.SendEvents();
        }
    }

    private IEnumerator ProcessCameraTransition()
    {
        // Input stays locked under this caller until the unlock page deactivates itself. The loop
        // polls once per frame.
        MonoSingleton<InputManager>.Instance.SetGameplayInputLockByCaller(this, true);

        MonoSingleton<UnlockSkillPage>.Instance.Show(m_AbilityToUnlock);

        while (MonoSingleton<UnlockSkillPage>.Instance.gameObject.activeSelf)
            yield return null;

        MonoSingleton<InputManager>.Instance.SetGameplayInputLockByCaller(this, false);
    }

    /// <summary>
    /// Sets the layer on root and, through recursion, on every descendant.
    /// </summary>
    private void ChangeLayer(Transform root, int targetLayer)
    {
        root.gameObject.layer = targetLayer;

        foreach (Transform child in root)
        {
            child.gameObject.layer = targetLayer;
            ChangeLayer(child, targetLayer);
        }
    }

    private void EventCallback(string eventId)
    {
        CompanionAbilityController controller = CompanionAbilityController.OptionnalInstance;
        // The events are sent again only if the ability was already unlocked, so unlocked tables
        // keep their effects after a restart.
        if (controller != null && controller.IsAbilityUnlocked(m_AbilityToUnlock))
        {
            EventSender eventSender = GetComponent<EventSender>();
            if (eventSender != null)
                eventSender.SendEvents();
        }
    }

    #endregion // Callbacks
}
