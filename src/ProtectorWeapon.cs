/*
 * Drives one laser weapon of a protector in the NPC turn phases through its FightAndDeathSkill,
 * and passes its death up through the weapon group to the protector. Its group assigns itself in
 * Start. Both the usable check and the death callback depend on that reference.
 */
using UnityEngine;

[RequireComponent(typeof(FightAndDeathSkill), typeof(LaserSource))]
public class ProtectorWeapon : MonoBehaviour, LevelController.ILevelEntity
{
    private ProtectorWeaponGroup m_ProtectorWeaponGroup;  // The WeaponGroup that controls this weapons.
    private FightAndDeathSkill m_FADS;                    // FADS.
    private LaserSource m_LaserSource;                    // LaserSource
    private UsableEntity m_UsableEntity;
    
    public ProtectorWeaponGroup ProtectorWeaponGroup
    { 
        set
        {
            m_ProtectorWeaponGroup = value;
        }
    }

    void Awake()
    {
        m_FADS = GetComponent<FightAndDeathSkill>();
        m_LaserSource = GetComponent<LaserSource>();
        m_UsableEntity = GetComponent<UsableEntity>();

        // Registers ProtectorStateCheck, which is true only in VULNERABLE_REST, as an extra
        // condition of the usable entity.
        m_UsableEntity.RegisterExtraCondition(ProtectorStateCheck);
        m_FADS.RegisterDyingDelegate(Die);
    }


    #region EnvironmentAction/Think
    void OnNPCTurnThink()
    {
          m_FADS.OnTurnThink(FightAndDeathSkill.AttackStep.BEFORE_MOVE, transform.forward);
          TurnManager.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_NPC, OnNPCTurnThink);
    }

    void OnNPCTurnAction()
    {
        m_FADS.OnTurnAction(FightAndDeathSkill.AttackStep.BEFORE_MOVE);
        TurnManager.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_NPC, OnNPCTurnAction);
    }
    #endregion

    private bool ProtectorStateCheck() 
    {
        return m_ProtectorWeaponGroup.ProtectorEntity.CurrentState == ProtectorEntity.State.VULNERABLE_REST;
    }

    private void Die(FightAndDeathSkill.DeathType dieType, GameObject killer)
    {
        m_ProtectorWeaponGroup.Die();
    }

    internal void Attack()
    {
        // Attack and Rest both toggle the same laser, so its on/off state follows their
        // alternation. ProtectorEntity calls Rest only on the rest turn that follows an attack.
        m_LaserSource.SwitchLaserSource();
    }

    internal void Rest()
    {
        m_LaserSource.SwitchLaserSource();
    }

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        return null;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        // Register as listener as NPC phases
        TurnManager.Instance.Register(TurnManager.Faction.FACTION_NPC, OnNPCTurnThink, OnNPCTurnAction);
    }
}
