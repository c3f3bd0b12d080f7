using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// This component can be added on any GameObject to give it the ability to trigger some events
/// that the Level Event System can pick up.
/// 
/// It is usually associated with an EventSender that in charge of sending the actual events, which
/// allows a clear separation between the trigger condition and the triggered reaction.
/// </summary>
public class TriggerController : MonoBehaviour, LevelController.ILevelEntity
{
	/// <summary>
	/// The types of trigger detection available for this type of trigger.
	/// ON_ENTER_AND_EXIT is triggered by any actor, one time when enterring, and one time when leaving.
	/// ON_ENTER_ONLY is only trigger by an actor when enterring the trigger.
	/// ON_EXIT_ONLY is only trigger by an actor when exiting the trigger.
	/// TRIGGER_PLATE will trigger when the first actor enter it, and trigger again when last actor leaves.
	/// </summary>
	public enum TriggerType
	{
		ON_ENTER_AND_EXIT = 1,
		ON_ENTER_ONLY,
		ON_EXIT_ONLY,
		TRIGGER_PLATE
	}

	/// <summary>
	/// Defines a callback.
	/// </summary>
	public delegate void TriggerEvent(GameObject sender);

	/// <summary>
	/// If checked, this trigger will only be triggered once.
	/// </summary>
	[SerializeField]
	[Tooltip("If checked, this trigger will only be triggered once.")]
	protected bool m_CanOnlyBeTriggeredOnce = false;

    /// <summary>
    /// If checked, this actors identified by GameObject who have this tag that walks over this trigger can activiate it.
    /// </summary>
    [TagSelector]
    [SerializeField]
    [Tooltip("Only the entities tagged with this parameter can use this trigger.")]
    protected List<string> m_TagOfTriggerer;

	/// <summary>
	/// If this trigger type is enter or trigger plate, you can check this flag to delay the trigger event for when
	/// the triggerer actor has finished to move. If this is uncheck, the event will be sent as soon as the actor
	/// enter or leave the trigger collider.
	/// </summary>
	[SerializeField]
	[Tooltip("If this trigger type is enter or trigger plate, you can check this flag to delay the trigger event for when the triggerer actor has finished to move. If this is uncheck, the event will be sent as soon as the actor enter or leave the trigger collider.")]
	[FormerlySerializedAs("m_WaitForTriggererToStopMoving")]
	protected bool m_WaitForTriggererToStopMovingOnEnter = false;

	/// <summary>
	/// <see cref="m_WaitForTriggererToStopMovingOnEnter"/>
	/// </summary>
	[Tooltip("If this trigger type is exit or trigger plate, you can check this flag to delay the trigger event for when the triggerer actor has finished to move. If this is uncheck, the event will be sent as soon as the actor enter or leave the trigger collider.")]
	[SerializeField]
	protected bool m_WaitForTriggererToStopMovingOnExit = false;

	/// <summary>
	/// The type of this trigger.
	/// </summary>
	[Tooltip("- ON_ENTER_AND_EXIT is triggered by any actor, one time when enterring, and one time when leaving.\n- ON_ENTER_ONLY is only trigger by an actor when enterring the trigger.\n- ON_EXIT_ONLY is only trigger by an actor when exiting the trigger.\nTRIGGER_PLATE will trigger when the first actor enter it, and trigger again when last actor leaves.")]
	[SerializeField]
	protected TriggerType m_Type = TriggerType.ON_ENTER_AND_EXIT;

	/// <summary>
	/// FX that will be played when it's in inactive idle state. Please use loop FX.
	/// </summary>
	[SerializeField]
	[Tooltip("FX that will be played when it's in inactive idle state. Please use loop FX.")]		  
	protected ParticleSystem m_OnInactiveIdleFX = null;

	/// <summary>
	/// FX that will be played when it's in active idle state. Please use loop FX.
	/// </summary>
	[Tooltip("FX that will be played when it's in active idle state. Please use loop FX.")]
	[SerializeField]
	protected ParticleSystem m_OnActiveIdleFX = null;

	/// <summary>
	/// Sound that will be played when pressed
	/// </summary>
	[Tooltip("Sound that will be played when pressed")]
	[SerializeField]
	protected AudioSource m_OnPressedSound = null;

	/// <summary>
	/// Sound that will be played when released
	/// </summary>
	[Tooltip("Sound that will be played when released")]
	[SerializeField]
	protected AudioSource m_OnReleasedSound = null;

