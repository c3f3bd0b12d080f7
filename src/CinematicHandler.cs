/*
 * Starts or stops a named cinematic through the scene's CinematicManager. This happens when a
 * sibling EventListener or TriggerController fires, or when the C key is pressed. Start registers
 * with whichever of those two components exists. Every event runs the same mode check against
 * whether the manager already reports the scene as playing.
 */
using UnityEngine;

public class CinematicHandler : MonoBehaviour
{
    public enum Mode
    {
        TOGGLE,
        START,
        STOP
    }

    [Tooltip("Toggle will toggle the play /stop status of the cinematic, while START and STOP will enforce start or stop.")]
    [SerializeField]
    private Mode m_Mode;

    [SerializeField]
    [Tooltip("The Name of the cinematic Unity scene without '.unity' extension, that should be played when the event is received.")]
    private string m_CinematicSceneName;
    public string CinematicSceneName { get { return m_CinematicSceneName; } }

    protected virtual void Start()
    {
        var eventListener = GetComponent<EventListener>();
        if (eventListener != null)
        {
            eventListener.Register(HandleCinematicEvent);
        }
        var triggerController = GetComponent<TriggerController>();
        if (triggerController != null)
        {
            triggerController.RegisterTriggerEvent(HandleCinematicEvent);
        }
    }

    /// <summary>
    /// The callback only reaches PlayCinematic, and every caller here passes none.
    /// </summary>
    private void ProcessCinematicEvent(System.Action callback = null)
    {
        var cinematicManager = FindObjectOfType<CinematicManager>();
        var isPlaying = cinematicManager.IsPlaying(m_CinematicSceneName);
        // TOGGLE starts when idle and stops when playing. START only starts when idle, and STOP
        // only stops when playing, so START while already playing does nothing.
        if ((m_Mode == Mode.START || m_Mode == Mode.TOGGLE) && !isPlaying)
        {
            cinematicManager.PlayCinematic(m_CinematicSceneName, callback);
        }
        else if ((m_Mode == Mode.STOP || m_Mode == Mode.TOGGLE) && isPlaying)
        {
            cinematicManager.StopCinematic(m_CinematicSceneName);
        }
    }

    private void HandleCinematicEvent()
    {
        ProcessCinematicEvent();
    }

    /// <summary>
    /// Overload matching the trigger registration signature; the sender is ignored.
    /// </summary>
    private void HandleCinematicEvent(GameObject sender)
    {
        ProcessCinematicEvent();

    }

    private void Update()
    {
        // The C key runs the same start/stop logic as an event, with no build or mode check.
        if (Input.GetKeyDown(KeyCode.C))
        {
            ProcessCinematicEvent();
        }
    }
}
