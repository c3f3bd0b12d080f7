/*
 * Opens a path blocker for a set number of turns and then closes it again, with a BlockingEntity
 * and an Animator kept in step. An EventListener event or a successful use calls OpenGate, which
 * sets the countdown and marks the toggler reachable; the IsReachable setter turns every blocking
 * type of the sibling BlockingEntity off, or back on when unreachable. Each player turn, think
 * counts down and action closes and locks the toggler once the count reaches zero. While the
 * activation coroutine runs, it reports the action finished to the TurnManager in place of
 * OnTurnAction.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.Serialization;

/**
 * Blocker toggler. Can be activated and completly remove a Path Blocker powers.
 */
public class BlockerToggler : ActivableNavigationFaces
{
    [FormerlySerializedAs("m_GateAnimator")]
    [SerializeField]
    private Animator m_BlockerAnimator;

    [SerializeField]
    private bool m_UseMultipleStateAnimations;

    /// <summary>
    /// Set while PlayActivatingAnim runs; OnTurnAction withholds its finish notice then, and the
    /// coroutine sends it at the end.
    /// </summary>
    private bool m_IsPlayingAnimation;

    [Tooltip("The number of turn before this blocker toggler is closed again (after being opened).\n0 to stay open.")]
    [SerializeField]
    private int m_NumberOfTurnBeforeBeingClosedAgain;

    /// <summary>
    /// Turns left open; set to -1 when a closed state is loaded.
    /// </summary>
    private int m_RemainingTurns;

    [SerializeField]
    private string m_DefaultStateName = string.Empty;

    private void Awake()
    {
        EventListener eventList = GetComponent<EventListener>();
        if (eventList != null)
        {
            eventList.Register(OpenGate);
        }
    }

    private void OnTurnThink()
    {
        // Counts down only while open with a positive limit; a limit of 0 leaves the blocker open
        // for good.
        if (IsReachable && m_NumberOfTurnBeforeBeingClosedAgain > 0 && m_RemainingTurns > 0)
        {
            m_RemainingTurns--;
        }

        MonoSingleton<TurnManager>.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_PLAYER, OnTurnThink);
    }

    private void OnTurnAction()
    {
        if (m_BlockerAnimator != null)
        {
            m_BlockerAnimator.SetInteger("TurnsLeft", m_RemainingTurns);
        }

        // Example with a limit of 2: OpenGate sets 2, the next two thinks bring it to 1 and then
        // 0, and the second action closes the blocker while TurnsLeft reads 0.
        if (IsReachable && m_NumberOfTurnBeforeBeingClosedAgain > 0 && m_RemainingTurns <= 0)
        {
            ReactivateGate();
        }

        if (m_IsPlayingAnimation == false)
        {
            MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_PLAYER, OnTurnAction);
        }
    }

    /// <summary>
    /// Locks the UsableEntity, if present, before clearing reachability, which restores all
    /// blocking types through the setter.
    /// </summary>
    private void ReactivateGate()
    {
        UsableEntity tempUsableComponent = GetComponent<UsableEntity>();
        if (tempUsableComponent != null)
        {
            tempUsableComponent.IsLocked = true;
        }

        IsReachable = false;
    }

    protected override void TriggerActivationTransition(bool isInitState)
    {
        StartCoroutine(PlayActivatingAnim());
    }

    /// <summary>
    /// With no animator, or in multiple-state mode, there is no yield, so the whole coroutine
    /// including the finish notice runs inside StartCoroutine. OnGateClosing and OnGateClosed reach
    /// every component on this GameObject, and only when closing.
    /// </summary>
    IEnumerator PlayActivatingAnim()
    {
        m_IsPlayingAnimation = true;

        if (IsReachable == false)
        {
            SendMessage("OnGateClosing", SendMessageOptions.DontRequireReceiver);
        }

        if (m_BlockerAnimator != null && m_UseMultipleStateAnimations == false)
        {
            if (IsReachable)
            {
                m_BlockerAnimator.Play("Gate_Open");
            } else
            {
                m_BlockerAnimator.Play("Gate_Closed");
            }

            // Waits for the length of the state just played, read once the state change has been
            // applied.
            yield return null;
            float clipDuration = m_BlockerAnimator.GetCurrentAnimatorStateInfo(0).length;
            yield return new WaitForSeconds(clipDuration);
        }

        if (IsReachable == false)
        {
            SendMessage("OnGateClosed", SendMessageOptions.DontRequireReceiver);
        }

        m_IsPlayingAnimation = false;
        MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_PLAYER, OnTurnAction);
    }

    /// <summary>
    /// Opening while already open restarts the countdown. TurnsLeft is set one above the limit here
    /// and holds that value until the next action writes the live count.
    /// </summary>
    private void OpenGate()
    {
        m_RemainingTurns = m_NumberOfTurnBeforeBeingClosedAgain;

        IsReachable = true;

        if (m_BlockerAnimator != null)
        {
            m_BlockerAnimator.SetInteger("TurnsLeft", m_NumberOfTurnBeforeBeingClosedAgain + 1);
            m_BlockerAnimator.SetTrigger("Open");
        }
    }

    public void OnUseAttempt(UsableEntity.UseAttemptParam useParam)
    {
        // A failed use changes nothing; a successful one always opens and never closes.
        if (useParam.hasSucceeded == false)
        {
            return;
        }

        OpenGate();
    }

    public override bool IsReachable
    {
        get
        {
            return base.IsReachable;
        }

        // True disables every blocking type of the sibling BlockingEntity and false resets them;
        // with no BlockingEntity only the base value changes.
        set
        {
            base.IsReachable = value;
            BlockingEntity blockComp = GetComponent<BlockingEntity>();
            if (blockComp != null)
            {
                if (value)
                {
                    blockComp.DisableAllBlockingTypes();
                } else
                {
                    blockComp.ResetAllBlockingTypes();
                }
            }
        }
    }

    /// <summary>
    /// Registers for player turns before the base load, then clears an animation flag that may be
    /// left from before the reload. In single-state mode the open or closed state plays from its
    /// start, and the countdown becomes the full limit or -1.
    /// </summary>
    public override void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        MonoSingleton<TurnManager>.Instance.Register(TurnManager.Faction.FACTION_PLAYER, OnTurnThink, OnTurnAction,
                                                     shouldCallImmediately:false);
        base.LoadStateData(stateData, isCurrentSection);
        m_IsPlayingAnimation = false;
        if (m_BlockerAnimator != null)
        {
            if (m_UseMultipleStateAnimations)
            {
                m_BlockerAnimator.SetInteger("TurnsLeft", m_NumberOfTurnBeforeBeingClosedAgain + 1);
                m_BlockerAnimator.Play(m_DefaultStateName);
            } else
            {
                if (IsReachable)
                {
                    m_BlockerAnimator.Play("Gate_Open", -1, 0f);

                    m_RemainingTurns = m_NumberOfTurnBeforeBeingClosedAgain;
                } else
                {
                    m_BlockerAnimator.Play("Gate_Closed", -1, 0f);
                    m_RemainingTurns = -1;
                }
            }
        }
    }
}
