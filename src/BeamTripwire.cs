/*
 * Runs a beam trap whose harm flag on the sibling FightAndDeathSkill is flipped by each
 * EventListener event, showing the beam mesh and its FX only while harmful. Once LoadStateData has
 * registered it with the TurnManager, each trap turn and each actor inner turn hand the
 * BEFORE_MOVE step to FightAndDeathSkill and then report completion. A successful attack kills the
 * victim and then the tripwire itself, and its death is finished at once without waiting on any
 * animation. Nothing is saved, and loading leaves the harm flag as it is.
 */
using UnityEngine;

[RequireComponent(typeof(FightAndDeathSkill), typeof(EventListener))]
public class BeamTripwire : MonoBehaviour, LevelController.ILevelEntity
{
    [Tooltip("The GameObject holding the Beam mesh.")]
    [SerializeField]
    private GameObject m_BeamTripwireGameObject;

    [Tooltip("The FX that will be played when trigger.")]
    [SerializeField]
    private ParticleSystem m_OnTriggerFX;

    [Tooltip("Sound that will be played when triggerred")]
    [SerializeField]
    protected AudioSource m_OnTriggeredSound;

    /// <summary>
    /// Fetched with GetComponent on every access rather than cached.
    /// </summary>
    private FightAndDeathSkill FightAndDeathSkillComponent
    {
        get
        {
            return GetComponent<FightAndDeathSkill>();
        }
    }

    private EventListener EventListenerComponent
    {
        get
        {
            return GetComponent<EventListener>();
        }
    }

    private void Awake()
    {
        EventListenerComponent.Register(OnToggleBeamTripwire);
        FightAndDeathSkillComponent.RegisterAttackingDelegate(OnAttack);
        FightAndDeathSkillComponent.RegisterDyingDelegate(OnDie);
    }

    /// <summary>
    /// Trap-faction think: evaluates targets for the BEFORE_MOVE step at a zero offset, then
    /// reports this same delegate finished to the TurnManager.
    /// </summary>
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

    /// <summary>
    /// Inner turns run think and action back to back, so the beam can strike during an actor's
    /// inner turn without waiting for the trap phase.
    /// </summary>
    private void OnInnerTurnAction()
    {
        FightAndDeathSkillComponent.OnTurnThink(FightAndDeathSkill.AttackStep.BEFORE_MOVE, Vector3.zero, true);
        FightAndDeathSkillComponent.OnTurnAction(FightAndDeathSkill.AttackStep.BEFORE_MOVE);

        MonoSingleton<TurnManager>.Instance.NotifyFinishedInnerTurn(OnInnerTurnAction);
    }

    /// <summary>
    /// After killing the victim, the tripwire kills itself with DEADLY_ATTACKED and names its own
    /// GameObject as the killer.
    /// </summary>
    private void OnAttack(FightAndDeathSkill.AttackStep currentStep)
    {
        FightAndDeathSkill instigator = FightAndDeathSkillComponent;

        instigator.OnKillVictimEvent();
        instigator.OnKillMeImmediatelyEvent(FightAndDeathSkill.DeathType.DEADLY_ATTACKED, gameObject);
    }

    /// <summary>
    /// Calls OnDeathAnimFinished right away, so the death completes within this call.
    /// </summary>
    private void OnDie(FightAndDeathSkill.DeathType dieType, GameObject killer)
    {
        FightAndDeathSkillComponent.OnDeathAnimFinished();
    }

    /// <summary>
    /// Flips the harm flag; the sound plays only on the switch from off to on, while UpdateVisual
    /// handles both directions.
    /// </summary>
    private void OnToggleBeamTripwire()
    {
        bool isCatching = !FightAndDeathSkillComponent.IsHarmfull;

        FightAndDeathSkillComponent.IsHarmfull = isCatching;
        UpdateVisual();

        if (m_OnTriggeredSound != null && FightAndDeathSkillComponent.IsHarmfull)
        {
            m_OnTriggeredSound.Play();
        }
    }

    /// <summary>
    /// The mesh and FX follow IsHarmfull: harmful shows the mesh and plays the FX, otherwise the
    /// mesh is hidden and the FX stopped. Either reference may be left empty.
    /// </summary>
    private void UpdateVisual()
    {
        if (m_BeamTripwireGameObject != null)
        {
            m_BeamTripwireGameObject.SetActive(FightAndDeathSkillComponent.IsHarmfull);
        }

        if (m_OnTriggerFX != null)
        {
            if (FightAndDeathSkillComponent.IsHarmfull)
            {
                m_OnTriggerFX.Play();
            } else
            {
                m_OnTriggerFX.Stop();
            }
        }
    }

    /// <summary>
    /// Returns null, so no state is stored for this entity.
    /// </summary>
    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        return null;
    }

    /// <summary>
    /// Ignores the state data and only registers the turn callbacks, with shouldCallImmediately
    /// false.
    /// </summary>
    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        MonoSingleton<TurnManager>.Instance.Register(TurnManager.Faction.FACTION_TRAP, OnTurnThink, OnTurnAction,
                                                     shouldCallImmediately:false);
        MonoSingleton<TurnManager>.Instance.RegisterInnerTurn(TurnManager.InnerFaction.FACTION_ACTOR, OnInnerTurnAction);
    }

    /// <summary>
    /// Re-syncs the mesh and FX with the current harm flag once level entities have loaded.
    /// </summary>
    private void OnLevelEntitiesStateDataLoaded(bool isCurrentSection)
    {
        UpdateVisual();
    }
}
