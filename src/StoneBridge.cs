/*
 * Collapses bridge tiles one per received event, in list order. Nothing is saved, and
 * LoadStateData restarts the sequence from the first tile.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collapse stone bridge tiles one by one
/// </summary>
[RequireComponent(typeof(CollapsableEntity))]
[RequireComponent(typeof(EventListener))]
public class StoneBridge : MonoBehaviour, LevelController.ILevelEntity
{
	[SerializeField]
	[Tooltip("The collapseable bridge tiles array, collapse one by one according to the array's order.")]
	private List<CollapsableTile> m_BridgeTiles = new List<CollapsableTile>();

	private int m_Index = 0;

	protected virtual void Start()
	{
		GetComponent<EventListener>().Register(TriggerNextTile);
	}

	public void TriggerNextTile()
	{
		if (m_Index < m_BridgeTiles.Count)
		{
			m_BridgeTiles[m_Index].CollapsePlayAnimAndFinishCollapseImmediately();
		}
		// The index grows even past the end; with 3 tiles, a fourth event leaves it at 4 and
		// touches no tile.
		++m_Index;
	}

	public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
	{
		return null;
	}

	public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
	{
		m_Index = 0;
	}
}
