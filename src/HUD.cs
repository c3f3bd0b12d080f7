using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Singleton overlay that owns the HUD elements by string key; the keys "restartSection",
/// "gotoMainMenu", "useIconCanvas" and "cubesCounter" are indexed directly and throw if missing
/// from the dictionary.
/// </summary>
public class HUD : MonoSingleton<HUD>
{
	/// <summary>
	/// ID and reference of all the UI element inside this HUD.
	/// </summary>
	[Tooltip("Id and reference of all the UI element inside this HUD.")]
	[SerializeField]
	private StringGameObjectDictionary m_UIDictionary = null;

	/// <summary>
	/// The reference to the 2D orthographic camera used for rendering the UI.
	/// </summary>
	[SerializeField]
	[Tooltip("The reference to the 2D orthographic camera used for rendering the UI.")]
	private Camera m_HUDCamera = null;

	/// <summary>
	/// The reference to the 3D perspective camera used for rendering 3D element in the UI.
	/// </summary>
	[Tooltip("The reference to the 3D perspective camera used for rendering 3D element in the UI.")]
	[SerializeField]
	private Camera m_UI3DCamera = null;

	/// <summary>
	/// The Curtain automating fade in/out.
	/// </summary>
	private Curtain m_Curtain = null;

	/// <summary>
	/// The CinematicSpeechbox
	/// </summary>
	[SerializeField]
	[Tooltip("The CinematicSpeechbox")]
	private CinematicSpeechbox m_CinematicSpeechbox = null;

	/// <summary>
	/// Current state for all HUD elements before entering cinematic mode. 
	/// The keys represents manageable children objects and the value represents their active state
	/// </summary>
	private Dictionary<Transform, bool> m_HUDStateBeforeCinematicMode = new Dictionary<Transform, bool>();

	public Camera UI3DCamera { get { return m_UI3DCamera; } }

	protected override void Awake()
	{
		base.Awake();
		m_UI3DCamera.gameObject.SetActive(false);
		// The curtain is looked up including inactive children and then activated, so it can fade
		// even when authored disabled.
		m_Curtain = gameObject.GetComponentInChildren<Curtain>(true);
		m_Curtain.gameObject.SetActive(true);
		// Button listeners reach LevelController and TimelineManager instances, so those
		// singletons must already exist when this Awake runs.
		RegisterRestartButton();
		RegisterGotoMainMenuButton();

		SkinManager.Instance.UpdateNewSkinUnlockedHUDIcon();
	}

	/// <summary>
	/// Register RestartCurrentSectionAfterCurtainFadeIn method to restart button's OnClick Event
	/// </summary>
	private void RegisterRestartButton()
	{
		Transform restartButtonObj = m_UIDictionary["restartSection"].transform;
		AnimatedButton restartButton = restartButtonObj.GetComponent<AnimatedButton>();
		restartButton.onClick.AddListener(LevelController.Instance.RestartCurrentSectionAfterCurtainFadeIn);
	}

	/// <summary>
	/// Register GoToMainMenu method to main menu button's OnClick Event
	/// </summary>	
	private void RegisterGotoMainMenuButton()
	{
		GameObject mainMenuButtonObj = m_UIDictionary["gotoMainMenu"];
		AnimatedButton mainMenuButton = mainMenuButtonObj.GetComponent<AnimatedButton>();
		mainMenuButton.onClick.AddListener(TimelineManager.Instance.GoToMainMenu);
	}

	public CinematicSpeechbox CinematicSpeechbox { get { return m_CinematicSpeechbox; } }

	/// <summary>
	/// Attaches the localized icons to the HUD
	/// </summary>
    public void Attach3DLocalizedIconToHUD(GameObject icon)
    {
        Transform useIconTransform = GetHUDElement("useIconCanvas").transform;
		icon.transform.SetParent(useIconTransform, false);
    }

	/// <summary>
	/// Returns the HUD position corresponding to the world position
	/// </summary>
	public Vector3 WorldPositionToUIWorld(Vector3 worldPosition)
	{
		Vector3 screenPos = Camera.main.WorldToScreenPoint(worldPosition);
		// The HUD root's position is added as an offset in screen space before unprojecting, so
		// the HUD can sit anywhere in the world; UIWorldToWorldPosition subtracts the same offset.
		return m_HUDCamera.ScreenToWorldPoint(screenPos + transform.position);
	}

	/// <summary>
	/// Returns the interface world position corresponding to an actual world position 
	/// </summary>
	public Vector3 UIWorldToWorldPosition(Vector3 uiPos)
	{
		// Inverse of WorldPositionToUIWorld: removes the HUD root offset in screen space after
		// projecting through the HUD camera.
		Vector3 screenPos = m_HUDCamera.WorldToScreenPoint(uiPos) - transform.position;
		return Camera.main.ScreenToWorldPoint(screenPos);
	}

	/// <summary>
	/// Returns the viewport position of an actual world position
	/// </summary>
	public Vector3 WorldPositionToUIViewport(Vector3 worldPosition)
	{
		Vector3 screenPos = Camera.main.WorldToScreenPoint(worldPosition);
		return m_HUDCamera.ScreenToViewportPoint(screenPos + transform.position);
	}

