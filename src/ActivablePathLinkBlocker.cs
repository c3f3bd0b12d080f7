using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;

// Inheritance is needed by the reader because MonoDictionary does not store the dictionary type
[System.Serializable]
public class DirectionDirectionDictionary : MonoDictionary<NavigationCube.Direction, NavigationCube.Direction>
{
}

[System.Serializable]
public class CubeDirectionDictionary : MonoDictionary<NavigationCube, DirectionDirectionDictionary>
{
}

// This class listens global activation signal and notify the activation state of each
// of its NavigationCube.Face.
// It is an entity so it registers to the levelController in order to save its activation state
// and be correctly reloaded back when coming from another section, or reloading.
[ExecuteInEditMode] // For the PathLinks in order to show the gizmo when selecting a NavMesh
public abstract class ActivablePathLinkBlocker : MonoBehaviour, LevelController.ILevelEntity 
{
	[Tooltip("Is the activable link open")]
	[SerializeField]
	[FormerlySerializedAs("m_IsActivated")]
	private bool m_IsLogicalOpen;

	[Tooltip("List of directions (faceIds) that can be de/activated")]
	[SerializeField]
	private CubeDirectionDictionary m_ActivablePathLinks = new CubeDirectionDictionary();
	protected CubeDirectionDictionary ActivablePathLinks
	{
		get { return m_ActivablePathLinks; }
	}

	[HideInInspector]
	[SerializeField]
	private CubeDirectionDictionary m_RotatedPathLinks = new CubeDirectionDictionary();

	// during runtime, determines which pathlink blockers are closed because they have been activated.
	//  Its isLogicalOpen counterpart is saved. The front (webgl) color is only updated when this value changes.
	// This is to ensure we check isLogicalOpen on awake, so that it remains closed when passing from level A (where 
	// it was active) to level B (where it was not active), and back to level A --> hence making it an open question: 
	// should the isLogicalOpen value not be persistent (or only persistent with PlayerPrefs)?
	private bool m_IsActualOpen;

	// In edit mode, IsLogicalOpen matches visual state. In Prefab, IsLogicalOpen is controlled by game syncronization.	
	// Before launching the game, the isLogicalOpen value are synchronized with the activationLinkState of the linked switches
	protected virtual bool IsLogicalOpen 
	{
        get { return m_IsLogicalOpen; }
        set 
		{
			bool lastOpenness = m_IsLogicalOpen;

			m_IsLogicalOpen = value;

			// Blockers are only added or removed on a real change, so repeated sets never stack
			// duplicate blockers.
			if (lastOpenness != m_IsLogicalOpen)
			{
				UpdateFacesReachability();
			}
		}
    }

	// Wrapper on the public open state in order to be able to easily queue it.
	protected virtual bool IsOpen 
	{
		get{ return IsLogicalOpen && IsActualOpen; }
		set
		{
			// Only a change in logical state updates both values; setting the same value does not
			// replay the transition.
			if (IsLogicalOpen != value)
			{
				IsLogicalOpen = value;
				// Set after the logical value so the transition sees the updated blockers.
				IsActualOpen = value;
			}
		}
	}

	// During awake we check the value of IsLogicalOpen to see whether we should first wait 
	// synchronization before activating the pathlinks, or if we should make a transition.
	// Otherwise IsActualOpen is updated first. This state variable is not saved because
	// it can then be deduced from the IsOpen state. 
	// In the logical state, this variable always remains true.
	// This variable is also used for level reloading.
	protected virtual bool IsActualOpen
	{
		get { return m_IsActualOpen; }
		set 
		{
			m_IsActualOpen = value;
			TriggerActivationTransition();
		}
	}
		
	protected virtual void Awake()
	{
		// If sections have PathLinkBlockers which are rotated, we clear the blockers
		// which were saved in the prefab.
        foreach (var entry in m_RotatedPathLinks)
        {
            foreach (var innerEntry in entry.Value)
            {
                entry.Key.ClearPathLinkBlockers(innerEntry.Key, innerEntry.Value);
            }
        }

		// We update the faces reachability (the gizmo representation) as soon as possible, to
		// show in the editor in which state they are
		UpdateFacesReachability();

		// We update the effective openness (if any transitions triggered in TriggerActivationTransition)
		IsActualOpen = IsLogicalOpen;
	}

	private void UpdateFacesReachability()
	{
		// Open removes each stored cube/direction blocker; closed adds it back.
		if (m_IsLogicalOpen)
		{
            foreach (var entry in m_RotatedPathLinks)
            {
                foreach (var innerEntry in entry.Value)
                {
                    entry.Key.RemovePathLinkBlocker(innerEntry.Key, innerEntry.Value);
                }
            }
        }
		else
		{
            foreach (var entry in m_RotatedPathLinks)
            {
                foreach (var innerEntry in entry.Value)
                {
                    entry.Key.AddPathLinkBlocker(innerEntry.Key, innerEntry.Value);
                }
            }            
        }
	}

	protected abstract void TriggerActivationTransition();

	public virtual LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
	{
		return new LevelController.StateData() 
		{ 
			{ "isLogicalOpen", m_IsLogicalOpen }, 
			{ "isActualOpen", m_IsActualOpen }, 
		};
	}

	public virtual void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
	{
		IsLogicalOpen = (bool)stateData["isLogicalOpen"];
		// Logical is restored first so blockers are correct before the transition runs.
		IsActualOpen = (bool)stateData["isActualOpen"];
	}
}
