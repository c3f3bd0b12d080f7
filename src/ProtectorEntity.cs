/*
 * Runs a protector as a turn-based state machine. The NPC think phase advances its state, and the
 * NPC action phase plays the matching animation and drives its weapon group. A weapon group
 * reports the player through OnPlayerTriggered, which moves an idle protector to ALERT. The
 * following think phases lead to ATTACK, then a vulnerable rest, then a protected rest, and back
 * to IDLE. The CurrentState setter records the previous state, which the action phase uses to act
 * only on the first turn of each rest.
 */
using UnityEngine;
using System.Collections;

public class ProtectorEntity : MonoBehaviour, LevelController.ILevelEntity
{
    public enum State
    {
        IDLE,
        ALERT,
        ATTACK,
        VULNERABLE_REST,
        PROTECTED_REST,   // Similar to VULNERABLE_REST but cannot be hurt.
        DEAD
    }

    /// <summary>
    /// With 5, the counter reads 1, 2, 3, 4, 5 on successive think phases, and the next think phase
    /// switches to PROTECTED_REST. So VULNERABLE_REST lasts five think phases.
    /// </summary>
    [Tooltip("How many turn for Rest")]
    [SerializeField]
    int m_NeedTurnCountForRest = 5;

    /// <summary>
    /// With 2, the protected rest lasts two think phases (counter 1, then 2) before IDLE.
    /// </summary>
    [SerializeField]
    [Tooltip("How many turn for Protect Rest")]
    private int m_NeedTurnCountForProtectRest = 2;

    private ProtectorWeaponGroup m_AlertedWeaponGroup;    // The weapon group that is alerting the weapon.
	private PlayerController m_PlayerController;          // The instance of player controller. 
    private Animator m_Animator;                          // A Animator component in children object.
    private bool m_IsActive = true;                       // Is protector active? When it is dead, the protector will not be active.
    private int m_TurnCount;                              // The num of turn count for rest or protect rest.

    // Constants    
    private const string ATTACK_DIRECTION_INTEGER = "Direction";     
    private const string ATTACK_END_TRIGGER_NAME = "AttackEnd";
    private const string ATTACK_START_TRIGGER_NAME = "AttackStart";
    private const string DETECTION_TRIGGER_NAME = "Detection";
    private const string DIE_TRIGGER_NAME = "Die";
    private const string IDLE_TRIGGER_NAME = "Idle";

    // States logics and variable
    private State m_CurrentState;
    private State m_PreviousState;

    public State CurrentState 
    {
	    get { return m_CurrentState; }
        // Assigning even the same state overwrites m_PreviousState. After the first repeated
        // VULNERABLE_REST turn, the previous state is therefore no longer ATTACK.
        set 
        {
            m_PreviousState = m_CurrentState;
            m_CurrentState = value;
        }
    }

    void Awake()
    {
        m_Animator = GetComponentInChildren<Animator>();
    }

    void Start()
    {
        m_PlayerController = PlayerController.OptionnalInstance;
    }

