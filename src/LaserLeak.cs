/*
 * When a collider carrying a LaserBeam component enters this trigger, the particle root is shown,
 * then hidden again after the configured delay, and the level section is ended. As a level entity
 * it saves an empty StateData, and loading state only hides the particles.
 */
using System.Collections;

using UnityEngine;

public class LaserLeak : MonoBehaviour, LevelController.ILevelEntity
{
	[SerializeField, Tooltip("The game object holding the particle system(s) to play when the leak is reached by a laser.")]
	private GameObject m_ParticleSystemRoot = null;

	[SerializeField, Tooltip("The duration to wait before restarting the level after the leak has been reached by a laser.")]
	private float m_DurationBeforeRestart = 3.0f;

	private void OnTriggerEnter(Collider other)
	{
		if( other.GetComponent<LaserBeam>() != null )
		{
			StartCoroutine(PlayParticlesAndRestarts());
		}
	}

	private IEnumerator PlayParticlesAndRestarts()
	{
		if (m_ParticleSystemRoot != null)
		{
			m_ParticleSystemRoot.SetActive(true);
		}

		yield return new WaitForSeconds(m_DurationBeforeRestart);

		if (m_ParticleSystemRoot != null)
		{
			m_ParticleSystemRoot.SetActive(false);
		}

		// Needs a LevelSectionEnder on this same game object. Without one, GetComponent returns
		// null and this call throws when the delay ends.
		GetComponent<LevelSectionEnder>().EndLevelSection();
	}

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        LevelController.StateData stateData = new LevelController.StateData();

        return stateData;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        if (m_ParticleSystemRoot != null)
        {
            m_ParticleSystemRoot.SetActive(false);
        }
    }
}
