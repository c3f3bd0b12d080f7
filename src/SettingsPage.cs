/*
 * Keeps the volume sliders and the sound manager in step, and shows the Rate Us button only where
 * it is supported. The reset and language actions both return to the previous menu when they
 * finish.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsPage : MonoBehaviour
{
    [SerializeField, Tooltip("Slider for SFX volume")]
    Slider m_SFXVolume;
    [SerializeField, Tooltip("Slider for music volume")]
    Slider m_MusicVolume;
    [Tooltip("The Rate Us button"), SerializeField]
    GameObject m_RateUs;

    public void OnSoundVolumeSlider(float value){
        MonoSingleton<SoundManager>.Instance.SFXVolume = value;
    }
    public void OnMusicVolumeSlider(float value){
        MonoSingleton<SoundManager>.Instance.MusicVolume = value;
    }
    void GoBack(){
        FindObjectOfType<GameMenus>().GoBack();
    }
    void OnEnable(){
        // The sliders are refreshed each time the page is enabled so they show the current
        // volumes.
        m_SFXVolume.value = MonoSingleton<SoundManager>.Instance.SFXVolume;
        m_MusicVolume.value = MonoSingleton<SoundManager>.Instance.MusicVolume;
        m_RateUs.SetActive( RateUsHelper.IsSupported() );
    }
    /// <summary>
    /// Clears exploration, timeline, companion ability and unlocked skin progress, and sets the
    /// player skin back to the default.
    /// </summary>
    public void ResetGameData(){
        MonoSingleton<ExplorationItemManager>.Instance.ResetSaveState();
        TimelineManager.ResetProgression();
        CompanionAbilityController.ResetSaveState();
        SkinController.ResetToDefaultSkin(SkinManager.SkinType.Player);
        MonoSingleton<SkinManager>.Instance.ResetUnlockedSkinsPlayerPrefs();
        GoBack();
    }
    public void SelectLanguage(int lang){
        // The int is cast straight to a language code, so callers must pass the enum's underlying
        // value.
        LocalizationManager.Language = (LocalizationManager.LanguageCode)lang;
        GoBack();
    }
}
