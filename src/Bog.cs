/*
 * Catches entities on its navigation face once a successful use has activated it. Awake hooks the
 * TriggerController so later triggerers are caught, and activation also catches every triggerer
 * already standing on the face. Each catch adds NUMBER_OF_TURN_TRAPPED to the triggerer's
 * MovementModifier and plays Catching; when a triggerer leaves and none remain, UnCatching plays.
 * Only the active flag is saved and restored.
 */
using System.Linq;

using UnityEngine;

[RequireComponent(typeof(UsableEntity))]
[RequireComponent(typeof(TriggerController))]
public class Bog : MonoBehaviour, LevelController.ILevelEntity
{
    /// <summary>
    /// State names are hashed once so Animator.Play takes an int instead of a string on every call.
    /// </summary>
    private static readonly int IDLE_HASH = Animator.StringToHash("Idle");

    private static readonly int GROWING_HASH = Animator.StringToHash("Growing");

    private static readonly int CATCHING_HASH = Animator.StringToHash("Catching");

    private static readonly int UNCATCHING_HASH = Animator.StringToHash("UnCatching");

    private static readonly int NUMBER_OF_TURN_TRAPPED = 1;

    [Tooltip("True is the Bog is already active at the beginning of the level.")]
    [SerializeField]
    private bool m_ActivateOnStart;

    [Tooltip("Animator for the bog")]
    [SerializeField]
    private Animator m_Animator;

    private bool m_IsActive;

    public bool IsActive
    {
        get { return m_IsActive; }
    }

    private void Awake()
    {
        TriggerController triggerController = GetComponent<TriggerController>();
        triggerController.RegisterTriggerEvent(OnTriggerEvent);
    }

    private void OnUseAttempt(UsableEntity.UseAttemptParam useAttemptParam)
    {
        TryToActivate(useAttemptParam.hasSucceeded);
    }

    private void OnTriggerEvent(GameObject triggerer)
    {
        // An inactive bog ignores triggerers entirely.
        if (!m_IsActive)
        {
            return;
        }

        MovementModifier movementModifierOfTriggerer = triggerer.GetComponent<MovementModifier>();
        // Only triggerers with a MovementModifier are caught; others neither play Catching nor are
        // changed.
        if (movementModifierOfTriggerer != null)
        {
            if (m_Animator != null)
            {
                m_Animator.Play(CATCHING_HASH);
            }

            movementModifierOfTriggerer.AddNumberOfTurn(NUMBER_OF_TURN_TRAPPED);
        }
    }

    private void TryToActivate(bool successfulUse)
    {
        // A failed use, or a bog that is already active, leaves state and animation unchanged, so
        // Growing plays at most once per activation.
        if (successfulUse == false || m_IsActive)
        {
            return;
        }

        m_IsActive = true;

        if (m_Animator != null)
        {
            m_Animator.Play(GROWING_HASH);
        }

        TriggerController triggerCtrl = GetComponent<TriggerController>();
        NavigationCube.Face cubeFaceForBog = NavigationCube.GetCubeFaceOwningEntity(gameObject);
        // Entities already on the bog's face are filtered by tag through the TriggerController and
        // each passed to OnTriggerEvent.
        var triggerersInTheSameCube =
            cubeFaceForBog.GetEntities().Where((GameObject arg) => { return triggerCtrl.IsTagATriggerer(arg.tag); });
        foreach (GameObject entityToBeCaught in triggerersInTheSameCube)
        {
            OnTriggerEvent(entityToBeCaught);
        }
    }

    private void OnEntityRemovedFromFace(NavigationCube.AddRemoveFaceEntityMessageArgs argParam)
    {
        if (!m_IsActive)
        {
            return;
        }

        TriggerController triggerCtrl = GetComponent<TriggerController>();
        // Entities that leave without a triggerer tag are ignored.
        if (!triggerCtrl.IsTagATriggerer(argParam.Entity.tag))
        {
            return;
        }

        NavigationCube.Face cubeFaceForBog = NavigationCube.GetCubeFaceOwningEntity(gameObject);
        // UnCatching plays only when no entity with a triggerer tag remains on the face.
        bool isAnoterTriggererStillOnBog =
            cubeFaceForBog.GetEntities().Where((GameObject arg) => { return triggerCtrl.IsTagATriggerer(arg.tag); }).
                Any();
        if (m_Animator != null && !isAnoterTriggererStillOnBog)
        {
            m_Animator.Play(UNCATCHING_HASH);
        }
    }

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        return new LevelController.StateData() { { "IsActive", m_IsActive } };
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        // The saved flag is applied first, so a bog loaded as active makes TryToActivate return
        // early and skips Growing; without ActivateOnStart, Idle plays whatever flag was loaded.
        m_IsActive = (bool)stateData["IsActive"];

        if (m_ActivateOnStart)
        {
            TryToActivate(true);
        } else
        {
            if (m_Animator != null)
            {
                m_Animator.Play(IDLE_HASH);
            }
        }
    }
}
