/*
 * Tracks which entry of a configured list of scene names is being played, and keeps the furthest
 * progression (level and section indices) in PlayerPrefs under "LevelIndex" and "SectionIndex".
 * Finishing a non-final section may advance the saved section. Finishing the last section logs
 * analytics and may first show a rate-us HUD, which later resumes through ContinueAfterRateUs.
 * DoCompleteLevel then advances the saved level and loads the next scene through StartLevel, or
 * opens the lobby once the list runs out. The played index is kept apart from the saved one so
 * older levels can be replayed without touching progression.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TimelineManager : MonoSingleton<TimelineManager>
{
#region Data members
    // Exposed in Editor

    [Serializable]
    public struct Progression {
        public int LevelIndex;
        public int SectionIndex;
    }

    [SerializeField]
    [Tooltip("Ask player to rate our game after how many levels are successly finished")]
    private int m_FinishLevelNumToAskRate = 10;

    [SerializeField, Tooltip(@"The list of the levels that will be selectable in the Timeline.
You can specify if a level is linked to a mini game scene.")]
    private List<string> m_LevelsList = new List<string>();


    /// <summary>
    /// Set true when a gameplay scene load starts and false when heading to the lobby, so
    /// OnLoadSceneComplete knows whether to move the audio listener to the game camera.
    /// </summary>
    private bool m_IsLoadingGameplayLevel;


    // We need this index to differentiate the level progression and the current level being played, so that we can replay older levels
    private int m_CurrentLevelIndex = -1;
    public int CurrentLevelIndex {
        get { return m_CurrentLevelIndex; }
    }
#endregion

    private bool IsInStandaloneLevelTestMode
    {
        get { return GetComponent<GameManager>().IsInStandaloneLevelTestMode; }
    }


    public Progression CurrentProgression {
        get {
            // In standalone test mode the section always reads as 0, while the level still comes
            // from prefs. Missing keys read as 0.
            int currentSectionIndex = IsInStandaloneLevelTestMode ? 0 : PlayerPrefs.GetInt("SectionIndex");
            int currentLevelIndex = PlayerPrefs.GetInt("LevelIndex");
            return new Progression { LevelIndex = currentLevelIndex, SectionIndex = currentSectionIndex };
        }

        private set {
            // Writes are dropped in standalone test mode, so test runs leave the stored
            // progression unchanged.
            if (!IsInStandaloneLevelTestMode) {
                SaveProgressionPlayerPrefs(value);
            }
        }
    }

    static private void SaveProgressionPlayerPrefs(Progression progression)
    {
        PlayerPrefs.SetInt("LevelIndex", progression.LevelIndex);
        PlayerPrefs.SetInt("SectionIndex", progression.SectionIndex);
        PlayerPrefs.Save();
    }

#region Class members

    // Use this for initialization
    protected override void Awake() {
        base.Awake();

        // Load scenes in the background with high priority
        Application.backgroundLoadingPriority = ThreadPriority.High;

        // Log analytics system started
        Singleton<AnalyticsManager>.Instance.LogApplicationStarted();
    }




    public void OnCompleteCurrentSection() {

        Progression currentProgression = CurrentProgression;

        // Sections run from 0 to NumSections - 1, so this branch covers every section except the
        // last one of the level.
        if (MonoSingleton<LevelController>.Instance.CurrentSection.Index < LevelController.NumSections - 1) {
            // section completed while in middle of the levels, go to next section only if beaten for the first time. Otherwise keep the old playerpref records
            Section nextSection = MonoSingleton<LevelController>.Instance.NextSection;

            if (nextSection != null)
            {
                // Advances only when playing the furthest saved level and the next section is
                // ahead and recorded. For example, saved {2,1} while playing level 2 with next
                // section 3 becomes {2,3}. Replaying level 1 leaves the record as it is.
                if (m_CurrentLevelIndex == currentProgression.LevelIndex && nextSection.Index > currentProgression.SectionIndex && nextSection.IsRecordedInPlayerProgression)
                {
                    currentProgression.SectionIndex = nextSection.Index;
                    CurrentProgression = currentProgression;
                }
            }
        }
        else {
            // level completed, configurate next level
            int previousNewLevelFinishCount = Singleton<AnalyticsManager>.Instance.NewLevelFinishCount;
            // Log analytics level ended.
            Singleton<AnalyticsManager>.Instance.LogFinishLevel();

            // With the default of 10, the prompt comes on the 10th, 20th and later new finishes,
            // and only if the rated-or-never pref is still 0. This branch skips DoCompleteLevel;
            // ContinueAfterRateUs must be called later to move on.
            if (RateUsHelper.IsSupported() &&
                (previousNewLevelFinishCount != Singleton<AnalyticsManager>.Instance.NewLevelFinishCount) &&
                ((Singleton<AnalyticsManager>.Instance.NewLevelFinishCount % m_FinishLevelNumToAskRate) == 0) &&
                        (PlayerPrefs.GetInt(RateUsHelper.PREF_KEY_RATEDORNEVER) == 0))
            {
                // First, ask whether user wants to rate us, this will block later flow
                HUD.Instance.Show("rateUs");
            }
            else
            {
                DoCompleteLevel();
            }
        }
    }

    private void DoCompleteLevel()
    {
        // Run something special when finishing a section
        Singleton<EventManager>.Instance.SendEvent(MonoSingleton<GlobalParameters>.Instance.LevelEndedEvent);
        Progression currentProgression = CurrentProgression;

        // Example: saved {4,2} while playing level 4 becomes {5,0}. When playing an older level,
        // the saved values stay.
        if (m_CurrentLevelIndex == currentProgression.LevelIndex) {
            // Not replay, move to the next level
            currentProgression.LevelIndex++;
            currentProgression.SectionIndex = 0;
            CurrentProgression = currentProgression;
        }
        //else it's our choice to replay old level, we don't update the timeline
        StartNextLevel();
    }

    private void StartNextLevel()
    {
        // Counts from the level just played, not the saved one, so replaying level 1 continues
        // with level 2.
        StartLevel(m_CurrentLevelIndex + 1);
    }

    public void ContinueAfterRateUs()
    {
        // Hide congratulation HUD window
        HUD.Instance.HideCurtain();
        // Move on to next level
        DoCompleteLevel();
    }

    public static void ResetProgression()
    {
        Progression progression = new Progression();
        progression.LevelIndex = 0;
        progression.SectionIndex = 0;
        SaveProgressionPlayerPrefs(progression);
    }

    public void StartLevel(int levelIndex) {
        // -1 means resume at the saved level index.
        if (levelIndex == -1) {
            m_CurrentLevelIndex = CurrentProgression.LevelIndex;
        }
        else {
            m_CurrentLevelIndex = levelIndex;
        }

        // An index at or past the list size goes to the menu. For example, with 10 levels,
        // finishing index 9 calls StartLevel(10) and opens the lobby.
        if (m_CurrentLevelIndex < m_LevelsList.Count) {
            GoToCurrentLevel();
        }
        else {
            GoToMainMenu();
        }
    }

    private IEnumerator WaitForLevelLoad(string nextLevel, Action callback = null)
    {
        // Polls once per frame until the named scene reports loaded, then runs the optional
        // callback.
        while (!SceneManager.GetSceneByName(nextLevel).isLoaded) {
            yield return null;
        }

        if (callback != null) {
            callback();
        }
    }

    public static int GetWorldIndexFromLevelName(string levelName, int defaultValue)
    {
        // Reads characters 1 and 2 as a two-digit number. "W12x" gives 12. Names shorter than 3
        // characters, or with non-numeric digits there, give defaultValue.
        if (levelName.Length < 3)
        {
            return defaultValue;
        }

        int worldIndex = 0;
        if (!int.TryParse(levelName.Substring(1, 2), out worldIndex))
        {
            return defaultValue;
        }

        return worldIndex;
    }

    private void GoToCurrentLevel() {
        string nextLevel = m_LevelsList[m_CurrentLevelIndex];

        // Log analytics entering new level.
        Singleton<AnalyticsManager>.Instance.LogEnterLevel(m_CurrentLevelIndex);

        m_IsLoadingGameplayLevel = true;
        // The listener is reattached away from the game camera during the scene change;
        // OnLoadSceneComplete moves it back once a gameplay scene has loaded.
        MonoSingleton<SoundManager>.Instance.AttachAudioListenerToTarget();
        // Open first level scene
        LoadingScreen.LoadScene(nextLevel, LoadSceneMode.Single, 0.25f);
    }

    public void GoToMainMenu() {
        // Log analytics level ended.
        Singleton<AnalyticsManager>.Instance.LogLeaveLevel();

        m_IsLoadingGameplayLevel = false;
        MonoSingleton<SoundManager>.Instance.AttachAudioListenerToTarget();
        MonoSingleton<Launcher>.Instance.OpenLobby();
    }

    public void OnLoadSceneComplete() {
        if (m_IsLoadingGameplayLevel) {
            MonoSingleton<SoundManager>.Instance.AttachAudioListenerToGameCamera();
        }
    }

    public List<string> LevelsList {
        get { return m_LevelsList; }
    }

    public bool IsGameFinished() {
        // True only while the saved level is the last list index, for example 9 of 10. After
        // DoCompleteLevel advances it to 10, this returns false.
        return CurrentProgression.LevelIndex == m_LevelsList.Count - 1;
    }

    public void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            Singleton<AnalyticsManager>.Instance.LogApplicationFocused();
        }
    }

    public void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            Singleton<AnalyticsManager>.Instance.LogApplicatoinPaused();
        }
    }

    public void OnApplicationQuit()
    {
        Singleton<AnalyticsManager>.Instance.LogApplicatoinQuit();
    }
#endregion // Class methods
}