	/// <summary>
	/// Pawns that are registered to listen to that trigger activitation event.
	/// </summary>
	protected TriggerEvent m_OnTriggerCallback = null;
	/// <summary>
	/// Pawns that are inside the trigger volume, at least partially. There can be at most one actor in this list
	/// for the type of trigger volume.
	/// </summary>
	protected List<GameObject> m_TriggerPlateOccupant = new List<GameObject>();
	/// <summary>
	/// List of objects who have triggered "collision envent" with my collider, and pre-event alert have
	/// been sent, but actual event has not been sent yet.
	/// </summary>
	protected List<GameObject> m_TriggererObjects = new List<GameObject>();
	/// <summary>
	/// List of objects who are really inside my physical volume, which pre-event might be delayed because
	/// we are waiting for the actor to stop moving.
	/// </summary>
	protected List<GameObject> m_ActualObjectsInMyPhysicalTriggerVolume = new List<GameObject>();
	/// <summary>
	/// Updating Occupant need to delay physical collider's enter and exit event.
	/// This stores the colliders of entered objects.
	/// </summary>
	protected List<Collider> m_ColliderToRetriggerEnterAfterUpdatingOccupants = new List<Collider>();
	/// <summary>
	/// Same as <see cref="m_ColliderToRetriggerEnterAfterUpdatingOccupants"/> but for exit.
	/// </summary>
	protected List<Collider> m_ColliderToRetriggerExitAfterUpdatingOccupants = new List<Collider>();
	/// <summary>
	/// Flag to indicte if we are currently updating occupants. If we are, it affects
	/// collision and occupancy delegate.
	/// </summary>
	protected bool m_IsUpdatingStarted = false;
	/// <summary>
	/// Indicate the state of occupancy before start updating
	/// </summary>
	protected bool m_WasTriggerPlateEmptyBeforeUpdating = false;
	/// <summary>
	/// Indicate the immediate state of occupancy. This is different than <see cref="m_WasTriggerPlateEmptyBeforeUpdating"/>
	/// because this flag is affected by a delay on exit.
	/// </summary>
	protected bool m_WasTriggerPlateEmpty = true;
	/// <summary>
	/// Flag to indicate if this trigger was already triggered once. This is only used when
	/// <see cref="m_CanOnlyBeTriggeredOnce"/> is set to true.
	/// </summary>
	protected bool m_WasAlreadyTriggered = false;

	/// <summary>
	/// Get the face Id that this trigger controller is currently facing.
	/// </summary>
	private NavigationCube.Direction GetMyFaceId()
	{
		NavigationCube.Face faceOwningEntity = NavigationCube.GetCubeFaceOwningEntity(gameObject);
		return faceOwningEntity.IsValid ? faceOwningEntity.FaceID : NavigationCube.Direction.UP;
	}

	/// <summary>
	/// Starts a block of delayed operation on the collider. It will be
	/// activated on demand and will determine if event is triggered based on occupancy.
	/// </summary>
	public void StartUpdatingOccupants()
	{
		// Only a trigger plate batches occupancy changes, so for other types EndUpdatingOccupants
		// returns at once and face events are handled straight away.
		m_IsUpdatingStarted = m_Type == TriggerType.TRIGGER_PLATE;
		// Snapshot taken before any face event in the batch, so EndUpdatingOccupants can tell
		// whether the plate really changed between empty and occupied.
		m_WasTriggerPlateEmptyBeforeUpdating = m_TriggerPlateOccupant.Count == 0;
		m_ColliderToRetriggerEnterAfterUpdatingOccupants.Clear();
        m_ColliderToRetriggerExitAfterUpdatingOccupants.Clear();
    }

