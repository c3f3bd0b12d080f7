/*
 * Triggers the meditation animation on the current skin when the level starts or a fade-out ends,
 * and tells any companion found at Start to wait. It triggers the stop when a fade-in starts.
 */
using UnityEngine;

public class PlayerMeditationController : MonoBehaviour
{
    private static readonly int START_MEDITATE_HASH = Animator.StringToHash("StartMeditate");
    private static readonly int STOP_MEDITATE_HASH = Animator.StringToHash("StopMeditate");

    private SkinController m_SkinController = null;
    private CompanionEntity m_OptionnalCompanion = null;

    private void Awake()
    {
        m_SkinController = GetComponent<SkinController>();

        // The companion is looked up in Start, after these subscriptions. If one of these events
        // arrives before that, OnStart skips CommandWait.
        Singleton<EventManager>.Instance.StartListening(MonoSingleton<GlobalParameters>.Instance.LevelStartedEvent, OnStart, null);
        Singleton<EventManager>.Instance.StartListening(MonoSingleton<GlobalParameters>.Instance.FadingOutEndEvent, OnStart, null);
        Singleton<EventManager>.Instance.StartListening(MonoSingleton<GlobalParameters>.Instance.FadingInStartEvent, OnLevelEnded, null);
    }

    void Start()
    {
        m_OptionnalCompanion = CompanionEntity.OptionnalInstance;
    }

    void OnStart(string eventId)
    {
        m_SkinController.CurrentSkin.Animator.SetTrigger(START_MEDITATE_HASH);

        if(m_OptionnalCompanion != null)
        {
            m_OptionnalCompanion.CommandWait();
        }
    }

    void OnLevelEnded(string eventId)
    {
        m_SkinController.CurrentSkin.Animator.SetTrigger(STOP_MEDITATE_HASH);
    }
}
