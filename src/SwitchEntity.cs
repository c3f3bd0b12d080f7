/*
 * Turns a successful use of the switch into events sent through EventSender, and handles an
 * optional lock made of a second UsableEntity on the same object. When a lock is present, the
 * switch's own usable works only while the lock is not locked. A successful use of the lock stops
 * the broken-switch loop effect. PlaySwitchAnimation fires the "Use" trigger on an Animator, and
 * loading state restarts the broken-switch effect.
 */
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(EventSender))]
public class SwitchEntity : MonoBehaviour, LevelController.ILevelEntity {
    public enum Shape {
        LEVER,
        BUTTON
    }

    [Tooltip("The shape of this switch (used for chosing the correct animation).")]
    [SerializeField] protected Shape m_Shape = default;
    [Tooltip("FX that will be played when the switch is broken (i.e. when its useable is locked), until the switch is fixed. Please use loop FX.")]
    [FormerlySerializedAs("m_BrokenLeverIdleFX")]
    [SerializeField] protected ParticleSystem m_BrokenSwitchIdleFX = default;

    private static readonly int USE_ANIM_HASH = Animator.StringToHash("Use");

    protected EventSender m_EventSender;
    protected UsableEntity m_SwitchUsableLocker;

    public Shape ShapeValue { get { return m_Shape; } }

    private void Awake() {
        m_EventSender = GetComponent<EventSender>();
        var useables = GetComponents<UsableEntity>();
        // With two or more usables, only the first two are considered. If the one at index 1 is
        // UNLOCK_ONLY it becomes the locker; otherwise index 0 does. With fewer usables,
        // m_SwitchUsableLocker stays null and no condition is added.
        if (useables.Length >= 2) {
            // Two useables means that a lock has been attached to the switch
            m_SwitchUsableLocker = useables[0];
            var entity = useables[1];

            if (entity.UseableTypeOfEntity == UsableEntity.UseableType.UNLOCK_ONLY) {
                var tmp = m_SwitchUsableLocker;
                m_SwitchUsableLocker = useables[1];
                entity = tmp;
            }

            // Switch is not usable while the lock is not fixed.
            entity.RegisterExtraCondition(() => {
                // The lambda reads the locker on every check, so unlocking it later makes the
                // switch usable.
                return m_SwitchUsableLocker.IsLocked == false;
            });
        }
    }

    public void OnUseAttempt(UsableEntity.UseAttemptParam useParam) {
        if (useParam.hasSucceeded) {
            if (useParam.useable == m_SwitchUsableLocker) {
                PlayIdleFX(false);
            } else {
                m_EventSender.SendEvents();

                // Force turn so the character is correctly facing the switch at the end of the animation.
                PlayerController controller = PlayerController.OptionnalInstance;
                // When no player controller exists, only the events are sent.
                if (controller != null) {
                    controller.PleaseStartAnInnerTurnWhenPossible();
                }
            }
        }
    }

    public void PlaySwitchAnimation() {
        // Play use animation
        Animator animator = this.GetComponentInChildren<Animator>();
        // GetComponentInChildren also searches this GameObject; without an Animator, nothing
        // plays.
        if (animator != null) {
            animator.SetTrigger(USE_ANIM_HASH);
        }
    }

    private void PlayIdleFX(bool shouldPlay) {
        if (shouldPlay) {
            if (m_BrokenSwitchIdleFX != null) { m_BrokenSwitchIdleFX.Play(); }
        } else if (m_BrokenSwitchIdleFX != null) { m_BrokenSwitchIdleFX.Stop(); }
    }

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange) {
        return null;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection) {
        // Restarts the broken effect on every load, whatever the lock state; nothing is saved,
        // since SaveStateData returns null.
        PlayIdleFX(true);
    }
}