	/// <summary>
	/// Ends a block of delayed operation that determine if event must be triggered based on occupancy.
	/// </summary>
	public void EndUpdatingOccupants()
	{
		if (!m_IsUpdatingStarted)
		{
			return;
		}

		m_IsUpdatingStarted = false;
		// An empty plate after the batch means the net change was a release, so the exit side is
		// checked; otherwise the enter side.
		bool isPlateEmpty = m_TriggerPlateOccupant.Count == 0;
		TriggerType typeToRespect = isPlateEmpty ? TriggerType.ON_EXIT_ONLY : TriggerType.ON_ENTER_ONLY;
		// Uses the last or first face event recorded during the batch; a batch that recorded none
		// sends no plate event.
		GameObject go = isPlateEmpty ? m_TriggererObjects.LastOrDefault() : m_TriggererObjects.FirstOrDefault();
		// The plate fires only when the final emptiness differs from the snapshot, so an actor
		// stepping off while another steps on in the same batch sends no event.
		if (go != null)
		{
			SendEventIfNeeded(go.GetComponent<Collider>(), typeToRespect, m_WaitForTriggererToStopMovingOnEnter, !(isPlateEmpty == m_WasTriggerPlateEmptyBeforeUpdating), false, true);
		}

		//now that's done, we process the delayed triggering caused by updating
		//We send pre-event factice event and update the wasEmpty in consequence.
		//The Actual event will be handled later, but this is necessary if reset occurred in the OnDeactivate
		//before that time.
		// Restores the pre-batch emptiness so the replayed physical events below decide
		// first-actor or last-actor status against the state before the batch.
		m_WasTriggerPlateEmpty = m_WasTriggerPlateEmptyBeforeUpdating;

		foreach (Collider otherCollider in m_ColliderToRetriggerEnterAfterUpdatingOccupants)
		{
			// Physical enters and exits seen during the batch are replayed only now, after
			// occupancy is settled, so they see the final plate state.
			OnTriggerEnter(otherCollider);
		}
		foreach (Collider otherCollider in m_ColliderToRetriggerExitAfterUpdatingOccupants)
		{
			OnTriggerExit(otherCollider);
		}

		m_ColliderToRetriggerEnterAfterUpdatingOccupants.Clear();
		m_ColliderToRetriggerExitAfterUpdatingOccupants.Clear();
	}

	/// <summary>
	/// Event handler called when an entity is added to the same face that this trigger is on.
	/// </summary>
	/// <param name="arg">The object entering the same face</param>
	private void OnEntityAddedToFace(NavigationCube.AddRemoveFaceEntityMessageArgs arg)
	{
		if (!IsTagATriggerer(arg.Entity.tag))
		{
			return;
		}

		Collider entityCollider = arg.Entity.GetComponent<Collider>();

		if (entityCollider == null)
		{
			//the arg.Entity.GetComponent<Collider>() could be a prefab without the collider.
			return;
		}

		// Both the face direction and the owning face must match; entities on the same direction
		// of another cube are ignored.
		if (arg.Face.FaceID != GetMyFaceId())
		{
			return;
		}

		if (!NavigationCube.GetCubeFaceOwningEntity(gameObject).Equals(arg.Face))
		{
			return;
		}

		// True only for the first occupant, which is what makes a plate fire once per press and
		// not once per actor.
		bool isTriggerPlateTriggered = m_TriggerPlateOccupant.Count == 0;
		if (isTriggerPlateTriggered)
		{
			m_WasTriggerPlateEmpty = true;
		}

        // Marks the entity as waiting for its physical collision; OnTriggerEnter ignores objects
        // that are not in this list.
        m_TriggererObjects.Add(arg.Entity);

		if (m_Type == TriggerType.TRIGGER_PLATE)
		{
			m_TriggerPlateOccupant.Add(arg.Entity);
		}

		//Register for dying so we can force exit when actor dies on me.
        if (arg.Entity.GetComponentInChildren<FightAndDeathSkill>())
        {
            // Without this, an actor dying on the plate would never send an exit, and the plate
            // would stay pressed.
            arg.Entity.GetComponentInChildren<FightAndDeathSkill>().RegisterDeathOrDisableNotificationDelegate(OnOccupantDying);
        }

		//Now we are dealing with the real physical collision volume.
		//One of the 3 cases is true
		//Collision is just discover, and pre-event alert must be sent, and we must wait for the 
		//triggerer to stop moving to send the actual trigger event.
		//Case 1: Early discovering collision, and wait for movement to stop, we need to wait a little
		//		  for the boulder to appear stable to trigger.
		//		  We will wait for turn to cycle and position to stop changing in
		//		  code below m_TriggererObjects.Add(arg.Entity);
		//		  Until the end of the AtomicActionClass
		//Case 2: Collision is already triggered by gameplay code on turn manager, so we just
		//		  register for that collision after the font of the turn has been cycled.
		//Case 3: Collision has already been found, so we just trigger the event immediately with
		//		  OnTriggerEnter(collider);
		bool isActuallyInTheTriggerVolume = m_ActualObjectsInMyPhysicalTriggerVolume.Contains(arg.Entity);
		// Inside a batch, only physical collisions already seen are queued; the pre-event alert is
		// decided once in EndUpdatingOccupants.
		if (m_IsUpdatingStarted)
		{
			//This is case 2, handled below
			if (isActuallyInTheTriggerVolume)
			{
				//Remember if the collision has been trigger, so
				//it can be processed after EndUpdatingOccupants()
                m_ColliderToRetriggerEnterAfterUpdatingOccupants.Add(entityCollider);
            }
		}
		else
		{
			//This is case 1, just fire the early event and wait for actor to stop moving.
			//This is where you gotta wait for a stable landing
			//in cases of bouncing boulder.
			SendEventIfNeeded(arg.Entity.GetComponent<Collider>(), TriggerType.ON_ENTER_ONLY, m_WaitForTriggererToStopMovingOnEnter, isTriggerPlateTriggered, false, true);

			//This is case 3, handled below
			if (isActuallyInTheTriggerVolume)
			{
				//If the actor was already inside the trigger volume but none of the faces was marked as
				//ocupied, it means the occupant has manage to walk through the trigger without
				//register on this specific face. 
				//This happen while MainCharacter is jumping on a special sticky surface or at the end of a ramp.
				OnTriggerEnter(entityCollider);
			}
        }
	}

