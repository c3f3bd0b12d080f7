/*
 * Broadcasts each listed event name through the EventManager singleton. SendEvents sends every
 * pre-alert before any actual event, so the pre-alert callbacks for all names run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventSender : MonoBehaviour
{
    [Tooltip("The events you want to send")]
    public List<string> m_EventsToSend = new List<string>();

    public void SendPreEventAlert()
    {
        foreach (string eventStr in m_EventsToSend)
            Singleton<EventManager>.Instance.SendPreEventAlert(eventStr);
    }

    public void SendActualEvent()
    {
        foreach (string eventStr in m_EventsToSend)
            Singleton<EventManager>.Instance.SendEvent(eventStr);
    }

    public void SendEvents()
    {
        SendPreEventAlert();
        SendActualEvent();
    }
}
