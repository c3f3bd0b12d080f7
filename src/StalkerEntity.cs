/*
 * Drives a grid-based enemy through its turns. During the think phase it checks attacks and, when
 * the player is in line of sight within range, plans a path and adds itself to the next face.
 * During the action phase an explicit state machine steps through sleep toggling, pre-move attack,
 * walk, post-move attack and turn completion, chained by coroutines and callbacks. Wind, falling,
 * death and attacks arrive as callbacks from sibling components and redirect that machine. Saving
 * keeps only the transform; loading re-registers turn callbacks and resets all runtime state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/*==========================================
 * <summary>
 * Component reprensenting a Stalker entity, the second enemy entity of the
 * project.
 * </summary>
 *==========================================*/
[RequireComponent(typeof(FightAndDeathSkill), typeof(MoveableByWind))]
[RequireComponent(typeof(NavigationCubeConnector))]
public class StalkerEntity : MonoBehaviour, LevelController.ILevelEntity
{
    //-------------------------------//
    // Constants/Private attributes  //
    //-------------------------------//
    // animator
    private struct AnimatorSettings
    {
        /// <summary>
        /// Names must match the animator controller's states and parameters exactly; the wind
        /// move-start trigger must stay identical to the one EnemyFallState sets.
        /// </summary>
        public const string IDLE_STATE_NAME = "idle";
        public const string WALK_TRIGGER_NAME = "Move";
        public const string ATTACK_FRONT_TRIGGER_NAME = "Attack (Front)";
        public const string ATTACK_SAME_TILE_TRIGGER_NAME = "Attack (Same)";
        public const string DIE_TRIGGER_NAME = "Die";
        public const string DEATH_TYPE_INTEGER_NAME = "DeathType";
        public const string TOGGLE_SLEEP_TRIGGER_NAME = "toggleSleepState";
        public const string ASLEEP_STATE_NAME = "asleep";
        public const string INITIALIZE_NAME = "initialize";

        // wind
        public const string WIND_MOVESTART_TRIGGER_NAME = "MoveStart (Wind)";
        public const string WIND_MOVELOOP_TRIGGER_NAME = "MoveLoop (Wind)";
        public const string WIND_MOVEEND_TRIGGER_NAME = "MoveEnd (Wind)";

        // bool
        public const string IS_SLEEP_BOOL_NAME = "IsSleep";

        // fall
        public const string FALL_START_TRIGGER_NAME = "Fall (Start)";
        public const string FALL_END_TRIGGER_NAME = "Fall (End)";
    }

    // various fields
    private MovingEntityMonitor m_OptionnalMovingMonitor;
    /// <summary>
    /// Set by OnFallingEnd and consumed on the next entry into ASLEEP, where it triggers
    /// CompleteTurn.
    /// </summary>
    private bool m_JustFalled = false;
    /// <summary>
    /// Raised by the global wait-for-MC event; StartToMove consumes it once, holding the walk until
    /// the player's MovingEntityMonitor stops reporting IsMoving.
    /// </summary>
    private bool m_ShouldWaitForMCToStopMovingDuringNextAction = false;
    /// <summary>
    /// Facing used by the walk and by the attack checks; UpdateChase computes it from the next path
    /// step, and load resets it to transform.forward.
    /// </summary>
    private Vector3 m_PreCalculatedForward = Vector3.zero;
    /// <summary>
    /// Used twice: as the line-of-sight range when searching for a target, and as the most faces
    /// allowed to remain in the chase path before the chase is dropped.
    /// </summary>
    [SerializeField][Tooltip("Sets at how many tiles distance the Stalker will start to chase a valid target")]
    private int m_NumTilesDistanceToStartChase = 2;
    [Tooltip("Actor movement speed in meters per second.")][SerializeField]
    private float m_MoveSpeed = 2f;

    // chase feature
    private GameObject m_TargetToChase;
    /// <summary>
    /// Set in Awake to a one-element list holding the scene's PlayerEntity object; only these
    /// objects can become m_TargetToChase.
    /// </summary>
    private IEnumerable<GameObject> m_ChasableEntities;
    /// <summary>
    /// Faces still to walk toward the target; UpdateChase dequeues one per step and keeps the
    /// target's latest face as the last entry.
    /// </summary>
    private Queue<NavigationCube.Face> m_TargetToChasePath = new Queue<NavigationCube.Face>();
    /// <summary>
    /// Face occupied before the current step; passed to WalkToFace as the walk's origin.
    /// </summary>
    private NavigationCube.Face m_PrevFace = default(NavigationCube.Face);
    /// <summary>
    /// Face chosen for this turn's step; set to the entity's own face whenever it must stay put
    /// (restrained, wind against, after a fall or a wind move).
    /// </summary>
    private NavigationCube.Face m_NextTileToMoveTo = default(NavigationCube.Face);

