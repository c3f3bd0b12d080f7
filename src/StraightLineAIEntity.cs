/*
 * Enemy that walks one NavigationCube face per turn in a straight line, turning back when the way
 * ahead is blocked. Once loaded it is registered with the TurnManager. The think step picks and
 * reserves a destination face, and the action step either runs StartToMove or leaves the turn to
 * an attack. StartToMove waits out any wind push, walks, and ends through
 * FinishVoluntaryMoveCallback, AllMoveFinished and NotifyTurnManagerForFinishingMyTurn. Attacks,
 * death, wind and falling arrive through callbacks registered in Awake, and the inner turn phase
 * reruns the after-move attack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(NavigationCubeConnector))]
[RequireComponent(typeof(FightAndDeathSkill))]
[RequireComponent(typeof(MoveableByWind))]
[RequireComponent(typeof(FallingEntity))]
public class StraightLineAIEntity : MonoBehaviour, LevelController.ILevelEntity
{
	/// <summary>
	/// Actor movement speed in meters per second.
	/// </summary>
	[Tooltip("Actor movement speed in meters per second.")]
	[SerializeField]
	private float m_MoveSpeed = 2.0f;

	const string WALK_TRIGGER_NAME = "Move";
	const string DIE_TRIGGER_NAME = "Die";
	const string DEATH_TYPE_INTEGER_NAME = "DeathType";
	const string ATTACK_FRONT_TRIGGER_NAME = "Attack (Front)";
	const string ATTACK_SAME_TILE_TRIGGER_NAME = "Attack (Same)";
	const string WIND_MOVESTART_TRIGGER_NAME = "MoveStart (Wind)";
	const string WIND_MOVEEND_TRIGGER_NAME = "MoveEnd (Wind)";
	const string FALL_START_TRIGGER_NAME = "Fall (Start)";
	const string FALL_END_TRIGGER_NAME = "Fall (End)";
	const string INITIALIZE_TRIGGER_NAME = "initialize";
	const string STUCK_TRIGGER_NAME = "Stuck";

	/// <summary>
	/// Found among children, inactive ones included.
	/// </summary>
	private Animator m_Animator;

	/// <summary>
	/// Face reserved during think and walked to during action; an invalid face means the entity
	/// stays put this turn.
	/// </summary>
	NavigationCube.Face m_DestinationFace = new NavigationCube.Face();
	/// <summary>
	/// Face owned at think time, used as the walk's starting face.
	/// </summary>
	NavigationCube.Face m_PrevFace = new NavigationCube.Face();
	/// <summary>
	/// Facing to take after the walk, possibly opposite to the move.
	/// </summary>
	Vector3 m_NextDirection = Vector3.zero;

	MoveableByWind m_MoveByWind = null;

	protected FightAndDeathSkill m_FightAndDeathSkill;
	protected PetrifieableEntity m_Petrifieable;

	/// <summary>
	/// May be null; LogicalMovingState stays true from a chosen move until the next action step,
	/// and IsGoingToMove is set when the walk starts.
	/// </summary>
	MovingEntityMonitor m_OptionnalMovingMonitor = null;

	/// <summary>
	/// Player and companion objects, if present at Start, are not treated as blockers in path-link
	/// searches.
	/// </summary>
	List<GameObject> m_BlockerExcludeList = null;

	void Awake()
	{
		m_Animator = GetComponentInChildren<Animator>(true);

		m_FightAndDeathSkill = GetComponent<FightAndDeathSkill>();
		m_FightAndDeathSkill.RegisterAttackingDelegate(Attack);
		m_FightAndDeathSkill.RegisterDyingDelegate(Die);

		m_MoveByWind = GetComponent<MoveableByWind>();
		m_MoveByWind.RegisterBlewCallbacks(OnWindBlewStart, OnWindBlewEnd);

		m_Petrifieable = GetComponent<PetrifieableEntity>();

		m_OptionnalMovingMonitor = GetComponent<MovingEntityMonitor>();

		FallingEntity fallComponent = GetComponent<FallingEntity>();
		if (fallComponent != null)
		{
			fallComponent.RegisterFallingDelegates(OnFallingEnd);
		}

		GetComponent<NavigationCubeConnector>().WillResetMyTransformDuringLoading = true;
	}

	void Start()
	{
		m_BlockerExcludeList = new List<GameObject>();
		PlayerController playerInstance = PlayerController.OptionnalInstance;
		if (playerInstance != null)
		{
			m_BlockerExcludeList.Add(playerInstance.gameObject);
		}
		CompanionEntity companionInstance = CompanionEntity.OptionnalInstance;
		if (companionInstance != null)
		{
			m_BlockerExcludeList.Add(companionInstance.gameObject);
		}
	}

	void Attack(FightAndDeathSkill.AttackStep currentStep)
	{
		// Only the two attack types play a trigger; any other action does nothing here.
		if (m_FightAndDeathSkill.CurrentAction.ActionForThisTurn == FightAndDeathSkill.ActionType.ATTACK_IN_FRONT)
		{
			m_Animator.SetTrigger(ATTACK_FRONT_TRIGGER_NAME);
		}
		else if (m_FightAndDeathSkill.CurrentAction.ActionForThisTurn == FightAndDeathSkill.ActionType.ATTACK_ON_MY_TILE)
		{
			m_Animator.SetTrigger(ATTACK_SAME_TILE_TRIGGER_NAME);
		}
	}

	public void OnAttackAnimCompleteEvent()
	{
		// An attack done before moving, outside the inner phase, still leaves the move to make;
		// any other case ends the turn.
		if (m_FightAndDeathSkill.CurrentAttackStep == FightAndDeathSkill.AttackStep.BEFORE_MOVE && !MonoSingleton<TurnManager>.Instance.IsInnerPhase)
		{
			StartCoroutine(StartToMove());
		}
		else
		{
			NotifyTurnManagerForFinishingMyTurn();
		}
	}

	void Die(FightAndDeathSkill.DeathType deathType, GameObject killer)
	{
		// The action is reported finished at once, then the death animation plays with DeathType
		// set from the enum's integer value.
		MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_NPC, OnNPCTurnAction);
		m_Animator.SetInteger(DEATH_TYPE_INTEGER_NAME, (int)deathType);
		m_Animator.SetTrigger(DIE_TRIGGER_NAME);
	}

	void OnWindBlewStart()
	{
		// Any running MatchTarget is cancelled before the wind animation starts.
		m_Animator.InterruptMatchTarget(false);
		m_Animator.SetTrigger(WIND_MOVESTART_TRIGGER_NAME);
	}

	void OnWindBlewEnd(MoveableByWind mbw)
	{
		AllMoveFinished();
	}

	void OnFallingEnd(bool hasfallentobottom)
	{
		m_Animator.SetTrigger(FALL_END_TRIGGER_NAME);
		m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.AFTER_MOVE);

		// Landing on a face holding a LavaEntity fires that lava's kill event.
		NavigationCube.Face ownFace = NavigationCube.GetCubeFaceOwningEntity(this.gameObject);
		if (ownFace.IsValid)
		{
			LavaEntity lavaAttack = ownFace.GetFirstEntityComponentOnFace<LavaEntity>();
			if (lavaAttack != null)
			{
				FightAndDeathSkill lavaAttackFightComponent = lavaAttack.GetComponent<FightAndDeathSkill>();
				if (lavaAttackFightComponent != null)
				{
					lavaAttackFightComponent.OnKillVictimEvent();
				}
			}
		}
	}

	void OnInnerTurnAction()
	{
		// Alive and not petrifying or petrified: it re-thinks the after-move attack along its
		// current facing and acts on it. If it is being blown, the turn ends later through
		// OnWindBlewEnd; otherwise it ends through AllMoveFinished.
		if (m_FightAndDeathSkill.IsAlive && (m_Petrifieable == null || (!m_Petrifieable.IsPetrifying && !m_Petrifieable.IsPetrified)))
		{
			m_FightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.AFTER_MOVE, transform.forward, true);
			m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.BEFORE_MOVE);

			if (!m_MoveByWind.IsBeingBlew)
			{
				AllMoveFinished();
			}
		}
		else
		{
			MonoSingleton<TurnManager>.Instance.NotifyFinishedInnerTurn(OnInnerTurnAction);
		}
	}

	void OnNPCTurnThink()
	{
		m_FightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.BEFORE_MOVE, transform.forward, true);

		// Entities dead at turn start only report the think as done.
		if (!m_FightAndDeathSkill.WasAliveAtTheBeginingOfTurn)
		{
			MonoSingleton<TurnManager>.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_NPC, OnNPCTurnThink);
			return;
		}

		// Moves only with no before-move action and when not petrified. The restraint term clears
		// doMove only when restrained this turn but no longer restrained; while still restrained
		// it leaves doMove unchanged.
		bool doMove = (m_FightAndDeathSkill.ActionBeforeMove.ActionForThisTurn == FightAndDeathSkill.ActionType.NOTHING_TO_DO);
		if (m_Petrifieable != null)
		{
			doMove &= !m_Petrifieable.IsPetrified;
		}
		MovementModifier movementModifier = GetComponent<MovementModifier>();
		if (movementModifier != null)
		{
			doMove &= !(!movementModifier.IsEntityRestrained() && movementModifier.WasRestrainedThisTurn);
		}

		m_MoveByWind.OnTurnThink(MoveableByWind.MBWStage.BEFORE_MOVE);

		if (doMove)
		{
			Vector3 searchDirection = transform.forward;
			m_PrevFace = NavigationCube.GetCubeFaceOwningEntity(this.gameObject);
			NavigationCube.PathLink nextLink = m_PrevFace.GetPathLinkByDirection(searchDirection, NavigationCube.PathLinksSearchMask.FIRE, m_BlockerExcludeList); // We should not be stucked when going to move, so we can exclude blocked link.

			// Both directions use the FIRE search mask and ignore the excluded player and
			// companion.
			if (!nextLink.DestinationFace.IsValid || nextLink.LinkTypeValue == NavigationCube.PathLink.LinkType.BLOCKED)
			{
				// If the next link is blocked or doesn't exist, we go to the other side
				searchDirection = -searchDirection;
				nextLink = m_PrevFace.GetPathLinkByDirection(searchDirection, NavigationCube.PathLinksSearchMask.FIRE, m_BlockerExcludeList);
			}

			// A second link is checked past the destination. Example: faces A, B, then a wall:
			// from A it moves to B with m_NextDirection reversed, so at B it faces A and next turn
			// walks back.
			if (nextLink.DestinationFace.IsValid && nextLink.LinkTypeValue != NavigationCube.PathLink.LinkType.BLOCKED)
			{
				// if next link if open or restricted, we will be able to move
				NavigationCube.PathLink nextNextLink = nextLink.DestinationFace.GetPathLinkByDirection(searchDirection, NavigationCube.PathLinksSearchMask.FIRE, m_BlockerExcludeList);
				if (nextNextLink.DestinationFace.IsValid && nextNextLink.LinkTypeValue != NavigationCube.PathLink.LinkType.BLOCKED)
				{
					// if one link further is not blocked, we will continue to be able to move
					m_NextDirection = searchDirection;
				}
				else
				{
					// else we want to check in another direction to make sure we don't cross path with traps like fire
					m_NextDirection = -searchDirection;
				}

				// A move against the wind is not taken; the entity stays on its face.
				if (!m_MoveByWind.IsLinkDirectionAgainstWind(nextLink))
				{
					if (m_OptionnalMovingMonitor != null)
					{
						m_OptionnalMovingMonitor.LogicalMovingState = true;
					}

					// The destination is reserved now, in think, so the after-move thinks below
					// run as if already moved.
					m_DestinationFace = nextLink.DestinationFace;
					m_DestinationFace.AddEntity(this.gameObject, true, false, true); // Not available because before the action phase. 
					m_MoveByWind.OnTurnThink(MoveableByWind.MBWStage.AFTER_MOVE);

					m_FightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.AFTER_MOVE, m_NextDirection, true);
				}
				else
				{
					m_DestinationFace = NavigationCube.Face.Empty;
				}
			}
			else
			{
				// else we will stay on our face
				m_DestinationFace = NavigationCube.Face.Empty;
			}
		}

		// Think completion is reported on every path that passes the alive check.
		MonoSingleton<TurnManager>.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_NPC, OnNPCTurnThink);
	}

	void OnNPCTurnAction()
	{
		if (m_OptionnalMovingMonitor != null)
		{
			m_OptionnalMovingMonitor.LogicalMovingState = false;
		}

		if (!m_FightAndDeathSkill.WasAliveAtTheBeginingOfTurn)
		{
			MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_NPC, OnNPCTurnAction);
			return;
		}

		MovementModifier movementModifier = GetComponent<MovementModifier>();
		if (movementModifier != null && movementModifier.WasRestrainedThisTurn)
		{
			// Restrained entities play Stuck but still run the action below.
			m_Animator.SetTrigger(STUCK_TRIGGER_NAME);
		}

		m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.BEFORE_MOVE);

		// Other before-move actions end the method without finishing the turn; within this class
		// the turn can then end through OnAttackAnimCompleteEvent.
		switch (m_FightAndDeathSkill.ActionBeforeMove.ActionForThisTurn)
		{
			case FightAndDeathSkill.ActionType.DIE:
				FinishVoluntaryMoveCallback();
			break;
			case FightAndDeathSkill.ActionType.NOTHING_TO_DO:
				StartCoroutine(StartToMove());
			break;
		}
	}

	IEnumerator StartToMove()
	{
		m_MoveByWind.OnTurnAction(MoveableByWind.MBWStage.BEFORE_MOVE);

		// Waits frame by frame while the wind blows, unless the destination becomes invalid.
		while (m_MoveByWind.IsBeingBlew && m_DestinationFace.IsValid)
		{
			yield return null;
		}

		if (m_DestinationFace.IsValid)
		{
			if (m_OptionnalMovingMonitor != null)
			{
				m_OptionnalMovingMonitor.IsGoingToMove = true;
			}

			// The walk calls FinishVoluntaryMoveCallback when it completes.
			StartCoroutine(EntityHelper.WalkToFace(m_DestinationFace, m_PrevFace, m_NextDirection, transform, m_MoveSpeed, WALK_TRIGGER_NAME, FinishVoluntaryMoveCallback));
		}
		else
		{
			FinishVoluntaryMoveCallback();
		}
	}

	void FinishVoluntaryMoveCallback()
	{
		if (m_MoveByWind.OnTurnAction(MoveableByWind.MBWStage.AFTER_MOVE) == MoveableByWind.MBWActionState.NOT_BLOWN) // falling will do the turn action for us.
		{
			m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.AFTER_MOVE);
			AllMoveFinished();
		}
	}

	void AllMoveFinished()
	{
		m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.AFTER_MOVE);
		// While an after-move attack is under way, the turn is left to finish through
		// OnAttackAnimCompleteEvent.
		if (!m_FightAndDeathSkill.ActionAfterMove.IsAttacking)
		{
			NotifyTurnManagerForFinishingMyTurn();
		}
	}

	void NotifyTurnManagerForFinishingMyTurn()
	{
		// Both phases are checked separately, so either or both notifications can be sent.
		if (MonoSingleton<TurnManager>.Instance.IsInnerPhase)
		{
			MonoSingleton<TurnManager>.Instance.NotifyFinishedInnerTurn(OnInnerTurnAction);
		}
		if (MonoSingleton<TurnManager>.Instance.IsActionPhase)
		{
			MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_NPC, OnNPCTurnAction);
		}
	}

	public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
	{
		LevelController.StateData stateData = new LevelController.StateData();
		// Only the transform is saved, under the key "transform".
		stateData.RecordTransformData("transform", transform);
		return stateData;
	}

	public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
	{
		// Turn registration happens on each load, before the saved transform is applied.
		MonoSingleton<TurnManager>.Instance.Register(TurnManager.Faction.FACTION_NPC, OnNPCTurnThink, OnNPCTurnAction, false);
		MonoSingleton<TurnManager>.Instance.RegisterInnerTurn(TurnManager.InnerFaction.FACTION_ACTOR, OnInnerTurnAction);

		RootMovementController rootMovementController = GetComponentInChildren<RootMovementController>(true);
		if (rootMovementController != null)
		{
			rootMovementController.ResetAllParameters();
		}

		stateData.ApplyToNativeTransform("transform", transform);

		// Movement state is reset so a later think starts from no chosen face.
		m_NextDirection = Vector3.zero;
		m_PrevFace = new NavigationCube.Face();
		m_DestinationFace = new NavigationCube.Face();

		if (m_Animator != null)
		{
			m_Animator.SetTrigger(INITIALIZE_TRIGGER_NAME);
		}

		if (isCurrentSection)
		{
			// The two toggles leave the collider in its starting enabled state; only done for the
			// current section.
			gameObject.GetComponent<Collider>().enabled = !gameObject.GetComponent<Collider>().enabled;
			gameObject.GetComponent<Collider>().enabled = !gameObject.GetComponent<Collider>().enabled;
		}

		// Ends any StartToMove wait or walk begun by coroutines on this behaviour.
		StopAllCoroutines();
	}
}
