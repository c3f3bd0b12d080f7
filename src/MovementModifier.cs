/*
 * Keeps a count of remaining restrained turns and spends one on each trap-faction think, then
 * reports the think as finished. WasRestrainedThisTurn reflects the last think, while
 * IsEntityRestrained reflects the current count. The think callback is registered only in
 * LoadStateData, so the countdown starts once state has been loaded.
 */
using UnityEngine;


public class MovementModifier : MonoBehaviour, LevelController.ILevelEntity
{
	private int m_NumberOfTurnRemaining;
	private bool m_WasRestrainedThisTurn;
	public bool WasRestrainedThisTurn
	{
		get { return m_WasRestrainedThisTurn; }
	}

	private void OnTurnThink()
	{
		if (m_NumberOfTurnRemaining > 0)
		{
			m_WasRestrainedThisTurn = true;
			m_NumberOfTurnRemaining--;
		}
		else
		{
			m_WasRestrainedThisTurn = false;
		}

		// Notify turn manager that think has finished
		MonoSingleton<TurnManager>.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_TRAP, OnTurnThink);
	}

	public void AddNumberOfTurn(int numberOfTurn)
	{
		// Turns add up, so two calls of 2 give four restrained thinks.
		m_NumberOfTurnRemaining += numberOfTurn;
	}

	public bool IsEntityRestrained()
	{
		return (m_NumberOfTurnRemaining > 0);
	}

	public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
	{
		LevelController.StateData data = new LevelController.StateData();

		data["NumberOfTurnRemaining"] = m_NumberOfTurnRemaining;
		
		return data;
	}
	public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
	{
		// Register on turn manager
		MonoSingleton<TurnManager>.Instance.Register(TurnManager.Faction.FACTION_TRAP, OnTurnThink, null, false);

		m_NumberOfTurnRemaining = (int)(stateData["NumberOfTurnRemaining"]);
	}
}
