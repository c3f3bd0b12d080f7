/*
 * Turns named events from EventManager into callbacks on this object. Init, run from
 * LoadStateData, subscribes FeedEvent and PreEventAlert for each listed name and clears two
 * records. One record is for pre-event alerts and one is for actual events. Both go through the
 * same matching logic. A match on the pre-alert record runs only the pre-alert callbacks. A match
 * on the actual record runs the main callbacks and the success FX.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Serialization;

public class EventListener : MonoBehaviour, LevelController.ILevelEntity
{
    public delegate void EventDelegate();

    /// <summary>
    /// When false, every received event fires at once and the order and cancel options below have
    /// no effect.
    /// </summary>
    [FormerlySerializedAs("m_AllEventsRequired"), Tooltip("Toggle if you want all events to be received to trigger this entity."), SerializeField]
    protected bool m_AreAllEventsRequired = false;
    [Tooltip("Tell if an event reception should be canceled if it is received a second time (usefull for trigger plate, as they send the same event when entering and when leaving)."), SerializeField]
    protected bool m_ShouldCancelEventIfReceivedASecondTime = false;
    [SerializeField, Tooltip("Tell if this event receiver should consider to be successful again, when receiving the first event after having received all of them.")]
    protected bool m_ShouldSucceedWhenLoosingTheFirstEventAfterAllReceived = false;
    [FormerlySerializedAs("m_EventsSendingOrderRequired"), Tooltip("Toggle if you want all events to be received in the order of the above list in order to trigger this entity."), SerializeField]
    protected bool m_IsReceivingOrderRequired = false;
    [SerializeField, Tooltip("FX that will be played when event is received in the right order.")]
    protected ParticleSystem m_OnTriggerSuccessFX;
    [Tooltip("Toggle if you want to reset activated events when the events are received in wrong order."), SerializeField]
    protected ParticleSystem m_OnTriggerFailFX;
    [Tooltip("The events you want to listen to."), SerializeField]
    protected List<string> m_EventsToListen = new List<string>();
    /// <summary>
    /// Maps each listed event name to whether it has been received. Init must have run before a
    /// group check so that every name has a key.
    /// </summary>
    protected Dictionary<string, bool> m_PreEventRecordDiction = new Dictionary<string, bool>();
    protected Dictionary<string, bool> m_EventRecordDiction = new Dictionary<string, bool>();

    private EventDelegate m_PreEventAlertDelegates;
    private EventDelegate m_Delegates;

    /// <summary>
    /// Checks only the main callbacks; false when none are registered.
    /// </summary>
    public bool IsRegistered(EventDelegate callback) => m_Delegates?.GetInvocationList().Contains(callback) ?? false;

    public void Register(EventDelegate callback, EventDelegate preEventAlertCallback = null)
    {
        m_PreEventAlertDelegates += preEventAlertCallback;
        m_Delegates += callback;
    }
    public void UnRegister(EventDelegate callback, EventDelegate preEventAlertCallback = null)
    {
        m_PreEventAlertDelegates -= preEventAlertCallback;
        m_Delegates -= callback;
    }

    public void PreEventAlert(string eventID) => InternalFeedEvent(eventID, m_PreEventRecordDiction);

    public void FeedEvent(string eventID) => InternalFeedEvent(eventID, m_EventRecordDiction);

    /// <summary>
    /// Running this again adds no duplicate subscriptions, because StartListening removes a
    /// callback before adding it.
    /// </summary>
    void Init()
    {
        ResetEventRecord(false, m_PreEventRecordDiction);
        ResetEventRecord(false, m_EventRecordDiction);
        foreach (string eventStr in m_EventsToListen)
            Singleton<EventManager>.Instance.StartListening(eventStr, FeedEvent, PreEventAlert);
    }

    void InternalFeedEvent(string eventID, Dictionary<string, bool> dict)
    {
        if (m_AreAllEventsRequired)
            TryGroupEvents(eventID, dict);
        else
            TrySingleEvent(dict);
    }

    void TrySingleEvent(Dictionary<string, bool> dict) => CallDelegatesAndPlaySuccessFX(dict);

    /// <summary>
    /// In ordered mode with list A, B, C, receiving A sets A. Receiving C next finds B still unset,
    /// so the whole record resets with the fail FX.
    /// </summary>
    void TryGroupEvents(string inputEventID, Dictionary<string, bool> dict)
    {
        if (m_IsReceivingOrderRequired)
        {
            foreach (var eventID in m_EventsToListen)
            {
                var isTheRightEvent = eventID.Equals(inputEventID);

                if (!isTheRightEvent && !dict[eventID])
                {
                    // failed on order
                    ResetEventRecord(true, dict);
                    return;
                }

                if (!isTheRightEvent)
                    continue;

                // A repeat of an already received event either clears just that flag, as with a
                // trigger plate being left, or resets everything.
                if (dict[inputEventID])
                {
                    // Failed : Received the event a second time
                    if (m_ShouldCancelEventIfReceivedASecondTime)
                    {
                        // Checked before clearing, so losing one event after a full set fires the
                        // callbacks again.
                        if (m_ShouldSucceedWhenLoosingTheFirstEventAfterAllReceived)
                            InvokeDelegatesIfAllEventsReceived(dict);
                        dict[inputEventID] = false;
                    }
                    else
                        ResetEventRecord(true, dict);
                    return;
                }
                else
                    dict[inputEventID] = true;
                break;
            }
        }
        else
        {
            if (m_ShouldSucceedWhenLoosingTheFirstEventAfterAllReceived)
                InvokeDelegatesIfAllEventsReceived(dict);
            // With cancel on, this toggles the flag, so true becomes false; otherwise it just sets
            // it to true.
            dict[inputEventID] = !(m_ShouldCancelEventIfReceivedASecondTime && dict[inputEventID]);
        }

        // Fires on each event that leaves every flag set.
        InvokeDelegatesIfAllEventsReceived(dict);
    }

    void ResetEventRecord(bool playFX, Dictionary<string, bool> dict)
    {
        if (dict == m_EventRecordDiction && m_OnTriggerFailFX != null && playFX)
            m_OnTriggerFailFX.Play();

        foreach (string eventID in m_EventsToListen)
        {
            if (dict.ContainsKey(eventID))
                dict[eventID] = false;
            else
                dict.Add(eventID, false);
        }
    }

    /// <summary>
    /// An empty record counts as complete, since no flag is false.
    /// </summary>
    void InvokeDelegatesIfAllEventsReceived(Dictionary<string, bool> dict)
    {
        foreach (var pair in dict)
        {
            if (pair.Value == false)
                return;
        }

        CallDelegatesAndPlaySuccessFX(dict);
    }

    void CallDelegatesAndPlaySuccessFX(Dictionary<string, bool> dict)
    {
        // Reference comparison chooses which callbacks run, so the record passed in decides
        // pre-alert versus actual.
        if (dict == m_PreEventRecordDiction)
            m_PreEventAlertDelegates?.Invoke();
        else
        {
            m_Delegates?.Invoke();
            if (m_OnTriggerSuccessFX != null)
                m_OnTriggerSuccessFX.Play();
        }
    }

    // ~~~~~~~~~~~~~~~~~~~~~~~~~~ INTERFACE ~~~~~~~~~~~~~~~~~~~~~~~~~~

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange) => null;

    /// <summary>
    /// Loading any state only rebuilds the records and subscriptions; SaveStateData stores nothing.
    /// </summary>
    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection) => Init();
}
