using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Serialization;

// laser source is an entity that provide a laser beam to the area.
[RequireComponent(typeof(EventListener))]
[RequireComponent(typeof(NavigationCubeConnector))]
[RequireComponent(typeof(LaserPathMonitor))]
public class LaserSource : MonoBehaviour, LevelController.ILevelEntity, ITapInteractable
{
	// #Connection to the prefab
	[Tooltip("Which beam we shoot")]
	[FormerlySerializedAs("m_LaserBeam")]
	[SerializeField]
	protected LaserBeam m_LaserBeamPrefab;

	[Tooltip("Tell if this source is switched on when the level starts.")]
	[SerializeField]
	protected bool m_IsSwitchOnAtStart = false;

	// #Parts 
	[Tooltip("The transform to locate the gun point position.")]
	[SerializeField]
	protected Transform m_Gunpoint;

	[SerializeField]
	[Tooltip("Idle FX made by the laser source, when the source is on. When source is off, this FX will be stoped")]
	protected LoopingFXDisabler m_IdleFX = null;


	[Tooltip("If this lightning beam is harmful")]
	[SerializeField]
	protected bool m_IsLethal = true;

	/// <summary>
	/// Number of pooled beams currently in use; zero means the source is not shooting.
	/// </summary>
	protected int m_LaserBeamUsedCount = 0;

	[Tooltip("Pre initialized laser count")]
	[SerializeField]
	protected int m_PreInitialLaserCount = 5;

	protected List<LaserBeam> m_GeneratedLaserBeams = new List<LaserBeam>();

	protected bool m_Switched = false;

	protected bool m_HasReachedTarget = true;

	/////////////////
	// ## Properties
	public float GunpointHeight
	{
		get { return m_Gunpoint.position.y; }
	}

	public bool IsLethal
	{
		get { return m_IsLethal; }
	}

	public bool IsShooting
	{
		get
		{
			return m_LaserBeamUsedCount != 0;
		}
	}

	public LaserBeam RootLaserBeam
	{
		get
		{
			// Index 0 is always the first segment, so a source with an empty pool would throw
			// here.
			return m_GeneratedLaserBeams[0];
		}
	}

	public bool HasReachedTarget
	{
		get
		{
			return m_HasReachedTarget;
		}
		// this is an extra layer to prevent the platform from moving earlier than it should be
		set
		{
			m_HasReachedTarget = value;
			// Mirrors the flag onto a parent moving platform, keeping it still until the beam has
			// finished travelling.
			PlatformCanMove = value;
		}
	}

	private void Awake()
	{
		EventListener eventListener = GetComponent<EventListener>();
		if (eventListener != null)
		{
			eventListener.Register(SwitchLaserSource);
		}

		for(int i = 0; i < m_PreInitialLaserCount; ++i)
		{
			GenerateLaserBeam();
		}
	}
    /// <summary>
    /// Called after every level entity has loaded its state, so the start-on setting is applied on
    /// a clean pool.
    /// </summary>
    private void InitState()
    {
        m_Switched = false;
        Reset();

        // process initial state according to setting.
        TurnLaserOnOff(m_IsSwitchOnAtStart);
    }

	public bool PlatformCanMove
	{
		get
		{
			MovingPlatform movingPlatform = GetComponentInParent<MovingPlatform>();
			if(movingPlatform)
			{
				return movingPlatform.CanMove;
			}
			return true;
		}
		set
		{
			MovingPlatform movingPlatform = GetComponentInParent<MovingPlatform>();
			if (movingPlatform)
			{
				movingPlatform.CanMove = value;
			}
		}
	}

    public void TurnLaserOnOff(bool shouldTurnOn)
    {
        if (shouldTurnOn)
        {
            // Guard so turning on an already shooting source doesn't start a second root beam.
            if (!IsShooting)
            {
                Shoot();
            }
        }
        else
        {
            Reset();
        }
    }

	#region Interface: ITapInteractable

	public void OnTap()
	{
		// If we tap on the object, switch its state.
		m_Switched = true;
		ActualSwitchLaserSource();
	}

	#endregion


	public void EndInnerTurn()
	{
		MonoSingleton<TurnManager>.Instance.NotifyFinishedInnerTurn(ActualSwitchLaserSource);
	}

