/*
 * Runs a destructible scene object through the turn system by passing each faction's think and
 * action phases to its required FightAndDeathSkill, then reporting each phase finished to
 * TurnManager. LoadStateData registers the four turn callbacks and sets the idle or death
 * animation. When the skill reports dying, the object stops being detectable on its navigation
 * cube and updates any LaserPathMonitor before and after the change. It then plays the death clip,
 * or ends the death at once if no Animator is found.
 */
using UnityEngine;

[RequireComponent(typeof(FightAndDeathSkill))]
public class DestroyableEnvironmentEntity : MonoBehaviour, LevelController.ILevelEntity
{
	private FightAndDeathSkill m_FightAndDeathSkill;

	private static readonly string IDLE_ANIM_NAME = "Idle";
	private static readonly string DEATH_ANIM_NAME = "Death";

	private void Awake()
	{
		m_FightAndDeathSkill = GetComponent<FightAndDeathSkill>();
		// Both delegates are registered in Awake, so they are in place before LoadStateData
		// registers any turn callback.
		m_FightAndDeathSkill.RegisterDyingDelegate(OnDie);
		m_FightAndDeathSkill.RegisterDeathOrDisableNotificationDelegate(AfterDeath);
	}

	private void OnTurnThinkPlayerFaction()
	{
		// Harm is switched off only for the player's think step and then put back, so the NPC
		// think still uses the configured value.
		bool isHarmful = m_FightAndDeathSkill.IsHarmfull;
		m_FightAndDeathSkill.IsHarmfull = false;
		m_FightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.BEFORE_MOVE, Vector3.zero, true);
		m_FightAndDeathSkill.IsHarmfull = isHarmful;
		// Completion is reported with the same delegate that LoadStateData registered for this
		// faction.
		TurnManager.Instance.NotifyFinishedThink(
			TurnManager.Faction.FACTION_PLAYER, OnTurnThinkPlayerFaction);
	}

	private void OnTurnActionPlayerFaction()
	{
		m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.BEFORE_MOVE);
		TurnManager.Instance.NotifyFinishedAction(
			TurnManager.Faction.FACTION_PLAYER, OnTurnActionPlayerFaction);
	}

	private void OnTurnThinkNPCFaction()
	{
		m_FightAndDeathSkill.OnTurnThink(m_FightAndDeathSkill.CurrentAttackStep, Vector3.zero, true);
		// A death resolved during the NPC think also hides the object from its cube, as OnDie
		// does.
		if (!m_FightAndDeathSkill.IsAlive)
		{
			EnableOrDisableMyNavCube(false);
		}
		TurnManager.Instance.NotifyFinishedThink(
			TurnManager.Faction.FACTION_NPC, OnTurnThinkNPCFaction);
	}

	private void OnTurnActionNPCFaction()
	{
		m_FightAndDeathSkill.OnTurnAction(m_FightAndDeathSkill.CurrentAttackStep);
		TurnManager.Instance.NotifyFinishedAction(
			TurnManager.Faction.FACTION_NPC, OnTurnActionNPCFaction);
	}

	private void EnableOrDisableMyNavCube(bool isEnabled)
	{
		NavigationCube cube = GetComponent<NavigationCube>();
		if (cube != null)
		{
			cube.CanBeDetected = isEnabled;
		}
	}

	private void OnDie(FightAndDeathSkill.DeathType deathtype, GameObject killer)
	{
		LaserPathMonitor laserTarget = GetComponent<LaserPathMonitor>();
		if (laserTarget != null)
		{
			laserTarget.UpdateBeforeChange(true);
		}

		EnableOrDisableMyNavCube(false);

		// With no Animator there is no death clip to wait for, so the skill is told at once that
		// the death animation has finished.
		Animator animator = GetComponentInChildren<Animator>();
		if (animator != null)
		{
			animator.Play(DEATH_ANIM_NAME);
		}
		else
		{
			m_FightAndDeathSkill.OnDeathAnimFinished();
		}
	}

	private void AfterDeath(GameObject obj, bool isDying)
	{
		// Only a real death refreshes laser paths; a plain disable notification (isDying false) is
		// ignored.
		if (isDying)
		{
			LaserPathMonitor laserTarget = GetComponent<LaserPathMonitor>();
			if (laserTarget != null)
			{
				laserTarget.UpdateAfterChange(true, true, true);
			}
		}
	}

	public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
	{
		return null;
	}

	public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
	{
		// Turn callbacks are registered on every load rather than in Awake.
		TurnManager.Instance.Register(TurnManager.Faction.FACTION_PLAYER, OnTurnThinkPlayerFaction, OnTurnActionPlayerFaction, false);
		TurnManager.Instance.Register(TurnManager.Faction.FACTION_NPC, OnTurnThinkNPCFaction, OnTurnActionNPCFaction, false);

		Animator animator = GetComponentInChildren<Animator>();
		if (animator != null)
		{
			animator.Play(m_FightAndDeathSkill.IsAlive ? IDLE_ANIM_NAME : DEATH_ANIM_NAME);
		}
		// The cube is made detectable on every load, even when the skill loads as dead.
		EnableOrDisableMyNavCube(true);
	}
}
