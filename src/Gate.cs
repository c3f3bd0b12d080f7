/*
 * Drives a gate whose open state is split into a logical value, flipped first, and an actual value
 * copied from it afterwards, with animation, FX and blocking entities following. An event or a
 * successful use flips the logical state and arms the auto-close countdown, and the managed
 * BlockingEntities are disabled or reset to match. Player-turn think counts down, and action
 * closes and locks the gate at zero, playing the about-to-close state. The activation coroutine
 * plays the open or close effects, waits the clip length and then reports the action finished, as
 * OnTurnAction does when idle.
 */
using System.Collections;

using UnityEngine;

/**
 * Path blocker with a visual open/close state, being able to block shots, etc.
 */
public class Gate : ActivablePathLinkBlocker
{
    [Tooltip("The animator that will animate the opening and closing of the door.")]
    [SerializeField]
    private Animator m_GateAnimator;

    /// <summary>
    /// Set while PlayActivatingAnim runs; OnTurnAction withholds its finish notice until the
    /// coroutine sends it.
    /// </summary>
    private bool m_IsPlayingAnimation;
    /// <summary>
    /// True only for closes started by the countdown, which play Gate_AboutToClose instead of
    /// Gate_Closed.
    /// </summary>
    private bool m_ShouldPlayPreCloseAnim;

    [Tooltip("The number of turn before this gate is closed again (after being opened).\n0 to stay open.")]
    [SerializeField]
    private int m_NumberOfTurnBeforeBeingClosedAgain;

    /// <summary>
    /// Turns left before the gate closes itself; -1 means no countdown is running.
    /// </summary>
    private int m_RemainingTurns = -1;

    [Tooltip("Blocking entities this door is managing")]
    [SerializeField]
    private BlockingEntity[] m_BlockingEntities;

    /// <summary>
    /// Holds the entity let through on the previous blocking query; see
    /// BlockingEntityExtraCondition.
    /// </summary>
    private BlockingEntity m_LastBlockingEntityTested;

    [Tooltip("The FX will be played when gate is open")]
    [SerializeField]
    ParticleSystem m_OpenFX;

    [Tooltip("The FX will be played when gate is closed.")]
    [SerializeField]
    ParticleSystem m_CloseFX;

    protected override void Awake()
    {
        base.Awake();

        EventListener eventList = GetComponent<EventListener>();
        if (eventList != null)
        {
            // ToggleGatePreEventAlert flips the logical state and ToggleGate applies it;
            // OnUseAttempt calls them in the same order.
            eventList.Register(ToggleGate, ToggleGatePreEventAlert);
        }

        foreach (BlockingEntity aBlockingEntity in m_BlockingEntities)
        {
            aBlockingEntity.Register(BlockingEntityExtraCondition);
        }
    }

