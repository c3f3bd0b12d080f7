using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;


using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Runs once at startup; after the intro it outlives the boot scene through DontDestroyOnLoad.
/// </summary>
public class Launcher : MonoSingleton<Launcher>
{
	void Start()
	{
		// The intro coroutine starts first, so Facebook setup never delays the OBB check or the
		// movie.
		StartCoroutine(PlayMovieAndOpenLobby());

		if (!FB.IsInitialized)
		{
			FB.Init(InitFacebookCallback, OnPauseGameForFacebookMessage);
		}
		else
		{
			FB.ActivateApp();
		}
	}

	void InitFacebookCallback()
	{
		// Init can finish without success; ActivateApp is only sent once the SDK reports it is
		// ready.
		if (FB.IsInitialized)
		{
			FB.ActivateApp();
		}
	}

	void OnPauseGameForFacebookMessage(bool isGameShown)
	{
	}

	IEnumerator PlayMovieAndOpenLobby()
	{
		//wait to retrieve the download url from the server
		if (GooglePlayDownloader.RunningOnAndroid())
		{
			string expPath = GooglePlayDownloader.GetExpansionFilePath();
			if (expPath != null)
			{
				string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
				// A null main path means the OBB is not on the device, so it is fetched before
				// anything reads its assets.
				if (mainPath == null)
				{
					Text obbTextWidget = transform.GetChild(0).GetComponent<Text>();

					GooglePlayDownloader.FetchOBB();

					do
					{
						UpdateOBBDownloadMessage(obbTextWidget);
						// Polls once a second until the main OBB shows up; pressing Cancel is the
						// only way out if it never does.
						yield return new WaitForSeconds(1);
						mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
						if (Input.GetButtonUp("Cancel")) //CROSS-PLATFORM: This is a hack for android to exit in the case where we fail to get the obb files.
						{
							Application.Quit();
						}
					}
					while (mainPath == null);

					UpdateOBBDownloadMessage(obbTextWidget);

					/* Refresh our language settings just in case the strings in the xmls were still lingering on the screen,
					 * This way we can be sure the user sees a coherent screen.
					 */
					LocalizationManager.Language = LocalizationManager.Language;
				}
			}
			else
			{
				Debug.LogError("External storage is not available!");
			}
		}
		else
		{
			Debug.LogError("this code should only be exectuted on Android.");
		}

		// The movie plays in this frame; the one-frame yield below lets it cover the screen before
		// the loading UI goes.
		Handheld.PlayFullScreenMovie("Intro_TLK.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput); //CROSS-PLATFORM: No Idea why it doesn't play at 60 fps on OSX. uses all cpu  on Windows :)
		yield return null;	//Allow 1 frame for the movie to start playing before disabling scene and canvas.

		DisableMyCanvas();
		// Has to come before OpenLobby, because the Single-mode load would otherwise destroy this
		// object and its coroutine.
		Object.DontDestroyOnLoad(gameObject);
		OpenLobby();
	}

	void DisableMyCanvas()
	{
		// Expects the loading panel to be the first child; GetChild throws if there are no
		// children.
		Transform loadingScreenContainer = transform.GetChild(0); //Loading panel

		if (loadingScreenContainer != null)
		{
			Destroy(loadingScreenContainer.gameObject);
		}

		Image image = GetComponent<Image>();
		if (image != null)
		{
			Destroy(image);
		}
		CanvasRenderer canvasRenderer = GetComponent<CanvasRenderer>();
		if (canvasRenderer != null)
		{
			Destroy(canvasRenderer);
		}
		CanvasScaler canvasScaler = GetComponent<CanvasScaler>();
		if (canvasScaler != null)
		{
			Destroy(canvasScaler);
		}
		Canvas canvas = GetComponent<Canvas>();
		if (canvas != null)
		{
			Destroy(canvas);
		}
	}

	public void OpenLobby()
	{
		StartCoroutine(LoadScenes());
	}

	static GameObject GetSceneMenuContainer(Scene scene)
	{
		return scene.GetRootGameObjects().FirstOrDefault(arg => arg.tag == "MenuContainer");;
	}

	IEnumerator LoadScenes()
	{
		// HomePage replaces every open scene, and the two menu scenes are then added on top of it.
		LoadingScreen.LoadScene("HomePage", LoadSceneMode.Single, -1f);
		LoadingScreen.LoadScene("GameMenus", LoadSceneMode.Additive, -1f);
		LoadingScreen.LoadScene("WorldMap", LoadSceneMode.Additive, -1f);

		// The loading screen deactivates itself when it is done, so waiting on activeSelf waits
		// for all three loads.
		while (LoadingScreen.Instance.gameObject.activeSelf)
		{
			yield return null;
		}

		for (int i = 0; i < SceneManager.sceneCount; i++)
		{
			// Every loaded root scene must have a container tagged MenuContainer, or this
			// dereferences null.
			GetSceneMenuContainer(SceneManager.GetSceneAt(i)).SetActive(false);
		}
		// Pages are hidden first so the transition reveals only HomePage.
		OpenScene("HomePage", true, true);
	}


	public void OpenScene(string sceneName, bool isHorizontal, bool isForward)
	{
		GameObject menuContainer = GetSceneMenuContainer(SceneManager.GetSceneByName(sceneName));
		MenuPagesTransitionsController.Instance.DoTransitionToPage(menuContainer.transform, isHorizontal, isForward);
	}

	void UpdateOBBDownloadMessage(Text obbTextWidget)
	{
		string expPath = GooglePlayDownloader.GetExpansionFilePath();

		if (expPath == null)
		{
			obbTextWidget.text = "External storage is not available!";
		}
		else
		{
			string strPrepend = "The main OBB file is missing. Now Downloading, please wait.\n";
			string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			strPrepend += "Main = " + (mainPath == null ? "MISSING" : mainPath) + "\n";
			obbTextWidget.text = strPrepend;
		}
	}
}
