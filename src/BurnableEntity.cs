/*
 * Tracks whether a grid entity is not burning, burning or consumed, and keeps its fire effect, its
 * harmfulness and the reachability of its navigation face in step with that state. LoadStateData
 * registers the turn callbacks with TurnManager. In each environment think step a burning entity
 * checks its burn duration, spreads fire to neighbouring burnables and lets FightAndDeathSkill
 * attack. Usable components keyed to the fire or water element light or put out the fire through
 * OnUseAttempt, and a death by anything but water marks the entity consumed. Every state change is
 * reported through SendMessageUpwards, which a parent such as VinesBridge handles. Saves hold the
 * transform and State, and the visuals are applied again once all level entities have loaded.
 */
using UnityEngine;
using System.Linq;

[RequireComponent(typeof(NavigationCubeConnector))]
[RequireComponent(typeof(FightAndDeathSkill))]
public class BurnableEntity : MonoBehaviour, LevelController.ILevelEntity
{
    public enum State
    {
        NOT_BURNING = 0,
        BURNING = 1,
        CONSUMED = 2,
    }

    #region Inspector Data

    [Tooltip("Can the fire expand ?")]
    [SerializeField]
    private bool m_DoesInteractWithOtherBurnables = true;

    [Tooltip("Maximum number of turns the fire can burn until it consumes itself")]
    [SerializeField]
    private int m_BurnMaxDuration = -1;

    [SerializeField]
    [Tooltip("Reference to a gameObject representing the fire for this BurnableEntity")]
    private LoopingFXDisabler m_FireFX;

    #endregion // Inspector Data

    #region Attributes

    private int m_TurnCountStartedToBurn;
    private int m_NumTurnsAlreadyBurnt;
    /// <summary>
    /// The -1 sentinel means the face's reachability has not been captured yet. LoadStateData
    /// records it on the first load, and SetState restores it whenever the entity stops burning.
    /// </summary>
    private NavigationCube.ReachabilityType m_OriginalReachability = (NavigationCube.ReachabilityType)(-1);

    [Tooltip("Initial State")]
    [SerializeField]
    private State m_State;

    private FightAndDeathSkill m_FightAndDeathSkill;
    private UsableEntity m_FireUseable;
    private UsableEntity m_WaterUseable;

    #endregion // Attributes

    #region Private

    /// <summary>
    /// isInitializing reapplies effects even when the state is unchanged, and the fire FX Stop call
    /// receives its negation.
    /// </summary>
    private void SetState(State state, bool isInitializing = false)
    {
        if (state == m_State && !isInitializing)
            return;

        m_State = state;

        if (m_FightAndDeathSkill == null)
            m_FightAndDeathSkill = GetComponent<FightAndDeathSkill>();

        // POISONOUS_ORGANIC units keep the harmfulness their own component sets. Every other unit
        // is harmful exactly while it burns.
        if (m_FightAndDeathSkill.UnitTypeValue != FightAndDeathSkill.UnitType.POISONOUS_ORGANIC)
            m_FightAndDeathSkill.IsHarmfull = (m_State == State.BURNING);

        NavigationCube.Face myself = NavigationCube.GetCubeFaceOwningEntity(this.gameObject);

        if (m_FireFX != null)
        {
            if (m_State == State.BURNING)
                m_FireFX.Play();
            else
                m_FireFX.Stop(!isInitializing);
        }

        if (!myself.IsValid)
            myself = NavigationCube.GetCubeFaceOwningEntity(this.gameObject);

        if (myself.IsValid)
        {
            // A burning face becomes FIRE. In any other state it gets back the reachability
            // captured at load.
            if (m_State == State.BURNING)
                myself.Cube.SetReachabilityByFaceID(myself.FaceID, NavigationCube.ReachabilityType.FIRE);
            else
                myself.Cube.SetReachabilityByFaceID(myself.FaceID, m_OriginalReachability);
        }

        SendMessageUpwards("BurnableEntityStateChanged", this, SendMessageOptions.DontRequireReceiver);
    }

    public State StateValue { get { return m_State; } }
    private int TurnCount { get { return MonoSingleton<TurnManager>.Instance.TurnCount; } }

    #endregion // Private

    #region MonoBehaviour