    // healthandkillskill settings
    private FightAndDeathSkill m_FightAndDeathSkill;
    /// <summary>
    /// Results of the think-phase attack checks; OnEnterAttackState uses them to decide whether the
    /// attack animation, rather than this class, advances the state machine.
    /// </summary>
    private bool m_WillAttackBeforeMove;
    private bool m_WillAttackAfterMove;

    // move by wind feature
    private MoveableByWind m_MoveByWind;

    // fall feature
    private bool m_IsAboutToFall = false;

    // enum describing enemy state
    private enum State { DEAD, ASLEEP, WAKING_UP, FALL_ASLEEP, IDLE, PRE_MOVE_ATTACK, MOVE, POST_MOVE_ATTACK, COMPLETE_TURN};

    /// <summary>
    /// Declaration order matters: GotoNextState's default case advances by enum index, so IDLE,
    /// PRE_MOVE_ATTACK, MOVE and POST_MOVE_ATTACK each lead to the next value.
    /// </summary>
    private State m_CurrentState = State.ASLEEP;
    /// <summary>
    /// Kept by SetCurrentState; GotoNextState reads it to tell a first entry into WAKING_UP or
    /// FALL_ASLEEP from the second, and to pick where COMPLETE_TURN returns.
    /// </summary>
    private State m_PreviousState = State.ASLEEP;

    /// <summary>
    /// Plays the sleep or wake transition. It sets the toggle trigger and IsSleep, then polls
    /// animator layer 0 each frame until that layer is in idle (waking) or asleep (falling asleep),
    /// and only then advances. It is started only from GotoNextState while the state is WAKING_UP
    /// or FALL_ASLEEP, so its GotoNextState call is the second entry that leads to COMPLETE_TURN.
    /// </summary>
    IEnumerator ToggleSleepStateAnimation()
    {
        // call the toggle trigger
        var animator = Animator;
        animator.SetTrigger(AnimatorSettings.TOGGLE_SLEEP_TRIGGER_NAME);

        // gather target state
        string targetStateName = m_CurrentState == State.WAKING_UP ? AnimatorSettings.IDLE_STATE_NAME : AnimatorSettings.ASLEEP_STATE_NAME;

        if (m_CurrentState == State.WAKING_UP)
            animator.SetBool(AnimatorSettings.IS_SLEEP_BOOL_NAME, false);

        else  
            animator.SetBool(AnimatorSettings.IS_SLEEP_BOOL_NAME, true);

        // pause until animation end
        while (!(animator.GetCurrentAnimatorStateInfo(0).IsName(targetStateName)))
        {
            yield return null;
        }

        // go to next state
        GotoNextState();

        yield break;
    }

    /// <summary>
    /// Wires callbacks from sibling components; FallingEntity is optional, while MoveableByWind and
    /// FightAndDeathSkill are required by the class attributes.
    /// </summary>
    void Awake()
    {
		FallingEntity fallingEntity = GetComponent<FallingEntity>();
		if (fallingEntity != null)
		{
			fallingEntity.RegisterFallingDelegates(OnFallingEnd);
		}
		m_MoveByWind = GetComponent<MoveableByWind>();
        m_MoveByWind.RegisterBlewCallbacks(OnWindBlewStart, OnWindBlewEnd);

        InitFightAndDeathSkill();

        m_OptionnalMovingMonitor = GetComponent<MovingEntityMonitor>();

        // mip maps and material colors in editor's scenes caused problems, so we force the use of a new material
        Renderer renderer = GetComponentInChildren<Renderer>();
        renderer.material = new Material(renderer.material);

        // Careful, the following lines needs all gameobjects to be already initialized
        m_ChasableEntities = new List<GameObject>() {gameObject.scene.GetRootGameObjects().Select(arg => arg.GetComponentInChildren<PlayerEntity>(true)).First(arg => arg != null).gameObject };

        // The handler only raises a flag that is read during the next MOVE.
        Singleton<EventManager>.Instance.StartListening(MonoSingleton<GlobalParameters>.Instance.WaitForMCtoStopMovingEvent, OnWaitForMCToStopMoving, null);

        GetComponent<NavigationCubeConnector>().WillResetMyTransformDuringLoading = true;
    }

    /// <summary>
    /// Ends a fall: reports the trap faction's action finished, clears the pending fall, makes the
    /// landing face the next tile so no step is taken, and sets m_JustFalled so the next ASLEEP
    /// entry completes the turn.
    /// </summary>
    void OnFallingEnd(bool hasFallenToBottom)
    {
        MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_TRAP, OnNPCTurnAction);