    /// <summary>
    /// Event handler called when an entity is removed from the same face that this trigger is on.
    /// </summary>
    /// <param name="args">The object leaving the same face</param>
	private void OnEntityRemovedFromFace(NavigationCube.AddRemoveFaceEntityMessageArgs args)
	{
		//NavigationCube.EjectAllEntities and Hiding/Revealing NavigationCube below could cause
		//gameplay to send this event when loading a different section or when terraform/cube hiding
		//cause the actor to be removed from the face.
		//We don't want this to trigger any physical exit with cube and actors
		//because they are not meant to physically exit the trigger.
		//Only WorldReset should trigger physical enter and exit
		//besides actual level gameplay of the moving actor doing something in the level
		//or controlling the cube.
		//The cube hiding event should be allowed and considered to be a volume exit event,
		//which is what this else case is done below.
		if (MonoSingleton<LevelController>.Instance == null || MonoSingleton<LevelController>.Instance.IsRestarting)
        {
			// Face removals while restarting or with no level controller are not exits;
			// LoadStateData resets the trigger in that case.
			return;
		}

		if (!IsTagATriggerer(args.Entity.tag))
        {
            return;
        }

        Collider entityCollider = args.Entity.GetComponent<Collider>();

		if (entityCollider == null)
		{
			//the arg.Entity.GetComponent<Collider>() could be a prefab without the collider.
			return;
		}

		if (args.Face.FaceID != GetMyFaceId())
		{
			return;
		}

		if (!NavigationCube.GetCubeFaceOwningEntity(gameObject).Equals(args.Face))
		{
			return;
		}

        // True only when the leaving entity is the last occupant, so a plate releases once however
        // many actors were on it.
        bool isTriggerPlateTriggered = m_TriggerPlateOccupant.Count == 1 && m_TriggerPlateOccupant.Contains(args.Entity);
		// Added, not removed: the entity now waits for its physical exit, which OnTriggerExit
		// consumes.
		m_TriggererObjects.Add(args.Entity);

		if (m_Type == TriggerType.TRIGGER_PLATE)
		{
			m_TriggerPlateOccupant.Remove(args.Entity);
		}

		//Now we are dealing with the real physical collision volume.
		//One of the 3 cases is true
		//Collision is just discover, and pre-event alert must be sent, and we must wait for the 
		//triggerer to stop moving to send the actual trigger event.
		//Case 1: Early discovering collision, and wait for movement to stop, we need to wait a little
		//		  for the boulder to appear stable to trigger.
		//		  We will wait for turn to cycle and position to stop changing in
		//		  code below m_TriggererObjects.Add(arg.Entity);
		//		  Until the end of the AtomicActionClass
		//Case 2: Collision is already triggered by gameplay code on turn manager, so we just
		//		  register for that collision after the font of the turn has been cycled.
		//Case 3: Collision has already been found, so we just trigger the event immediately with
		//		  OnTriggerEnter(collider);
		bool wasActuallyInTheTriggerVolume = !m_ActualObjectsInMyPhysicalTriggerVolume.Contains(args.Entity);
		if (m_IsUpdatingStarted)
		{
            //This is case 2, handled below
            if (wasActuallyInTheTriggerVolume)
			{
				//Remember if the collision has been trigger, so
				//it can be processed after EndUpdatingOccupants()
                m_ColliderToRetriggerExitAfterUpdatingOccupants.Add(entityCollider);
            }
		}
		else
		{
			//This is case 1, just fire the early event and wait for actor to stop moving.
			//This is where you gotta wait for a stable landing
			//in cases of bouncing boulder.
			SendEventIfNeeded(args.Entity.GetComponent<Collider>(), TriggerType.ON_EXIT_ONLY, m_WaitForTriggererToStopMovingOnExit, isTriggerPlateTriggered, false, true);

			//This is case 3, handled below
			if (wasActuallyInTheTriggerVolume)
			{
				//If the actor was already inside the trigger volume but none of the faces was marked as
				//ocupied, it means the occupant has manage to walk through the trigger without
				//register on this specific face. 
				//This happen while MainCharacter is jumping on a special sticky surface or at the end of a ramp.
				OnTriggerExit(entityCollider);
			}
		}
	}

