/*
 * Tracks a multi-turn hack: a successful use starts it, and each HackByOneTurn call lights the
 * next counter visual and counts down. When the count reaches zero the EventSender fires, the
 * panel is marked complete and the UsableEntity switches to UNLOCK_ONLY. InteruptHacknig cancels a
 * hack in progress and clears its visuals. State and counter are saved, and on load the visuals
 * are rebuilt from them.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

[RequireComponent(typeof(NavigationCubeConnector), typeof(SnapToFace))]
[RequireComponent(typeof(UsableEntity), typeof(UseIconButton), typeof(EventSender))]
public class ControlPanel : MonoBehaviour, LevelController.ILevelEntity
{
    /// <summary>
    /// Hack turns still needed; counts down from m_NumberOfTurn while BEING_HACKED.
    /// </summary>
    private int m_TurnCounter;

    [SerializeField]
    [Tooltip("The number of turns needed for this control panel to be hacked.")]
    private int m_NumberOfTurn = 1;

    [Tooltip("The list of the visual gameobjects that indicate the turn counter. It should equal to the number of turns")]
    [SerializeField]
    private List<GameObject> m_VisualGOOfTurnCounter;

    [Tooltip("The visual GO that is enabled when the control panel is fully hacked.")]
    [SerializeField]
    private GameObject m_HackSuccessVisualGO;

    [SerializeField]
    [Tooltip("The sounds played when start hacking.")]
    private RandomSoundPitcher m_InitializeHackingSound;

    [Tooltip("The sounds played when hacking, played by each tap.")]
    [SerializeField]
    private RandomSoundPitcher m_HackingSound;

    public int NumberOfTurn
    {
        get { return m_NumberOfTurn; }
    }

    public int TurnCounter
    {
        get { return m_TurnCounter; }
    }

    public ControlPanelState State
    {
        get { return m_State; }
    }

    private UsableEntity m_UsableEntity;

    private ControlPanelState m_State;

    private EventSender EventSenderComponent
    {
        get { return GetComponent<EventSender>(); }
    }

    public enum ControlPanelState
    {
        NONE,

        BEING_HACKED,

        HACK_COMPLETE
    }

    /// <summary>
    /// True when the next HackByOneTurn call will complete the hack.
    /// </summary>
    public bool IsLastHackingTurn
    {
        get { return m_State == ControlPanelState.BEING_HACKED && m_TurnCounter == 1; }
    }

    private void Awake()
    {
        m_UsableEntity = GetComponent<UsableEntity>();
    }

    private void OnUseAttempt(UsableEntity.UseAttemptParam param)
    {
        // A use starts hacking only from NONE. HackByOneTurn then runs on every attempt, so the
        // starting use already counts as one turn, and a failed use during a hack still advances
        // it.
        if (param.hasSucceeded && m_State == ControlPanelState.NONE)
        {
            m_State = ControlPanelState.BEING_HACKED;
            m_TurnCounter = m_NumberOfTurn;
            m_InitializeHackingSound.Play();
        }

        HackByOneTurn();
    }

    public void HackByOneTurn()
    {
        if (m_State == ControlPanelState.BEING_HACKED)
        {
            // The index is the number of turns already hacked. Example with 3 turns: counters 3, 2
            // and 1 light indices 0, 1 and 2, and the bounds check skips turns that have no
            // visual.
            if (NumberOfTurn - m_TurnCounter < m_VisualGOOfTurnCounter.Count)
            {
                if (m_VisualGOOfTurnCounter[NumberOfTurn - m_TurnCounter] != null)
                {
                    m_VisualGOOfTurnCounter[NumberOfTurn - m_TurnCounter].SetActive(true);
                }
            }

            m_TurnCounter--;
            m_HackingSound.Play();

            // Reaching zero completes the hack; HACK_COMPLETE makes later calls do nothing.
            if (m_TurnCounter <= 0)
            {
                EventSenderComponent.SendEvents();

                m_State = ControlPanelState.HACK_COMPLETE;
                m_UsableEntity.UseableTypeOfEntity = UsableEntity.UseableType.UNLOCK_ONLY;

                if (m_HackSuccessVisualGO != null)
                {
                    m_HackSuccessVisualGO.SetActive(true);
                }
            }
        }
    }

    public void InteruptHacknig()
    {
        // Only a hack in progress is cancelled; a completed one keeps its state and visuals.
        if (m_State == ControlPanelState.BEING_HACKED)
        {
            m_State = ControlPanelState.NONE;
            m_TurnCounter = 0;
            m_UsableEntity.UseableTypeOfEntity = UsableEntity.UseableType.UNLOCK_EVERY_TIME;

            foreach (GameObject mGO in m_VisualGOOfTurnCounter)
            {
                mGO.SetActive(false);
            }

            if (m_HackSuccessVisualGO != null)
            {
                m_HackSuccessVisualGO.SetActive(false);
            }
        }
    }

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        return new LevelController.StateData() { { "state", m_State }, { "turnCounter", m_TurnCounter } };
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        m_State = (ControlPanelState)stateData["state"];
        m_TurnCounter = (int)stateData["turnCounter"];

        // In NONE every counter visual is turned off, whatever the counter holds.
        for (int i = 0; i < m_VisualGOOfTurnCounter.Count; i++)
        {
            // Lights index i when NumberOfTurn - i > counter; for example, 3 turns with counter 2
            // lights index 0.
            m_VisualGOOfTurnCounter[i].SetActive(m_State != ControlPanelState.NONE && NumberOfTurn - i > m_TurnCounter);
        }

        if (m_HackSuccessVisualGO != null)
        {
            m_HackSuccessVisualGO.SetActive(m_State == ControlPanelState.HACK_COMPLETE);
        }
    }
}
