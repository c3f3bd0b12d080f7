/*
 * Runs a lava trap tile that an event ignites and that then drops lava over the trap faction's
 * turns. Ignite moves the tile from IDLE to IGNITED. The next think sets DROPING, enables the lava
 * skill, sets fire to burnables on the cube's up face, and cracks the tile when there is nothing
 * to attack and nothing to burn. The next action sets DROPPED, runs the lava skill's action and
 * switches back to the collapsable skill. That action ends only when OnLavaDropAnimFinished
 * reports it. LoadStateData puts the tile back to IDLE.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(CrackedTile))]
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(EventListener))]
public class LavaSpitTile : MonoBehaviour, LevelController.ILevelEntity
{
	private enum State
	{
		IDLE,
		IGNITING,
		IGNITED,
		DROPING,
		DROPPED,
	}

	private State m_State = State.IDLE;

	private static readonly string IGNITE_ANIM_NAME = "Ignite";
	private static readonly string DROP_LAVA_ANIM_NAME = "DropLava";
	private static readonly string CRACK_TILE_AFTER_DROP_LAVA_ANIM_FLAG = "CrackTileAfterDropLava";

	private FightAndDeathSkill m_LavaFADS = null;
	private FightAndDeathSkill m_CollapsableFADS = null;

	/// <summary>
	/// Both properties look up the component on each access instead of caching it.
	/// </summary>
	private CrackedTile CrackedTile
	{
		get { return GetComponent<CrackedTile>(); }
	}

	private Animator Animator
	{
		get { return GetComponent<Animator>(); }
	}

	private void Awake()
	{
		// Inactive children are included, and both a LAVA and a COLLAPSABLE skill must exist among
		// them, or First throws InvalidOperationException.
		var childFADS = GetComponentsInChildren<FightAndDeathSkill>(true);
		m_LavaFADS = childFADS.First(arg => arg.UnitTypeValue == FightAndDeathSkill.UnitType.LAVA);
		m_CollapsableFADS = childFADS.First(arg => arg.UnitTypeValue == FightAndDeathSkill.UnitType.COLLAPSABLE);

		GetComponent<EventListener>().Register(Ignite);

		CrackedTile.IsInManualCrackMode = true;
		m_LavaFADS.RegisterAttackingDelegate(OnLavaDropFADSAttack);
	}

	public void Ignite()
	{
		// Repeated ignite events are ignored until LoadStateData resets the state to IDLE.
		if (m_State != State.IDLE) return;

		m_State = State.IGNITED;

		Animator.Play(IGNITE_ANIM_NAME);
	}

	/// <summary>
	/// The two skills are kept mutually exclusive: enabling one always disables the other.
	/// </summary>
	private void SetFightAndDeathSkillEnabled(bool isEnabled)
	{
		m_LavaFADS.enabled = isEnabled;
		m_CollapsableFADS.enabled = !isEnabled;
	}

	private void SetFightAndDeathSkillActive(bool isEnable)
	{
		var fadss = GetComponentsInChildren<FightAndDeathSkill>(true);
		foreach (var fads in fadss)
		{
			// Every child skill other than the lava one gets the opposite active state.
			fads.gameObject.SetActive(fads == m_LavaFADS ? isEnable : !isEnable);
		}
	}

	private void TurnThink()
	{
		switch (m_State)
		{
			case State.IGNITING:
				m_State = State.IGNITED;
				break;
			case State.IGNITED:
				m_State = State.DROPING;
				SetFightAndDeathSkillEnabled(true);
				m_LavaFADS.OnTurnThink(FightAndDeathSkill.AttackStep.BEFORE_MOVE, Vector3.zero, true);
				// Entities on the cube's up face without a BurnableEntity are filtered out.
				var burnableWithinLavaArea = GetComponent<NavigationCube>().GetEntitiesByFace(NavigationCube.Direction.UP)
					.Select(arg => arg.GetComponent<BurnableEntity>()).Where(arg => arg != null);
				foreach (var burnable in burnableWithinLavaArea)
				{
					burnable.LightFire();
				}
				// The tile cracks only when the lava skill has nothing to do and no burnable is
				// present.
				if (m_LavaFADS.CurrentAction.ActionForThisTurn == FightAndDeathSkill.ActionType.NOTHING_TO_DO
					&& burnableWithinLavaArea.Count() == 0)
				{
					CrackedTile.Crack(false);
				}
				break;
		}

		// Think is reported finished in every state, including the DROPING transition.
		TurnManager.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_TRAP, TurnThink);
	}

	private void TurnAction()
	{
		switch (m_State)
		{
			case State.DROPING:
				m_State = State.DROPPED;
				m_LavaFADS.OnTurnAction(FightAndDeathSkill.AttackStep.BEFORE_MOVE);
				SetFightAndDeathSkillEnabled(false);
				// When the skill is attacking, the drop clip is started by OnLavaDropFADSAttack
				// through the attacking delegate instead.
				if (!m_LavaFADS.CurrentAction.IsAttacking)
				{
					TriggerLavaDropAnim();
				}
				break;
			// Every state except DROPING reports its action finished at once; DROPING waits for
			// the drop animation.
			default:
				NotifyFinishedTurnAction();
				break;
		}
	}

	private void NotifyFinishedTurnAction()
	{
		TurnManager.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_TRAP, TurnAction);
	}

	private void TriggerLavaDropAnim()
	{
		var animator = Animator;
		// The flag is set before Play from the crack decided in TurnThink.
		animator.SetBool(CRACK_TILE_AFTER_DROP_LAVA_ANIM_FLAG, CrackedTile.IsCracked);
		animator.Play(DROP_LAVA_ANIM_NAME);
	}

	private void OnLavaDropFADSAttack(FightAndDeathSkill.AttackStep attackStep)
	{
		TriggerLavaDropAnim();
	}

	private void OnLavaKillVictimEvent()
	{
		if (m_LavaFADS != null)
		{
			m_LavaFADS.OnKillVictimEvent();
		}
	}

	/// <summary>
	/// Closes the action phase that TurnAction left open in the DROPING state.
	/// </summary>
	private void OnLavaDropAnimFinished()
	{
		NotifyFinishedTurnAction();
	}

	public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
	{
		return null;
	}

	public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
	{
		TurnManager.Instance.Register(TurnManager.Faction.FACTION_TRAP, TurnThink, TurnAction, false);
		// Loading clears the crack flag along with the state.
		Animator.SetBool(CRACK_TILE_AFTER_DROP_LAVA_ANIM_FLAG, false);
		m_State = State.IDLE;
	}

	private void OnLevelEntitiesStateDataLoaded(bool isCurrentSection)
	{
		// After all entities load, the lava skill is disabled and the collapsable one enabled.
		SetFightAndDeathSkillEnabled(false);
	}
}