        m_IsAboutToFall = false;
        m_NextTileToMoveTo = NavigationCube.GetCubeFaceOwningEntity(gameObject);
        m_JustFalled = true;

        Animator.SetTrigger(AnimatorSettings.FALL_END_TRIGGER_NAME);
    }

    void InitFightAndDeathSkill()
    {
        m_FightAndDeathSkill = GetComponent<FightAndDeathSkill>();

        // register listener for attack event
        m_FightAndDeathSkill.RegisterAttackingDelegate(OnFightAndDeathSkillAttack);
        m_FightAndDeathSkill.RegisterDyingDelegate(OnFightAndDeathSkillDie);
        
    }

    /// <summary>
    /// Death callback: cancels target matching, passes the death type to the animator as an integer
    /// and marks the state DEAD; the next GotoNextState runs COMPLETE_TURN and returns to DEAD.
    /// </summary>
    void OnFightAndDeathSkillDie(FightAndDeathSkill.DeathType deathType, GameObject killer)
    {
        Animator animator = Animator;
        animator.InterruptMatchTarget(false);
        animator.SetInteger(AnimatorSettings.DEATH_TYPE_INTEGER_NAME, (int)deathType);
        animator.SetTrigger(AnimatorSettings.DIE_TRIGGER_NAME);
        SetCurrentState(State.DEAD);
    }

    /// <summary>
    /// Stops any running MatchTarget before triggering the wind move-start animation.
    /// </summary>
    void OnWindBlewStart()
    {
        Animator animator = Animator;
        animator.InterruptMatchTarget(false);
        animator.SetTrigger(AnimatorSettings.WIND_MOVESTART_TRIGGER_NAME);
    }

    /// <summary>
    /// Wind push end: the entity stays on the face where the wind left it, runs the attack step for
    /// the current state, then finishes the after-move step, which notifies the TurnManager unless
    /// an after-move attack is playing.
    /// </summary>
    void OnWindBlewEnd(MoveableByWind mbw)
    {
        m_NextTileToMoveTo = NavigationCube.GetCubeFaceOwningEntity(gameObject);
        OnEnterAttackState();
        AllMoveFinished();
    }

    /// <summary>
    /// Both properties look the component up on every access; Petrifieable may be null because that
    /// component isn't required.
    /// </summary>
    PetrifieableEntity Petrifieable { get { return GetComponent<PetrifieableEntity>(); } }

    Animator Animator { get { return GetComponentInChildren<Animator>(true); } }

    #region ENEMY ALGORITHM

    void OnAboutToFall()
    {
        m_IsAboutToFall = true;
    }

    /// <summary>
    /// Inner-turn handler. A live, non-petrified Stalker with no target that isn't being blown
    /// re-runs the chase search, then thinks the after-move attack and runs the before-move one. A
    /// dead or petrified Stalker just reports the inner turn finished.
    /// </summary>
    void OnInnerTurnAction()
	{
		PetrifieableEntity myPetrifieable = Petrifieable;
		if (m_FightAndDeathSkill.IsAlive && (myPetrifieable == null || (!myPetrifieable.IsPetrifying && !myPetrifieable.IsPetrified)))
		{
			// Captured before UpdateChase, which may set a target, so it reflects the state at the
			// start of the inner turn.
			bool shouldUpdateChase = m_TargetToChase == null && !m_MoveByWind.IsBeingBlew;
			if (shouldUpdateChase)
			{
				UpdateChase();
			}

			m_FightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.AFTER_MOVE, transform.forward, true);
			m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.BEFORE_MOVE);

			if (!m_MoveByWind.IsBeingBlew)
			{
				// Advances only when the chase was refreshed and no attack is pending; a pending
				// attack advances through OnAttackAnimCompleteEvent instead.
				if (shouldUpdateChase && !m_FightAndDeathSkill.ActionBeforeMove.IsAttacking && !m_FightAndDeathSkill.ActionAfterMove.IsAttacking)
				{
					GotoNextState();
				}

				// Notifies the TurnManager here unless an after-move attack is playing.
				AllMoveFinished();
			}
		}
		else
		{
			// Reported at once, so a dead or petrified Stalker doesn't hold up the inner phase.
			MonoSingleton<TurnManager>.Instance.NotifyFinishedInnerTurn(OnInnerTurnAction);
		}
    }

    // NextAI

    void OnNPCTurnThink()
    {
        // A dead Stalker still runs the skill's before-move think, with false as the last argument
        // instead of the true used for live checks; a petrified one only plans its after-move wind
        // reaction.
        if (!m_FightAndDeathSkill.IsAlive)
        {
            m_FightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.BEFORE_MOVE, transform.forward, false);
        }

        if (Petrifieable && Petrifieable.IsPetrified)
        {
            m_MoveByWind.OnTurnThink(MoveableByWind.MBWStage.AFTER_MOVE);
        }
        else if (m_FightAndDeathSkill.IsAlive)
        {
            // The pre-move attack check comes first. Only when no attack is planned does the
            // Stalker plan a move and then check the post-move attack, using the
            // m_PreCalculatedForward that UpdateChase just refreshed.
            TryToAttack(State.PRE_MOVE_ATTACK);
            if (!m_WillAttackBeforeMove)
            {
                UpdateChase();
                TryToAttack(State.POST_MOVE_ATTACK);
            }
        }

        // Reported after every branch, so the think phase completes regardless of state.
        MonoSingleton<TurnManager>.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_NPC, OnNPCTurnThink);
    }

    /// <summary>
    /// Clears the logical moving flag, applies the before-move wind action and advances once. From
    /// IDLE this enters PRE_MOVE_ATTACK; from a WAKING_UP or FALL_ASLEEP set during think, it
    /// starts the sleep toggle animation.
    /// </summary>
    void OnNPCTurnAction()
    {
        if (m_OptionnalMovingMonitor != null)
        {
            m_OptionnalMovingMonitor.LogicalMovingState = false;
        }

        m_MoveByWind.OnTurnAction(MoveableByWind.MBWStage.BEFORE_MOVE);
        GotoNextState();
    }

    /// <summary>
    /// Advances before notifying, so the state has already left COMPLETE_TURN when the NPC
    /// faction's action is reported finished.
    /// </summary>
    void CompleteTurn()
    {
        GotoNextState();
        MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_NPC, OnNPCTurnAction);
    }

    void OnWaitForMCToStopMoving(string eventId)
    {
        m_ShouldWaitForMCToStopMovingDuringNextAction = true;
    }

    #endregion

    #region Detection System

    /// <summary>
    /// Sets the state directly and bypasses SetCurrentState, so m_PreviousState keeps its old
    /// value.
    /// </summary>
    void OnPetrified()
    {
        m_TargetToChase = null;
        m_CurrentState = State.ASLEEP;
    }

    /// <summary>
    /// Chase planning for the think phase. It validates or finds the target and keeps the path
    /// queue ending on the target's current face. When awake, it picks and claims the next face and
    /// precomputes the facing for the walk. It falls asleep when no target is found, the link is
    /// NONE or BLOCKED, or too many faces remain.
    /// </summary>
    void UpdateChase()
    {
        m_MoveByWind.OnTurnThink(MoveableByWind.MBWStage.BEFORE_MOVE);
        NavigationCube.Face myCubeFace = NavigationCube.GetCubeFaceOwningEntity(gameObject);

        // Declared at function scope level for optimization.
        NavigationCube.Face targetCubeFace = new NavigationCube.Face();

        // Could we still see the target?
        if (m_TargetToChase && !NavigationCube.GetCubeFaceOwningEntity(m_TargetToChase).Cube)
        {
            // A target whose face has no cube counts as lost, which restarts detection below.
            m_TargetToChase = null;
        }

        // restart detection
        if (!m_TargetToChase)
        {
            // reset the path
            m_TargetToChasePath.Clear();

            // try to find target
            m_TargetToChase = EntityHelper.GetEntityInLineOfSight(gameObject, arg => m_ChasableEntities.Contains(arg), this.transform.forward, m_NumTilesDistanceToStartChase);

            // then find the path
            if(m_TargetToChase)
            {
                // get target cube
                targetCubeFace = NavigationCube.GetCubeFaceOwningEntity(m_TargetToChase);

                // find path
                var path = AStar.GetPathToDestination(myCubeFace, targetCubeFace);
                // Drops the path's last entry; the target's current face is enqueued below unless
                // it already ends the queue. Example: a 4-face path queues 3 faces, and the target
                // face becomes the 4th if it differs from the 3rd.
                m_TargetToChasePath = new Queue<NavigationCube.Face>(path.GetRange(0, path.Count - 1));
            }
        }

        // go back sleeping if no target
        if(!m_TargetToChase)
        {
            // Only an awake Stalker needs the fall-asleep transition; an asleep one stays ASLEEP.
            if (m_CurrentState != State.ASLEEP)
                SetCurrentState(State.FALL_ASLEEP);
            return;
        }

        // get here to chase the target

        // get target cubeface
        targetCubeFace = NavigationCube.GetCubeFaceOwningEntity(m_TargetToChase);

        // only add if the target is not the same that previously
        bool addTarget = true;
        // Avoids a duplicate when the target hasn't moved; if it moved, the new face is appended
        // and the path grows by one.
        if (m_TargetToChasePath.Count > 0)
            addTarget = !m_TargetToChasePath.Last().Equals(targetCubeFace);

        if (addTarget)
        {
            // end of chase is in the queue
            m_TargetToChasePath.Enqueue(targetCubeFace);
        }

        // Waking up takes the turn: no step is planned from ASLEEP.
        if (m_CurrentState == State.ASLEEP)
        {
            SetCurrentState(State.WAKING_UP);
        }

        // otherwise go one step further
        else
        {
            // get path
            NavigationCube.PathLink pathLink = new NavigationCube.PathLink();

            // check for restrain entites
            MovementModifier movementModifier = GetComponent<MovementModifier>();
            // Restrained now or earlier this turn: the next tile is the current face and pathLink
            // stays default.
            if (movementModifier != null && (movementModifier.IsEntityRestrained() || movementModifier.WasRestrainedThisTurn))
            {
                m_NextTileToMoveTo = NavigationCube.GetCubeFaceOwningEntity(gameObject);
            }

            // otherwise find path as usual
            else
            {
                // get the next tile to move to
                m_NextTileToMoveTo = m_TargetToChasePath.Dequeue();

                // get the link
                pathLink = myCubeFace.GetPathLinkToTargetCubeFace(m_NextTileToMoveTo, NavigationCube.PathLinksSearchMask.FIRE);

                // stop chase if link not available
                if (pathLink.LinkTypeValue == NavigationCube.PathLink.LinkType.NONE || pathLink.LinkTypeValue == NavigationCube.PathLink.LinkType.BLOCKED || m_TargetToChasePath.Count > m_NumTilesDistanceToStartChase)
                {
                    // Example: with the default distance of 2, if dequeuing leaves 3 faces, the
                    // chase ends and the Stalker falls asleep.
                    SetCurrentState(State.FALL_ASLEEP);
                    m_TargetToChase = null;
                    m_TargetToChasePath.Clear();
                    return;
                }
            }

            // break move if wind against
            if (m_MoveByWind.IsLinkDirectionAgainstWind(pathLink)) 
            {
                // Against the wind the Stalker stays on its face, and m_PreCalculatedForward is
                // left unchanged.
                m_NextTileToMoveTo = NavigationCube.GetCubeFaceOwningEntity(gameObject);
                m_PrevFace = myCubeFace;
                return;
            }

            if (m_OptionnalMovingMonitor != null)
            {
                // OnNPCTurnAction clears this flag at the start of the action phase.
                m_OptionnalMovingMonitor.LogicalMovingState = true;
            }

            // Holds the destination's cube, so myGridPos below is the destination's grid position.
            NavigationCube myCube = m_NextTileToMoveTo.Cube;

			// move
			m_PrevFace = myCubeFace;
            // Adds the entity to the destination face now, during planning; the visible walk runs
            // later in the MOVE state.
            m_NextTileToMoveTo.AddEntity(gameObject, true, false, true);

            // wind for post move
            if (!m_MoveByWind.OnTurnThink(MoveableByWind.MBWStage.AFTER_MOVE))
            {
                // Used only when the wind won't act after the move; when the queue is empty, a new
                // empty Face is used as the next target.
                NavigationCube.Face nextTargetCubeFace = m_TargetToChasePath.Count > 0 ? m_TargetToChasePath.Peek() : new NavigationCube.Face();
                
                Vector3 myGridPos = myCube.GridPosition;
                NavigationCube nextTargetCube = nextTargetCubeFace.Cube;

                var dummyPathToNextTarget = myCube.GetPathLinkToTargetCubeFace(nextTargetCubeFace, m_NextTileToMoveTo.FaceID, NavigationCube.PathLinksSearchMask.NOT_REACHABLE);
                NavigationCube nextTargetDummyPathCube = dummyPathToNextTarget.DestinationFace.Cube;

                if (nextTargetCube && nextTargetDummyPathCube)
                {
                    // Another cube gives the grid offset between cubes, and the same cube gives
                    // that face's world offset. Example: destination cube at (1,0,0) and next cube
                    // at (2,0,0) give (1,0,0).
                    m_PreCalculatedForward = myCube != nextTargetCubeFace.Cube ? (nextTargetCube.GridPosition - myGridPos) : NavigationCube.GetFaceOffsetInWorldPosition(nextTargetCubeFace.FaceID);
                }
                else
                {
                    // Fallback is the step just planned, destination minus origin; origin (0,0,0)
                    // to destination (0,0,1) gives (0,0,1).
                    m_PreCalculatedForward = myGridPos - myCubeFace.Cube.GridPosition;
                }
            }
            else
            {
                // The wind moves the entity after the move, so the current facing is kept.
                m_PreCalculatedForward = transform.forward;
            }
        }
    }

    #endregion

    #region FightAndDeathSkill

    /// <summary>
    /// Thinks the attack step that matches attackState, facing m_PreCalculatedForward, and records
    /// whether the chosen action is a front or same-tile attack. A planned pre-move attack also
    /// wakes an asleep Stalker; the post-move result only sets m_WillAttackAfterMove.
    /// </summary>
    void TryToAttack(State attackState)
    {
        FightAndDeathSkill.AttackStep attackStep = StateToFightAndDeathSkillAttackStep(attackState);
        m_FightAndDeathSkill.OnTurnThink(attackStep, m_PreCalculatedForward, true);

        FightAndDeathSkill.ActionType action = m_FightAndDeathSkill.CurrentAction.ActionForThisTurn;
        bool attackOrKillAction = (action == FightAndDeathSkill.ActionType.ATTACK_IN_FRONT) || (action == FightAndDeathSkill.ActionType.ATTACK_ON_MY_TILE);

        // if he tried to attack before move
        if (attackState == State.PRE_MOVE_ATTACK)
        {
            // save if he will attack for that turn
            m_WillAttackBeforeMove = attackOrKillAction;

            // wake the enemy
            if(attackOrKillAction && m_CurrentState == State.ASLEEP)
            {
                SetCurrentState(State.WAKING_UP);
            }
        }

        else
        {
            // idem before move
            m_WillAttackAfterMove = attackOrKillAction;
        }

    }

    /// <summary>
    /// Runs the skill's action for the current state's step. If that state's attack was planned,
    /// OnAttackAnimCompleteEvent advances later; otherwise the machine advances here.
    /// </summary>
    void OnEnterAttackState()
    {
        m_FightAndDeathSkill.OnTurnAction(StateToFightAndDeathSkillAttackStep(m_CurrentState));

        bool skipGotoCall = (m_CurrentState == State.PRE_MOVE_ATTACK && m_WillAttackBeforeMove) || (m_CurrentState == State.POST_MOVE_ATTACK && m_WillAttackAfterMove);

        if (!skipGotoCall)
            GotoNextState();
    }

    /// <summary>
    /// In the inner phase the sleep toggle trigger is also set; then the front or same-tile attack
    /// trigger matching the planned action fires, and any other action fires none.
    /// </summary>
    void OnFightAndDeathSkillAttack(FightAndDeathSkill.AttackStep attackStep)
    {
        if (MonoSingleton<TurnManager>.Instance.IsInnerPhase)
            Animator.SetTrigger(AnimatorSettings.TOGGLE_SLEEP_TRIGGER_NAME);

        if (m_FightAndDeathSkill.CurrentAction.ActionForThisTurn == FightAndDeathSkill.ActionType.ATTACK_IN_FRONT)
        {
            Animator.SetTrigger(AnimatorSettings.ATTACK_FRONT_TRIGGER_NAME);
        }

        else if(m_FightAndDeathSkill.CurrentAction.ActionForThisTurn == FightAndDeathSkill.ActionType.ATTACK_ON_MY_TILE)
        {
            Animator.SetTrigger(AnimatorSettings.ATTACK_SAME_TILE_TRIGGER_NAME);
        }
    }

    /// <summary>
    /// Advances past the attack state, then reports the turn or inner turn finished.
    /// </summary>
    public void OnAttackAnimCompleteEvent()
    {
        GotoNextState();
        NotifyTurnManagerForFinishingMyTurn();
    }
    #endregion

    #region Faire mange mon code
    /// <summary>
    /// All state changes go through here except OnPetrified and LoadStateData, which keeps
    /// m_PreviousState one step behind.
    /// </summary>
    private void SetCurrentState(State state)
    {
        m_PreviousState = m_CurrentState;
        m_CurrentState = state;
    }

    /// <summary>
    /// Picks the next state from the current and previous ones, records it, then runs the new
    /// state's entry action. COMPLETE_TURN's entry calls CompleteTurn, which re-enters here and
    /// settles immediately on IDLE, ASLEEP or DEAD.
    /// </summary>
    void GotoNextState()
    {

        State nextState = State.ASLEEP;
        switch (m_CurrentState)
        {
            case State.ASLEEP:
            {
                nextState = State.COMPLETE_TURN;
                break;
            }
            // Returns to a resting state: ASLEEP after FALL_ASLEEP, ASLEEP or DEAD when coming
            // from those, and IDLE otherwise, such as after POST_MOVE_ATTACK or WAKING_UP.
            case State.COMPLETE_TURN:
            {
                if (m_PreviousState != State.FALL_ASLEEP)
                    nextState = m_PreviousState == State.ASLEEP || m_PreviousState == State.DEAD ? m_PreviousState : State.IDLE;
                else
                    nextState = State.ASLEEP;
                break;
            }
            case State.WAKING_UP:
            case State.FALL_ASLEEP:
            {
                // Example: think set WAKING_UP with previous ASLEEP, so this call keeps WAKING_UP,
                // now also previous, and starts the animation. The coroutine's call then sees both
                // states equal and goes to COMPLETE_TURN. A pending fall jumps to PRE_MOVE_ATTACK.
                nextState = m_PreviousState == m_CurrentState ? State.COMPLETE_TURN : m_IsAboutToFall ? State.PRE_MOVE_ATTACK : m_CurrentState;
                break;
            }
            case State.DEAD:
			{
				nextState = State.COMPLETE_TURN;
				break;
			}
            default:
            {
                var enumValues = System.Enum.GetValues(typeof(State));
                // Advances by enum index: IDLE(4) to PRE_MOVE_ATTACK(5), then MOVE(6),
                // POST_MOVE_ATTACK(7) and COMPLETE_TURN(8).
                nextState = (State)( ((int)m_CurrentState + 1) % enumValues.Length);
                break;
            }
        }

        SetCurrentState(nextState);
        switch (m_CurrentState)
        {
            case State.WAKING_UP:
            case State.FALL_ASLEEP:
            {
                // animate the sleep toggle animation
                StartCoroutine(ToggleSleepStateAnimation());
                break;
            }
            
            case State.PRE_MOVE_ATTACK:
            {
                OnEnterAttackState();
                break;
            }

            case State.POST_MOVE_ATTACK:
            {
                // The post-move attack runs only when the wind's before-move action returns the
                // default MBWActionState; otherwise nothing advances here.
                if (m_MoveByWind.OnTurnAction(MoveableByWind.MBWStage.BEFORE_MOVE) == default(MoveableByWind.MBWActionState))
                {
                    OnEnterAttackState();
                }
                break;
            }

            case State.MOVE:
            {
                // during fall, destination tile becomes current tile
                NavigationCube.Face destinationFace = m_NextTileToMoveTo;
                // With a fall pending, the walk targets the face the entity is on instead of the
                // planned tile.
                if (m_IsAboutToFall)
                {
                    destinationFace = NavigationCube.GetCubeFaceOwningEntity(gameObject);
                }
                // The walk coroutine calls GotoNextState on arrival, which leads to
                // POST_MOVE_ATTACK.
                StartCoroutine(StartToMove(destinationFace));
                break;
            }

            case State.ASLEEP:
            {
                // Only a fall-triggered ASLEEP entry closes the turn here; ordinary ASLEEP entries
                // come from COMPLETE_TURN, which notifies the TurnManager itself.
                if (m_JustFalled)
                {
                    m_JustFalled = false;
                    CompleteTurn();
                }
                break;
            }
            
            case State.COMPLETE_TURN:
            {
                // Coming from a sleep state, no PRE_MOVE_ATTACK ran this turn, so the before-move
                // action runs here.
                if (m_PreviousState == State.ASLEEP || m_PreviousState == State.FALL_ASLEEP || m_PreviousState == State.WAKING_UP)
                {
                    m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.BEFORE_MOVE);
                }
                CompleteTurn();
                break;
            }
        }
	}

    // wait for wind to pass then move
    IEnumerator StartToMove(NavigationCube.Face nextTileToMoveTo)
    {
        // wait for wind end
        while (m_MoveByWind.IsBeingBlew)
        {
            // Waits for as long as the wind is moving the entity.
            yield return null;
        }

        if (m_OptionnalMovingMonitor != null)
        {
            m_OptionnalMovingMonitor.IsGoingToMove = true;
        }

        
        // One-shot: the flag is cleared before waiting, and the wait is skipped when there is no
        // PlayerController instance.
        if (m_ShouldWaitForMCToStopMovingDuringNextAction)
        {
            m_ShouldWaitForMCToStopMovingDuringNextAction = false;
            
            PlayerController player = PlayerController.OptionnalInstance;
            if (player != null)
            {
                MovingEntityMonitor playerMovingMonitor = player.GetComponent<MovingEntityMonitor>();

                while (playerMovingMonitor.IsMoving)
                {
                    yield return null;
                }
            }
        }
        // Passes m_PrevFace, m_PreCalculatedForward, m_MoveSpeed and the Move trigger, with
        // GotoNextState as the completion callback.
        StartCoroutine(EntityHelper.WalkToFace(nextTileToMoveTo, m_PrevFace, m_PreCalculatedForward, transform, m_MoveSpeed, AnimatorSettings.WALK_TRIGGER_NAME, GotoNextState));
    }

    // returns attack step according
    static FightAndDeathSkill.AttackStep StateToFightAndDeathSkillAttackStep(State state)
    {
        // Only PRE_MOVE_ATTACK maps to BEFORE_MOVE; every other state, including non-attack ones,
        // maps to AFTER_MOVE.
        return (state == State.PRE_MOVE_ATTACK ? FightAndDeathSkill.AttackStep.BEFORE_MOVE : FightAndDeathSkill.AttackStep.AFTER_MOVE);
    }

    /// <summary>
    /// Runs the after-move action and reports the turn finished unless an after-move attack is
    /// playing, in which case its animation completion reports instead.
    /// </summary>
    void AllMoveFinished()
    {
        m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.AFTER_MOVE);
        if (!m_FightAndDeathSkill.ActionAfterMove.IsAttacking)
        {
            NotifyTurnManagerForFinishingMyTurn();
        }
    }

    /// <summary>
    /// Reports to whichever phase is running: the inner turn or the NPC faction's main action.
    /// </summary>
    void NotifyTurnManagerForFinishingMyTurn()
    {
        if (MonoSingleton<TurnManager>.Instance.IsInnerPhase)
        {
            MonoSingleton<TurnManager>.Instance.NotifyFinishedInnerTurn(OnInnerTurnAction);
        }
        else
        {
            MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_NPC, OnNPCTurnAction);
        }
    }
    #endregion

    #region save and load
    /// <summary>
    /// Only the transform is saved; LoadStateData resets every other field instead of restoring it.
    /// </summary>
    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        var stateData = new LevelController.StateData();
        stateData.RecordTransformData("transform", transform);
        return stateData;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        // Turn callbacks are registered here on load, not in Awake.
        MonoSingleton<TurnManager>.Instance.RegisterInnerTurn(TurnManager.InnerFaction.FACTION_ACTOR, OnInnerTurnAction);
        MonoSingleton<TurnManager>.Instance.Register(TurnManager.Faction.FACTION_NPC, OnNPCTurnThink, OnNPCTurnAction, false);

        // stop coroutines
        StopAllCoroutines();

        // reset movement vars
        RootMovementController controller = GetComponentInChildren<RootMovementController>(true);
        if (controller != null)
        {
            controller.ResetAllParameters();
        }

        // restore position
        stateData.ApplyToNativeTransform("transform", transform);

        // restore variables
        m_PreCalculatedForward = transform.forward;
        // Resets to a fresh asleep Stalker with no target, path, pending attack or fall.
        // Coroutines are already stopped, so no walk or sleep toggle can call GotoNextState after
        // this.
        m_IsAboutToFall = false;
        m_JustFalled = false;
        m_CurrentState = State.ASLEEP;
        m_PreviousState = State.ASLEEP;
        m_WillAttackBeforeMove = false;
        m_WillAttackAfterMove = false;
        m_ShouldWaitForMCToStopMovingDuringNextAction = false;
        m_NextTileToMoveTo = NavigationCube.Face.Empty;
        m_TargetToChase = null;
        m_TargetToChasePath.Clear();
        m_PrevFace = NavigationCube.Face.Empty;
       
        // reset animation
        var animator = Animator;
        // Clears every trigger so none set before loading fires afterwards; IsSleep is set to true
        // to match ASLEEP, then the initialize trigger is set.
        animator.ResetTrigger(AnimatorSettings.WALK_TRIGGER_NAME);
        animator.ResetTrigger(AnimatorSettings.DIE_TRIGGER_NAME);
        animator.ResetTrigger(AnimatorSettings.ATTACK_FRONT_TRIGGER_NAME);
        animator.ResetTrigger(AnimatorSettings.ATTACK_SAME_TILE_TRIGGER_NAME);
        animator.ResetTrigger(AnimatorSettings.TOGGLE_SLEEP_TRIGGER_NAME);
        animator.ResetTrigger(AnimatorSettings.WIND_MOVESTART_TRIGGER_NAME);
        animator.ResetTrigger(AnimatorSettings.WIND_MOVELOOP_TRIGGER_NAME);
        animator.ResetTrigger(AnimatorSettings.WIND_MOVEEND_TRIGGER_NAME);
        animator.ResetTrigger(AnimatorSettings.FALL_START_TRIGGER_NAME);
		animator.ResetTrigger(AnimatorSettings.FALL_END_TRIGGER_NAME);
		animator.SetBool(AnimatorSettings.IS_SLEEP_BOOL_NAME, true);
        Animator.SetTrigger(AnimatorSettings.INITIALIZE_NAME);

        if (isCurrentSection)
        {
			// The collider is flipped twice, so its enabled value ends unchanged, but within the
			// same frame it passes through the opposite state.
			gameObject.GetComponent<Collider>().enabled = !gameObject.GetComponent<Collider>().enabled;
			gameObject.GetComponent<Collider>().enabled = !gameObject.GetComponent<Collider>().enabled;
		}
    }
    #endregion

}