	/// <summary>
	/// Returns the interface viewport position of an ingame world position
	/// </summary>
	public Vector3 UIWorldToUIViewport(Vector3 worldPosition)
	{
		return m_HUDCamera.WorldToViewportPoint(worldPosition);
	}

	/// <summary>
	/// Show or Hide the UI element based on the ID.
	/// </summary>
	/// <param name="key">Key of the UI element</param>
	/// <param name="show">Whether or not the element should be shown</param>
	private void ShowHide(string key, bool show)
	{
		// Unknown keys are ignored, so Show and Hide never throw for a missing element.
		GameObject uiElem = null;
		if(m_UIDictionary.TryGetValue(key, out uiElem))
		{
			uiElem.SetActive(show);
		}
	}

	/// <summary>
	/// Returns the HUDElement with the corresponding key
	/// </summary>
	public GameObject GetHUDElement(string key)
	{
		GameObject hudElement;
		// Returns null when the key is absent; callers that dereference the result must handle
		// that.
		m_UIDictionary.TryGetValue(key, out hudElement);

		return hudElement;
	}

	/// <summary>
	/// Show the UI element based on the ID.
	/// </summary>
	/// <param name="key">The Key of the UI element</param>
	public void Show(string key)
	{
		ShowHide(key, true);
	}

	/// <summary>
	/// Hide the UI element based on the ID.
	/// </summary>
	/// <param name="key">The Key of the UI element</param>
	public void Hide(string key)
	{
		ShowHide(key, false);
	}

	/// <summary>
	/// Show the UI Curtain.
	/// </summary>
	public void ShowCurtain()
	{
		if (m_Curtain)
		{
			m_Curtain.FadeIn();
		}
	}

	/// <summary>
	/// Hide the UI Curtain.
	/// </summary>
	public void HideCurtain()
	{
		if (m_Curtain)
		{
			m_Curtain.FadeOut();
		}
	}

	/// <summary>
	/// Cache the current HUD state, disable all components and activate cinematic HUD 
	/// </summary>
	public void EnableCinematicMode()
	{
		// Clearing first means calling this twice before DisableCinematicMode loses the first
		// snapshot, and the second one records everything as already hidden.
		m_HUDStateBeforeCinematicMode.Clear();

		for (int i = 0; i < transform.childCount; i++) 
		{
			Transform trans = transform.GetChild(i);
			//Do not disable children with LevelIntro component - those are handled directly in the TimelineManager
			if(trans.GetComponent<LevelIntro>() != null) continue;

			// Only direct children are cached and disabled; their activeSelf is stored so elements
			// hidden before the cinematic stay hidden afterwards.
			m_HUDStateBeforeCinematicMode.Add(trans, trans.gameObject.activeSelf);
			trans.gameObject.SetActive(false);
		}
			
		// Runs after the loop, so the cinematic container is switched back on even though the loop
		// just disabled it as a child.
		Show("cinematicContainer");
		// Searched including inactive objects because the bars may sit under a child the loop just
		// disabled.
		CinematicBars barsComponent = GetComponentInChildren<CinematicBars>(true);
		barsComponent.BeginCinematics();
	}

	/// <summary>
	/// Reset each child object to previous cached values
	/// </summary>
	public void DisableCinematicMode()
	{
		CinematicBars barsComponent = GetComponentInChildren<CinematicBars>(true);
		barsComponent.EndCinematics();

		// Restores each child to its cached activeSelf, which also turns the cinematic container
		// off again if it was inactive before.
		foreach (KeyValuePair<Transform, bool> keyValuePair in m_HUDStateBeforeCinematicMode) 
		{
			keyValuePair.Key.gameObject.SetActive(keyValuePair.Value);
		}
		m_HUDStateBeforeCinematicMode.Clear();
	}

	/// <summary>
	/// Update HUDCubeCounter GameObject 
	/// </summary>
	/// <param name="cubeCounter">Type of cubes contained in it</param>
	/// <param name="isAdded">Whether the cubes are added or removed</param>
	public void UpdateCubeCounter(string cubeCounter, bool isAdded)
	{
		HUDCubesCounter cubesCounter = m_UIDictionary["cubesCounter"].GetComponent<HUDCubesCounter>();
		cubesCounter.UpdateCubeIcon(cubeCounter, isAdded);
	}

	/// <summary>
	/// Fixes HUD scaling issue
	/// http://forums.ngui.com/showthread.php?190-Loaded-Scene-Shows-Up-Smaller-than-Having-it-in-the-Editor
	/// </summary>
	public void ResetUICamera()
	{
		// Takes the first camera found under the scene's root objects, and First throws if none
		// exists; toggling enabled off and on forces it to reinitialise.
		Camera cam = gameObject.scene.GetRootGameObjects().Select(arg => arg.GetComponentInChildren<Camera>()).First(arg => arg != null);
		cam.enabled = false;
		cam.enabled = true;
	}
}