	/// effectively switch the laser source state
	private void ActualSwitchLaserSource()
	{
		// Runs as a laser-faction inner turn when no switch was requested; kills the live path
		// only once the beam has reached its target, otherwise ends the turn straight away.
		if (!m_Switched)
		{
			if (IsShooting && HasReachedTarget)
			{
				for (int iLaserBeam = 0; iLaserBeam < m_LaserBeamUsedCount; iLaserBeam++)
				{
					m_GeneratedLaserBeams[iLaserBeam].UpdateAndKill();
				}
			}
			else
			{
				// Case: Laser source is not on, no need to process switch
				// Case: Laser source is in progress of switch, no need to process switch
				// Way to reproduce the case: Spam tap on the checkpoint before the mirror motion end.
				EndInnerTurn();
			}
			return;
		}

		m_Switched = false;

		if (IsShooting)
		{
			Reset();
			// Turning off finishes the turn immediately; turning on leaves ending the turn to the
			// beam's travel.
			EndInnerTurn();
		}
		else
		{
			Shoot();
		}
	}

	public void SwitchLaserSource()
	{
		m_Switched = true;
		ActualSwitchLaserSource();
	}

	void Shoot()
	{
		if(m_IdleFX != null)
		{
			m_IdleFX.Play();
		}
		NavigationCube.Face gridFace = NavigationCube.GetCubeFaceOwningEntity(gameObject);
		LaserBeam laserBeam = GenerateLaserBeam();
		// The root beam always starts at power level 1.
		laserBeam.PowerLevel = 1;
		// The source's forward axis is snapped to the nearest straight grid direction so beams
		// stay on the grid.
		laserBeam.Shoot(this, gridFace.Cube, m_Gunpoint.position, Mirror.AdjustDirection(transform.forward, true, false), false);
	}
	
	void Reset()
	{
		if (m_IdleFX != null)
		{
			m_IdleFX.Stop();
		}
		// Clears from the root beam including itself, so the used count drops to zero.
		ResetFromOneBeam(m_GeneratedLaserBeams[0], true, true);
	}

	/// <summary>
	/// Resets every beam after laserBeam in the pool; includeCurrent also resets laserBeam and
	/// drops it from the count.
	/// </summary>
	public void ResetFromOneBeam(LaserBeam laserBeam, bool affectGameObjectActive, bool includeCurrent = false)
	{
		bool startResetFollowingBeams = false;
		int lengthAfterClear = 0;
		foreach(var beam in m_GeneratedLaserBeams)
		{
			if(startResetFollowingBeams)
			{
                beam.Reset();
                if (affectGameObjectActive)
                {
                    beam.gameObject.SetActive(false);
                }
            }
			else
			{
				startResetFollowingBeams = (beam == laserBeam);
				// An inactive target beam means this path was already cleared, so the rest is left
				// untouched.
				if(startResetFollowingBeams && !beam.gameObject.activeSelf)
				{
					// the beam to be reset is already reset.
					// No need to reset the whole path.
					return;
				}
				// Counts laserBeam and every beam before it; these stay in use.
				++lengthAfterClear;
			}
		}
		m_LaserBeamUsedCount = lengthAfterClear;

		// Incase except laser beam itself, we also reset the laser beam itself
		if(includeCurrent)
		{
			if (affectGameObjectActive)
			{
				laserBeam.gameObject.SetActive(false);
			}
			laserBeam.Reset();
			m_LaserBeamUsedCount--;
		}
	}
	
	public LaserBeam GenerateLaserBeam()
	{
		++m_LaserBeamUsedCount;
        // Grows the pool only when every existing beam is in use; otherwise the next free one is
        // reused.
        if (m_LaserBeamUsedCount > m_GeneratedLaserBeams.Count)
		{
			LaserBeam newLaserBeam = GameObject.Instantiate<LaserBeam>(m_LaserBeamPrefab);
			// append instantiated object ID to the name to make it unique
			newLaserBeam.name += "_" + newLaserBeam.GetInstanceID();
			m_GeneratedLaserBeams.Add(newLaserBeam);
		}

		LaserBeam newLaserBeamInPool = m_GeneratedLaserBeams[m_LaserBeamUsedCount - 1];
		newLaserBeamInPool.gameObject.SetActive(true);
		newLaserBeamInPool.transform.localScale = Vector3.one;
		return newLaserBeamInPool;
	}

    #region ILevelEntity Interface
	public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
	{
		// no save load behaviors, it won't save state data on its own by returning null
		return null;
	}

	public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
	{
		// Registered on each load so the source takes part in laser inner turns.
		MonoSingleton<TurnManager>.Instance.RegisterInnerTurn(TurnManager.InnerFaction.FACTION_LASER, ActualSwitchLaserSource);

		Reset();

		// We need to turn off / on attached effect-playing gameobjects, therefore entity state 
		// data loading callbacks has to be in level controller otherwise controlled effect can
		// not be gauranteed to executed
	}

	private void OnLevelEntitiesStateDataLoaded(bool isCurrentSection)
    {
		InitState();
    }
    #endregion
}