    protected virtual void Awake()
    {
        UsableEntity[] useables = GetComponents<UsableEntity>();
        foreach (UsableEntity useable in useables)
        {
            // The fire check comes first, so a useable matching both keys is treated as the fire
            // one. Fire use is allowed only while not burning and alive, and water use only while
            // burning.
            if (useable.DoesKeyRequirementContains(MonoSingleton<GlobalParameters>.Instance.FireElementKey))
            {
                m_FireUseable = useable;
                // The lambda reads m_FightAndDeathSkill, which is assigned below. This works
                // because the condition is evaluated only at use time.
                m_FireUseable.RegisterExtraCondition(()=>{ return IsNotBurning() && m_FightAndDeathSkill.IsAlive; });
            }
            else
            if (useable.DoesKeyRequirementContains(MonoSingleton<GlobalParameters>.Instance.WaterElementKey))
            {
                m_WaterUseable = useable;
                m_WaterUseable.RegisterExtraCondition(IsBurning);
            }
        }

        m_FightAndDeathSkill = GetComponent<FightAndDeathSkill>();
        m_FightAndDeathSkill.RegisterAttackingDelegate(OnAttacking);
        m_FightAndDeathSkill.RegisterDyingDelegate(OnDie);

        NavigationCubeConnector connector = GetComponent<NavigationCubeConnector>();
        if (connector != null)
            connector.WillResetMyTransformDuringLoading = true;
    }

    private void OnTurnThink()
    {
        if (m_State == State.BURNING)
        {
            // The entity dies on exactly one turn. Example: lit on turn 10 with max 3 and nothing
            // burnt before, it dies on turn 13. If it burnt 2 turns earlier and is lit again on
            // turn 20, it dies on turn 20+3-2=21.
            if (m_BurnMaxDuration > 0 && (m_TurnCountStartedToBurn + m_BurnMaxDuration - m_NumTurnsAlreadyBurnt == TurnCount))
                m_FightAndDeathSkill.OnKillMeImmediatelyEvent(FightAndDeathSkill.DeathType.KILLED_BY_FIRE, this.gameObject);

            ExpandFire();
            m_FightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.BEFORE_MOVE, Vector3.zero, true);
        }

