/*
 * Ties respawn plates to a summoner. When the summoner dies or is disabled, every plate stops
 * respawning and the listed objects are switched off. Loading a level state switches those objects
 * back on. Plates call back into this controller to play or stop a shared warning effect.
 */
using System.Collections.Generic;
using UnityEngine;

public class RespawnerController : MonoBehaviour, LevelController.ILevelEntity 
{
    [SerializeField]
    [Tooltip("The FX that will be played 1 turn before the respawn happened")]
    ParticleSystem m_RespawnWarningFX;

    [Tooltip("The FADS of the summoner.")]
	[SerializeField]
	FightAndDeathSkill m_SummonerFADS;

    [SerializeField]
    [Tooltip("The respawnable entity that controlled by this controller.")]
    private List<RespawnerPlate> m_RespawnerPlate = new List<RespawnerPlate>();

    [Tooltip("The GameObjects that will be disabled when it is dead")]
    [SerializeField]
    private List<GameObject> m_GameObjectsToBeDisabledOnDeath = new List<GameObject>();

    public void Awake()
    {
        // Plates use this back-reference without a null check in their think phase, so each plate
        // must be in some controller's list.
        m_SummonerFADS.RegisterDeathOrDisableNotificationDelegate(OnDieNotification);
     
        foreach (RespawnerPlate respawnerPlate in m_RespawnerPlate)
        {
            respawnerPlate.RespawnerController = this;
        }
    }

    public void PlayWarningFX()
    {
        // Play is skipped while the effect is still alive, so calls on consecutive turns do not
        // restart it.
        if (m_RespawnWarningFX != null && !m_RespawnWarningFX.IsAlive())
        {
            m_RespawnWarningFX.Play();
        }
    }

    public void StopWarningFX()
    {
        if (m_RespawnWarningFX != null)
        {
            m_RespawnWarningFX.Stop();
        }
    }

    private void OnDieNotification(GameObject deadObject, bool isDying)
    {
        if (m_RespawnerPlate != null)
        {
            foreach (RespawnerPlate respawnerPlate in m_RespawnerPlate)
            {
                respawnerPlate.CanRespawn = false;
            }
        }

        foreach (GameObject disableObj in m_GameObjectsToBeDisabledOnDeath)
        {
            disableObj.SetActive(false);
        }
    }

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        return null;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        // Only the objects are restored here. Plates reload their own CanRespawn from saved state.
        foreach (GameObject disableObj in m_GameObjectsToBeDisabledOnDeath)
        {
            disableObj.SetActive(true);
        }
    }
}
