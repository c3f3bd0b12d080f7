/*
 * Counts laser beams inside its trigger, sums their power levels and toggles between idle and
 * triggered when the sum crosses m_PowerLevelRequired. Entering beams are added and subscribed to
 * power changes, and leaving beams are removed and unsubscribed. m_IsPowerLevelReached decides
 * whether a recount tests for activation or deactivation, so events fire only on crossings.
 * Activation sends the EventSender's events or, lacking one, ends the level section; LoadStateData
 * returns to idle.
 */
using UnityEngine;
using System.Collections.Generic;

public class LaserReceiver : MonoBehaviour, LevelController.ILevelEntity
{
	protected EventSender m_EventSender;

	[SerializeField]
	[Tooltip("The FX that will be played when idle.")]
	ParticleSystem m_OnIdleFX;

	[SerializeField]
	[Tooltip("The FX that will be played when it is triggered.")]
	ParticleSystem m_OnTriggerFX;

	[SerializeField]
	[Tooltip("Color of this object according to the required power level")]
	[Header("Color")]
	protected Gradient m_LaserReceiverPowerLevelColorRamp;

	[SerializeField]
	[Tooltip("Power Level required to send the event. (The power Level of the laser must be greater or equal to this value)")]
	private int m_PowerLevelRequired = 1;

	List<LaserBeam> m_InputBeams = new List<LaserBeam>();

	// indicates if the power level is reached
	bool m_IsPowerLevelReached;

	public Color LaserReceiverColor
	{
		get
		{
			// [1 - max] => [0 - 1]
			int clampedLevel = Mathf.Clamp(m_PowerLevelRequired, 0, MonoSingleton<GlobalParameters>.Instance.LaserMaxPowerLevel);
			// Maps required level 1 to 0 and the maximum to 1: with a maximum of 4 and a
			// requirement of 3, the ramp is sampled at (3 - 1) / 3 ≈ 0.67.
			return m_LaserReceiverPowerLevelColorRamp.Evaluate((float)(clampedLevel - 1) / (MonoSingleton<GlobalParameters>.Instance.LaserMaxPowerLevel - 1));
		}
	}

	void Start()
	{
		m_EventSender = GetComponent<EventSender>();
		var meshRenderer = GetComponentInChildren<MeshRenderer>();
		meshRenderer.material.color = LaserReceiverColor;
	}

	void TriggerActiveEffect(LaserBeam laserBeam)
	{
		// Activation, like deactivation below, sums the power of all input beams.
		int curPowerLevel = 0;

		foreach (var inputBeam in m_InputBeams)
		{
			curPowerLevel += inputBeam.PowerLevel;
		}

		// Example: a requirement of 2 and two beams of power 1 give a sum of 2, which activates; a
		// single beam leaves it idle.
		if (laserBeam != null && curPowerLevel >= m_PowerLevelRequired)
		{
			m_IsPowerLevelReached = true;
			PlayTriggerEffect();

			if (m_EventSender != null)
			{
                m_EventSender.SendEvents();
            }
            else
            {
				// Only activation falls back to LevelSectionEnder; deactivation sends events only
				// through the EventSender.
				LevelSectionEnder sectionEnder = GetComponent<LevelSectionEnder>();

				if(sectionEnder != null)
				{
					sectionEnder.EndLevelSection();
				}
            }
		}
	}

	void TriggerInactiveEffect(LaserBeam laserBeam)
	{
		// refresh power level accumulated
		int curPowerLevel = 0;

		foreach (var inputBeam in m_InputBeams)
		{
			curPowerLevel += inputBeam.PowerLevel;
		}

		// If not enough power, trigger the event for inactive state
		if (curPowerLevel < m_PowerLevelRequired)
		{
			m_IsPowerLevelReached = false;

			PlayIdleEffect();

            if (m_EventSender != null)
            {
                m_EventSender.SendEvents();
            }
		}
	}

	void OnTriggerEnter(Collider other)
	{
		LaserBeam mirroredLaserBeam = other.GetComponent<LaserBeam>();

		if (mirroredLaserBeam == null) return;

		// The Contains check keeps a beam from being subscribed twice; activation is tested only
		// while the receiver is idle.
		if (!m_InputBeams.Contains(mirroredLaserBeam))
		{
			mirroredLaserBeam.m_OnPowerLevelChanged += OnPowerLevelChanged;
			m_InputBeams.Add(mirroredLaserBeam);

			if (!m_IsPowerLevelReached)
				TriggerActiveEffect(mirroredLaserBeam);
		}
	}

	void OnTriggerExit(Collider other)
	{
		LaserBeam mirroredLaserBeam = other.GetComponent<LaserBeam>();

		if (m_InputBeams.Contains(mirroredLaserBeam))
		{
			mirroredLaserBeam.m_OnPowerLevelChanged -= OnPowerLevelChanged;
			m_InputBeams.Remove(mirroredLaserBeam);
		}

		// Runs for any collider leaving while active, but deactivation happens only when the
		// remaining sum is below the requirement.
		if (m_IsPowerLevelReached)
			TriggerInactiveEffect(mirroredLaserBeam);
	}

	void OnPowerLevelChanged(LaserBeam laserBeam)
	{
		// A power change re-runs the check matching the current state, so a beam gaining power can
		// activate and one losing power can deactivate.
		if (m_IsPowerLevelReached)
		{
			TriggerInactiveEffect(laserBeam);
		}
		else
		{
			TriggerActiveEffect(laserBeam);
		}
	}

	void PlayIdleEffect()
	{
		if (m_OnIdleFX != null)
		{
			m_OnIdleFX.Play();
		}
		if (m_OnTriggerFX != null)
		{
			m_OnTriggerFX.Stop();
		}
	}

	void PlayTriggerEffect()
	{
		if (m_OnIdleFX != null)
		{
			m_OnIdleFX.Stop();
		}
		if (m_OnTriggerFX != null)
		{
			m_OnTriggerFX.Play();
		}
	}

	public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
	{
		// no save load behaviors, it won't save state data on its own by returning null
		return null;
	}

	public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
	{
		// clear the input lasers that were in collision with laser receiver when moved
		m_InputBeams.Clear();
		// reset input power level
		m_IsPowerLevelReached = false;
		// reset FX
		PlayIdleEffect();
	}
}
