/*
 * Switches a serialized set of navigation cube faces between two reachability types from a single
 * flag, and carries that flag through the level's save and load cycle. Setting IsReachable applies
 * the faces right away and asks the subclass to play its transition. Loading applies the faces
 * without a transition; the transition comes later, once every entity has loaded, through
 * OnLevelEntitiesStateDataLoaded with isInitState set to true.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;

// Use the clone property to avoid any unplanned access to the m_ActivableFaces when using the ActivableFaces getter.
public abstract class ActivableNavigationFaces : MonoBehaviour, LevelController.ILevelEntity 
{
	[Tooltip("Are the activable faces toggled to 'reachable'")]
	[SerializeField]
	[FormerlySerializedAs("m_IsActivated")]
    private bool m_IsReachable = false;
	
	[SerializeField]
	private NavigationCube.ReachabilityType m_DeactivatedReachableType = NavigationCube.ReachabilityType.NOT_REACHABLE;
	[SerializeField]
	private NavigationCube.ReachabilityType m_ActivatedReachableType = NavigationCube.ReachabilityType.WALK_OR_CLIMB;
	[Tooltip("List of faces (cube/faceID) that can be toggled 'reachable/not-reachable'")]
    [SerializeField]
    private List<NavigationCube.Face> m_ActivableFaces = new List<NavigationCube.Face>();

    protected List<NavigationCube.Face> ActivableFaces
	{
        get { return new List<NavigationCube.Face>(m_ActivableFaces); }
    }

    public virtual bool IsReachable 
	{
		get { return m_IsReachable; }
		set
		{
			m_IsReachable = value;
			// Faces are updated before the subclass transition runs, so the transition already
			// sees the new reachability.
			UpdateFacesReachability();
			TriggerActivationTransition(false);
		}
	}
	private void UpdateFacesReachability()
	{
		// With the defaults, a reachable flag of true gives every listed face WALK_OR_CLIMB, and
		// false gives NOT_REACHABLE.
		NavigationCube.ReachabilityType reachableType = m_IsReachable ? m_ActivatedReachableType : m_DeactivatedReachableType;

		foreach (NavigationCube.Face face in m_ActivableFaces)
		{
			face.Cube.SetReachabilityByFaceID(face.FaceID, reachableType);
		}
	}
	
	protected abstract void TriggerActivationTransition(bool isInitState);

	public virtual LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
	{
		return new LevelController.StateData() 
		{ 
			{ "isReachable", m_IsReachable }, 
		};
	}

	public virtual void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
	{
		// Expects the key written by SaveStateData. No transition is played here, because the
		// other entities may not have loaded yet.
		m_IsReachable = (bool)stateData["isReachable"];
		UpdateFacesReachability();
	}

	protected void OnLevelEntitiesStateDataLoaded(bool isCurrentSection)
	{
		TriggerActivationTransition(true);
	}
}