        // This runs whatever the state is, so TurnManager is told the think step has finished even
        // when the entity is not burning.
        MonoSingleton<TurnManager>.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_ENVIRONMENT, OnTurnThink);
    }

    private void OnTurnAction()
    {
        m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.BEFORE_MOVE);

        MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_ENVIRONMENT, OnTurnAction);
    }

    private void OnInnerTurn()
    {
        m_FightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.AFTER_MOVE, Vector3.zero, true);
        m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.AFTER_MOVE);

        MonoSingleton<TurnManager>.Instance.NotifyFinishedInnerTurn(OnInnerTurn);
    }

    private void OnAttacking(FightAndDeathSkill.AttackStep currentStep)
    {
        m_FightAndDeathSkill.OnKillVictimEvent();
    }

    private void OnDie(FightAndDeathSkill.DeathType dieType, GameObject killer)
    {
        // Water death does not consume the entity. It only puts out a burning fire.
        if (dieType == FightAndDeathSkill.DeathType.DROWN_BY_WATER)
        {
            if (m_State == State.BURNING)
                ExtinguishFire();
        }
        else
        {
            SetState(State.CONSUMED);
            m_FightAndDeathSkill.OnDeathAnimFinished();
        }
    }

    private void ExpandFire()
    {
        if (!m_DoesInteractWithOtherBurnables || m_State != State.BURNING)
            return;

        // LightFire stamps the current turn, so neighbours lit this turn skip spreading until the
        // next turn. Fire therefore moves one hop per turn instead of chaining through a whole
        // area at once.
        if (TurnCount == m_TurnCountStartedToBurn)
            return;

        NavigationCube.Face myFace = NavigationCube.GetCubeFaceOwningEntity(this.gameObject);

        // Gathers BurnableEntity components on faces linked from this face under the NOT_REACHABLE
        // mask. It keeps only those that are enabled, react to fire and are not yet burning.
        var adjacentBurnables = myFace.Cube.GetPathLinks(
            NavigationCube.PathLinksSearchMask.NOT_REACHABLE,
            myFace.FaceID).SelectMany(
                delegate(NavigationCube.PathLink arg)
                {
                    return arg.DestinationFace.Cube.GetEntitiesByFace(arg.DestinationFace.FaceID).Select(
                        delegate(GameObject arg2)
                        {
                            return arg2.GetComponent<BurnableEntity>();
                        }).Where(delegate(BurnableEntity arg2)
                        {
                            return
                                arg2 != null                                &&  // must exist
                                arg2.enabled                                &&  // must be active
                                arg2.m_DoesInteractWithOtherBurnables       &&  // the other element must itself be affected by fire
                                arg2.StateValue == State.NOT_BURNING;           // must not already be burning
                        });
                });

        foreach(var burnable in adjacentBurnables)
            burnable.LightFire();
    }

    #endregion // MonoBehaviour

    #region Burnable

    public bool IsBurning() { return m_State == State.BURNING; }
    public bool IsNotBurning() { return m_State == State.NOT_BURNING; }
    public bool IsConsumed() { return m_State == State.CONSUMED; }

    public void LightFire()
    {
        // Only a NOT_BURNING entity can be lit, so a consumed one never burns again.
        if (!IsNotBurning())
            return;

        SetState(State.BURNING);
        m_TurnCountStartedToBurn = TurnCount;

        if (m_WaterUseable != null)
            m_WaterUseable.IsLocked = true;
    }

    public void ExtinguishFire()
    {
        m_FightAndDeathSkill.PlayDeathFX();

        SetState(State.NOT_BURNING);

        // This overwrites rather than adds, so only the latest burn shortens the next one.
        // Example: lit on turn 5 and put out on turn 7 gives 2.
        m_NumTurnsAlreadyBurnt = TurnCount - m_TurnCountStartedToBurn;

        if (m_FireUseable != null)
            m_FireUseable.IsLocked = true;
    }
    

    public void Reset()
    {
        // Forces effects, FX and reachability to be reapplied for NOT_BURNING even if that is
        // already the state.
        SetState(State.NOT_BURNING, true);
        m_FightAndDeathSkill.Reset(true);

        m_NumTurnsAlreadyBurnt = 0;
        m_TurnCountStartedToBurn = 0;

        if (m_FireUseable != null)
            m_FireUseable.IsLocked = true;

        if (m_WaterUseable != null)
            m_WaterUseable.IsLocked = true;
    }

    private void OnUseAttempt(UsableEntity.UseAttemptParam param)
    {
        if (param.hasSucceeded)
        {
            // Only a successful use acts. The fire key is checked before the water key.
            if (param.useable.DoesKeyRequirementContains(MonoSingleton<GlobalParameters>.Instance.FireElementKey))
                LightFire();
            else
            if (param.useable.DoesKeyRequirementContains(MonoSingleton<GlobalParameters>.Instance.WaterElementKey))
                ExtinguishFire();
        }
    }

    #endregion // Burnable

    #region Level Entity

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        var data = new LevelController.StateData();
        data.RecordTransformData("transform", this.transform);
        data["State"] = m_State;
        return data;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        MonoSingleton<TurnManager>.Instance.Register(TurnManager.Faction.FACTION_ENVIRONMENT, OnTurnThink, OnTurnAction);
        MonoSingleton<TurnManager>.Instance.RegisterInnerTurn(TurnManager.InnerFaction.FACTION_ACTOR, OnInnerTurn);

        stateData.ApplyToNativeTransform("transform", this.transform);

        // Captured once, on the first load, so later loads never record a FIRE reachability as the
        // original.
        if (m_OriginalReachability == (NavigationCube.ReachabilityType)(-1))
        {
            NavigationCube.Face myFace = NavigationCube.GetCubeFaceOwningEntity(this.gameObject);
            m_OriginalReachability = myFace.GetReachability();
        }

        // The state is restored without side effects, and the burn timing restarts from zero.
        // OnLevelEntitiesStateDataLoaded applies the visuals later.
        m_State = (State)stateData["State"];
        m_NumTurnsAlreadyBurnt = 0;
        m_TurnCountStartedToBurn = 0;
    }

    private void OnLevelEntitiesStateDataLoaded(bool isCurrentSection)
    {
        // Passing true makes SetState reapply harm, FX and reachability even though m_State
        // already equals the loaded state.
        SetState(m_State, true);
    }

    #endregion // Level Entity
}
