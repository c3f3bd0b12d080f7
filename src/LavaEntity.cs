/*
 * Makes a BlockerToggler's blocked state deadly: the lava is active, and its FightAndDeathSkill
 * harmful, whenever the toggler is not reachable. The toggler's OnGateClosing and OnGateClosed
 * messages run the skill's think and action steps around the closing animation. Once LoadStateData
 * has registered with the TurnManager, trap-faction turns run those steps each turn. Attacks kill
 * the victim, and nothing is saved.
 */
using UnityEngine;

[RequireComponent(typeof(FightAndDeathSkill))]
[RequireComponent(typeof(BlockerToggler))]
public class LavaEntity : MonoBehaviour, LevelController.ILevelEntity
{
    private FightAndDeathSkill FightAndDeathSkillComponent
    {
        get { return GetComponent<FightAndDeathSkill>(); }
    }

    private BlockerToggler BlockerTogglerComponent
    {
        get { return GetComponent<BlockerToggler>(); }
    }

    public bool IsActive
    {
        get { return BlockerTogglerComponent.IsReachable == false; }
    }

    private void Awake()
    {
        FightAndDeathSkillComponent.RegisterAttackingDelegate(OnAttack);
    }

    private void OnUseAttempt(UsableEntity.UseAttemptParam param)
    {
        // Refreshes the harm flag from the toggler's current reachability.
        FightAndDeathSkillComponent.IsHarmfull = IsActive;
    }

    private void OnGateClosing()
    {
        FightAndDeathSkillComponent.IsHarmfull = IsActive;
        // Think runs as closing starts and action runs after the animation, so the attack resolves
        // once the close has played.
        FightAndDeathSkillComponent.OnTurnThink(FightAndDeathSkill.AttackStep.BEFORE_MOVE, Vector3.zero, true);
    }

    private void OnGateClosed()
    {
        FightAndDeathSkillComponent.OnTurnAction(FightAndDeathSkill.AttackStep.BEFORE_MOVE);
    }

    private void OnAttack(FightAndDeathSkill.AttackStep currentStep)
    {
        FightAndDeathSkillComponent.OnKillVictimEvent();
    }

    private void OnTurnThink()
    {
        FightAndDeathSkillComponent.OnTurnThink(FightAndDeathSkill.AttackStep.BEFORE_MOVE, Vector3.zero, true);

        MonoSingleton<TurnManager>.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_TRAP, OnTurnThink);
    }

    private void OnTurnAction()
    {
        FightAndDeathSkillComponent.OnTurnAction(FightAndDeathSkill.AttackStep.BEFORE_MOVE);

        MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_TRAP, OnTurnAction);
    }

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        return null;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        MonoSingleton<TurnManager>.Instance.Register(TurnManager.Faction.FACTION_TRAP, OnTurnThink, OnTurnAction);
    }
}
