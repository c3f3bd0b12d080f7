/*
 * Keeps an entity petrified for a set number of NPC turn ends and shows the remaining count on a
 * timer frame that follows it on screen. StartPetrify registers OnTurnEnd with the TurnManager.
 * Each turn end either dissolves the stone partway through a child DissolveEntity and then reports
 * the turn finished, or, on the last turn, activates the unpetrify effect, calls the restore
 * delegate and clears the dissolve. The turn counters are saved and restored with the level.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Entity that will turn into stone or petrified covering it on the surface.
/// </summary>
public class PetrifiedEntity : MonoBehaviour, LevelController.ILevelEntity
{
    public delegate void OnRestored(float percent);

    [SerializeField, Tooltip("The GameObject that is activated when the entity is unpetrified. You can attach VFX and SFX on it.")]
    protected GameObject m_OnUnpetrifyFX;

    protected int m_TurnCount;
    protected int m_PetrifiedTurns;
    protected OnRestored m_RestoreDelegate;
    protected Transform m_TimerFrame;
    [SerializeField, Tooltip("Timer frame offset position relative to petrified entity in screen position")]
    protected Vector2 m_TimerFrameOffset = new Vector2(-25, 10);

    public int TurnCount
    {
        get { return m_TurnCount; }
    }

    #region MonoBehaviour API

    void Start ()
    {
        m_TimerFrame = transform.Find("UI_Timer_Frame");
    }

    void Update()
    {
        if (!m_TimerFrame.gameObject.activeSelf)
            return;

        // Turns the frame to face the camera, then places it at a fixed pixel offset from the
        // entity's screen point. The depth from WorldToScreenPoint is kept, so ScreenToWorldPoint
        // returns a point at the entity's distance.
        m_TimerFrame.rotation = Camera.main.transform.rotation;
        
        // For timer frame to always follow petrified entities in game view
        Vector3 pos = Camera.main.WorldToScreenPoint(transform.position);
        pos.x += m_TimerFrameOffset.x;
        pos.y += m_TimerFrameOffset.y;
        m_TimerFrame.position = Camera.main.ScreenToWorldPoint(pos);
    }

    #endregion

    public void StartPetrify(int petrifiedTurns, OnRestored restoreDelegate)
	{
		m_TurnCount = 0;
        m_PetrifiedTurns = petrifiedTurns;
        m_RestoreDelegate = restoreDelegate;
        // With 3 petrified turns this shows the child named UI_Number_3.
        UpdateTurnCountDown();
		// Register OnTurnEnd() delegate so petrified entity can count down turn
		TurnManager.Instance.RegisterTurnEndDelegate(TurnManager.Faction.FACTION_NPC, OnTurnEnd);
    }

    void UpdateTurnCountDown()
    {
        if (m_TimerFrame)
        {
            // Every number is hidden first, so if no child matches the remaining count, none is
            // shown.
            foreach (Transform child in m_TimerFrame)
            {
                child.gameObject.SetActive(false);
            }
        }

        Transform turnCountDown = transform.Find("UI_Timer_Frame/UI_Number_" + (m_PetrifiedTurns - m_TurnCount));
        if (turnCountDown != null)
        {
            turnCountDown.gameObject.SetActive(true);
        }
    }

    IEnumerator WaitForDissolve(float to)
    {
        UpdateTurnCountDown();
        DissolveEntity dissolve = gameObject.GetComponentInChildren<DissolveEntity>();
        if (dissolve)
        {
            // The -1 keeps the current dissolve step, and false leaves the keyword on after the
            // target is reached, so the partly dissolved look stays.
            dissolve.DissolveTo(-1, to, false);
            while (dissolve.IsDissolving)
            {
                yield return null;
            }
        }
        // The turn is reported finished only after the dissolve has stopped.
        FinishTurn();
        yield return null;
    }

    protected void OnTurnEnd()
    {
        m_TurnCount++;
        // For 3 petrified turns, the first turn end gives 1/3 and shows UI_Number_2, and the
        // second gives 2/3 and shows UI_Number_1. The third takes the unpetrify branch.
        var restorePercent = (float)m_TurnCount / m_PetrifiedTurns;
        if (m_TurnCount >= m_PetrifiedTurns)
        {
            if (m_OnUnpetrifyFX != null)
            {
                m_OnUnpetrifyFX.SetActive(true);
            }
            m_RestoreDelegate(1f / m_PetrifiedTurns);
            m_TurnCount = 0;
            m_PetrifiedTurns = 0;
            m_RestoreDelegate = null;
            var dissolve = gameObject.GetComponentInChildren<DissolveEntity>();
            if (dissolve != null)
            {
                dissolve.CurrentDissolveStep = 0;
                dissolve.ToggleDissolve(false);
            }
        }
        else
        {
            StartCoroutine(WaitForDissolve(restorePercent));
        }
    }

    public void FinishTurn()
	{
		TurnManager.Instance.NotifyFinishedTurnEnd(TurnManager.Faction.FACTION_NPC, OnTurnEnd);
	}
    
    public void FinishTurnAndUnRegisterDelegate()
    {
        TurnManager.Instance.NotifyFinishedTurnEnd(TurnManager.Faction.FACTION_NPC, OnTurnEnd);
        TurnManager.Instance.UnRegisterTurnEndDelegate(TurnManager.Faction.FACTION_NPC, OnTurnEnd);
    }

    #region ILevelEntity Implementations

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        LevelController.StateData stateData = new LevelController.StateData();
        stateData["petrifiedTurns"] = m_PetrifiedTurns;
        stateData["turnCount"] = m_TurnCount;

        return stateData;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        if (m_OnUnpetrifyFX != null)
        {
            m_OnUnpetrifyFX.SetActive(false);
        }
        // The restore delegate is not part of the saved state. A petrifiedTurns of zero means not
        // petrified and deactivates the whole GameObject.
        m_PetrifiedTurns = (int)stateData["petrifiedTurns"];
        m_TurnCount = (int)stateData["turnCount"];
        gameObject.SetActive(m_PetrifiedTurns != 0);
        // After a load the entity is unregistered from turn ends until StartPetrify registers it
        // again.
        TurnManager.Instance.UnRegisterTurnEndDelegate(TurnManager.Faction.FACTION_NPC, OnTurnEnd);
    }

    #endregion
}
