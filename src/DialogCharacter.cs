using UnityEngine;
using System.Collections;

/// <summary>
/// Drives a character through a conversation: StartDialog turns it and, for the player or
/// companion, walks it into place, SetDialogMood plays mood animations, EndDialog starts the move
/// animations again. IsReady is true only between the character reaching its dialog pose and
/// EndDialog.
/// </summary>
public class DialogCharacter : MonoBehaviour {

    private static readonly int ANIM_INDEX_HASH = Animator.StringToHash("AnimIndex");
    private static readonly int DIALOG_HASH = Animator.StringToHash("Dialog");
    private static readonly int IDLE_HASH = Animator.StringToHash("Idle");

    [Tooltip("The type of character. The companion moves to the next tile, whereas the player stays on its own tile.")]
    [SerializeField]
    protected CharacterType m_Type;

    private SkinController m_SkinController;

    [Tooltip("Use this for special situations where a gameplay character is not visible during a level but still needs to be present in the scene. Ex : in 'C2_TheSmallGolem', Eden appears only during cinematic, but we need its gameplay's counterpart to create its dialog avatar. Also, in 'W8HUB01' player is not visible but deleting it from the scene is not supported by most of our code.")]
    [SerializeField]
    private bool m_HideDuringGameplay;
    public bool HideDuringGameplay {
        get {
            return m_HideDuringGameplay;
        }
    }

    private bool m_IsReady;
    public bool IsReady {
        get {
            return m_IsReady;
        }
    }

    public enum CharacterType {
        PLAYER,
        COMPANION,
        THE_GUIDE,
        FEMALE_VOICE,
        PROTECTOR,
        NONE,
        HOST
    }

    public CharacterType Type {
        get {
            return m_Type;
        }
    }

    /// <summary>
    /// Only the player and the companion walk or turn for a dialog; the other types only get mood
    /// animations.
    /// </summary>
    private bool ShouldMoveDuringDialog {
        get {
            return m_Type == CharacterType.PLAYER || m_Type == CharacterType.COMPANION;
        }
    }

    #region MonoBehaviour
    private void Awake() {
        m_SkinController = GetComponent<SkinController>();
    }

    /// <summary>
    /// Done in Start rather than Awake so the check runs after the hierarchy is built. Characters
    /// under a CinematicContainer stay active even when hidden during gameplay.
    /// </summary>
    private void Start() {
        // We are deactivating the go outside of CinematicContainers, otherwise the FSMSpawnerSystem will not be able to reset it
        CinematicContainer container = GetComponentInParent<CinematicContainer>();
        if (container == null && m_HideDuringGameplay) {
            gameObject.SetActive(false);
        }
    }
    #endregion

    /// <summary>
    /// Protagonist A turns in place toward direction and is ready at once. Protagonist B gets the
    /// opposite direction and walks there in a coroutine, so it becomes ready some frames later.
    /// Move modes are set even for characters that do not move.
    /// </summary>
    public void StartDialog(Vector3 position, Vector3 direction, bool isProtagonistA = true) {
        RootMovementController rootMovementController = m_SkinController.CurrentSkin.RootMovementController;
        rootMovementController.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);
        if (!ShouldMoveDuringDialog)
        {
            return;
        }