	/// <summary>
	/// This method allow other component to know if this GameObject tag can trigger
	/// this trigger.
	/// </summary>
	public bool IsTagATriggerer(string tag)
	{
		// Matching is exact tag equality; an empty list means nothing can fire this trigger.
		return m_TagOfTriggerer.Contains(tag);
    }

    /// <summary>
    /// The trigger enter event callback.
    /// </summary>
    private void OnTriggerEnter(Collider collider)
	{
		GameObject go = collider.gameObject;

		// Guarded so that repeated enter calls (physical, or replayed from face events) never add
		// the same object twice.
		if (!m_ActualObjectsInMyPhysicalTriggerVolume.Contains(go))
        {
			m_ActualObjectsInMyPhysicalTriggerVolume.Add(go);
		}

		// A physical collision with no matching face event is only recorded; the event fires
		// later, when the face event arrives.
		if (!m_TriggererObjects.Contains(go))
		{
			return;
		}

		m_TriggererObjects.Remove(go);

        // Reads and clears the emptiness flag together so that only the first enter after an empty
        // plate counts as the press.
        bool isFirstActor = m_WasTriggerPlateEmpty;
		m_WasTriggerPlateEmpty = false;

        // For plates, FX, sounds and the inner turn run once per press; for other types, when no
        // other triggerer is still pending.
        bool shouldDoOneTimeStuff = m_Type == TriggerType.TRIGGER_PLATE ? isFirstActor : m_TriggererObjects.Count == 0;

		SendEventIfNeeded(collider, TriggerType.ON_ENTER_ONLY, m_WaitForTriggererToStopMovingOnEnter, isFirstActor, shouldDoOneTimeStuff, false);
    }

	private void OnTriggerExit(Collider collider)
	{
		GameObject go = collider.gameObject;
		m_ActualObjectsInMyPhysicalTriggerVolume.Remove(go);

		if (!m_TriggererObjects.Contains(go))
		{
			return;
		}

		m_TriggererObjects.Remove(go);

		//This will be the last actor exitting the trigger volume
		bool shouldDoOneTimeStuff = m_TriggererObjects.Count == 0 && m_TriggerPlateOccupant.Count == 0;
		bool isTrigger = m_Type == TriggerType.TRIGGER_PLATE ? shouldDoOneTimeStuff : m_TriggererObjects.Count == 0;
        //Send the message *after* we receive all the events
        SendEventIfNeeded(collider, TriggerType.ON_EXIT_ONLY, m_WaitForTriggererToStopMovingOnExit, shouldDoOneTimeStuff, isTrigger, false);

        FightAndDeathSkill fightAndDeathSkill = collider.GetComponentInChildren<FightAndDeathSkill>();
        if (fightAndDeathSkill != null)
        {
            // Undoes the death registration made on face entry so a later death does not send a
            // second exit.
            fightAndDeathSkill.UnRegisterDeathOrDisableNotificationDelegate(OnOccupantDying);
        }
    }