    #region EnvironmentAction/Think
    void OnNPCTurnAction()
    {
        if (CurrentState == State.ATTACK)
        {
            Attack();
        }

        // Attack -> vurenable_rest change, because the animation for resting is so long, so now wait for animation ends.
        if (CurrentState == State.VULNERABLE_REST && m_PreviousState == State.ATTACK) 
        {
            // Wait until player stop moving to enter rest to allow a counter
            StartCoroutine(WaitForPlayerToStopMovingBeforeRest(true));
        }
        else if (CurrentState == State.PROTECTED_REST && m_PreviousState == State.VULNERABLE_REST)
        {
            // Wait until player stop moving before resting
            StartCoroutine(WaitForPlayerToStopMovingBeforeRest(false));
        }
        else
        {
            // Every other case finishes the action phase at once. This includes ATTACK after its
            // Attack call, IDLE, DEAD, and any later rest turn.
            TurnManager.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_NPC, OnNPCTurnAction);
        }
    }

    /// <summary>
    /// Holds the NPC action phase open. It reports the action finished only after resting, once the
    /// player's position has stayed the same across two consecutive frames. The first yield lets
    /// the player's own action update move it first. With no player controller, it rests and
    /// finishes in the same frame.
    /// </summary>
    IEnumerator WaitForPlayerToStopMovingBeforeRest(bool isVulnerable)
    {
        if (m_PlayerController != null)
        {
            Vector3 entityPosition = m_PlayerController.transform.position;

            // Wait a frame to make sure that the action update of the player controller had occured
            yield return null;

            // Wait until the position stop changing
            while (m_PlayerController.transform.position != entityPosition)
            {
                entityPosition = m_PlayerController.transform.position;
                yield return null;
            }
        }

        // Passing true makes the weapon group toggle its lasers. Passing false only triggers the
        // AttackEnd animation.
        Rest(isVulnerable);
        TurnManager.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_NPC, OnNPCTurnAction);
    }

    void OnNPCTurnThink()
    {
        if (m_IsActive)
        {
            if (CurrentState == State.ALERT && m_AlertedWeaponGroup != null)
            {
                CurrentState = State.ATTACK;
            }
            else if (CurrentState == State.ATTACK)
            {
                // Starting at 1 makes VULNERABLE_REST last exactly m_NeedTurnCountForRest think
                // phases.
                m_TurnCount = 1;
                CurrentState = State.VULNERABLE_REST;   
            }
            else if (CurrentState == State.VULNERABLE_REST)
            {
                if (m_TurnCount >= m_NeedTurnCountForRest) 
                {
                    m_TurnCount = 1;
                    CurrentState = State.PROTECTED_REST;
                }
                else 
                {
                    m_TurnCount++;
                    CurrentState = State.VULNERABLE_REST;
                }
            }
            else if (CurrentState == State.PROTECTED_REST)
            {
                if (m_TurnCount >= m_NeedTurnCountForProtectRest)
                {
                    m_TurnCount = 0;
                    CurrentState = State.IDLE;
                }
                else
                {
                    m_TurnCount++;
                    CurrentState = State.PROTECTED_REST;
                }      
            }            
        }

        // This is reported even when the protector is inactive, so a dead protector does not block
        // the NPC think phase.
        TurnManager.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_NPC, OnNPCTurnThink);
    }
    #endregion

    // Called by the protector weapon group when player is spotted.
    public void OnPlayerTriggered(ProtectorWeaponGroup weaponGroup, ProtectorWeaponGroup.AttackDirection attackDirection)
    {
        // Only an idle, living protector reacts. Triggers during alert, attack or rest are
        // ignored, and the group stored first is kept.
        if (m_IsActive && CurrentState == State.IDLE)
        {
            m_AlertedWeaponGroup = weaponGroup;

            int attackDirectionValue = 0;
            switch (attackDirection)
            {
                case ProtectorWeaponGroup.AttackDirection.FRONT:
                    // Animator Direction values are FRONT 3, LEFT 1 and RIGHT 2. Any other value
                    // leaves 0.
                    attackDirectionValue = 3;
                    break;

                case ProtectorWeaponGroup.AttackDirection.LEFT:
                    attackDirectionValue = 1;
                    break;

                case ProtectorWeaponGroup.AttackDirection.RIGHT:
                    attackDirectionValue = 2;
                    break;
            }

            m_Animator.SetInteger(ATTACK_DIRECTION_INTEGER, attackDirectionValue);

            Alert();
        }
    }

    public void Die(ProtectorWeaponGroup protectorWeaponGroup)
    {
        // After this, the think phase skips every transition because m_IsActive is false.
        m_Animator.SetTrigger(DIE_TRIGGER_NAME);
        m_IsActive = false;
        CurrentState = State.DEAD;
    }

    private void Rest(bool isVulnerable)
    {
        if (isVulnerable)
        {
            // Uses the group stored at alert time. It is non-null here because ATTACK is only
            // entered from ALERT with a group set.
            m_AlertedWeaponGroup.Rest();
        }
        else 
        {
            m_Animator.SetTrigger(ATTACK_END_TRIGGER_NAME);
        }
    }

    private void Alert()
    {
        CurrentState = State.ALERT;
        m_Animator.SetTrigger(DETECTION_TRIGGER_NAME);
    }

    private void Attack()
    {
        m_Animator.SetTrigger(ATTACK_START_TRIGGER_NAME);
        m_AlertedWeaponGroup.Attack();
    }

    #region ILevelEntity
    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        return null;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        // Register as listener as NPC phases
        TurnManager.Instance.Register(TurnManager.Faction.FACTION_NPC, OnNPCTurnThink, OnNPCTurnAction);  
        m_IsActive = true;
        m_TurnCount = 0;
        // These fields are written directly, bypassing the setter, so both the current and the
        // previous state start as IDLE.
        m_CurrentState = State.IDLE;
        m_PreviousState = State.IDLE;
        m_AlertedWeaponGroup = null;

        m_Animator.SetTrigger(IDLE_TRIGGER_NAME);
    }

    #endregion
}