    private void OnTurnThink()
    {
        if (IsLogicalOpen && m_NumberOfTurnBeforeBeingClosedAgain > 0 && m_RemainingTurns > 0)
        {
            m_RemainingTurns--;
        }

        MonoSingleton<TurnManager>.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_PLAYER, OnTurnThink);
    }

    private void OnTurnAction()
    {
        // Example with a limit of 3: opening sets 2, two thinks bring it to 0, and the second
        // action closes. Both this check and the countdown need a limit above 0.
        if (IsOpen && m_NumberOfTurnBeforeBeingClosedAgain > 0 && m_RemainingTurns == 0)
        {
            ReactivateGate();
        }

        if (m_IsPlayingAnimation == false)
        {
            MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_PLAYER, OnTurnAction);
        }
    }

    private void ReactivateGate()
    {
        UsableEntity tempUsableComponent = GetComponent<UsableEntity>();
        if (tempUsableComponent != null)
        {
            tempUsableComponent.IsLocked = true;
        }

        // -1 stops the equals-zero check in OnTurnAction from matching again; the flag makes the
        // coming close play Gate_AboutToClose.
        m_RemainingTurns = -1;
        m_ShouldPlayPreCloseAnim = true;
        IsOpen = false;
    }

    protected override void TriggerActivationTransition()
    {
        // Skips the animation while the logical and actual states differ, that is between the
        // pre-alert and the toggle.
        if (IsLogicalOpen != IsActualOpen)
        {
            return;
        }

        StartCoroutine(PlayActivatingAnim(m_ShouldPlayPreCloseAnim));
    }

    private void PlayCloseEffect(bool shouldPlayPreCloseAnim, bool shouldForceAnimStateRestart = false)
    {
        if (m_GateAnimator != null)
        {
            // Forcing a restart plays the state at normalized time 1, its end, so the gate shows
            // its settled pose at once.
            string stateName = shouldPlayPreCloseAnim ? "Gate_AboutToClose" : "Gate_Closed";
            if (shouldForceAnimStateRestart)
            {
                m_GateAnimator.Play(stateName, -1, 1f);
            } else
            {
                m_GateAnimator.Play(stateName);
            }
        }

        if (m_OpenFX != null)
        {
            m_OpenFX.Stop();
        }

        if (m_CloseFX != null)
        {
            m_CloseFX.Play();
        }
    }

    private void PlayOpenEffect(bool shouldForceAnimStateRestart = false)
    {
        if (m_GateAnimator != null)
        {
            if (shouldForceAnimStateRestart)
            {
                m_GateAnimator.Play("Gate_Open", -1, 1f);
            } else
            {
                m_GateAnimator.Play("Gate_Open");
            }
        }

        if (m_OpenFX != null)
        {
            m_OpenFX.Play();
        }

        if (m_CloseFX != null)
        {
            m_CloseFX.Stop();
        }
    }

    IEnumerator PlayActivatingAnim(bool shouldPlayPreCloseAnim)
    {
        m_IsPlayingAnimation = true;

        // OnGateClosing and OnGateClosed go to every component on this GameObject, only when the
        // gate is closing, and need no receiver.
        if (IsOpen == false)
        {
            SendMessage("OnGateClosing", SendMessageOptions.DontRequireReceiver);
        }

        if (m_GateAnimator != null)
        {
            if (IsOpen)
            {
                PlayOpenEffect();
            } else
            {
                PlayCloseEffect(shouldPlayPreCloseAnim);
            }

            // Waits for the length of the state just played, read once the state change has been
            // applied.
            yield return null;
            float clipDuration = m_GateAnimator.GetCurrentAnimatorStateInfo(0).length;
            yield return new WaitForSeconds(clipDuration);
        }

        if (IsOpen == false)
        {
            SendMessage("OnGateClosed", SendMessageOptions.DontRequireReceiver);
        }

        m_IsPlayingAnimation = false;
        MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_PLAYER, OnTurnAction);
    }

    private void ToggleGatePreEventAlert()
    {
        // Opening or closing by event or use plays the plain Gate_Closed state.
        m_ShouldPlayPreCloseAnim = false;

        IsLogicalOpen = !IsLogicalOpen;

        if (IsLogicalOpen)
        {
            // Example: a limit of 1 gives 0 here, so the next player action closes the gate with
            // no think needed; a limit of 0 gives -1, and the gate stays open.
            m_RemainingTurns = m_NumberOfTurnBeforeBeingClosedAgain - 1;
        }
    }

    private void ToggleGate()
    {
        IsActualOpen = IsLogicalOpen;
    }

    public void OnUseAttempt(UsableEntity.UseAttemptParam useParam)
    {
        if (useParam.hasSucceeded)
        {
            ToggleGatePreEventAlert();
            ToggleGate();
        }
    }

    /// <summary>
    /// Void-shot and line-of-sight blockers pass through unchanged. Other queries alternate: a true
    /// query with nothing stored stores the entity and answers false, and the next query, for any
    /// entity, clears the store and returns its own value. Example: three true queries give false,
    /// true, false.
    /// </summary>
    private bool BlockingEntityExtraCondition(BlockingEntity blockingEntity, bool isBlocking)
    {
        if (blockingEntity.IsSupposedToBlock(BlockingEntity.BlockingType.BLOCK_VOID_SHOOT) ||
            blockingEntity.IsSupposedToBlock(BlockingEntity.BlockingType.BLOCK_LINE_OF_SIGHT))
        {
            return isBlocking;
        }

        if (m_LastBlockingEntityTested != null || isBlocking == false)
        {
            m_LastBlockingEntityTested = null;
            return isBlocking;
        }

        m_LastBlockingEntityTested = blockingEntity;
        return false;
    }

    protected override bool IsLogicalOpen
    {
        get
        {
            return base.IsLogicalOpen;
        }

        // Opening disables every blocking type of each managed BlockingEntity and closing resets
        // them, so blocking follows the logical state, not the animation.
        set
        {
            base.IsLogicalOpen = value;
            if (IsLogicalOpen)
            {
                foreach (BlockingEntity aBlockingEntity in m_BlockingEntities)
                {
                    aBlockingEntity.DisableAllBlockingTypes();
                }
            } else
            {
                foreach (BlockingEntity aBlockingEntity in m_BlockingEntities)
                {
                    aBlockingEntity.ResetAllBlockingTypes();
                }
            }
        }
    }

    public override void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        MonoSingleton<TurnManager>.Instance.Register(TurnManager.Faction.FACTION_PLAYER, OnTurnThink, OnTurnAction,
                                                     shouldCallImmediately:false);
        m_ShouldPlayPreCloseAnim = false;

        base.LoadStateData(stateData, isCurrentSection);
        // Drops any alternation left half-finished in BlockingEntityExtraCondition.
        m_LastBlockingEntityTested = null;
        m_IsPlayingAnimation = false;
        // A loaded gate jumps to the end of its open or closed state. An open gate gets the full
        // limit, one turn more than after a toggle, and a closed one gets no countdown.
        if (IsOpen)
        {
            PlayOpenEffect(true);

            m_RemainingTurns = m_NumberOfTurnBeforeBeingClosedAgain;
        } else
        {
            PlayCloseEffect(false, true);
            m_RemainingTurns = -1;
        }
    }
}
