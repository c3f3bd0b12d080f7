/*
 * Respawns one entity a set number of environment turns after it dies, and shows a warning effect
 * one turn earlier. The counter only advances while the entity is dead and respawning is allowed.
 * CanRespawn is saved, so a summoner's death keeps blocking respawns after a reload.
 */
using UnityEngine;

public class RespawnerPlate : MonoBehaviour, LevelController.ILevelEntity
{
    [Tooltip("The entity that will be respawned by this plate.")]
    [SerializeField]
    private GameObject m_RespawnEntity;
    private FightAndDeathSkill m_RespawnEntityFADS;

    [SerializeField]
    [Tooltip("Can entity respawn?")] 
    private bool m_CanRespawn;
    
    /// <summary>
    /// With the default of -1, the counter (0) already meets the wait. A dead entity then respawns
    /// on the first think phase, and no warning turn occurs.
    /// </summary>
    [SerializeField] 
    [Tooltip("How many turns should wait for respawn?")]
    private int m_WaitTurnBeforeRespawn = -1;

    [Tooltip("The FX that will be played 1 turn before the respawn happened")]
    [SerializeField]
    private GameObject m_RespawnWarningFX;

    [Tooltip("The FX that will be played when respawn is happening.")]
    [SerializeField]
    private ParticleSystem m_RespawningFX;

    private int m_RespawnWaitTurnCount;

    public bool CanRespawn
    {
        set { m_CanRespawn = value; }
    }

    public RespawnerController RespawnerController { get; set; }

    void Awake()
    {
        m_RespawnEntityFADS = m_RespawnEntity.GetComponent<FightAndDeathSkill>();
    }

    #region EnvironmentTurnSystem
    private void OnRespawnerTurnThink()
    {
        // Check whether should stop playing fx.
        if (m_RespawnWaitTurnCount >= m_WaitTurnBeforeRespawn)
        {
            if (m_RespawnWarningFX != null)
            {
                m_RespawnWarningFX.SetActive(false);
            }
            RespawnerController.StopWarningFX();
        }

        if (!m_RespawnEntityFADS.IsAlive && m_CanRespawn)
        {
            // Example with a wait of 3: after death, the think phases see counts 0, 1 and 2 and
            // raise the count each time, and the count-2 turn switches the warning on. At count 3,
            // the top check switches the warning off and the entity respawns.
            if (m_RespawnWaitTurnCount + 1 == m_WaitTurnBeforeRespawn)
            {
                if (m_RespawnWarningFX != null)
                {
                    m_RespawnWarningFX.SetActive(true);
                }
                RespawnerController.PlayWarningFX();
            }


            if (m_RespawnWaitTurnCount >= m_WaitTurnBeforeRespawn)
            {
                if (m_RespawningFX != null)
                {
                    m_RespawningFX.Play();
                }

                PathFollower pf = m_RespawnEntity.GetComponentInChildren<PathFollower>(true);
                if (pf != null) {
                    // If the entity has a path follower, even on an inactive child, its moving
                    // path is restarted along with the entity.
                    LevelController.Instance.RestartGameObject(pf.MovingPath.gameObject); // restart the associated movingpath
                }
                LevelController.Instance.RestartGameObject(m_RespawnEntity);
                // The count returns to 0 for the next death. Without this reset, a later death
                // would respawn at once.
                m_RespawnWaitTurnCount = 0;

                PlayerController playerController = PlayerController.OptionnalInstance;
                if (playerController !=null)
                {
                  playerController.PleaseStartAnInnerTurnWhenPossible();
                }
            }
            else
            {
                m_RespawnWaitTurnCount++;
            }
        }

        TurnManager.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_ENVIRONMENT, OnRespawnerTurnThink);
    }
    #endregion

    #region ILevelEntity
    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        return new LevelController.StateData {
            {"CanRespawn", m_CanRespawn},
        };
    }
    
    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        TurnManager.Instance.Register(TurnManager.Faction.FACTION_ENVIRONMENT, OnRespawnerTurnThink, null);
        m_RespawnWaitTurnCount = 0;

        // The cast requires the saved data to hold a bool under "CanRespawn", which SaveStateData
        // writes.
        m_CanRespawn = (bool)stateData["CanRespawn"];
    }

    #endregion
}
