/*
 * Snapshots laser state before this entity's hierarchy changes and recomputes beams after it.
 * UpdateBeforeChange records which child LaserSources are shooting, optionally switches them off,
 * and records the grid position of every LaserPathMonitor in the hierarchy, this one included.
 * UpdateAfterChange refreshes beams at the current positions, then at the recorded ones, then
 * restores the recorded on/off states. Both records persist between the calls, so
 * UpdateBeforeChange must run first.
 */
using UnityEngine;
using System.Collections.Generic;

public class LaserPathMonitor : MonoBehaviour
{
	protected MoveableEntity m_OptionalMoveableEntity = null;
	protected RotatableEntity m_OptionalRotatableEntity = null;
	protected MovingPlatform m_OptionalPlatform = null;
	protected bool m_PreviousMoved = false;
	protected bool m_PreviousRotated = false;
	protected List<Vector3> m_RecordGridPositions = new List<Vector3>();
	protected Dictionary<LaserSource, bool> m_RecordLaserSourceState = new Dictionary<LaserSource, bool>();

	public bool IsChanging
	{
		get
		{
			// Uses Unity's object-to-bool test, so a missing component counts as neither moving
			// nor rotating; before Start runs both fields are null and this is false.
			bool isMoving = m_OptionalMoveableEntity && (m_OptionalMoveableEntity.MoveableState != MoveableEntity.BlockState.STATE_IDLE);
			bool isRotating = m_OptionalRotatableEntity && m_OptionalRotatableEntity.IsRotating;
			return isMoving || isRotating;
		}
	}

	void Start()
	{
		m_OptionalMoveableEntity = GetComponent<MoveableEntity>();
		m_OptionalRotatableEntity = GetComponent<RotatableEntity>();
	}

	public void UpdateBeforeChange(bool shouldToggleLaserOff = true)
	{
		StartRecordLaserState();

		if (shouldToggleLaserOff)
		{
			ToggleLaserSource(false);
		}
		StartRecordMonitorGridPosition();
	}

	public void UpdateAfterChange(bool shouldUpdateLaser = true, bool shouldUpdateLaserInRecordedPos = true, bool shouldRevertLaserStateBack = true)
	{
		if (shouldUpdateLaser)
		{
			UpdateLaser();
		}
		if (shouldUpdateLaserInRecordedPos)
		{
			UpdateLaserInRecordedMonitorGridPosition();
		}
		if (shouldRevertLaserStateBack)
		{
			RevertBackLaserSourceState();
		}
	}

	protected void StartRecordMonitorGridPosition()
	{
		// Cleared first so each snapshot holds only the latest hierarchy; an entity not owned by a
		// cube face falls back to its world position converted to grid coordinates.
		m_RecordGridPositions.Clear();
		LaserPathMonitor[] laserPathMonitors = GetComponentsInChildren<LaserPathMonitor>();
		foreach (var laserPathMonitor in laserPathMonitors)
		{
			NavigationCube.Face gridFace = NavigationCube.GetCubeFaceOwningEntity(laserPathMonitor.gameObject);
			if (gridFace.IsValid)
			{
				m_RecordGridPositions.Add(gridFace.GetGridPositionAwayFromFace());
			}
			else
			{
				m_RecordGridPositions.Add(NavigationCube.ConvertWorldPositionToGridCoord(laserPathMonitor.transform.position));
			}
		}
	}

	protected void UpdateLaserInRecordedMonitorGridPosition()
	{
		foreach (Vector3 gridPosition in m_RecordGridPositions)
		{
			LaserBeam.UpdateLaserBeamFromGridPos(gridPosition);
		}
		LaserBeam.UpdateAllLaserBeams();
	}

	protected void StartRecordLaserState()
	{
		// Clearing matters because Dictionary.Add throws on a key that is already present.
		m_RecordLaserSourceState.Clear();
		LaserSource[] laserSources = GetComponentsInChildren<LaserSource>();
		foreach(var laserSource in laserSources)
		{
			m_RecordLaserSourceState.Add(laserSource, laserSource.IsShooting);
		}
	}

	public void ToggleLaserSource(bool flag)
	{
		// Acts only on sources captured by the last StartRecordLaserState, not on the current
		// hierarchy.
		foreach(var pair in m_RecordLaserSourceState)
		{
			pair.Key.TurnLaserOnOff(flag);
		}
	}

	protected void RevertBackLaserSourceState()
	{
		foreach (var pair in m_RecordLaserSourceState)
		{
			pair.Key.TurnLaserOnOff(pair.Value);
		}
	}

	public void UpdateLaser()
	{
		LaserPathMonitor[] laserPathMonitors = GetComponentsInChildren<LaserPathMonitor>();
		foreach(var laserPathMonitor in laserPathMonitors)
		{
			LaserBeam.UpdateLaserBeamFromGridPos(NavigationCube.GetCubeFaceOwningEntity(laserPathMonitor.gameObject).GetGridPositionAwayFromFace());
		}
		LaserBeam.UpdateAllLaserBeams();
	}
}
