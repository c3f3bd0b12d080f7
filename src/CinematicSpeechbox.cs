/*
 * Shows a queue of localized dialog lines in a box with a typewriter effect, waiting for a tap
 * between lines. Show starts ShowCoroutine when the queue is empty and otherwise appends to the
 * queue; the coroutine handles the queue head, removing it only after the line is dismissed. For
 * each line a leading "[character:mood]" tag picks the portrait and sets moods on the
 * protagonists, and PauseAndTriggerMoods pauses the cinematic under it. Hide stops the coroutine,
 * clears the queue and deactivates the box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class CinematicSpeechbox : MonoBehaviour
{
    [Tooltip("Text Label")]
    [SerializeField]
    private Text m_TextLabel;

    [Tooltip("Character Image")]
    [SerializeField]
    private Image m_CharacterImage;

    [Tooltip("We need to have a root container parented to CinematicSpeechbox and containing all the visuals. This is because we need to run coroutines while hiding the speechbox in some situations")]
    [SerializeField]
    private GameObject m_MainContainer;

    /// <summary>
    /// Group 1 is the character ID, which may contain spaces, and group 3 the optional mood:
    /// "[Guide:happy] Hi" gives "Guide" and "happy".
    /// </summary>
    private const string CHARACTER_TAG_REGEX = @"\[([\w ]+)(:(\w+))?\]";
    /// <summary>
    /// A mood's ID is its index in this list, so the order of the entries is part of the contract
    /// with SetDialogMood.
    /// </summary>
    private static readonly List<string> MOOD_NAME_LIST = new List<string>() { "listen", "normal", "scared", "angry", "disap", "puzzled", "happy", "sad", "brave", "prof", "listentw", "normaltw", "happytw", "normalcube" };
    const string LISTEN_MOOD_ID = "listen";
    const string LISTEN_TK_MOOD_ID = "listentw";

    private Coroutine m_ShowCoroutine;

    // The left margin for the Text label, when there's no character images.
    [Tooltip("The left margin for the Text label, when there's no character images.")]
    [SerializeField]
    private float m_TextLeftMarginWithoutCharacterImage = 40;

    /// <summary>
    /// Text label bottom-left offsets for both layouts, captured in Awake.
    /// </summary>
    private Vector2 m_TextOffsetMinWithCharacterImage = Vector2.zero;

    private Vector2 m_TextOffsetMinWithoutCharacterImage = Vector2.zero;

    [Serializable]
    public struct Character
    {
        public string CharacterID;
        public DialogCharacter.CharacterType CharacterType;
        public Sprite Sprite;
    }

    /// <summary>
    /// Pending string IDs; an empty list means no dialog is running, which is what Show tests.
    /// </summary>
    private List<string> m_StringIDSequence = new List<string>();

    [Tooltip("The speed at which we type text in the box")]
    [SerializeField]
    private float m_TypewritterEffectRate = 0.02f;

    public event Action<string> OnShowText;

    [Tooltip("Settings for the dialog characters")]
    [SerializeField]
    private List<Character> m_Characters = new List<CinematicSpeechbox.Character>();

    /// <summary>
    /// Starts hidden until Show is called, and rescales the label font for the current language:
    /// size 20 with a scaler of 1.2 becomes 24, with fractions truncated.
    /// </summary>
    protected void Awake()
    {
        gameObject.SetActive(false);

        Text textChild = GetComponentInChildren<Text>();
        var fontAndSizeScaler = MonoSingleton<LocalizationManager>.Instance.GetFontAndSizeScaler(textChild.font);
        textChild.font = fontAndSizeScaler.Font;
        textChild.fontSize = (int)(fontAndSizeScaler.SizeScaler * textChild.fontSize);

        m_TextOffsetMinWithCharacterImage = m_TextLabel.rectTransform.offsetMin;
        // Without a portrait only the left margin changes; the bottom offset is kept.
        m_TextOffsetMinWithoutCharacterImage = new Vector2(m_TextLeftMarginWithoutCharacterImage, m_TextOffsetMinWithCharacterImage.y);
    }

    public void Show(IList<string> stringIDSequence, IEnumerable<DialogCharacter> protagonists, CinematicContainer cinematicContainer = null, bool unpauseAfterClosing = true)
    {
        // A call while a dialog is running only queues its strings; the running coroutine, with
        // its original protagonists and container, shows them too.
        if (m_StringIDSequence.Count == 0)
        {
            gameObject.SetActive(true);
            m_StringIDSequence = new List<string>(stringIDSequence);
            m_ShowCoroutine = StartCoroutine(ShowCoroutine(protagonists, cinematicContainer, unpauseAfterClosing));
        }
        else
        {
            m_StringIDSequence.AddRange(stringIDSequence);
        }
    }

    private int GetMoodId(string moodName)
    {
        // Matching ignores case; an unknown or empty mood name gives -1.
        return MOOD_NAME_LIST.IndexOf(moodName.ToLower());
    }

    private static void SetCharacterDialogMood(DialogCharacter character, int moodID)
    {
        // Don't put mood on char part of byPassedCapable wrapper
        var cinematicCharacter = character.GetComponent<CinematicCharacter>();
        // Characters whose CinematicCharacter is bypassed keep their current mood.
        if (cinematicCharacter == null || !cinematicCharacter.IsByPassed)
        {
            character.SetDialogMood(moodID);
        }
    }

    private void GiveDialogMoodToCharacter(IEnumerable<DialogCharacter> protagonists, string characterID, string moodName)
    {
        var speakerCharacter = m_Characters.FirstOrDefault(arg => arg.CharacterID == characterID);
        DialogCharacter.CharacterType speakerCharacterType = DialogCharacter.CharacterType.NONE;

        // FirstOrDefault returns the default struct when no settings entry has this ID, and the
        // speaker type then stays NONE.
        if (!object.Equals(speakerCharacter, default(Character)))
        {
            speakerCharacterType = speakerCharacter.CharacterType;
        }

        var speaker = protagonists.FirstOrDefault(arg => arg.Type == speakerCharacterType);

        if (speaker != null)
        {
            SetCharacterDialogMood(speaker, GetMoodId(moodName));
        }

        // Every other protagonist gets a listening mood.
        var notSpeakers = protagonists.Where(arg => arg != speaker);
        foreach (var notSpeaker in notSpeakers)
        {
            string listenMoodId = LISTEN_MOOD_ID;
            // The host uses the "listentw" listening mood when the speaker's ID equals this value,
            // ignoring case.
            if (notSpeaker.Type == DialogCharacter.CharacterType.HOST && characterID.ToUpper().Equals("WORTHINGTON"))
            {
                listenMoodId = LISTEN_TK_MOOD_ID;
            }
            SetCharacterDialogMood(notSpeaker, GetMoodId(listenMoodId));
        }
    }

    private static void PauseAndTriggerMoods(bool isPausing, CinematicContainer cinematicContainer)
    {
        if (cinematicContainer == null)
        {
            return;
        }

        // 2D cutscenes are paused by setting particle simulation speed and animator speed to 0,
        // and resumed by setting them back to 1.
        if (cinematicContainer.Is2DCutscene)
        {
            var newSimulationSpeed = isPausing ? 0 : 1;

            // Handle particle systems
            var particleSystems = cinematicContainer.GetComponentsInChildren<ParticleSystem>();
            foreach (var particleSystem in particleSystems)
            {
                var mainModule = particleSystem.main;
                mainModule.simulationSpeed = newSimulationSpeed;
            }

            // Handle animators
            var animators = cinematicContainer.GetComponentsInChildren<Animator>();
            foreach (var animator in animators)
            {
                animator.speed = newSimulationSpeed;
            }
        }
        else // Default 3D Cinematic behavior - moods and pause
        {
            var animators = cinematicContainer.GetComponentsInChildren<Animator>();
            foreach (var animator in animators)
            {
                bool isDialogCharacter = animator.GetComponent<DialogCharacter>() != null;
                bool isDialogCharacterHasNoSkin = isDialogCharacter && animator.GetComponent<SkinController>() == null;
                bool isSkin = animator.GetComponent<Skin>() != null;
                var cinematicCharacter = animator.GetComponentInParent<CinematicCharacter>();
                bool isVisualCharacterByPassed = (isSkin || isDialogCharacter) && cinematicCharacter != null && cinematicCharacter.IsByPassed;
                if (cinematicCharacter != null && cinematicCharacter.gameObject == animator.gameObject && !isVisualCharacterByPassed)
                {
                    cinematicCharacter.ToggleMoodAnim(isPausing);
                }

                // While pausing, only skin animators stay enabled, unless bypassed; on resume,
                // non-skin animators are enabled and skin ones disabled. Dialog characters without
                // a SkinController stay enabled in both cases.
                animator.enabled = (isPausing == isSkin && (!isSkin || !isVisualCharacterByPassed)) || isDialogCharacterHasNoSkin;
                if (isDialogCharacterHasNoSkin && !isPausing)
                {
                    // Those characters are sent back to "Idle" when the cinematic resumes.
                    animator.SetTrigger("Idle");
                }
            }
        }
    }

    private IEnumerator ShowCoroutine(IEnumerable<DialogCharacter> protagonists, CinematicContainer cinematicContainer = null, bool unpauseAfterClosing = true)
    {
        // The visuals stay hidden until the intro curtains are open.
        m_MainContainer.SetActive(false);

        var introCurtains = FindObjectOfType<LevelIntro>();
        while (m_StringIDSequence.Count > 0)
        {
            var stringID = m_StringIDSequence[0];
            var finalString = LocalizationManager.GetString(stringID);
            var regexMatch = Regex.Match(finalString, CHARACTER_TAG_REGEX);
            var hasCharacterIDTag = regexMatch.Success;
            if (hasCharacterIDTag)
            {
                var captures = regexMatch.Groups;

                var characterID = captures[1].ToString();
                var moodName = captures[3].ToString();

                // The tag is removed from the text shown; the portrait comes from the first
                // settings entry whose ID matches.
                finalString = finalString.Replace(regexMatch.Value, string.Empty);
                m_CharacterImage.sprite = m_Characters.FirstOrDefault(arg => arg.CharacterID == characterID).Sprite;
                GiveDialogMoodToCharacter(protagonists, characterID, moodName);
            }

            // Pauses before every line, so the cinematic stays still while text is on screen.
            PauseAndTriggerMoods(true, cinematicContainer);

            while (introCurtains.CurrentState != LevelIntro.State.OPENED)
            {
                yield return null;
            }

            m_MainContainer.SetActive(true);

            m_CharacterImage.gameObject.SetActive(hasCharacterIDTag);
            if (hasCharacterIDTag)
            {
                m_TextLabel.rectTransform.offsetMin = m_TextOffsetMinWithCharacterImage;
            }
            else
            {
                m_TextLabel.rectTransform.offsetMin = m_TextOffsetMinWithoutCharacterImage;
            }

            // Lays out the text once at the label's current size to learn where each line starts.
            TextGenerator textGenerator = m_TextLabel.cachedTextGenerator;
            TextGenerationSettings textGenerationSettings = m_TextLabel.GetGenerationSettings(m_TextLabel.rectTransform.rect.size);

            textGenerator.Populate(finalString, textGenerationSettings);

            var lineIndexes = textGenerator.lines.Select(arg => arg.startCharIdx);
            // Line breaks are fixed in advance so words do not jump lines while they type. Each
            // inserted "\n" shifts later indexes by one, which is what "insertedBreaks" corrects.
            var insertedBreaks = 0;
            // Example: if lines start at 0 and 12, a "\n" goes in at 12, so a later line start of
            // 25 becomes 26.
            for (var i = 1; i < lineIndexes.Count(); ++i)
            {
                var breakIndex = lineIndexes.ElementAt(i) + insertedBreaks;
                if (breakIndex > 0 && finalString[breakIndex - 1] != '\n')
                {
                    finalString = finalString.Insert(breakIndex, "\n");
                    ++insertedBreaks;
                }
            }

            // The label is cleared and filled from the front of the string, one character at a
            // time.
            m_TextLabel.text = string.Empty;

            var lastSingleLetterTime = 0.0f;

            // Necessary to inform the app of the starting time of the speechbox text for Analytics
            if (OnShowText != null)
            {
                OnShowText(stringID);
            }

            while (finalString.Length > 0)
            {
                // A tap shows the remaining text at once, and the extra frame keeps the same
                // mouse-up from also dismissing the line.
                if (IsTapped)
                {
                    // Abort typewritter effect
                    m_TextLabel.text += finalString;
                    yield return null;
                    break;
                }
                // Uses real time so typing ignores time scale; at most one character is added per
                // frame even when frames are slower than the rate.
                if (Time.realtimeSinceStartup >= lastSingleLetterTime + m_TypewritterEffectRate)
                {
                    // Add Letter to text
                    m_TextLabel.text += finalString[0];
                    finalString = finalString.Remove(0, 1);
                    lastSingleLetterTime = Time.realtimeSinceStartup;
                }
                yield return null;
            }

            while (true)
            {
                // The tap is read before the yield, so the line changes one frame after the tap.
                var isTapped = IsTapped;
                yield return null;
                if (isTapped)
                {
                    break;
                }
            }

            // The line leaves the queue only after it is dismissed, so strings added by Show
            // during display are still shown.
            m_StringIDSequence.RemoveAt(0);
        }

        // Callers that pass false leave the cinematic paused after the last line.
        if (unpauseAfterClosing)
        {
            PauseAndTriggerMoods(false, cinematicContainer);
        }
        Hide();
    }

    private static bool IsTapped
    {
        get
        {
            // A tap is a left mouse button release outside the "skipCinematic" HUD element.
            var tapZone = MonoSingleton<HUD>.Instance.GetHUDElement("skipCinematic").GetComponent<RectTransform>();
            var canvas = tapZone.GetComponentInParent<Canvas>();
            // Overlay canvases need a null camera for the screen-point test; other canvases use
            // their world camera.
            var eventCamera = (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay) ? null : canvas.worldCamera;

            // Taps on the skip button area are ignored. The mouse screen position is tested
            // against the button's rect on screen.
            return (Input.GetMouseButtonUp(0) && !RectTransformUtility.RectangleContainsScreenPoint(tapZone, Input.mousePosition, eventCamera));
        }
    }

    /// <summary>
    /// Stops the typing coroutine, empties the queue so the next Show starts fresh, and deactivates
    /// the box.
    /// </summary>
    public void Hide()
    {
        // Make sure we abort if we're still typewritting
        if (m_ShowCoroutine != null)
        {
            StopCoroutine(m_ShowCoroutine);
        }
        m_StringIDSequence.Clear();
        gameObject.SetActive(false);
    }
}