    private void SendEventIfNeeded(Collider obj, TriggerType triggerOnlyType, bool waitForTriggerToStopMoving, bool isTriggerPlateTriggered, bool shouldDoOneTimeStuff, bool isPreEventAlert)
    {
        ////If this is a one trigger object, and the one time has already tripped, ignore everything else
        if (m_CanOnlyBeTriggeredOnce && m_WasAlreadyTriggered)
        {
            // Once a one-shot trigger has fired, pre-event alerts are suppressed as well.
            return;
        }

        // Passes if the type fires both ways, matches the requested direction, or is a plate whose
        // first/last-actor condition holds.
        if (m_Type != TriggerType.ON_ENTER_AND_EXIT && m_Type != triggerOnlyType &&
            (m_Type != TriggerType.TRIGGER_PLATE || !isTriggerPlateTriggered))
        {
            return;
        }

        // Pre-event alerts never mark the trigger as fired and never wait for movement; they only
        // warn the EventSender.
        if (isPreEventAlert)
        {
            NotifyTriggerTarget(obj.gameObject, shouldDoOneTimeStuff, isPreEventAlert);
            return;
        }

        // For two-way types the one-shot latch closes only on exit, so the press and its release
        // are both delivered; single-direction types latch on their first event.
        m_WasAlreadyTriggered = m_Type == TriggerType.ON_ENTER_AND_EXIT || m_Type == TriggerType.TRIGGER_PLATE ? triggerOnlyType == TriggerType.ON_EXIT_ONLY : true;

        if (waitForTriggerToStopMoving)
        {
            StartCoroutine(WaitForTriggererToStopMovingBeforeSendingEvent(obj, triggerOnlyType, shouldDoOneTimeStuff));
        }
        else
        {
            //Send the message *after* we receive all the events
            NotifyTriggerTarget(obj.gameObject, shouldDoOneTimeStuff, isPreEventAlert);
        }
    }

    /// <summary>
    /// Since the triggererObjects is a group of cube, we need to wait for every cube to stop moving
    /// to send the evnet. We will wait until the boulder cube has stablised
    /// This is needed for the 'Enter' event for early detection of
    /// a boulder falling over the trigger, and now the actor is has stopped bouncing.
    /// This let us send a enter before detecting a actual exit for boulder bouncing.
    /// </summary>
    private IEnumerator WaitForTriggererToStopMovingBeforeSendingEvent(Collider obj, TriggerType triggerOnlyType, bool shouldDoOneTimeStuff)
    {
        TurnManager.Faction faction = MonoSingleton<TurnManager>.Instance.CurrentFaction;
        //Register just once to receive a notification when we're moving (yes, this might need to be refactored some day for if you're coming back here to
        //fix a issue in the future, you *might* need to register more than once)
        //Note that this register of the function pointer is not the same as the registered function pointer of the caller. One is called twice, the other is only called once.
        //It would be preferable to see what the cases are where you need to register on the console for more than one turn.
        MonoSingleton<TurnManager>.Instance.Register(faction, null, OnTurnAction, true);
        Vector3 entityPosition = obj.transform.position;
        // Skips one frame first, so an object that only just started moving is not taken as
        // already settled.
        yield return null;
        // Settled means the position moved less than 0.0001 between two consecutive frames.
        while (!MathHelper.AreAlmostEqual(entityPosition, obj.transform.position, 0.0001f))
        {
            entityPosition = obj.transform.position;
            yield return null;
        }
        NotifyTriggerTarget(obj.gameObject, shouldDoOneTimeStuff, false);
        MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(faction, OnTurnAction);

        MonoSingleton<TurnManager>.Instance.UnRegister(faction, null, OnTurnAction);
    }

    private void OnOccupantDying(GameObject dyingObject, bool isDying)
    {
        // Death is handled as a physical exit so occupant counts and release events stay correct.
        OnTriggerExit(dyingObject.GetComponentInChildren<Collider>());
    }

    /// <summary>
    /// Empty on purpose: it is only the handle used to register and finish the waiting action with
    /// the turn manager.
    /// </summary>
    private void OnTurnAction()
    {
    }

	/// <summary>
	/// Check for registered event.
	/// </summary>
	/// <param name="callback">The event to check is registered.</param>
	/// <returns> True if the event is registered. </returns>
	public bool IsRegisteredTriggerEvent(TriggerEvent callback)
	{
		return m_OnTriggerCallback == null ? false : m_OnTriggerCallback.GetInvocationList().Contains(callback);
	}

