using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LevelIntro : MonoBehaviour
{
    /// <summary>
    /// Moves CLOSED, then OPENING when the curtain animation event fires, then OPENED once the
    /// animation finishes.
    /// </summary>
    public enum State
    {
        CLOSED = 0,
        OPENING,
        OPENED,
    }

	/// <summary>
	/// Reference to the label
	/// </summary>
	[SerializeField]
	[Tooltip("Reference to the label")]
	private Text m_Label = null;

	/// <summary>
	/// The reference to the subtitle label
	/// </summary>
	[Tooltip("Reference to the subtitle")]
	[SerializeField]
	private Text m_Subtitle = null;

	/// <summary>
	/// Reference to the current state
	/// </summary>
	private State m_CurrentState = State.CLOSED;

    /// <summary>
    /// Return the current state of this level intro
    /// </summary>
    public State CurrentState { get { return m_CurrentState; } }

	private void Awake()
	{
		// Starts at Awake, so the intro plays as soon as the object is created.
		StartCoroutine(Run());
	}

	private IEnumerator Run()
	{
        // In standalone level test mode there is no timeline level list, so the authored label
        // texts stay as they are.
        if (!GameManager.Instance.IsInStandaloneLevelTestMode)
        {
            string levelId = TimelineManager.Instance.LevelsList[TimelineManager.Instance.CurrentLevelIndex];

            // Set the label text/font
            m_Label.text = LocalizationManager.GetString(levelId);
            LocalizationManager.FontAndSizeScaler fontAndSizeScaler = LocalizationManager.Instance.GetFontAndSizeScaler(m_Label.font);
            m_Label.font = fontAndSizeScaler.Font;
            // The scale multiplies the authored size and truncates; for example 1.25 times 40
            // gives 50, and 1.1 times 45 gives 49.
            m_Label.fontSize = (int)(fontAndSizeScaler.SizeScaler * m_Label.fontSize);

            // Set the subtitle
            m_Subtitle.text = LocalizationManager.GetString(levelId + "_SUB");
            fontAndSizeScaler = LocalizationManager.Instance.GetFontAndSizeScaler(m_Subtitle.font);
            m_Subtitle.font = fontAndSizeScaler.Font;
            m_Subtitle.fontSize = (int)(fontAndSizeScaler.SizeScaler * m_Subtitle.fontSize);
        }

		// Lock gameplay inputs until level intro is done
		InputManager.Instance.SetGameplayInputLockByCaller(this, true);
		Animation anim = GetComponent<Animation>();
		// Waits one frame per loop while the Animation is playing; if it never plays, the loop
		// exits on the first check.
		while (anim.isPlaying)
		{
			yield return null;
		}

        m_CurrentState = State.OPENED;
        InputManager.Instance.SetGameplayInputLockByCaller(this, false);
		// Level start is signalled only after inputs are unlocked.
		Singleton<EventManager>.Instance.SendEvent(GlobalParameters.Instance.LevelStartedEvent); // Send an event
	}

    /// <summary>
    /// Called by anim event when curtains become transparent
    /// </summary>
    public void OnCurtainsStartOpening()
    {
        m_CurrentState = State.OPENING;
    }
}
