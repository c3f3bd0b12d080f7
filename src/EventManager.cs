/*
 * Routes named events to subscribers, keeping one multicast delegate per name for pre-event alerts
 * and another for actual events. Listeners subscribe with StartListening, senders call
 * SendPreEventAlert and SendEvent, and Reinit drops every subscription.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventManager : Singleton<EventManager>
{
    public delegate void EventDelegate(string eventID);

    protected Dictionary<string, EventDelegate> m_PreEventAlertDelegates = new Dictionary<string, EventDelegate>();
    protected Dictionary<string, EventDelegate> m_DelegateDictionary = new Dictionary<string, EventDelegate>();

    /// <summary>
    /// Clears both maps; listeners must call StartListening again to receive anything.
    /// </summary>
    public void Reinit() {
        m_PreEventAlertDelegates.Clear();
        m_DelegateDictionary.Clear();
    }

    public void StartListening(string eventID, EventDelegate eventCallback, EventDelegate preEventCallback = null)
    {
        EventDelegate thisEvent = null;
        // Removing before adding keeps a callback from running twice when the same pair is
        // registered again.
        if (m_DelegateDictionary.TryGetValue(eventID, out thisEvent))
        {
            m_DelegateDictionary[eventID] -= eventCallback;
            m_DelegateDictionary[eventID] += eventCallback;
        }
        else
            m_DelegateDictionary.Add(eventID, eventCallback);

        // Pre-alert subscription is optional; a null callback leaves that map unchanged.
        if (preEventCallback != null)
        {
            if (m_PreEventAlertDelegates.TryGetValue(eventID, out thisEvent))
            {
                m_PreEventAlertDelegates[eventID] -= preEventCallback;
                m_PreEventAlertDelegates[eventID] += preEventCallback;
            }
            else
                m_PreEventAlertDelegates.Add(eventID, preEventCallback);
        }
    }

    public void StopListening(string eventID, EventDelegate eventCallback, EventDelegate preEventCallback = null)
    {
        EventDelegate thisEvent = null;
        // Unsubscribing the last callback leaves the name mapped to null, which the send methods
        // check for.
        if (m_DelegateDictionary.TryGetValue(eventID, out thisEvent))
            m_DelegateDictionary[eventID] -= eventCallback;
        if (preEventCallback != null && m_PreEventAlertDelegates.TryGetValue(eventID, out thisEvent))
            m_PreEventAlertDelegates[eventID] -= preEventCallback;
    }

    public void SendPreEventAlert(string eventID)
    {
        EventDelegate thisEvent = null;
        // Unknown names and names with no remaining subscribers are ignored silently.
        if (m_PreEventAlertDelegates.TryGetValue(eventID, out thisEvent) && thisEvent != null)
            thisEvent(eventID);
    }

    public void SendEvent(string eventID)
    {
        EventDelegate thisEvent = null;
        if (m_DelegateDictionary.TryGetValue(eventID, out thisEvent) && thisEvent != null)
            thisEvent(eventID);
    }
}
