/*
 * Classifies one grid cell against a WaterGate's surface and drowns what stands in it. The gate's
 * surface height and this object's position are both converted to grid rows and compared to set
 * one of three states: inactive, semi-active or active. On each trap-faction action turn and each
 * actor inner turn, the cell looks at every entity in its grid cube. When the water is level with
 * or above the cell, it uses entities that require the water key and drowns entities that accept
 * that kind of water. Turn callbacks are registered only in LoadStateData, and no state of its own
 * is saved.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(SnapToGrid))]
[RequireComponent(typeof(LockKeysOwner))]
public class WaterEntity: MonoBehaviour, IWaterLevel, LevelController.ILevelEntity
{
    public enum WaterEntityState
    {
        INACTIVE = 0,
        SEMI_ACTIVE,
        ACTIVE
    }

    private WaterEntityState m_State = WaterEntityState.INACTIVE;

    public void InitWaterLevel(WaterGate waterGate)
    {
        // Only the y of the converted point is used, and x and z stay zero; the 0.01 lifts the
        // sampled point just above the gate's surface height before it is converted to a row.
        float waterLevel = NavigationCube.ConvertWorldPositionToGridCoord(new Vector3(0f, (waterGate.RelativeHeight + 0.01f), 0f)).y;
        float cubeLevel = NavigationCube.ConvertWorldPositionToGridCoord(transform.position).y;
        UpdateWaterState(waterLevel, cubeLevel);
    }

    public void OnWaterLevelChanged(WaterGate waterGate)
    {
        float waterLevel = NavigationCube.ConvertWorldPositionToGridCoord(new Vector3(0f, (waterGate.RelativeHeight +0.01f), 0f)).y;
        float cubeLevel = NavigationCube.ConvertWorldPositionToGridCoord(transform.position).y;

        UpdateWaterState(waterLevel, cubeLevel);
    }

    /// <summary>
    /// Example: a water row of 3 with a cube row of 3 gives SEMI_ACTIVE, a water row of 4 gives
    /// ACTIVE, and a water row of 2 gives INACTIVE.
    /// </summary>
    private void UpdateWaterState(float waterLevel, float cubeLevel)
    {
        if (waterLevel == cubeLevel)
        {
            m_State = WaterEntityState.SEMI_ACTIVE;
        }
        else if (waterLevel > cubeLevel)
        {
            m_State = WaterEntityState.ACTIVE;
        }
        else
        {
            m_State = WaterEntityState.INACTIVE;
        }
    }

    public bool IsActive()
    {
        return (m_State == WaterEntityState.ACTIVE);
    }

    public bool IsSemiActive()
    {
        return (m_State == WaterEntityState.SEMI_ACTIVE);
    }

    private void OnTurnThink()
    {
		// The think phase does no work here and only reports this callback as finished.
		MonoSingleton<TurnManager>.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_TRAP, OnTurnThink);
    }

    private void CheckAndKillEntitiesInMyGridPosition()
    {
        Vector3 myCoord = NavigationCube.ConvertWorldPositionToGridCoord(transform.position);
        List<GameObject> entitiesInsideCubeList = NavigationCube.GetEntitiesInsideCubeSpace(myCoord);

        foreach (GameObject entity in entitiesInsideCubeList)
        {
            // The state is checked for each entity, so an inactive cell passes over the whole list
            // without effect.
            if (IsSemiActive() || IsActive())
            {
                UsableEntity usableEntity = entity.GetComponent<UsableEntity>();
                if (usableEntity != null && usableEntity.DoesKeyRequirementContains(MonoSingleton<GlobalParameters>.Instance.WaterElementKey, false))
                    usableEntity.Use(gameObject, false);
                
                // A surface at the cell's own row counts as partial water, so units that cannot be
                // killed by partial water survive it.
                FightAndDeathSkill.UnitType waterType = IsSemiActive() ? FightAndDeathSkill.UnitType.PARTIAL_WATER : FightAndDeathSkill.UnitType.WATER;
                FightAndDeathSkill destructibleSkill = entity.GetComponent<FightAndDeathSkill>();
                if (destructibleSkill != null && destructibleSkill.CanBeKilledByAnotherEntity(waterType))
                    destructibleSkill.OnKillMeImmediatelyEvent(FightAndDeathSkill.DeathType.DROWN_BY_WATER, gameObject);
            }
        }
    }

    private void OnTurnAction()
    {
        CheckAndKillEntitiesInMyGridPosition();
		MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_TRAP, OnTurnAction);
    }

    private void OnInnerTurn()
    {
        CheckAndKillEntitiesInMyGridPosition();
        MonoSingleton<TurnManager>.Instance.NotifyFinishedInnerTurn(OnInnerTurn);
    }

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        // Nothing is stored, and the state is derived again from the gate on the next level
        // update.
        return null;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
		// Each load registers the trap turn callbacks and the actor inner-turn callback.
		MonoSingleton<TurnManager>.Instance.Register(TurnManager.Faction.FACTION_TRAP, OnTurnThink, OnTurnAction, false);

        MonoSingleton<TurnManager>.Instance.RegisterInnerTurn(TurnManager.InnerFaction.FACTION_ACTOR, OnInnerTurn);
    }
}
