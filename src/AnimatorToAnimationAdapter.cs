/*
 * Pushes serialized values into the sibling Animator on every Update, choosing the call by the
 * selected mode. FLOAT and BOOL write their value every frame. TRIGGER and STATE_NAME fire only on
 * the frame the bool goes from false to true, found by comparing it with the copy cached at the
 * end of the previous Update. Start must run first to fetch the Animator.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimatorToAnimationAdapter : MonoBehaviour
{
    public enum Mode
    {
        FLOAT,
        BOOL,
        TRIGGER,
        STATE_NAME,
    }
    [Tooltip("The Animator target parameter type")]
    [SerializeField]
    private Mode m_ModeValue;

    [Tooltip("The AnimatorController parameter name to animate")]
    [SerializeField]
    private string m_TargetName;

    [Tooltip("The float value to animate if Mode is FLOAT")]
    [SerializeField]
    private float m_TargetFloatValue;

    [Tooltip("Used for TRIGGER, STATE_NAME and BOOL modes. When this value toggles to TRUE, AnimatorToAnimation will call SetTrigger(TargetName), Play(TargetName) or SetBool(TargetName, value)")]
    [SerializeField]
    private bool m_TargetBoolValue;
    /// <summary>
    /// Bool value as of the last Update; it starts false, so a bool that is already true on the
    /// first frame counts as a rising edge.
    /// </summary>
    private bool m_CachedTargetBoolValue;

    private Animator m_Animator;

    protected virtual void Start()
    {
        m_Animator = GetComponent<Animator>();
    }

    protected virtual void Update()
    {
        switch (m_ModeValue)
        {
            case Mode.FLOAT:
                m_Animator.SetFloat(m_TargetName, m_TargetFloatValue);
                break;
            case Mode.TRIGGER:
                // Rising edge only: the bool values true, true, false, true over four frames fire
                // on frames 1 and 4.
                if (m_TargetBoolValue && !m_CachedTargetBoolValue)
                    m_Animator.SetTrigger(m_TargetName);
                break;
            case Mode.STATE_NAME:
                if (m_TargetBoolValue && !m_CachedTargetBoolValue)
                    m_Animator.Play(m_TargetName);
                break;
            case Mode.BOOL:
                m_Animator.SetBool(m_TargetName, m_TargetBoolValue);
                break;
            default:
                break;
        }
        // Cached in every mode, so switching to TRIGGER while the bool is already true does not
        // fire.
        m_CachedTargetBoolValue = m_TargetBoolValue;
    }
}
