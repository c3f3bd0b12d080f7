/*
 * Counts in PlayerPrefs how many times this cube's section was completed, and hides the cube on
 * load once that count is above zero. The key joins the scene name and the object name, so
 * same-named cubes in one scene share a count.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ElementalCube : MonoBehaviour, LevelController.ILevelEntity
{
    private string SaveKey { get { return SceneManager.GetActiveScene().name + "_" + name; } }

    private void Awake()
    {
        Singleton<EventManager>.Instance.StartListening(MonoSingleton<GlobalParameters>.Instance.SectionCompletedEvent, OnSectionCompleted);
    }

    private void OnSectionCompleted(string eventId)
    {
        Section[] sectionsInParent = transform.GetComponentsInParent<Section>(true);
        // Only the nearest Section ancestor counts, including inactive ones, and only when it is
        // the current section.
        if (sectionsInParent.Length > 0 && sectionsInParent[0] == MonoSingleton<LevelController>.Instance.CurrentSection)
        {
            PlayerPrefs.SetInt(SaveKey, PlayerPrefs.GetInt(SaveKey, 0) + 1);
            PlayerPrefs.Save();
        }
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        //Disable the gameObject if the cube have been collected
        if (PlayerPrefs.HasKey(SaveKey) && PlayerPrefs.GetInt(SaveKey, 0) > 0)
            gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns null, so nothing goes into level state. Persistence lives only in PlayerPrefs.
    /// </summary>
    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange) { return null; }
}
