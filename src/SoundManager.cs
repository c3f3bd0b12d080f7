/*
 * Keeps music and SFX volumes in PlayerPrefs and pushes them to exposed parameters of the master
 * audio mixer as log-scaled values. The same strings serve as both PlayerPrefs keys and mixer
 * parameter names. SFX fades run as coroutines that scale the saved SFX volume by an animation
 * curve, writing only to the mixer and never to PlayerPrefs. Fades start from curtain events,
 * which Reinit must register, and also from level start and the rate-us prompt. Every fade entry
 * point first stops all coroutines, so only the latest fade drives the mixer. The audio listener
 * object can be reparented onto a camera or any transform.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;

public class SoundManager : MonoSingleton<SoundManager>
{
    ////////////////////////// PARAMETERS ///////////////////////////
    [SerializeField]
    [Tooltip("The master audio mixer to use for the whole game.")]
    AudioMixer m_MasterAudioMixer;

    [SerializeField]
    [Tooltip("The Game Object that holds the audio listener used in the whole game.")]
    GameObject m_AudioListener;

    [SerializeField]
    [Tooltip("The fade in curve for the start of the game.")]
    AnimationCurve m_StartLevelFadeIn;

    [SerializeField]
    [Tooltip("The fade out curve when the game fade to black (with the black curtain).")]
    AnimationCurve m_CurtainFadeOut;

    [SerializeField]
    [Tooltip("The fade in curve when the game fade in after death or restart.")]
    AnimationCurve m_CurtainFadeIn;

    ////////////////////////// CONSTANTS ///////////////////////////
    const string MUSIC_MIXER_KEY = "Music";
    const string SFX_MIXER_KEY = "SFX";
    const string MUSIC_VOLUME_KEY = "MusicVolume";
    const string SFX_VOLUME_KEY = "SFXVolume";

    ////////////////////////// FUNCTIONS ///////////////////////////
    void Start()
    {
        // Assigning each property to itself pushes the stored volumes into the mixer at startup
        // and writes them back to PlayerPrefs.
        MusicVolume = MusicVolume;
        SFXVolume = SFXVolume;
    }

    public void Reinit()
    {
        Singleton<EventManager>.Instance.StartListening(MonoSingleton<GlobalParameters>.Instance.FadingInStartEvent, StartFadeIn);
        Singleton<EventManager>.Instance.StartListening(MonoSingleton<GlobalParameters>.Instance.FadingOutStartEvent, StartFadeOut);
        StartLevelFadeIn();
    }

    //Quick Access processor
    #region Player's Pref
    void SaveVolume(string volumeName, float percentValue)
    {
        // Save flushes to disk right away, so a changed volume survives an abrupt quit.
        PlayerPrefs.SetFloat(volumeName, percentValue);
        PlayerPrefs.Save();

        SetAudioMixerVolume(volumeName, percentValue);
    }

    void SetAudioMixerVolume(string volumeName, float percentValue)
    {
        // 13·ln(p) maps a 0–1 level to mixer units. For example, p = 1 gives 0 and p = 0.5 gives
        // about −9.0. Epsilon avoids ln(0); p = 0 gives about −1343.
        float volumeConvertionVariation = 13.0f * Mathf.Log(percentValue + float.Epsilon);
        m_MasterAudioMixer.SetFloat(volumeName, volumeConvertionVariation);
    }

    public float MusicVolume
    {
        // When no value has been stored yet, music defaults to 0.87 and SFX defaults to 1.0.
        get { return PlayerPrefs.GetFloat(MUSIC_VOLUME_KEY, 0.87f); }
        set
        {
            // Music on/off analytics fire only when the volume crosses the near-zero threshold of
            // 0.01 in either direction.
            if (System.Math.Abs(value) < 0.01f && MusicVolume > 0.0f)
            {
                Singleton<AnalyticsManager>.Instance.LogToggleMusic(false);
            }
            else if (System.Math.Abs(MusicVolume) < 0.01f && value > 0.0f)
            {
                Singleton<AnalyticsManager>.Instance.LogToggleMusic(true);
            }
            SaveVolume(MUSIC_VOLUME_KEY, value);
        }
    }

    public float SFXVolume
    {
        get { return PlayerPrefs.GetFloat(SFX_VOLUME_KEY, 1.0f); }
        set
        {
            SaveVolume(SFX_VOLUME_KEY, value);
        }
    }
    #endregion

    public void AttachAudioListenerToGameCamera(Camera camera = null)
    {
        // With no camera given, the first GameCamera (inactive ones included) among the root
        // objects of the TurnManager's scene is used. Enumerable.First throws if no such camera is
        // found.
        if (camera == null)
        {
            // Find the only game camera in the scene.
            var gameCameras = UnityEngine.Object.FindObjectOfType<TurnManager>().gameObject.scene.GetRootGameObjects().Select(arg => arg.GetComponentInChildren<GameCamera>(true)).Where(arg => arg != null);
            var gameCamera = gameCameras.First();
            camera = gameCamera.GetComponent<Camera>();
        }

        // The identity local transform places the listener exactly on the camera, so 3D sound is
        // heard from the camera's point of view.
        m_AudioListener.transform.parent = camera.transform;
        m_AudioListener.transform.localRotation = Quaternion.identity;
        m_AudioListener.transform.localPosition = Vector3.zero;
        m_AudioListener.transform.localScale = Vector3.one;
    }

    public void AttachAudioListenerToTarget(Transform target = null)
    {
        if (target == null)
        {
            // Use own transform
            target = this.transform;
        }

        m_AudioListener.transform.parent = target;
        m_AudioListener.transform.localRotation = Quaternion.identity;
        m_AudioListener.transform.localPosition = Vector3.zero;
        m_AudioListener.transform.localScale = Vector3.one;
    }

    IEnumerator UpdateSFXVolumeFade(float fadeDuration, AnimationCurve volumeVariationCurve)
    {
        // The SFX volume is read once, so the curve scales the saved level. For example, a curve
        // value of 0.5 with a saved level of 0.8 sends 0.4 to the mixer.
        float sfxVolume = SFXVolume;
        float startTime = Time.time;

        bool isPlayingFade = true;
        while (isPlayingFade)
        {
            // With a fadeDuration of 3 and 1.5 s elapsed, normalizedTime is 0.5. The loop runs one
            // last pass at exactly 1, so the curve's end value is always applied.
            float normalizedTime = Mathf.Clamp01((Time.time - startTime) / fadeDuration);
            float normalizedVolume = volumeVariationCurve.Evaluate(normalizedTime);

            //We can calculate the current volumeSound
            float currentVolume = normalizedVolume * sfxVolume;

            //Then, apply the calculated volume to the mixer
            SetAudioMixerVolume(SFX_VOLUME_KEY, currentVolume);

            //We need to check if the fade is finished
            isPlayingFade = (normalizedTime < 1.0f);

            //we wait until the next frame to continue
            if (isPlayingFade)
                yield return null;
        }
    }

    /// <summary>
    /// When the curtain fades in, the screen goes to black, so this handler plays the fade-out
    /// curve; StartFadeOut mirrors it with the fade-in curve.
    /// </summary>
    void StartFadeIn(string eventID)
    {
        StopAllCoroutines();
        StartCoroutine(UpdateSFXVolumeFade(GetCurtainDuration(), m_CurtainFadeOut));
    }

    void StartFadeOut(string eventID)
    {
        StopAllCoroutines();
        StartCoroutine(UpdateSFXVolumeFade(GetCurtainDuration(), m_CurtainFadeIn));
    }

    void StartLevelFadeIn()
    {
        StopAllCoroutines();
        StartCoroutine(UpdateSFXVolumeFade(3.0f, m_StartLevelFadeIn));
    }

    float GetCurtainDuration()
    {
        // The duration matches the curtain fade, which is the time alpha needs to go from 0 to 1.
        // For example, a FadeSpeed of 0.3 gives about 3.33 s.
        return 1.0f / MonoSingleton<HUD>.Instance.GetHUDElement("curtain").GetComponent<Curtain>().FadeSpeed;
    }

    void StopAllSFXAudioSources()
    {
        //First, we need to find the SFX Mixer Group:
        AudioMixerGroup sfxMixer = m_MasterAudioMixer.FindMatchingGroups(SFX_MIXER_KEY)[0];

        //Then, we need to find all the audio sources in the scene which are connected to this mixer
        AudioSource[] allSFXSources = UnityEngine.Object.FindObjectsOfType<AudioSource>();
        foreach (AudioSource sfxSource in allSFXSources)
        {
            //We can directly stop the source if it uses the SFX mixer group
            if (sfxSource.outputAudioMixerGroup == sfxMixer)
            {
                sfxSource.Stop();
            }
        }
    }

    public void ReenableSoundForRateUs()
    {
        // Stopping the SFX sources first keeps sounds queued while muted from bursting out once
        // the 0.2 s fade-in restores the volume.
        StopAllSFXAudioSources();
        StopAllCoroutines();
        StartCoroutine(UpdateSFXVolumeFade(0.2f, m_CurtainFadeIn));
    }

    public void RedisableSoundAfterRateUs()
    {
        StopAllCoroutines();
        StartCoroutine(UpdateSFXVolumeFade(0.1f, m_CurtainFadeOut));
    }
}
