using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A wind that blows along its transform.forward, from the grid cell of its body, up to Range
/// cells. MoveableByWind objects whose resistance is below its Force are blown.
/// </summary>
public class WindSource : MonoBehaviour
{
	/********************* Variables / Objects *********************/

	// Protected

	[SerializeField]
	[Tooltip("How many grid cells the wind reaches from its body.")]
	protected int m_Range = 3;

	[SerializeField]
	[Tooltip("Objects blow away only when their wind resistance is smaller than this force.")]
	protected int m_Force = 2;

	[SerializeField]
	[Tooltip("Whether the wind blows at level start.")]
	protected bool m_IsBlowing = true;

	// Runtime

	private static List<WindSource> s_AllWinds = new List<WindSource>();

	/********************* Getters & Setters *********************/

	/// <summary>
	/// Every wind that has woken up and is not destroyed, blowing or not.
	/// </summary>
	public static List<WindSource> AllWinds
	{
		get { return s_AllWinds; }
	}

	public int Range
	{
		get { return m_Range; }
	}

	public int Force
	{
		get { return m_Force; }
	}

	/// <summary>
	/// A wind in an inactive section does not blow.
	/// </summary>
	public bool IsBlowing
	{
		get { return m_IsBlowing && isActiveAndEnabled; }
	}

	/// <summary>
	/// The grid cell of the wind's body: the cell above the face owning the wind or the nearest
	/// parent entity on a face; without one, the cell holding the wind.
	/// </summary>
	public Vector3 WindBodyGridPosition
	{
		get
		{
			for (Transform body = transform; body != null; body = body.parent)
			{
				NavigationCube.Face face = NavigationCube.GetCubeFaceOwningEntity(body.gameObject);
				if (face.IsValid)
				{
					return face.GetGridPositionAwayFromFace();
				}
			}
			return NavigationCube.ConvertWorldPositionToGridCoord(transform.position);
		}
	}

	/********************* Methods *********************/

	/// <summary>
	/// Switches the wind on when it is off, and off when it is on.
	/// </summary>
	public void OnSwitchOnOff()
	{
		m_IsBlowing = !m_IsBlowing;
	}

	private void Awake()
	{
		if (!s_AllWinds.Contains(this))
		{
			s_AllWinds.Add(this);
		}
	}

	private void OnDestroy()
	{
		s_AllWinds.Remove(this);
	}
}
