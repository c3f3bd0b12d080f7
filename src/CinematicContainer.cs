/*
 * Prepares a cinematic root. Awake adds the dialog camera anchor component in the editor and in
 * play mode. In play mode only, it forces every child animator to always animate, copies the game
 * camera's vignette effect onto the cinematic camera for non-2D cutscenes, and deactivates itself.
 * ShowSpeechbox splits a ';'-separated message and sends it to the HUD speechbox with the active
 * dialog characters and whether the main animation, taken as the longest non-dialog clip, is still
 * running. The bypass methods parse a character type name and set that character's bypass flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[ExecuteInEditMode]
[RequireComponent(typeof(Animator))]
public class CinematicContainer : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Should we play cinematic once or everytime the corresponding trigger requires it ?")]
    private bool m_PlayOnce = true;

    [SerializeField]
    [Tooltip("If set to TRUE, the cinematic will hide the HUD, show cinematic-bars and can be skipped by cliking anywhere.")]
    private bool m_IsCutScene;

    [Tooltip("Is 2D cutscene")]
    [SerializeField]
    private bool m_Is2DCutscene;

    [SerializeField]
    [Tooltip("If set to TRUE, the cinematic will ends the level after completion. Works only on cutscenes.")]
    private bool m_DoesEndLevel = false;

    public bool IsCutScene { get { return m_IsCutScene; } }
    public bool Is2DCutscene { get { return m_Is2DCutscene; } }
    public bool PlayOnce { get { return m_PlayOnce; } }
    public bool DoesEndLevel { get { return m_DoesEndLevel; } }

    public void Awake()
    {
        if (GetComponent<CinematicDialogCameraAnchors>() == null)
        {
            gameObject.AddComponent<CinematicDialogCameraAnchors>();
        }

        // Only the anchor component above is added outside play mode; the class also runs in edit
        // mode.
        if (!Application.isPlaying)
        {
            return;
        }

        foreach (var animator in GetComponentsInChildren<Animator>())
        {
            // AlwaysAnimate keeps child animators updating even when their renderers are
            // off-screen.
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }

        var turnManager = FindObjectOfType<TurnManager>();
        if (turnManager != null && !m_Is2DCutscene)
        {
            CopyGameCameraComponentToCinematic<VignetteAndChromaticAberration>(turnManager);
        }
        // The container stays inactive after Awake until something else activates it.
        gameObject.SetActive(false);
    }

    private void CopyGameCameraComponentToCinematic<T>(TurnManager turnManager) where T : Component
    {
        // Uses the first GameCamera under the first root object of the TurnManager's scene that
        // holds any, counting inactive ones; the outer First throws when no root object holds one.
        var gameCam = turnManager.gameObject.scene
            .GetRootGameObjects()
            .Select(arg => arg.GetComponentsInChildren<GameCamera>(true))
            .First(arg => arg.Length > 0)
            .First();
        var gameVignette = gameCam.GetComponent<T>();
        var cinematicCam = GetComponentInChildren<Camera>();
        if (cinematicCam == null)
        {
            return;
        }
        var cinematicVignette = cinematicCam.GetComponent<T>();
        if (cinematicVignette == null)
        {
            cinematicVignette = cinematicCam.gameObject.AddComponent<T>();
        }
        // The return value is ignored because the copy writes into cinematicVignette in place.
        GetCopyOf(cinematicVignette, gameVignette);
    }

    //Copy Paste from http://answers.unity3d.com/questions/458207/copy-a-component-at-runtime.html, does not handle all properties cases
    public static T GetCopyOf<T>(Component comp, T other) where T : Component
    {
        System.Type type = comp.GetType();
        // Requires the exact same runtime type; a subclass instance returns null and nothing is
        // copied.
        if (type != other.GetType())
        {
            return null; // type mis-match
        }
        // DeclaredOnly limits the copy to members declared on the concrete type, so members
        // inherited from Component or Behaviour are not copied.
        BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Default | BindingFlags.DeclaredOnly;
        PropertyInfo[] pinfos = type.GetProperties(flags);
        foreach (var pinfo in pinfos)
        {
            if (pinfo.CanWrite)
            {
                // A setter that throws is skipped, so one failing property does not stop the
                // remaining ones.
                try
                {
                    pinfo.SetValue(comp, pinfo.GetValue(other, null), null);
                }
                catch { }
            }
        }
        FieldInfo[] finfos = type.GetFields(flags);
        foreach (var finfo in finfos)
        {
            // Fields are assigned directly with no guard, and reference-type fields end up sharing
            // the same objects.
            finfo.SetValue(comp, finfo.GetValue(other));
        }
        return comp as T;
    }

    /// <summary>
    /// Si la string sur laquelle le message est envoyée contient des séparateurs (;), on découpe cette string en plusieurs <see cref="string"/> 
    /// et on envoie les Speech correspondant au speechbox
    /// </summary>
    public void ShowSpeechbox(string str)
    {
        // "a;b" gives two strings; a string without ';' gives one.
        var substrings = str.Split(';');
        var protagonists = FindObjectsOfType<DialogCharacter>().Where(arg => arg.isActiveAndEnabled);
        var mainDialogAnimator = GetMainAnimatorFromProtagonists(protagonists);
        // The main animation counts as playing while its current clip has length and its
        // normalized time is under 1, meaning its first pass has not finished.
        bool isPlaying = mainDialogAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.length > 0 && mainDialogAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1;
        HUD.Instance.CinematicSpeechbox.Show(substrings, protagonists, this, isPlaying);
    }

    public IEnumerable<Animator> Animators
    {
        // Keeps only animators whose current layer-0 state has a nonzero length; the filter runs
        // again on each enumeration.
        get { return GetComponentsInChildren<Animator>().Where(arg => arg.GetCurrentAnimatorStateInfo(0).length != 0); }
    }

    public Animator GetMainAnimatorFromProtagonists(IEnumerable<DialogCharacter> protagonists)
    {
        // Drops animators owned by a dialog character, then takes the one with the longest current
        // clip. For example, clips of 12 s and 3 s pick the 12 s one, and an animator without clip
        // info counts as 0. First throws if nothing remains.
        var mainAnimator = Animators.Where(
            arg => !protagonists.Any(arg2 => arg2.DialogAnimator == arg)
        ).OrderByDescending(arg =>
        {
            var animatorClipInfos = arg.GetCurrentAnimatorClipInfo(0);
            return animatorClipInfos.Length > 0 ? animatorClipInfos[0].clip.length : 0f;
        }).First();
        return mainAnimator;
    }

    private void SetIsCharacterBypassed(string characterTypeStr, bool value)
    {

        // The string must match a CharacterType member name exactly, case included; Enum.Parse
        // throws otherwise.
        var skinType = (DialogCharacter.CharacterType)System.Enum.Parse(typeof(DialogCharacter.CharacterType), characterTypeStr);
        var character = GetComponentsInChildren<DialogCharacter>().FirstOrDefault(arg => arg.Type == skinType);
        if (character == null)
        {
            Debug.LogError(string.Format("Character with skin type {0} not found in the cinematic scene", skinType));
            return;
        }
        // The flag is stored on the CinematicCharacter on the same GameObject as the matching
        // DialogCharacter.
        character.GetComponent<CinematicCharacter>().IsByPassed = value;
    }

    public void UnBypassCharacter(string skinType)
    {
        SetIsCharacterBypassed(skinType, false);
    }
    public void BypassCharacter(string skinType)
    {
        SetIsCharacterBypassed(skinType, true);
    }
}
