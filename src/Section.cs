/*
 * Marks a root object as a numbered level section. It records which other sections stay visible
 * while this one plays and whether reaching it is saved in progression, and it caches the
 * section's navigation cubes, including inactive ones.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SnapToGrid))]
[ExecuteInEditMode]
public class Section : MonoBehaviour
{
	[SerializeField]
	[Tooltip("The id of this section. This should start with 0 and should be unique in the whole scene.")]
	private int m_Index;

	[SerializeField]
	[Tooltip("The id(s) of the other section(s) that must be visibles when this section is in play.")]
	List<int> m_VisibleSectionList = new List<int>();

	[Tooltip("If true, the progression will be saved when the player reach this section. True by default.")]
	[SerializeField]
	private bool m_IsRecordedInPlayerProgression = true;

	public bool IsRecordedInPlayerProgression { get { return m_IsRecordedInPlayerProgression; } }

	public int Index { 
		get { return m_Index; } 
	}

	public List<int> VisibleSectionList { 
		get { return m_VisibleSectionList; } 
	}
	
	private NavigationCube[] m_AllNavigationCubeBuffer;
	public IEnumerable<NavigationCube> AllNavigationCubes
	{
		get
		{
			// The buffer is filled on first read if Awake has not run yet. Once it is set, cubes
			// added or removed under the section later are not picked up.
			return m_AllNavigationCubeBuffer ?? (m_AllNavigationCubeBuffer = GetComponentsInChildren<NavigationCube>(true));
		}
	}

    public void Awake()
    {
        m_AllNavigationCubeBuffer = GetComponentsInChildren<NavigationCube>(true);
    }
}
