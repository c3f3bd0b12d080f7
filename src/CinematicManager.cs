/*
 * Plays and stops cinematics, each held in an additively loaded scene whose name is the cinematic
 * ID and whose root carries a CinematicContainer. Start loads those scenes; PlayCinematic
 * validates the request, locks gameplay input and starts PlayCinematicCoroutine, which shows the
 * container, hides matching world entities, runs the animation and then calls StopCinematic.
 * StopCinematic ends the play coroutine and runs StopCinematicCoroutine, which restores input,
 * HUD, audio listener and entities, then invokes the stored callback. The dictionary of playing
 * IDs is the shared state: PlayCinematic adds an entry, StopCinematicCoroutine removes it, and
 * IsPlaying reads it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CinematicManager : MonoBehaviour
{
    /// <summary>
    /// Maps each playing cinematic ID to its play coroutine; an ID is present from PlayCinematic
    /// until StopCinematicCoroutine removes it.
    /// </summary>
    private Dictionary<string, Coroutine> m_CurrentPlayingCinematicIDList = new Dictionary<string, Coroutine>();
    /// <summary>
    /// IDs that have ever been started, used to refuse a second play of a container marked
    /// PlayOnce.
    /// </summary>
    private List<string> m_PlayedCinematicIDList = new List<string>();

    /// <summary>
    /// Completion callbacks by ID, written by PlayCinematicCoroutine and read when the cinematic
    /// stops.
    /// </summary>
    private Dictionary<string, Action> m_CinematicCallbacks = new Dictionary<string, Action>();

    /// <summary>
    /// Resolves an ID to the CinematicContainer found on the root objects of the loaded scene of
    /// the same name, or null when no valid scene has that name.
    /// </summary>
    private static CinematicContainer GetCinematicContainer(string cinematicID)
    {
        var scene = SceneManager.GetSceneByName(cinematicID);
        if (scene.IsValid())
        {
            return scene.GetRootGameObjects().Select(arg => arg.GetComponent<CinematicContainer>()).First(arg => arg != null);
        }

        return null;
    }

    private static void SetActiveHUDGameControls(bool isActive)
    {
        MonoSingleton<HUD>.Instance.GetHUDElement("gameControls").SetActive(isActive);
    }

    /// <summary>
    /// Additively loads every cinematic scene referenced by a CinematicHandler anywhere under this
    /// scene's roots, so that GetCinematicContainer can find them later.
    /// </summary>
    protected virtual void Start()
    {
        var cinematicSceneNames = gameObject.scene.GetRootGameObjects().SelectMany(arg => arg.GetComponentsInChildren<CinematicHandler>()).Select(arg => arg.CinematicSceneName);

        foreach (var levelToLoad in cinematicSceneNames)
        {
            LoadingScreen.LoadScene(levelToLoad, LoadSceneMode.Additive);
        }
    }

    public bool IsPlaying(string cinematicID)
    {
        return m_CurrentPlayingCinematicIDList.ContainsKey(cinematicID);
    }

    public void StopAllCinematics()
    {
        // The keys are copied first because StopCinematicCoroutine removes its entry before its
        // first yield, which happens synchronously inside StartCoroutine and would otherwise
        // change the dictionary mid-loop.
        foreach (var cinematicID in m_CurrentPlayingCinematicIDList.Keys.ToList())
        {
            StopCinematic(cinematicID);
        }
    }

    public void StopCinematic(string cinematicID)
    {
        Coroutine currentCoroutine;
        if (m_CurrentPlayingCinematicIDList.TryGetValue(cinematicID, out currentCoroutine))
        {
            // Halts the play coroutine but leaves the dictionary entry in place, so the check at
            // the top of StopCinematicCoroutine still passes.
            StopCoroutine(currentCoroutine);
        }
        StartCoroutine(StopCinematicCoroutine(cinematicID));
    }

    private IEnumerator StopCinematicCoroutine(string cinematicID)
    {
        // Stopping an ID that is not playing does nothing.
        if (!m_CurrentPlayingCinematicIDList.ContainsKey(cinematicID)) yield break;

        var cinematicContainer = GetCinematicContainer(cinematicID);
        if (cinematicContainer == null) yield break;

        // Undoes the input lock taken in PlayCinematic for the same kinds of container.
        if (cinematicContainer.IsCutScene || cinematicContainer.Is2DCutscene)
        {
            MonoSingleton<InputManager>.Instance.SetGameplayInputLockByCaller(this, false);
        }

        MonoSingleton<HUD>.Instance.CinematicSpeechbox.Hide();

        // Removed before the callback runs, so the callback sees IsPlaying as false and may start
        // the same cinematic again.
        m_CurrentPlayingCinematicIDList.Remove(cinematicID);

        Action cinematicCallback;
        if (m_CinematicCallbacks.TryGetValue(cinematicID, out cinematicCallback) && cinematicCallback != null)
        {
            cinematicCallback();
        }

        // When an end-level cinematic finishes the last section, the coroutine stops here after
        // the callback, so entities, audio listener, container and HUD stay in their cinematic
        // state.
        if (cinematicContainer.DoesEndLevel && MonoSingleton<LevelController>.Instance.IsLastSection) yield break;

        // Wait for end screen if needed before proceeding
        var curtain = FindObjectOfType<Curtain>();
        while (cinematicContainer.DoesEndLevel && curtain.CurrentState != Curtain.State.FADE_COMPLETE)
        {
            yield return null;
        }

        // Shows again the world objects that the cinematic's entities stood in for.
        SetCinematicEntityCounterpartsActive(true, cinematicContainer, cinematicID);

        MonoSingleton<SoundManager>.Instance.AttachAudioListenerToGameCamera();

        cinematicContainer.gameObject.SetActive(false);

        if (cinematicContainer.IsCutScene)
        {
            // Cinematic mode is kept while any other playing cinematic is a cutscene; this entry
            // has already been removed, so it is not counted.
            if (!m_CurrentPlayingCinematicIDList.Select(arg => GetCinematicContainer(arg.Key)).Any(arg => arg.IsCutScene))
                MonoSingleton<HUD>.Instance.DisableCinematicMode();
        }

        if (cinematicContainer.Is2DCutscene)
        {
            SetActiveHUDGameControls(true);
        }
    }

    public void PlayCinematic(string cinematicID, Action callback)
    {
        // If we're still playing this cinematic do not recreate it
        if (m_CurrentPlayingCinematicIDList.ContainsKey(cinematicID)) return;

        // Unknown IDs, or IDs whose scene is not loaded, are ignored.
        var cinematicContainer = GetCinematicContainer(cinematicID);
        if (cinematicContainer == null) return;

        // The first play of an ID records it; a PlayOnce container returns here on every later
        // request.
        var wasCinematicPlayed = m_PlayedCinematicIDList.Contains(cinematicID);
        if (cinematicContainer.PlayOnce && wasCinematicPlayed) return;

        if (!wasCinematicPlayed)
        {
            m_PlayedCinematicIDList.Add(cinematicID);
        }

        if (cinematicContainer.IsCutScene || cinematicContainer.Is2DCutscene)
        {
            MonoSingleton<InputManager>.Instance.SetGameplayInputLockByCaller(this, true);
        }

        // if no callback to be played set and cutscene does end level, play callback to complete level
        if (callback == null && cinematicContainer.DoesEndLevel)
        {
            callback = MonoSingleton<LevelController>.Instance.CompleteCurrentSection;
        }

        // The coroutine's first step is a yield, so nothing in it runs before the entry is added
        // on the next line.
        var coroutine = StartCoroutine(PlayCinematicCoroutine(cinematicID, callback));
        m_CurrentPlayingCinematicIDList.Add(cinematicID, coroutine);
    }

    private IEnumerator PlayCinematicCoroutine(string cinematicID, Action callback)
    {
        yield return null;
        
        var cinematicContainer = GetCinematicContainer(cinematicID);
        
        // Activates the container and hides the entities it stands in for in other scenes.
        cinematicContainer.gameObject.SetActive(true);

        SetCinematicEntityCounterpartsActive(false, cinematicContainer, cinematicID);

        // Moves the audio listener to the first camera under the container, counting inactive
        // ones.
        var cinematicCamera = cinematicContainer.GetComponentsInChildren<Camera>(true)[0].transform;
        MonoSingleton<SoundManager>.Instance.AttachAudioListenerToTarget(cinematicCamera);

        var animators = cinematicContainer.Animators;

        // Animators are frozen at speed zero until the level intro curtains open, then restarted
        // below.
        foreach (var animator in animators)
        {
            animator.speed = 0.0f;
        }

        // Need to wait for one frame so effects are hidden
        yield return null;

        // We need to reset the UI camera that might have a wrong rect set because of
        // adding more cameras through additive scene loading
        MonoSingleton<HUD>.Instance.ResetUICamera();

        // Stored here so StopCinematicCoroutine can find it when the cinematic ends or is stopped.
        m_CinematicCallbacks[cinematicID] = callback;

        if (cinematicContainer.IsCutScene)
        {
            MonoSingleton<HUD>.Instance.EnableCinematicMode();
        }
        else if (cinematicContainer.Is2DCutscene)
        {
            SetActiveHUDGameControls(false);
        }

        var introCurtains = FindObjectOfType<LevelIntro>();
        // Waits while the intro curtains are still closed.
        while (introCurtains.CurrentState == LevelIntro.State.CLOSED)
        {
            yield return null;
        }

        foreach (var animator in animators)
        {
            animator.speed = 1.0f;
        }

        // Check if there is some particle effects to play
        var particleSystems = cinematicContainer.GetComponentsInChildren<ParticleSystem>();
        // Particle systems under the container are started together with the animators.
        foreach (var particleSystem in particleSystems)
        {
            particleSystem.Play();
        }

        var protagonists = FindObjectsOfType<DialogCharacter>().Where(arg => arg.isActiveAndEnabled);
        // The main animator is chosen from the active and enabled dialog characters in the scene.
        var cinematicAnimator = cinematicContainer.GetMainAnimatorFromProtagonists(protagonists);

        // In case an empty cinematic is played or if the cinematic is looping
        if (cinematicAnimator.GetCurrentAnimatorStateInfo(0).loop) yield break;

        // Fade time in seconds is the reciprocal of the curtain's fade speed: a speed of 2 gives
        // 0.5 seconds.
        var curtainFadeDuration = 1.0f / MonoSingleton<HUD>.Instance.GetHUDElement("curtain").GetComponent<Curtain>().FadeSpeed;
        var normalizedEndTime = 1f;

        if (cinematicContainer.DoesEndLevel)
        {
            // NB: This is a bit hacky but needed since the curtain may not be built into the cutscene and therefore not have been taken into account

            var animationClip = cinematicAnimator.GetCurrentAnimatorClipInfo(0)[0].clip;
            // For an end-level cinematic the end is moved earlier by the fade time, so the fade
            // fits inside the clip: a 10 second clip with a 0.5 second fade ends at 9.5 seconds.
            var endTime = animationClip.length - curtainFadeDuration;
            // Looks at every animator's current clip for "ShowSpeechbox" events at or after that
            // end time and keeps the latest one.
            var latestSpeechboxEvent = animators.SelectMany(arg =>
                                    {
                                        var currentAnimatorClipInfo = arg.GetCurrentAnimatorClipInfo(0);
                                        return currentAnimatorClipInfo.Length > 0 ? currentAnimatorClipInfo[0].clip.events : new AnimationEvent[] {};
                                    })
                                    .Where(arg => arg.functionName == "ShowSpeechbox" && arg.time >= endTime)
                                    .OrderByDescending(arg => arg.time)
                                    .FirstOrDefault();
            if (latestSpeechboxEvent != null)
            {
                // A speechbox event after the shortened end pushes the end to that event, for
                // example 9.8 seconds, so its line is still shown.
                endTime = latestSpeechboxEvent.time;
            }
            // Converts to the animator's normalized time: 9.8 seconds of a 10 second clip gives
            // 0.98; a zero-length clip gives 0.
            normalizedEndTime = animationClip.length > 0f ? endTime / animationClip.length : 0f;
        }

        while (true)
        {
            var state = cinematicAnimator.GetCurrentAnimatorStateInfo(0);

            // Polls the main animator every frame until its normalized time reaches the end point
            // (1 for cinematics that do not end the level).
            if (state.normalizedTime >= normalizedEndTime)
            {
                // Need to wait for end of frame to destroy speechbox if still active (in case cinematic animation isn't setup properly)
                var speechbox = FindObjectOfType<CinematicSpeechbox>();
                // Keeps waiting at end of frame while a speechbox is still active.
                while (speechbox != null && speechbox.gameObject.activeInHierarchy)
                {
                    yield return new WaitForEndOfFrame();
                }

                break;
            }

            yield return null;
        }

        // Only to close the Analytics call if the cinematic ends before the player making the call, 
        // because if the player skip the cinematic the call will already be closed.
        Singleton<AnalyticsManager>.Instance.LogCinematicSkip(false);

        // A cinematic that runs to its end goes through the same stop path as an external stop.
        StopCinematic(cinematicID);
    }

    /// <summary>
    /// Toggles, in every other loaded scene, the objects whose names match the container's
    /// "CinematicEntity"-tagged transforms, so the cinematic's copy replaces the world object while
    /// it plays.
    /// </summary>
    private static void SetCinematicEntityCounterpartsActive(bool isActive, CinematicContainer cinematicContainer, string cinematicID)
    {
        var potentialEntities = new List<GameObject>();
        for (var index = 0; index < SceneManager.sceneCount; index++)
        {
            var sceneIter = SceneManager.GetSceneAt(index);
            // The cinematic's own scene is skipped so entities never match themselves.
            if (sceneIter.name != cinematicID && sceneIter.isLoaded)
            {
                potentialEntities.AddRange(sceneIter.GetRootGameObjects());
            }
        }

        var entityList = cinematicContainer.GetComponentsInChildren<Transform>(true).Where(arg => arg.tag == "CinematicEntity");
        foreach (var entity in entityList)
        {
            foreach (var potentialEntity in potentialEntities)
            {
                // Searches each root separately, so one match per root object can be toggled for
                // the same entity name.
                var entityCounterpart = potentialEntity.GetComponentsInChildren<Transform>(true).FirstOrDefault(arg => arg.name == entity.name);
                if (entityCounterpart != null)
                {
                    // Objects with a SkinController only have their skin shown or hidden; others
                    // are switched on or off as a whole.
                    var skinController = entityCounterpart.GetComponentInChildren<SkinController>();
                    if (skinController != null)
                    {
                        skinController.ShowHideSkin(isActive);
                    }
                    else
                    {
                        entityCounterpart.gameObject.SetActive(isActive);
                    }
                }
            }
        }
    }
}
