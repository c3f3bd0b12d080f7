/*
 * Moves a platform along a PathRoot one segment at a time, easing in and out over each segment. An
 * EventListener event either toggles the platform's registration with TurnManager (SWITCH_ON_OFF)
 * or starts a single move inside the current faction's turn (MOVE_IMMEDIATELY). Before moving, the
 * think step or the pre-alert shifts the child cubes' link-detection positions to the target and
 * flags the child moving monitors. Update waits for any riding entity that is still moving,
 * advances the platform, and at the segment's end refreshes the laser, picks the next node and
 * notifies TurnManager. LoadStateData resets all move state and places the platform on the path's
 * first node.
 */
using UnityEngine;


[RequireComponent(typeof(LaserPathMonitor))]
[RequireComponent(typeof(EventListener))]
public class MovingPlatform : MonoBehaviour, LevelController.ILevelEntity
{
	public enum ActionType
	{
		SWITCH_ON_OFF,
		MOVE_IMMEDIATELY,
	}

	#region Member variables
	[SerializeField]
	[Tooltip("Path followed by the object. Its initial position will be automatically set to the 1st node of the path")]
	private PathRoot m_MovingPath;
	
	public bool CanMove
	{
		get { return m_CanMove; }
		set { m_CanMove = value; }
	}

	public bool IsPathValid
	{
		get { return m_MovingPath != null; }
	}

	[SerializeField]
	[Tooltip("Object movement speed during turn (in m/s)")]
	private float	m_MoveSpeed	= 2;

	[Tooltip("Action when receiving event from EventListener (Switch path activity on/off, or Move instantly)")]
	[SerializeField] ActionType m_ActionOnEvent;
	
	[Tooltip("Is the platform move active on game start ? (used by SWITCH_ON_OFF platforms only)")]
	[UnityEngine.Serialization.FormerlySerializedAs("m_IsActiveAtStart")]
	[SerializeField] bool m_IsOnAtStart = true;
	
	[Tooltip("The FX that will be played when platform is triggered")]
	[SerializeField] ParticleSystem m_OnTriggerFX;

	/// <summary>
	/// Set by the turn action or the move event and cleared by MoveToNextNode, so each segment
	/// needs a new trigger before Update moves it.
	/// </summary>
	private bool	m_IsUpdateMoveStarted;
	private float	m_TurnTime;
	private float	m_TurnDuration;
	private float	m_TurnAccelDuration;
	private float	m_CurrentSpeed;
	private float	m_StartEndAcceleration			= 1;
	/// <summary>
	/// Share of the segment distance spent accelerating, and the same share spent decelerating at
	/// the end.
	/// </summary>
	private const float	DISTANCE_RATIO_FOR_ACCELERATION		= 0.25f;
	
	[SerializeField]
	[Tooltip("The distance between each water disturbance effect")]
	private float	m_DeltaWaterEffect				= 1;
	
	/// <summary>
	/// Transform of the path's current node, or null when the path has no current node; a null
	/// target stops all movement in UpdatePosition.
	/// </summary>
	private Transform	m_Target;
	
	/// <summary>
	/// Starts as the trap faction, becomes the NPC faction on switch events and the current faction
	/// on a pre-alert; unregistering uses this value, so it must still match the faction used to
	/// register.
	/// </summary>
	private TurnManager.Faction m_MyFaction			= TurnManager.Faction.FACTION_TRAP;
    private bool        m_IsActive;

    #endregion

    #region Monobehavior functions
	protected LaserPathMonitor m_LaserMonitor;

	/// <summary>
	/// The callback pair is chosen from m_ActionOnEvent here only, so changing the action type
	/// later does not change the registration.
	/// </summary>
	void Awake()
	{
        m_LaserMonitor = GetComponent<LaserPathMonitor>();

		EventListener eventListener = GetComponent<EventListener>();

		switch (m_ActionOnEvent)
		{
			case ActionType.SWITCH_ON_OFF:  eventListener.Register(OnSwitchOnOffEvent, null); break;

			case ActionType.MOVE_IMMEDIATELY:	eventListener.Register(OnMoveImmediatelyEvent, OnMoveImmediatelyPreEventAlert); break;
		}
	}



