/*
 * Flips the active state of one target GameObject on each EventListener event, and saves that
 * active state so it can be restored.
 */
using UnityEngine;

[RequireComponent(typeof(EventListener))]
public class EntityEnabler : MonoBehaviour, LevelController.ILevelEntity
{
    [Tooltip("Reference to the object to enable/disable on an event.")]
    [SerializeField]
    public GameObject m_GameObjectToToggle;

    private void Awake()
    {
        EventListener eventList = GetComponent<EventListener>();
        eventList.Register(EnableDisable);
    }

    private void EnableDisable()
    {
        if (m_GameObjectToToggle != null)
        {
            // activeSelf is the object's own flag, ignoring whether its parents are active.
            m_GameObjectToToggle.SetActive(m_GameObjectToToggle.activeSelf == false);
        }
    }

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        // With no target assigned, false is saved and loading then does nothing.
        return new LevelController.StateData() { { "isActive", m_GameObjectToToggle != null && m_GameObjectToToggle.activeSelf } };
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        if (m_GameObjectToToggle != null)
        {
            m_GameObjectToToggle.SetActive((bool)stateData["isActive"]);
        }
    }
}