	/// <summary>
	/// Register to the event when the trigger is tripped.
	/// </summary>
	/// <param name="callback">The delegate to receive the event.</param>
	public void RegisterTriggerEvent(TriggerEvent callback)
	{
		m_OnTriggerCallback += callback;
	}

	/// <summary>
	/// Unregister to the event when the trigger is tripped.
	/// </summary>
	/// <param name="callback">The delegate to remove from receiving the evnet.</param>
	public void UnregisterTriggerEvent(TriggerEvent callback)
	{
		m_OnTriggerCallback -= callback;
	}

	/// <summary>
	/// Checks the current state of IdleFX.
	/// </summary>
	/// <returns>True if the m_OnActiveFX is playing.</returns>
	private bool IsActiveIdleFXPlaying()
	{
		if (m_OnActiveIdleFX != null && m_OnActiveIdleFX.IsAlive())
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Check current state of the idle FX and update it when state change.
	/// </summary>
	/// <param name="isActive">The new state of idle FX</param>
	private void PlayIdleFX (bool isActive)
	{
		if (isActive)
		{
			if (m_OnInactiveIdleFX != null)
			{
				m_OnInactiveIdleFX.Stop();
			}
			if (m_OnActiveIdleFX != null)
			{
				m_OnActiveIdleFX.Play();
			}
		}
		else
		{
			if (m_OnInactiveIdleFX != null)
			{
				m_OnInactiveIdleFX.Play();
			}
			if (m_OnActiveIdleFX != null)
			{
				m_OnActiveIdleFX.Stop();
			}
		}
	}

	/// <summary>
	/// Notify the trigger target if trigger condition is met.
	/// </summary>
	/// <param name="shouldDoOneTimeStuff">If the FX, sounds and inner turn must be handled by this notification.</param>
	private void NotifyTriggerTarget(GameObject triggerer, bool shouldDoOneTimeStuff, bool isPreEventAlert)
	{
		EventSender sender = GetComponent<EventSender>();
		if (sender != null)
		{
			if (isPreEventAlert)
			{
				sender.SendPreEventAlert();
			}
			else
			{
				sender.SendActualEvent();
			}
		}

		if (isPreEventAlert)
		{
			return;
		}
		
		if (triggerer != null && m_OnTriggerCallback != null)
		{
			m_OnTriggerCallback(triggerer);
		}

		if (shouldDoOneTimeStuff)
		{
			// Toggles between the active and inactive idle FX, based on whether the active FX is
			// alive now, not on the trigger state.
			PlayIdleFX(!IsActiveIdleFXPlaying());

			if (m_Type == TriggerType.TRIGGER_PLATE)
			{
				if (m_TriggerPlateOccupant.Count == 0)
				{
					if (m_OnReleasedSound != null)
					{
						m_OnReleasedSound.Play();
					}
				}
				else
				{
					if (m_OnPressedSound != null)
					{
						m_OnPressedSound.Play();
					}
				}
			}

			//Kick off an inner turn after we do our collision detection so we resolve any of the pushing and falling and interactions with boulders that are on the trigger now
			//This also has the end effect of waiting till trigger actor has stoped moving and we can activate controller with checkpoint properly.
			PlayerController controller = PlayerController.OptionnalInstance;

			if (controller != null)
			{
				// Starts an inner turn so pushes and falls caused by the trigger resolve before
				// play goes on.
				controller.PleaseStartAnInnerTurnWhenPossible();
			}
		}
    }

	public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
	{
		//We don't need to save anything for trigger controllers, because no matter the state of an in-play
		//situation when we come back in a section all of these detections should be unseen/untouched for
		//safe game-play while you don't see it kind of friendliness.
		return null;
	}
	
	public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
	{
		//when load state data, we want to reset everything about the trigger state, as if there's no actor inside
		m_TriggerPlateOccupant.Clear();
		m_TriggererObjects.Clear();
		m_ActualObjectsInMyPhysicalTriggerVolume.Clear();
		m_IsUpdatingStarted = false;
		m_WasTriggerPlateEmptyBeforeUpdating = false;
		// Cleared to false, not to the initial true, so the first OnTriggerEnter after a load does
		// not count as a plate press.
		m_WasTriggerPlateEmpty = false;
		m_WasAlreadyTriggered = false;
		// Shows the idle FX as inactive to match the emptied trigger state.
		PlayIdleFX(false);
	}
}
