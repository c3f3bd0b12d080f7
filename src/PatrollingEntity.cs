/*
 * Runs a turn-based NPC. LoadStateData registers think, action and inner-turn callbacks with
 * TurnManager, and Awake registers handlers for combat, wind and falling events. In the think
 * phase it previews the next path link; if the step is allowed and not against the wind, it
 * reserves the destination face and previews wind and attack after the move. In the action phase,
 * StartToMove waits out the wind and then walks through PathFollower.StartTurn.
 * FinishVoluntaryMoveCallback, AllMoveFinished and NotifyTurnManagerForFinishingMyTurn then report
 * the end of the turn. A pending attack defers that report to OnAttackAnimCompleteEvent.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[RequireComponent(typeof(NavigationCubeConnector))]
[RequireComponent(typeof(FightAndDeathSkill), typeof(MoveableByWind), typeof(FallingEntity))]
public class PatrollingEntity : MonoBehaviour, LevelController.ILevelEntity
{
    /// <summary>
    /// Animator parameter names; SetFloat, SetTrigger and SetInteger look parameters up by these
    /// exact strings.
    /// </summary>
    const string WALK_SPEED_FLOAT_NAME = "speed";
    const string DIE_TRIGGER_NAME = "Die";

    const string DEATH_TYPE_INTEGER_NAME = "DeathType";
    const string ATTACK_FRONT_TRIGGER_NAME = "Attack (Front)";
    const string ATTACK_SAME_TILE_TRIGGER_NAME = "Attack (Same)";
    const string WIND_MOVESTART_TRIGGER_NAME = "MoveStart (Wind)";
    const string WIND_MOVEEND_TRIGGER_NAME = "MoveEnd (Wind)";
    const string FALL_END_TRIGGER_NAME = "Fall (End)";
    const string INITIALIZE_TRIGGER_NAME = "initialize";

    const float ANIM_WALK_SPEED = 0.8f; //This animation contains slight drift, so slowing it down a little bit.

    PathFollower m_OptionalPathFollower = null;
    List<GameObject> m_BlockerExcludeList = null;
    Animator m_Animator = null;
    MoveableByWind m_MoveByWind = null;

    /// <summary>
    /// Carries the think phase's wind check into StartToMove, which does not walk when it is set.
    /// </summary>
    bool m_IsStepAgainstWind = false;
    /// <summary>
    /// True only after think previewed a move and reserved the destination.
    /// FinishVoluntaryMoveCallback uses it to decide whether after-move wind is processed.
    /// </summary>
    bool m_HasDecidedToMoveInThinkingPhase = false;

    protected FightAndDeathSkill m_FightAndDeathSkill = null;
    protected PetrifieableEntity m_Petrifieable = null;
    MovingEntityMonitor m_OptionnalMovingMonitor = null;

    void Awake()
    {
        m_Animator = GetComponentInChildren<Animator>(true);
        m_OptionalPathFollower = GetComponent<PathFollower>();
        m_FightAndDeathSkill = GetComponent<FightAndDeathSkill>();

        // Attacks and deaths from FightAndDeathSkill reach this class only through these
        // delegates.
        m_FightAndDeathSkill.RegisterAttackingDelegate(Attack);
        m_FightAndDeathSkill.RegisterDyingDelegate(Die);

        m_MoveByWind = GetComponent<MoveableByWind>();

        m_MoveByWind.RegisterBlewCallbacks(OnWindBlewStart, OnWindBlewEnd);

        FallingEntity falling = GetComponent<FallingEntity>();
        if (falling != null)
            falling.RegisterFallingDelegates(OnFallingEnd);

        m_OptionnalMovingMonitor = GetComponent<MovingEntityMonitor>();

        m_Petrifieable = GetComponent<PetrifieableEntity>();

        m_BlockerExcludeList = new List<GameObject>() { gameObject };

        //PathFollower will reset entity's transform on loading, so we don't have to have this class record through ILevelEntity.
        if (GetComponent<PathFollower>() == null)
            GetComponent<NavigationCubeConnector>().WillResetMyTransformDuringLoading = true;
    }

    void OnFallingEnd(bool hasfallentobottom)
    {
        m_Animator.SetTrigger(FALL_END_TRIGGER_NAME);
    }

    void Attack(FightAndDeathSkill.AttackStep currentStep)
    {
        if (m_FightAndDeathSkill.CurrentAction.ActionForThisTurn == FightAndDeathSkill.ActionType.ATTACK_IN_FRONT)
            m_Animator.SetTrigger(ATTACK_FRONT_TRIGGER_NAME);
        else if (m_FightAndDeathSkill.CurrentAction.ActionForThisTurn == FightAndDeathSkill.ActionType.ATTACK_ON_MY_TILE)
            m_Animator.SetTrigger(ATTACK_SAME_TILE_TRIGGER_NAME);
    }

    /// <summary>
    /// A before-move attack outside the inner phase continues into the move. Any other finished
    /// attack ends this entity's turn.
    /// </summary>
    public void OnAttackAnimCompleteEvent()
    {
        if (m_FightAndDeathSkill.CurrentAttackStep == FightAndDeathSkill.AttackStep.BEFORE_MOVE && !MonoSingleton<TurnManager>.Instance.IsInnerPhase)
            StartCoroutine(StartToMove());
        else
            NotifyTurnManagerForFinishingMyTurn();
    }

    /// <summary>
    /// Reports the action finished straight away. DeathType is set before the Die trigger, so the
    /// value is in place when the trigger is read.
    /// </summary>
    void Die(FightAndDeathSkill.DeathType deathType, GameObject killer)
    {
        MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_NPC, OnNPCTurnAction);

        m_Animator.SetInteger(DEATH_TYPE_INTEGER_NAME, (int)deathType);
        m_Animator.SetTrigger(DIE_TRIGGER_NAME);
    }

    void OnWindBlewStart()
    {
        // Cancels any running MatchTarget without completing it, then starts the wind animation.
        m_Animator.InterruptMatchTarget(false);
        m_Animator.SetTrigger(WIND_MOVESTART_TRIGGER_NAME);
    }

    void OnWindBlewEnd(MoveableByWind mbw)
    {
        // The end of a wind push is treated as the end of all movement for this turn.
        AllMoveFinished();
    }

    /////////////////////////////////////////////////////////////////
    void OnInnerTurnAction()
    {
        // Inner turns never walk. A living, non-petrified entity runs its before-move action and
        // previews after-move with its current facing. It finishes at once unless it is being
        // blown, in which case OnWindBlewEnd finishes later. Anything else reports done
        // immediately.
        if (m_FightAndDeathSkill.IsAlive && (m_Petrifieable == null || (!m_Petrifieable.IsPetrifying && !m_Petrifieable.IsPetrified)))
        {
            m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.BEFORE_MOVE);
            m_FightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.AFTER_MOVE, transform.forward); //this is a preview state, so the result will be reflected immediately.

            if (!m_MoveByWind.IsBeingBlew)
                AllMoveFinished();
        }
        else
        {
            MonoSingleton<TurnManager>.Instance.NotifyFinishedInnerTurn(OnInnerTurnAction);
        }
    }

    void OnNPCTurnThink()
    {
        // The before-move preview runs first, even for an entity that then reports itself dead and
        // stops.
        m_FightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.BEFORE_MOVE,transform.forward);

        if (!m_FightAndDeathSkill.WasAliveAtTheBeginingOfTurn)
        {
            MonoSingleton<TurnManager>.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_NPC, OnNPCTurnThink);
            return;
        }

        m_MoveByWind.OnTurnThink(MoveableByWind.MBWStage.BEFORE_MOVE);

        // Movement is considered only when there is nothing to do before moving and the entity is
        // not petrified.
        bool allowsToMove = m_FightAndDeathSkill.ActionBeforeMove.ActionForThisTurn == FightAndDeathSkill.ActionType.NOTHING_TO_DO;

        if (m_Petrifieable != null)
            allowsToMove &= !m_Petrifieable.IsPetrified;
        
        //Test next cube by considering there are some wind.
        m_IsStepAgainstWind = false;
        // Both flags are reset on every think, so a plan never carries over to a later turn.
        m_HasDecidedToMoveInThinkingPhase = false;
        if (allowsToMove && m_OptionalPathFollower != null && m_OptionalPathFollower.isActiveAndEnabled)
        {
            // Only this object is excluded as a blocker, so other entities on the next face block
            // the step.
            NavigationCube.PathLink linkToNext = m_OptionalPathFollower.GetLinkToNextCube(m_BlockerExcludeList);
            if (linkToNext.LinkTypeValue != NavigationCube.PathLink.LinkType.NONE && linkToNext.LinkTypeValue != NavigationCube.PathLink.LinkType.BLOCKED)
            {
                m_IsStepAgainstWind = m_MoveByWind.IsLinkDirectionAgainstWind(linkToNext);
                if (!m_IsStepAgainstWind)
                {
                    m_HasDecidedToMoveInThinkingPhase = true;

                    if (m_OptionnalMovingMonitor != null)
                        m_OptionnalMovingMonitor.LogicalMovingState = true;

                    // Registers this object on the destination face during think, before it
                    // physically moves. The after-move wind and attack previews run after this.
                    linkToNext.DestinationFace.AddEntity(gameObject, true, false, true);
                    m_MoveByWind.OnTurnThink(MoveableByWind.MBWStage.AFTER_MOVE);

                    // The after-move attack preview faces along the following link, not the
                    // current facing.
                    Vector3 nextDir = m_OptionalPathFollower.GetDirectionOfNextNextCube();
                    m_FightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.AFTER_MOVE, nextDir);
                }
            }
        }

        // Think always ends by notifying TurnManager, whether or not a move was planned.
        MonoSingleton<TurnManager>.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_NPC, OnNPCTurnThink);
    }

    void OnNPCTurnAction()
    {
        // Clears the logical moving state that think may have set.
        if (m_OptionnalMovingMonitor != null)
            m_OptionnalMovingMonitor.LogicalMovingState = false;

        if (!m_FightAndDeathSkill.WasAliveAtTheBeginingOfTurn)
        {
            MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_NPC, OnNPCTurnAction);
            return;
        }

        // The switch below reads the before-move action this step settles. Types other than DIE
        // and NOTHING_TO_DO start nothing here, and the turn continues through
        // OnAttackAnimCompleteEvent.
        m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.BEFORE_MOVE);

        //Decide action.
        switch (m_FightAndDeathSkill.ActionBeforeMove.ActionForThisTurn)
        {
            // A death skips movement and goes straight to the end-of-move handling.
            case FightAndDeathSkill.ActionType.DIE:
                FinishVoluntaryMoveCallback();
                break;
            case FightAndDeathSkill.ActionType.NOTHING_TO_DO:
                //Start preceding to a next cube if it's possible.
                StartCoroutine(StartToMove());
                break;
        }
    }

    /// <summary>
    /// Shared by the action phase and by OnAttackAnimCompleteEvent after a before-move attack.
    /// Before-move wind acts first, and the coroutine yields one frame at a time until the entity
    /// is no longer blown.
    /// </summary>
    IEnumerator StartToMove()
    {
        //Move and attack.
        m_MoveByWind.OnTurnAction(MoveableByWind.MBWStage.BEFORE_MOVE);

        while (m_MoveByWind.IsBeingBlew)
            yield return null;

        //If this can be restrained and actually restrained, stop any movement.
        MovementModifier moveMod = GetComponent<MovementModifier>();
        // Walks unless a MovementModifier reports a restraint; a step against the wind
        // is dropped.
        if (m_OptionalPathFollower != null && m_OptionalPathFollower.isActiveAndEnabled && (moveMod == null || !moveMod.IsEntityRestrained()) && !m_IsStepAgainstWind)
        {
            if (m_OptionnalMovingMonitor != null)
                m_OptionnalMovingMonitor.IsGoingToMove = true;

            // If the after-move action is DIE, the step is forced past blockers and link-type
            // checks.
            bool forceMove = m_FightAndDeathSkill.ActionAfterMove.ActionForThisTurn == FightAndDeathSkill.ActionType.DIE;
            m_OptionalPathFollower.StartTurn(FinishVoluntaryMoveCallback, forceMove);
            // The walk speed is set only for WALK links; CurrentLinkType is NONE when StartTurn
            // started no movement.
            if (m_OptionalPathFollower.CurrentLinkType == NavigationCube.PathLink.LinkType.WALK)
                m_Animator.SetFloat(WALK_SPEED_FLOAT_NAME, ANIM_WALK_SPEED);
        }
        else
        {
            FinishVoluntaryMoveCallback();
        }
    }

    /// <summary>
    /// Passed to StartTurn as the node-reached callback and also called directly when no move
    /// happens. If no move was planned, or after-move wind does not blow, the turn finishes here;
    /// otherwise OnWindBlewEnd finishes it.
    /// </summary>
    void FinishVoluntaryMoveCallback()
    {
        if (m_FightAndDeathSkill.IsAlive)
        {
            //Idle this NPC.
            m_Animator.SetFloat(WALK_SPEED_FLOAT_NAME, 0.0f);
        }

        //If move has happened and wind is blowing, wait for it to finish.
        if (!m_HasDecidedToMoveInThinkingPhase || m_MoveByWind.OnTurnAction(MoveableByWind.MBWStage.AFTER_MOVE) == MoveableByWind.MBWActionState.NOT_BLOWN)
        {
            //Otherwise, all moves has finished.
            AllMoveFinished();
        }
    }

    void AllMoveFinished()
    {
        // Runs the after-move action. If it is an attack, the end-of-turn report waits for
        // OnAttackAnimCompleteEvent.
        m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.AFTER_MOVE);

        if (!m_FightAndDeathSkill.ActionAfterMove.IsAttacking)
            NotifyTurnManagerForFinishingMyTurn();
    }

    void NotifyTurnManagerForFinishingMyTurn()
    {
        // Reports to whichever phase is running, passing the callback registered for that phase.
        if (MonoSingleton<TurnManager>.Instance.IsInnerPhase)
            MonoSingleton<TurnManager>.Instance.NotifyFinishedInnerTurn(OnInnerTurnAction);
        else
            MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_NPC, OnNPCTurnAction);
    }

    /////////////////////////////////////////////////////////////////
    //implementation of LevelController.ILevelEntity

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        LevelController.StateData data = new LevelController.StateData();

        //if this follower exists, PathFollower will handle transform saving, I can only record my death state.
        //if not, I can just save my transform.
        if (GetComponent<PathFollower>() == null)
            data.RecordTransformData("transform", transform);

        return data;
    }

    /// <summary>
    /// TurnManager registration happens here on every load, not in Awake.
    /// </summary>
    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        //Delegation
        MonoSingleton<TurnManager>.Instance.Register(TurnManager.Faction.FACTION_NPC, OnNPCTurnThink, OnNPCTurnAction, false);
        MonoSingleton<TurnManager>.Instance.RegisterInnerTurn(TurnManager.InnerFaction.FACTION_ACTOR, OnInnerTurnAction);

        //Local variables
        RootMovementController rmc = GetComponentInChildren<RootMovementController>(true);
        // Resets the root movement controller found among the children, if there is one.
        if (rmc != null)
            rmc.ResetAllParameters();

        // Mirrors SaveStateData, which saves the transform only when there is no PathFollower.
        if (GetComponent<PathFollower>() == null)
            stateData.ApplyToNativeTransform("transform", transform);

        m_IsStepAgainstWind = false;
        m_HasDecidedToMoveInThinkingPhase = false;

        //Animator settings.
        if (m_Animator != null)
            m_Animator.SetTrigger(INITIALIZE_TRIGGER_NAME);

        // For the current section, the collider is toggled off and on. Its enabled state is
        // unchanged, but physics removes it and adds it back.
        if (isCurrentSection)
        {
            Collider collider = this.gameObject.GetComponent<Collider>();
            collider.enabled = !collider.enabled;
            collider.enabled = !collider.enabled;
        }
    }
}