	void Update()
	{
		// A rider caught by the face add/remove messages blocks the platform until its monitor
		// reports it has stopped, and is then forgotten.
		if (m_MovingMonitor != null)
		{
			if (m_MovingMonitor.LogicalMovingState)
				return;

			m_MovingMonitor = null;
		}

		if (!m_IsUpdateMoveStarted)
			return;

		if (!m_CanMove)
			return;


		UpdatePosition();

		m_TurnTime += Time.deltaTime;


			
		// Move to next node and end the action when path duration is complete
		if(m_TurnTime >= m_TurnDuration)
		{
			// The flag makes the laser update run once per segment end; if that update clears
			// m_CanMove, the early return keeps the flag false so the update is not repeated on
			// the next frame.
			if (m_ShouldUpdateLaser)
            {
				m_LaserMonitor.UpdateAfterChange(true, true, true);
            	m_ShouldUpdateLaser = false;
			}

            if (!m_CanMove) // in case moving to next node is blocked in ShouldUpdateLaser. like in FocusedPlatform
                return;

            m_ShouldUpdateLaser = true;

            MoveToNextNode();

			// Unset moving state on moving entity monitors
			SetMovingStateOfMovingEntityMonitor(false);
			m_MovingMonitor = null;


			PlayerController optionnalPlayerController	= PlayerController.OptionnalInstance;
			bool isActionPhase							= MonoSingleton<TurnManager>.Instance.IsActionPhase;


			// During the action phase the player is asked for an inner turn right away; for
			// MOVE_IMMEDIATELY outside the action phase, it is asked after the platform's own turn
			// has been closed below.
			if (optionnalPlayerController != null && isActionPhase)
				optionnalPlayerController.PleaseStartAnInnerTurnWhenPossible();


			if (m_ActionOnEvent == ActionType.SWITCH_ON_OFF)
			{
				// Notify turn manager that action has finished
				MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(m_MyFaction, OnTurnActionSwitchOnOff);
			}
            else if (m_ActionOnEvent == ActionType.MOVE_IMMEDIATELY)
			{
                // Clearing m_IsActive first makes OnTurnActionMoveImmediately close inner turns at
                // once from now on, before the one-shot action is unregistered and reported
                // finished.
                m_IsActive = false;
				
				if (MonoSingleton<TurnManager>.Instance.IsInnerPhase)
					MonoSingleton<TurnManager>.Instance.NotifyFinishedInnerTurn(OnTurnActionMoveImmediately);

				MonoSingleton<TurnManager>.Instance.UnRegister(m_MyFaction, null, OnTurnActionMoveImmediately);
				
				MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(m_MyFaction, OnTurnActionMoveImmediately);


				if (optionnalPlayerController != null && !isActionPhase)
					optionnalPlayerController.PleaseStartAnInnerTurnWhenPossible();
			}
		}


		else
		{
			// Runs on every frame of a segment except the last.
			m_LaserMonitor.ToggleLaserSource(false);
		}

	}


	/// <summary>
	/// Offsets each child cube's link-detection position by the vector to the target, so links are
	/// computed as if the move were done; the laser is updated before and after this change.
	/// </summary>
	private void SetPlatformCubePositionToTargetPos()
	{
        if (m_Target == null)
            return;

		m_LaserMonitor.UpdateBeforeChange(false);

		NavigationCube[] navigationCubes = GetComponentsInChildren<NavigationCube>();

		if (navigationCubes.Length > 0)
        {
            Vector3 movingVector = m_Target.position - transform.position;

            foreach (NavigationCube navigationCube in navigationCubes)
            {
                navigationCube.PositionUsedByLinkDetection = navigationCube.transform.position + movingVector;
            }
        }

		m_LaserMonitor.UpdateAfterChange(false, true, false);

		SetMovingStateOfMovingEntityMonitor(true);
    }
	#endregion
	
	
	#region Utility functions
	private void SetMovingStateOfMovingEntityMonitor(bool isMoving)
	{
		MovingEntityMonitor[] movingEntityMonitors = GetComponentsInChildren<MovingEntityMonitor>();

		foreach (MovingEntityMonitor movingEntityMonitor in movingEntityMonitors)
			movingEntityMonitor.LogicalMovingState = isMoving;
	}


	private void MoveToNextNode()
	{
		// Timing for the segment: with distance d, speed v and a ratio of 0.25, the ramp time
		// works out to d/(3v), a third of d/v. For d = 4 and v = 2: ramp distance 1, ramp time
		// 0.667 s, acceleration 4.5, duration 2 s and peak speed 3, giving 1 + 2 + 1 = 4 m. With
		// no previous target the distance is 0 and every timing is 0.
		Transform previousTarget = m_Target;

        // We cannot move :(.
        if (m_MovingPath == null)
            return;

        m_MovingPath.MoveToNextNode();

		m_Target = ((m_MovingPath != null) && (m_MovingPath.CurrentNode != null)) ? m_MovingPath.CurrentNode.transform : null;
		
		m_IsUpdateMoveStarted = false;
		m_TurnTime = 0;
		m_CurrentSpeed = 0;

		float distance = ((m_Target != null) && (previousTarget != null)) ? (m_Target.position - previousTarget.position).magnitude : 0;
		float accelerationDistance = distance * DISTANCE_RATIO_FOR_ACCELERATION;

		m_TurnAccelDuration = (distance > 0) ? 2 * distance * accelerationDistance / (m_MoveSpeed * (2 * accelerationDistance + distance)) : 0;
		m_StartEndAcceleration = (m_TurnAccelDuration > 0) ? 2 * accelerationDistance / (m_TurnAccelDuration * m_TurnAccelDuration) : 0;
		m_TurnDuration = distance / m_MoveSpeed;
	}

