using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Curtain. Fade the overlay black picture.
/// </summary>
[RequireComponent(typeof(Image))]
public class Curtain : MonoBehaviour
{
    /// <summary>
    /// Curtain states.
    /// </summary>
    public enum State
    {
        INACTIVE,
        FADING_IN,
        FADING_OUT,
        FADE_COMPLETE
    }

    ////////////////////////// PARAMETERS ///////////////////////////
    protected Image m_Curtain;
    /// <summary>
    /// Starts at INACTIVE, its default value.
    /// </summary>
    protected State m_State;

    [SerializeField]
    [Tooltip("The fade in or out speed, in alpha percentage per second (for example, if value equals 0.25f, il will take 4 seconds to have an alpha to the maximum of 1, because 4 x 0.25 = 1).")]
    protected float m_FadeSpeed = 0.3f;

    public float FadeSpeed { get { return m_FadeSpeed; } }

    public State CurrentState { get { return m_State; } }

    //------------------------------------------------------
    // Use this for initialization
    void Start()
    {
        m_Curtain = GetComponent<Image>();
        // While raycastTarget is true, the image blocks input to the UI beneath it.
        m_Curtain.raycastTarget = false;
    }

    // Update is called once per frame
    void Update()
    {
        switch (m_State)
        {
            case State.FADING_IN:
                {
                    UpdateFadingIn();
                }
                break;
            case State.FADING_OUT:
                {
                    UpdateFadingOut();
                }
                break;

            default:
                {
                    //nothing to do
                }
                break;
        }
    }

    void UpdateFadingIn()
    {
        // To fade in, simply increment alpha overtime
        m_Curtain.raycastTarget = true;
        Color currentColor = m_Curtain.color;
        currentColor.a += Time.deltaTime * m_FadeSpeed;
        m_Curtain.color = currentColor;

        // if we reached 1, we complete the fade
        if (m_Curtain.color.a >= 1.0f)
        {
            // The coroutine runs until its first yield and sets FADE_COMPLETE immediately, so the
            // next Update does not start a second one.
            StartCoroutine(CompleteFade());
        }
    }

    void UpdateFadingOut()
    {
        // To fade out, simply decrement alpha overtime
        Color currentColor = m_Curtain.color;
        currentColor.a -= Time.deltaTime * m_FadeSpeed;
        m_Curtain.color = currentColor;

        // if we reached 0, we complete the fade
        if (m_Curtain.color.a <= 0.0f)
        {
            StartCoroutine(CompleteFade());
        }
    }

    IEnumerator CompleteFade()
    {
        bool isFadeIn = m_State == State.FADING_IN;
        m_State = State.FADE_COMPLETE;

        // Give the systems one frame to treat the "fading in/out complete" events
        yield return null;

        m_State = State.INACTIVE;
        // After fading in, the opaque curtain keeps blocking input. After fading out, it releases
        // input.
        m_Curtain.raycastTarget = isFadeIn;
        // The end event is sent only after one frame in FADE_COMPLETE and the switch back to
        // INACTIVE.
        string eventToSend = isFadeIn ? GlobalParameters.Instance.FadingInEndEvent : GlobalParameters.Instance.FadingOutEndEvent;
        EventManager.Instance.SendEvent(eventToSend);
    }

    public void FadeIn()
    {
        // Switch off navigability when we clear the curtain.
        m_Curtain.raycastTarget = true;
        // The object must be active for Update to drive the fade.
        this.gameObject.SetActive(true);
        m_State = State.FADING_IN;
        EventManager.Instance.SendEvent(GlobalParameters.Instance.FadingInStartEvent);

        // Kill speech box
        MonoSingleton<HUD>.Instance.CinematicSpeechbox.Hide();
    }

    public void FadeOut()
    {
        // This neither activates the object nor changes raycastTarget. Input is released only when
        // CompleteFade finishes.
        m_State = State.FADING_OUT;
        EventManager.Instance.SendEvent(GlobalParameters.Instance.FadingOutStartEvent);
   }
}