        if (isProtagonistA) {
            rootMovementController.SetTargetDirectionAndPosition(direction, position, true, 0, true);
            SetDialogMood(0);
            m_IsReady = true;
        } else {
            StartCoroutine(TurnProtagonistBThenMove(-direction, position));
        }
    }

    /// <summary>
    /// Turn, run, then idle, each step waiting for the animator to reach its state.
    /// movementDirection is already the reverse of the dialog direction, so the first step faces
    /// -movementDirection, which is the dialog direction itself.
    /// </summary>
    private IEnumerator TurnProtagonistBThenMove(Vector3 movementDirection, Vector3 destinationPosition) {
        RootMovementController rootMovementController = m_SkinController.CurrentSkin.RootMovementController;

        // 1. Turn around
        rootMovementController.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);
        rootMovementController.SetTargetDirectionAndPosition(-movementDirection, destinationPosition, true, 0, true);
        m_SkinController.CurrentSkin.Animator.SetTrigger(CompanionEntity.IDLE_HASH);

        // Wait during the idle anim to avoid changing direction before being idle
        while (m_SkinController.CurrentSkin.Animator.GetCurrentAnimatorStateInfo(0).shortNameHash != CompanionEntity.IDLE_HASH) {
            yield return null;
        }

        // 2. Trigger the move anim
        rootMovementController.SetTargetDirectionAndPosition(movementDirection, destinationPosition, true, 0, true);   // Redundancy to avoid tiny issues
        m_SkinController.CurrentSkin.Animator.SetTrigger(CompanionEntity.RUN_HASH);

        // Wait during the run anim to trigger the idle anim again quickly (early transition)
        yield return WaitForAnimStateCompletion(CompanionEntity.RUN_HASH);

        // 3. Trigger the idle anim at the destination position
        rootMovementController.SetTargetDirectionAndPosition(movementDirection, destinationPosition, true, 0, true);  // Redundancy to avoid tiny issues
        m_SkinController.CurrentSkin.Animator.SetTrigger(CompanionEntity.IDLE_HASH);

        // Wait during the idle anim to avoid changing direction before being idle
        while (m_SkinController.CurrentSkin.Animator.GetCurrentAnimatorStateInfo(0).shortNameHash != CompanionEntity.IDLE_HASH) {
            yield return null;
        }

        // Mood 0 is the default pose that ends the walk-in; IsReady is set only after it.
        SetDialogMood(0);
        m_IsReady = true;
    }

    /// <summary>
    /// Two phases, so a state that has not yet been entered is not counted as already finished.
    /// Never ends if the state is never entered or never left.
    /// </summary>
    private IEnumerator WaitForAnimStateCompletion(int animStateHash) {
        Animator skinAnimator = m_SkinController.CurrentSkin.Animator;

        // First we wait for the animation to trigger
        while (skinAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != animStateHash) {
            yield return null;
        }

        // Then we wait until the animation is complete
        while (skinAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == animStateHash) {
            yield return null;
        }
    }

    /// <summary>
    /// With a SkinController but no current skin there is no animator to drive, so the mood is
    /// ignored. Without a SkinController the first Animator in the children is used.
    /// </summary>
    public void SetDialogMood(int moodID) {
        // during LG_CerberusCommandRoom, SkinController is null because it is on the player, and would have died before dialog with Cerberus could trigger
        if (m_SkinController != null && m_SkinController.CurrentSkin == null) {
            return;
        }
        Animator dialogAnimator = DialogAnimator;
        dialogAnimator.SetInteger(ANIM_INDEX_HASH, moodID);
        dialogAnimator.SetTrigger(DIALOG_HASH);
    }

    public Animator DialogAnimator
    {
        get
        {
            return m_SkinController != null ? m_SkinController.CurrentSkin.Animator : GetComponentInChildren<Animator>();
        }
    }

    /// <summary>
    /// Protagonist B gets Idle and Run together so it walks off again; A only returns to idle.
    /// Non-moving types keep their IsReady value.
    /// </summary>
    public void EndDialog(Vector3 position, Vector3 direction, bool isProtagonistA = true) {
        if (!ShouldMoveDuringDialog)
        {
            return;
        }

        m_SkinController.CurrentSkin.RootMovementController.SetTargetDirectionAndPosition(direction, position, true, 0, true);

        // When the dialog is over, we need to trigger the move animations
        Animator animator = m_SkinController.CurrentSkin.Animator;
        if (!isProtagonistA) {
            animator.SetTrigger(IDLE_HASH);
            animator.SetTrigger(CompanionEntity.RUN_HASH);
        } else {
            animator.SetTrigger(IDLE_HASH);
        }

        m_IsReady = false;
    }
}