	private void UpdatePosition()
	{
		if (m_Target == null)
			return;

		// Speeds up during the first ramp time and slows down during the last one; the middle of
		// the segment keeps the speed reached.
		if (m_TurnTime < m_TurnAccelDuration)
			m_CurrentSpeed += m_StartEndAcceleration * Time.deltaTime;

		else if (m_TurnTime > (m_TurnDuration - m_TurnAccelDuration))
			m_CurrentSpeed -= m_StartEndAcceleration * Time.deltaTime;

		Vector3 remainingPositionToTarget	= m_Target.position - transform.position;
		Vector3 distance					= remainingPositionToTarget.normalized * m_CurrentSpeed * Time.deltaTime;

		// The step is capped at the remaining distance, so the platform never overshoots the node.
		if (remainingPositionToTarget.sqrMagnitude > distance.sqrMagnitude)
			transform.position += distance;
		
		else
			transform.position = m_Target.position;
        
        // A water effect fires each time the platform is more than m_DeltaWaterEffect from the
        // last effect point.
        if (Vector3.Distance(transform.position, m_LastWaterEffectPosition) > m_DeltaWaterEffect)
        {
			MonoSingleton<WaterEffectManager>.Instance.TriggerWaterEffect(transform.position, 0.5f);
            m_LastWaterEffectPosition = transform.position;
        }
	}
	#endregion
	
	
	#region Turn Manager delegate methods
	/// <summary>
	/// Runs at every think while the platform is switched on, pre-placing link detection at the
	/// next node.
	/// </summary>
	private void OnTurnThinkSwitchOnOff()
	{
        if(IsPathValid)
		    SetPlatformCubePositionToTargetPos();

		// Notify turn manager that think has finished
		MonoSingleton<TurnManager>.Instance.NotifyFinishedThink(m_MyFaction, OnTurnThinkSwitchOnOff);
	}


	/// <summary>
	/// An invalid path leaves the platform still, but the action is never reported finished by
	/// Update in that case.
	/// </summary>
	private void OnTurnActionSwitchOnOff()
	{
        m_IsUpdateMoveStarted = IsPathValid;
	}


	private void OnSwitchOnOffEvent()
	{
        if (!IsPathValid)
            return;

        // Each event flips m_IsActive, so a repeated event undoes the previous one: register, then
        // unregister.
        m_MyFaction = TurnManager.Faction.FACTION_NPC;
		m_IsActive = !m_IsActive;

		if (m_IsActive)
		{
			if (m_OnTriggerFX != null)
				m_OnTriggerFX.Play();

			// Register on Turn Manager :
			// We need a think function to unselect cube on end of turn (and thus prevent Player from moving through platform)
			// We need an action function to start/pause movement
			MonoSingleton<TurnManager>.Instance.Register(m_MyFaction, OnTurnThinkSwitchOnOff, OnTurnActionSwitchOnOff, false);
		}
		
		else
		{
			// Deregister from turn manager
			MonoSingleton<TurnManager>.Instance.UnRegister(m_MyFaction, OnTurnThinkSwitchOnOff, OnTurnActionSwitchOnOff);
		}        
	}

	/// <summary>
	/// While a move is active this does nothing, so the inner turn stays open until Update closes
	/// it; once inactive, it closes the inner turn at once.
	/// </summary>
	private void OnTurnActionMoveImmediately()
	{
		if (!m_IsActive)
			MonoSingleton<TurnManager>.Instance.NotifyFinishedInnerTurn(OnTurnActionMoveImmediately);
	}


	/// <summary>
	/// Arrives before the move event: it sets link detection for the move, then registers the
	/// one-shot action in the faction whose turn is running.
	/// </summary>
	private void OnMoveImmediatelyPreEventAlert()
	{
        if (!IsPathValid)
            return;
        
        m_IsActive = true;

		// Move cube to position of 2nd node because 1st node is already horizontally set on next position.
		// This will enable cube to already have its moving neighbors pre-detected before moving at end of its turn.
		SetPlatformCubePositionToTargetPos();			

		m_MyFaction = MonoSingleton<TurnManager>.Instance.CurrentFaction;
		MonoSingleton<TurnManager>.Instance.Register(m_MyFaction, null, OnTurnActionMoveImmediately, true);
	}

