using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(NavigationCubeConnector))]
[RequireComponent(typeof(LaserPathMonitor))]
public class Mirror : LaserManipulator
{
	/// <summary>
	/// Half-direction keys have absolute value 4 or 5 so they never clash with straight direction
	/// keys in the shared dictionary below.
	/// </summary>
	private enum FacingDir { NORTH_WEST = 4, NORTH_EAST = 5, SOUTH_EAST = -4, SOUTH_WEST = -5, COUNT = -4};
	private static readonly Dictionary<int, Vector3> FACE_DIRECTIONS = new Dictionary<int, Vector3>
	{
		{(int)FacingDir.NORTH_WEST, new Vector3(1,0,1).normalized},
		{(int)FacingDir.NORTH_EAST, new Vector3(1,0,-1).normalized},
		{(int)FacingDir.SOUTH_EAST, new Vector3(-1,0,-1).normalized},
		{(int)FacingDir.SOUTH_WEST, new Vector3(-1,0,1).normalized}
	};

	// Optional components to keep track of
	protected RotatableEntity m_OptionnalRotatableEntity;
	protected LaserPathMonitor m_laserBeamUpdateMonitor;
	protected FallingEntity m_OptionnalFallingEntity;
	protected FightAndDeathSkill m_OptionnalFADS;

	void Awake()
	{
		m_OptionnalRotatableEntity = GetComponent<RotatableEntity>();
		m_laserBeamUpdateMonitor = GetComponent<LaserPathMonitor>();
		m_OptionnalFallingEntity = GetComponent<FallingEntity>();
        if (m_OptionnalFallingEntity != null)
        {
			m_OptionnalFallingEntity.RegisterFallingDelegates(OnFallingEnd);
		}

		m_OptionnalFADS = GetComponent<FightAndDeathSkill>();

		if (m_OptionnalFADS != null)
        {
			m_OptionnalFADS.RegisterDyingDelegate(OnDie);
        }
	}

	public override Vector3 GetFacingDirection(Vector3 direction)
	{
		// Case: The mirror is already dead or not there
		if (m_OptionnalFADS != null && !m_OptionnalFADS.IsAlive)
		{
			return direction;
		}

		// Get Normal
		Vector3 normalDir = transform.forward;
		if (m_OptionnalRotatableEntity != null)
		{
			normalDir = Quaternion.Euler(0, m_OptionnalRotatableEntity.AbsoluteTargetAngle, 0) * Vector3.forward;
		}
		// The reflecting plane is the facing direction turned 45 degrees, so a beam along a grid
		// axis leaves along the perpendicular one.
		Vector3 dir = Quaternion.Euler(0, 45, 0) * normalDir;
		return Vector3.Reflect(direction, dir);
	}

	// this method will be invoked by other events, such as fall, rotation and moveable entity
	void OnAboutToFall()
	{
		// Update my status to show that I am about to fall
		m_laserBeamUpdateMonitor.UpdateBeforeChange();
	}

	void OnFallingEnd(bool hasFallenToBottom)
	{
		// Update the fads skill to show that i am dead.
		if (m_OptionnalFADS != null)
		{
			m_OptionnalFADS.OnKillMeImmediatelyEvent(FightAndDeathSkill.DeathType.CRUSHED, null);
        }
		// Beams are re-traced after the fall and after a possible death, so a dead mirror no
		// longer reflects.
		m_laserBeamUpdateMonitor.UpdateAfterChange();
	}

	void OnDie(FightAndDeathSkill.DeathType dieType, GameObject killer)
	{
		if (m_OptionnalFADS != null)
		{
			m_OptionnalFADS.OnDeathAnimFinished();
		}
	}

	/// <summary>
	/// Adjust the direction by calculating if it is closer to the all 8 angled directions.
	/// </summary>
	/// <param name="inputDir">Original Direction</param>
	/// <param name="includeStraightDirection">Indicates if we include the 4 straight directions.</param>
	/// <param name="includeHalfDirection">Indicates if we include the 4 half directions.</param>
	/// <returns>Adjusted Normalized Direction</returns>
	public static Vector3 AdjustDirection(Vector3 inputDir, bool includeStraightDirection, bool includeHalfDirection)
	{
		if(!includeStraightDirection && !includeHalfDirection)
		{
			// Case: does not adjust, just return the original.
			return inputDir;
		}

		// Straight and half keys share one dictionary; Add would throw if any key value matched
		// between the two sets.
		Dictionary<int, float> dotProductOfAllDirection = new Dictionary<int, float>();

		if(includeStraightDirection)
		{
			float dot0 = Vector3.Dot(NavigationCube.FACE_DIRECTIONS[NavigationCube.Direction.WEST], inputDir);
			float dot1 = Vector3.Dot(NavigationCube.FACE_DIRECTIONS[NavigationCube.Direction.EAST], inputDir);
			float dot2 = Vector3.Dot(NavigationCube.FACE_DIRECTIONS[NavigationCube.Direction.SOUTH], inputDir);
			float dot3 = Vector3.Dot(NavigationCube.FACE_DIRECTIONS[NavigationCube.Direction.NORTH], inputDir);
			dotProductOfAllDirection.Add((int)NavigationCube.Direction.WEST, dot0);
			dotProductOfAllDirection.Add((int)NavigationCube.Direction.EAST, dot1);
			dotProductOfAllDirection.Add((int)NavigationCube.Direction.SOUTH, dot2);
			dotProductOfAllDirection.Add((int)NavigationCube.Direction.NORTH, dot3);
		}

		if(includeHalfDirection)
		{
			float dot0 = Vector3.Dot(FACE_DIRECTIONS[(int)FacingDir.NORTH_WEST], inputDir);
			float dot1 = Vector3.Dot(FACE_DIRECTIONS[(int)FacingDir.NORTH_EAST], inputDir);
			float dot2 = Vector3.Dot(FACE_DIRECTIONS[(int)FacingDir.SOUTH_EAST], inputDir);
			float dot3 = Vector3.Dot(FACE_DIRECTIONS[(int)FacingDir.SOUTH_WEST], inputDir);
			dotProductOfAllDirection.Add((int)FacingDir.NORTH_WEST, dot0);
			dotProductOfAllDirection.Add((int)FacingDir.NORTH_EAST, dot1);
			dotProductOfAllDirection.Add((int)FacingDir.SOUTH_EAST, dot2);
			dotProductOfAllDirection.Add((int)FacingDir.SOUTH_WEST, dot3);
		}

		// Select the maximum dot product direction
		int key = 0;
		// Ties keep the first entry seen, since only a strictly greater dot replaces the current
		// maximum.
		float max = float.MinValue;
		foreach (var pair in dotProductOfAllDirection)
		{
			if (pair.Value > max)
			{
				max = pair.Value;
				key = pair.Key;
			}
		}

		// The direction we return
		Vector3 direction = Vector3.zero;

		// Determine which direction to return
		if (Mathf.Abs(key) < 4) // *NOTE: Straight direction keys have an absolute value below 4, half direction keys do not.*
		{
			direction = NavigationCube.FACE_DIRECTIONS[(NavigationCube.Direction)key];
		}
		else
		{
			direction = FACE_DIRECTIONS[key];
		}

		return direction;
	}
}
