/*
 * Drives a water plane whose level is counted in tile subdivisions between MinHeight and
 * MaxHeight. Event listeners can toggle rising or drain the water. While it is active, each
 * environment action turn raises the level by one step. A coroutine then tells the WaterEntityRoot
 * about the change and slides the transform toward the new height before reporting the turn
 * finished to TurnManager. Actor inner turns repeat the notify-and-move without changing the
 * level. Awake derives the base height and step size, and loading restores the level and
 * re-registers the turn callbacks, but only for the current section.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class WaterGate: MonoBehaviour, LevelController.ILevelEntity
{
    [SerializeField]
    [Tooltip("The WaterRootEntity holding all the water entities related to this WaterGate.")]
    private WaterEntityRoot m_WaterEntityRoot;

    [SerializeField]
    [Tooltip("This water plan will starts to fill automatically at the beginning of the level.")]
    private bool m_IsActive;

    [SerializeField]
    [Tooltip("The minimum level of the water (in number of tiles).")]
    private float m_MinTileHeight = 0;

    [SerializeField]
    [Tooltip("The maximum level the water will evolve to (in number of tiles).")]
    [UnityEngine.Serialization.FormerlySerializedAs("m_MaxHeight")]
    private float m_MaxTileHeight = 1;

    [SerializeField]
    [Tooltip("The amount of division of a tile the water will evolve each turn. (2 = 1/2 of a tile, 3 = 1/3, ...)")]
    [Range(1, 5)]
    private int m_WaterDivision = 2;

    public int WaterDivision { get { return m_WaterDivision; } }

    [SerializeField]
    [Tooltip("Offset of the water level, in meters.")]
    [Range(-1, 1)]
    private float m_WaterLevelOffset = 0;
    public float WaterLevelOffset { get { return m_WaterLevelOffset; } }

    [SerializeField]
    [Tooltip("The EventListener (de)activating the Water progression when triggered.")]
    private EventListener m_ToggleWaterProgressionListener;

    [Tooltip("The EventListener that will Drain the Water when triggered.")]
    [SerializeField] 
    private EventListener m_DrainWaterListener;

    /// <summary>
    /// The current level in subdivision steps, not in meters.
    /// </summary>
    private int m_WaterHeight = 0;

    public int MaxHeight
    {
        // m_MaxTileHeight counts tiles above the minimum: min 1, max 2 and division 2 give (1+2)*2
        // = 6 steps, while MinHeight gives 2.
        get { return (int)( (m_MinTileHeight + m_MaxTileHeight) * m_WaterDivision); }
    }

    public int MinHeight
    {
        get { return (int)(m_MinTileHeight * m_WaterDivision); }
    }

    //  The absolute height of the water where you have to position its transform.
    private float m_BaseHeight = 0;
    private float m_TileSubdivisionHeight = 0;
    /// <summary>
    /// Example: base 2, level 4 steps and step size 0.5 give a surface height of 4.
    /// </summary>
    public float RelativeHeight
    {
        get { return ( m_BaseHeight + m_WaterHeight * m_TileSubdivisionHeight ); }
    }
    public float RelativeHeightWithOffset
    {
        get { return (RelativeHeight + m_WaterLevelOffset ); }
    }

    // Use this for initialization
    void Awake ()
    {
        // The class also runs in edit mode, so listener registration and moving the transform
        // happen only in play mode.
        if (Application.isPlaying)
        {
            if (m_ToggleWaterProgressionListener != null)
            {
                m_ToggleWaterProgressionListener.Register(ToggleWaterProgression, null);
            }

            if (m_DrainWaterListener != null)
            {
                m_DrainWaterListener.Register(DrainWater, null);
            }

            m_WaterHeight = MinHeight;
            Vector3 pos = transform.position;
            // The transform is lowered by the offset, and RelativeHeightWithOffset adds the offset
            // back, so at MinHeight the plane sits where it was placed.
            pos.y -= m_WaterLevelOffset;
            transform.position = pos;

            Vector3 cubeDimensions = GlobalParameters.CubeDimensions;
            // Example: a cube height of 1 with a division of 2 gives steps of 0.5.
            m_TileSubdivisionHeight = (cubeDimensions / m_WaterDivision).y;
            // The base is the height at step 0. Example: a lowered y of 3, MinHeight 2 and step
            // 0.5 give a base of 2, so RelativeHeight at MinHeight equals 3.
            m_BaseHeight = transform.position.y - MinHeight * m_TileSubdivisionHeight;
        }
    }

    private void ToggleWaterProgression()
    {
        m_IsActive = !m_IsActive;

        if (m_IsActive)
        {
            // If the water is switched on during the think phase, it rises one step at once,
            // before the action callback is registered.
            if (MonoSingleton<TurnManager>.Instance.IsThinkPhase)
            {
                m_WaterHeight++;
            }
				MonoSingleton<TurnManager>.Instance.Register(TurnManager.Faction.FACTION_ENVIRONMENT, null, OnTurnAction, true);
        }
        else
        {
            // When switched off, it reports the current action as finished and then drops the
            // action callback.
            EndActionTurn();
			MonoSingleton<TurnManager>.Instance.UnRegister(TurnManager.Faction.FACTION_ENVIRONMENT, null, OnTurnAction);
        }
    }

    private void DrainWater()
    {
        // OnTurnAction unregisters itself once the level reaches the maximum, so only that case
        // needs registering again for the water to keep rising after the drain.
        if (m_IsActive && m_WaterHeight >= MaxHeight)
            MonoSingleton<TurnManager>.Instance.Register(TurnManager.Faction.FACTION_ENVIRONMENT, null, OnTurnAction, false);

        // The level drops to step 0, whatever MinHeight is; the plane moves only when the next
        // update coroutine runs.
        m_WaterHeight = 0;
    }

    private void OnTurnAction()
    {
        m_WaterHeight++;

        // At the maximum the level is clamped and the callback unregistered, but the coroutine
        // below still runs to move the plane to the final height.
        if (m_WaterHeight >= MaxHeight)
        {
            m_WaterHeight = MaxHeight;
            EndActionTurn();
			MonoSingleton<TurnManager>.Instance.UnRegister(TurnManager.Faction.FACTION_ENVIRONMENT, null, OnTurnAction);
        }
        
        StartCoroutine(UpdateWaterLevel(EndActionTurn));

    }

    private void OnInnerTurn()
    {
        // An inner turn leaves the level unchanged and only re-notifies entities and settles the
        // plane.
        StartCoroutine(UpdateWaterLevel(EndInnerTurn));
    }

    private void EndActionTurn()
    {
        MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_ENVIRONMENT, OnTurnAction);
    }

    private void EndInnerTurn()
    {
        MonoSingleton<TurnManager>.Instance.NotifyFinishedInnerTurn(OnInnerTurn);
    }

    IEnumerator UpdateWaterLevel(System.Action callback)
    {
        // With no root, the callback fires at once and the plane does not move.
        if (m_WaterEntityRoot == null)
        {
            if (callback != null)
            {
                callback();
            }
            yield break;
        }

        // The entities are reclassified before the plane starts to move.
        m_WaterEntityRoot.UpdateWaterLevel(this);

        while (true)
        {
            Vector3 pos = transform.position;
            float currentHeight = transform.position.y;
            float targetHeight = RelativeHeightWithOffset;
            // With Time.deltaTime as the step, the plane moves at most one unit per second.
            float height = Mathf.MoveTowards(currentHeight, targetHeight, Time.deltaTime);
            pos.y = height;
            transform.position = pos;

            // Once close enough, the plane snaps exactly to the target before the callback reports
            // the phase finished.
            if (Mathf.Approximately(height, targetHeight))
            {
                pos.y = targetHeight;
                transform.position = pos;

                if (callback != null)
                {
                    callback();
                }

                yield break;
            }

            yield return null;
        }
    }

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        var data = new LevelController.StateData();
        // These keys are read back in LoadStateData. The WaterHeight entry is filled from
        // MinHeight, so a load restores the level to the minimum step.
        data.Add("WaterHeight", MinHeight);
        data.Add("IsActive", m_IsActive);
        return data;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        // The casts expect the types stored by SaveStateData.
        m_IsActive = (bool)stateData["IsActive"];
        m_WaterHeight = (int)stateData["WaterHeight"];
        Vector3 pos = transform.position;
        // After a load the plane is placed at its height directly, with no animation.
        pos.y = RelativeHeightWithOffset;
        transform.position = pos;

        // Both callbacks are unregistered before any are registered, so a repeated load does not
        // add them twice.
        MonoSingleton<TurnManager>.Instance.UnRegisterInnerTurn(TurnManager.InnerFaction.FACTION_ACTOR, OnInnerTurn);
		MonoSingleton<TurnManager>.Instance.UnRegister(TurnManager.Faction.FACTION_ENVIRONMENT, null, OnTurnAction);

        // Only the current section takes part in turns; other sections keep the restored level but
        // stay passive.
        if (isCurrentSection)
        {
            MonoSingleton<TurnManager>.Instance.RegisterInnerTurn(TurnManager.InnerFaction.FACTION_ACTOR, OnInnerTurn);

            if (m_IsActive)
                MonoSingleton<TurnManager>.Instance.Register(TurnManager.Faction.FACTION_ENVIRONMENT, null, OnTurnAction, false);

        }
    }

    private void OnLevelEntitiesStateDataLoaded(bool isCurrentSection)
    {
        //Must be called after level load, after state loaded... but before the first OnIn/OnInnerTurn.
        if (isCurrentSection && m_WaterEntityRoot != null)
        {
            // The water entities classify themselves against the restored level.
            m_WaterEntityRoot.InitWaterLevel(this);
        }
    }
}
