using UnityEngine;
using System.Linq;

public class CinematicCharacter : MonoBehaviour
{
    protected Skin m_CurrentSkin;

    [Tooltip("If TRUE, the character will not play its dialogs. Used in C2_TheSmallGolem, to keep Companion asleep during first speech")]
    [SerializeField]
    private bool m_IsByPassed = false;

    public Skin CurrentSkin { get { return m_CurrentSkin; } }
    public bool IsByPassed
    {
        get
        {
            return m_IsByPassed;
        }

        set
        {
            m_IsByPassed = value;
        }
    }

    private Vector3 m_GameplayRootboneOffsetPosition = Vector3.zero;
    private AnimatorStateInfo m_CinematicState = new AnimatorStateInfo();
    /// <summary>
    /// This method search the first <see cref="Skin"/> in the current active scene, gets its root bone offset position, 
    /// then re-targets each <see cref="SkinnedMeshRenderer"/>s to the one in the scene, while creating a <see cref="Skin"/>
    /// Object and assigning all the clones to it to keep their skin data safe.
    /// 
    /// This allows the cinematic character to play animations in both dynamic and pre-recorded scene contexts.
    /// </summary>
    private void Start()
    {
        // First throws when no root object has an active Section, so the null check below never
        // catches that case.
        Section currentSection = FindObjectOfType<TurnManager>().gameObject.scene
                 .GetRootGameObjects()
                 .Select(arg => arg.GetComponentInChildren<Section>())
                 .First(arg => arg != null && arg.gameObject.activeSelf);
        if (currentSection == null)
        {
            return;
        }
        var characterRoot = currentSection.GetComponentsInChildren<Transform>(true).FirstOrDefault(arg => arg.gameObject.layer == LayerMask.NameToLayer("Actor") && arg.name == name);
        if (characterRoot == null)
        {
            return;
        }
        var skins = characterRoot.GetComponentsInChildren<Skin>(true);
        // Assumes the gameplay character has at least one Skin and the cinematic one at least one
        // SkinnedMeshRenderer.
        var gameplaySkin = skins[0];
        var gameplayRootBone = gameplaySkin.GetRootBone();
        m_GameplayRootboneOffsetPosition = gameplayRootBone.localPosition;
        var cinematicSkins = GetComponentsInChildren<SkinnedMeshRenderer>();
        var cinematicSkin = cinematicSkins[0];
        foreach (SkinnedMeshRenderer smr in gameplaySkin.GetComponentsInChildren<SkinnedMeshRenderer>(true))
        {
            SkinnedMeshRenderer cinematicSMR = Instantiate(smr);
            cinematicSMR.transform.SetParent(transform, false);
            cinematicSMR.gameObject.SetActive(true);
            cinematicSMR.rootBone = cinematicSkin.rootBone;
            Transform[] bones = cinematicSMR.bones;
            // Bones are matched by name; bones without a cinematic counterpart keep their gameplay
            // reference.
            for (int i = 0; i < bones.Length; i++)
            {
                Transform bone = bones[i];
                bone = cinematicSkin.bones.FirstOrDefault(arg => arg.name == bone.name);
                if (bone != null)
                {
                    bones[i] = bone;
                }
            }
            cinematicSMR.bones = bones;
        }
        // The cinematic renderer's component is destroyed only after its bones and root bone have
        // been read.
        Destroy(cinematicSkin);
        var simuSkin = new GameObject("Skin").transform;
        simuSkin.SetParent(transform, false);
        m_CurrentSkin = simuSkin.gameObject.AddComponent<Skin>();
        m_CurrentSkin.GetRootBone(gameObject).SetParent(simuSkin, false);

        var simuAnimator = simuSkin.gameObject.AddComponent<Animator>();
        // Disabled, this Animator provides controller and avatar for rebinding without animating
        // on its own.
        simuAnimator.enabled = false;
        var gameplayAnimator = gameplaySkin.GetComponent<Animator>();
        simuAnimator.runtimeAnimatorController = gameplayAnimator.runtimeAnimatorController;
        simuAnimator.avatar = gameplayAnimator.avatar; //Rebind does NOT reload the avatar !!!
        RebindCurrentAnimator(transform);
    }

    /// <summary>
    /// Rebinds the closest Animator on the target or its ancestors; does nothing if none exists.
    /// </summary>
    private static void RebindCurrentAnimator(Transform target)
    {
        Animator animator = target.GetComponent<Animator>();
        if (animator != null)
        {
            animator.Rebind();
        }
        else if (target.parent != null)
        {
            RebindCurrentAnimator(target.parent);
        }
    }

    /// <summary>
    /// Toggles the character's <see cref="Mood"/> animation (in/out of the game context). 
    /// When the character is put out of game context, it keeps track of its gameplay position, so that it can be put back it at the right place once the cinematic is done.
    /// </summary>
    public void ToggleMoodAnim(bool isPausing)
    {
        if (m_CurrentSkin == null)
        {
            return;
        }
        var currentAnimator = GetComponentInChildren<Animator>();
        var simuRootBone = m_CurrentSkin.GetRootBone();
        if (isPausing)
        {
            // State saved so playback can resume at the same normalized time when unpaused.
            m_CinematicState = currentAnimator.GetCurrentAnimatorStateInfo(0);
            transform.position = simuRootBone.position;
            transform.Translate(-m_GameplayRootboneOffsetPosition, Space.Self);
            // Facing is taken from the negated root bone right axis, flattened onto the horizontal
            // plane.
            var proj = -Vector3.ProjectOnPlane(simuRootBone.right, Vector3.up);
            transform.rotation = Quaternion.LookRotation(proj);
        }
        else
        {
            // Moves the character offset back into the root bone before the transform is reset to
            // its parent.
            simuRootBone.localPosition = transform.localPosition + m_GameplayRootboneOffsetPosition;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            currentAnimator.Rebind();
            currentAnimator.Play(m_CinematicState.shortNameHash, 0, m_CinematicState.normalizedTime);
        }
    }
}
