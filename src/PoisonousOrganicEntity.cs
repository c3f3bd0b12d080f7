/*
 * Provides a trap unit that is always harmful and kills during the trap faction's turns. The kill
 * type is fire if an optional BurnableEntity on the same object is burning, and poison otherwise.
 * LoadStateData registers the turn callbacks and restores the transform. Dying disables the
 * collider, and loading enables it again.
 */
using UnityEngine;

[RequireComponent(typeof(NavigationCubeConnector))]
[RequireComponent(typeof(FightAndDeathSkill))]
[RequireComponent(typeof(MoveableByWind))]
public class PoisonousOrganicEntity : MonoBehaviour, LevelController.ILevelEntity
{
    private FightAndDeathSkill m_FightAndDeathSkill;
    private BurnableEntity m_OptionnalBurnableEntity;

    public bool IsAlive { get { return m_FightAndDeathSkill.IsAlive; } }

    private void Awake()
    {
        m_FightAndDeathSkill = GetComponent<FightAndDeathSkill>();
        // May be null. OnTurnThink then always uses poison.
        m_OptionnalBurnableEntity = GetComponent<BurnableEntity>();

        m_FightAndDeathSkill.IsHarmfull = true;
        m_FightAndDeathSkill.RegisterDyingDelegate(Die);
        m_FightAndDeathSkill.RegisterAttackingDelegate(Attack);

        GetComponent<NavigationCubeConnector>().WillResetMyTransformDuringLoading = true;
    }

    private void OnTurnThink()
    {
        m_FightAndDeathSkill.IsHarmfull = true;

        // The death type is chosen before each think step, so a burning state applies from the
        // next turn it is seen.
        if (m_OptionnalBurnableEntity != null && m_OptionnalBurnableEntity.IsBurning())
            m_FightAndDeathSkill.AttackType = FightAndDeathSkill.DeathType.KILLED_BY_FIRE;
        else
            m_FightAndDeathSkill.AttackType = FightAndDeathSkill.DeathType.KILLED_BY_POISON;

        m_FightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.BEFORE_MOVE, Vector3.zero, true);
        // TurnManager is told this think step has finished, under the trap faction used at
        // registration.
        MonoSingleton<TurnManager>.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_TRAP, OnTurnThink);
    }

    private void OnTurnAction()
    {
        m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.BEFORE_MOVE);

        MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_TRAP, OnTurnAction);
    }

    private void Attack(FightAndDeathSkill.AttackStep currentStep)
    {
        // Any attack step kills the victim.
        m_FightAndDeathSkill.OnKillVictimEvent();
    }
    private void Die(FightAndDeathSkill.DeathType deathType, GameObject killer)
    {
        // Uses the standard Collider lookup. LoadStateData undoes this.
        GetComponent<Collider>().enabled = false;
        m_FightAndDeathSkill.OnDeathAnimFinished();
    }

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        var data = new LevelController.StateData();
        data.RecordTransformData("transform", this.transform);
        return data;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        // The turn callbacks are registered on each load rather than in Awake.
        MonoSingleton<TurnManager>.Instance.Register(TurnManager.Faction.FACTION_TRAP, OnTurnThink, OnTurnAction);

        stateData.ApplyToNativeTransform("transform", this.transform);

        GetComponent<Collider>().enabled = true;
    }
}