    private void OnMoveImmediatelyEvent()
	{
        if (!IsPathValid)
            return;

        // Starts the segment whose timing MoveToNextNode has already computed.
        m_IsUpdateMoveStarted = true;
		if (m_OnTriggerFX != null)
			m_OnTriggerFX.Play();
	}
	#endregion
	
	
	#region Opening and Closing functions
	/// <summary>
	/// The first MoveToNextNode targets the first node with zero timing, and the platform snaps
	/// there with its cube link positions reset. The second call then targets the second node and
	/// computes the timing for the first segment.
	/// </summary>
	private void InitPositionAndFirstNodeTarget()
	{
		m_Target = null;
		
		if(m_MovingPath != null)
        {
            m_MovingPath.ResetPath();

            MoveToNextNode();

            if (m_MovingPath.CurrentNode != null)
            {
                transform.position = m_MovingPath.CurrentNode.transform.position;

                NavigationCube[] navigationCubes = GetComponentsInChildren<NavigationCube>();

                foreach (NavigationCube navigationCube in navigationCubes)
                {
                    navigationCube.PositionUsedByLinkDetection = navigationCube.transform.position;
                }
            }

			MoveToNextNode();
		}

		m_LastWaterEffectPosition = transform.position;
	}
	#endregion
	
	
#region Entity Added/Removed from Face Visitor functions

	private void OnEntityAddedToFace(NavigationCube.AddRemoveFaceEntityMessageArgs arg)
	{
		MemoriseMovingMonitorIfItWantsToMove(arg.Entity);
	}


	private void OnEntityRemovedFromFace(NavigationCube.AddRemoveFaceEntityMessageArgs arg)
	{
		MemoriseMovingMonitorIfItWantsToMove(arg.Entity);
	}


	/// <summary>
	/// Only a player or moveable entity whose monitor is currently moving is remembered; a later
	/// match replaces an earlier one.
	/// </summary>
	private void MemoriseMovingMonitorIfItWantsToMove(GameObject entity)
	{
		// Check if entity is player or moveable
		if (entity.GetComponent<PlayerController>() == null && entity.GetComponent<MoveableEntity>() == null)
			return;

		MovingEntityMonitor movingMonitor = entity.GetComponent<MovingEntityMonitor>();

		if (movingMonitor != null && movingMonitor.LogicalMovingState)
			m_MovingMonitor = movingMonitor;
	}

#endregion
	
	
	private MovingEntityMonitor m_MovingMonitor;
	private bool m_ShouldUpdateLaser = true;
	
	
#region ILevelEntity methods

	/// <summary>
	/// Can be cleared through CanMove to freeze Update mid-segment.
	/// </summary>
	private bool m_CanMove = true;
	
	private Vector3 m_LastWaterEffectPosition = Vector3.zero;
	
	
	public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
	{
		LevelController.StateData data = new LevelController.StateData();

		data.RecordTransformData("transform", transform);

		return data;
	}


	/// <summary>
	/// The restored transform is overwritten by InitPositionAndFirstNodeTarget whenever the path
	/// has a current node.
	/// </summary>
	public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
	{
		// Add a TurnManager listener if flag is MOVE_IMMEDIATELY
		if (m_ActionOnEvent == ActionType.MOVE_IMMEDIATELY && IsPathValid)
			MonoSingleton<TurnManager>.Instance.RegisterInnerTurn(TurnManager.InnerFaction.FACTION_PLATFORM, OnTurnActionMoveImmediately);

		stateData.ApplyToNativeTransform("transform", transform);
		
		m_IsUpdateMoveStarted			= false;
		m_TurnTime						= 0;
		m_TurnDuration					= 0;
		m_TurnAccelDuration				= 0;
        m_CurrentSpeed					= 0;
		m_StartEndAcceleration			= 1;
		m_Target						= null;
        m_IsActive                      = false;
		m_MovingMonitor					= null;
		m_ShouldUpdateLaser				= true;
		m_CanMove						= true;

		InitPositionAndFirstNodeTarget();

		if (m_OnTriggerFX != null)
			m_OnTriggerFX.Stop();

		if (isCurrentSection && IsPathValid && m_ActionOnEvent == ActionType.SWITCH_ON_OFF)
		{			
			// m_IsActive is preset to the opposite value, so the toggle in OnSwitchOnOffEvent
			// leaves it equal to m_IsOnAtStart and registers the platform only when it starts on.
			m_IsActive = !m_IsOnAtStart;
			OnSwitchOnOffEvent();
		}
	}

	/// <summary>
	/// Drops any rider picked up by face messages while entities were loading, so Update does not
	/// wait on it.
	/// </summary>
	private void OnLevelEntitiesStateDataLoaded(bool isCurrentSection)
	{
		m_MovingMonitor = null;
	}
#endregion
}
