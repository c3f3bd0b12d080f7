/*
 * On wake, hides two buttons found by relative path. It sends page requests either to the world
 * map scene or to the GameMenus scene with that page open, and quits when Cancel is released.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class HomePage : MonoBehaviour
{
    void Awake() {
        bool isAlphaHubButtonActive = false;
        ActivateButton("../UI_MainPage/MainMenuCanvas/Button/ALPHAHUB", isAlphaHubButtonActive);
        bool isRemoveAdsButtonActive = false;
        ActivateButton("../UI_MainPage/MainMenuCanvas/Button/REMOVE_ADS", isRemoveAdsButtonActive);
    }

    void ActivateButton(string buttonName, bool isButtonActive) {
        Transform existingButton = gameObject.transform.Find(buttonName);
        // Paths that are not found are skipped, so a layout need not contain these buttons.
        if (existingButton != null) {
            existingButton.gameObject.SetActive(isButtonActive);
        }
    }

    public void OpenPage(string pageID)
    {
        switch(pageID)
        {
            case "worldMap":
                MonoSingleton< Launcher >.Instance.OpenScene( "WorldMap", false, true );
                break;
            // Every other ID, such as "settings", is opened as a GameMenus page.
            default:
                OpenGameMenusPage(pageID);
                break;
        }
    }
    private static void OpenGameMenusPage(string pageID)
    {
        MonoSingleton<Launcher>.Instance.OpenScene("GameMenus", true, true);
        GameMenus.FindObjectOfType<GameMenus>().OpenPage(pageID);
    }
    void Update()
    {
        if(Input.GetButtonUp("Cancel")){
            Application.Quit();
        }
    }
}
