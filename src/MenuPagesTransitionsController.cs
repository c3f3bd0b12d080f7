/*
 * Plays an animated slide between two menu pages. Each page is captured into a sprite, and the
 * sprites are moved while game time is paused and UI raycasts are off. The object survives scene
 * loads and stays inactive between transitions. DoTransitionToPage activates it and starts the
 * coroutine, which renders both pages into m_Sprites[0] (previous page) and m_Sprites[1] (new
 * page). DoSpritesMoveAnim then slides their shared container and restores cameras, raycasters and
 * the time scale.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class MenuPagesTransitionsController : MonoSingleton<MenuPagesTransitionsController>
{
	/// <summary>
	/// The duration of the pages movement smoothDamp
	/// </summary>
	[SerializeField]
	[Tooltip("The duration of the pages movement smoothDamp")]
	private float m_SmoothDampTime = 0.2f;

	/// <summary>
	/// The camera used to render the transition effect
	/// </summary>
	[Tooltip("The camera used to render the transition effect")]
	[SerializeField]
	private Camera m_Camera = null;

	private Transform m_PreviousPage;
	private Transform m_CurrentPage;
	private Transform m_SpritesContainer;

	[Tooltip("Reference to the Blur Effect component")]
	[SerializeField]
	private MonoBehaviour m_BlurEffect = null;

    private float m_SmoothDampVel = 0;

	private RenderTexture m_RenderTexture;
	private List<SpriteRenderer> m_Sprites;

    protected override void Awake()
    {
        base.Awake();

        DontDestroyOnLoad(gameObject);
        // Half the screen height in world units at 100 pixels per unit, which matches the sprites'
        // pixelsPerUnit, so a captured page fills the view. For example, a height of 1080 gives
        // 5.4.
        m_Camera.orthographicSize = (Screen.height / 2.0f) / 100.0f;
        gameObject.SetActive(false);

        m_SpritesContainer = new GameObject("SpritesContainer").transform;
        m_SpritesContainer.SetParent(transform, false);

        m_RenderTexture = new RenderTexture(Screen.width, Screen.height, 0);
		InitSprites();
	}

    /// <summary>
    /// Activates the object first, because a coroutine cannot be started on an inactive GameObject.
    /// </summary>
    public void DoTransitionToPage(Transform page, bool isHorizontal, bool isForward)
	{
		gameObject.SetActive(true);
        StartCoroutine(DoTransitionToPageCoroutine(page, isHorizontal, isForward));
	}

	private static void SetPagesCamerasEnabled(bool areEnabled, params Transform[] pages)
	{
		foreach (Transform page in pages)
		{
			foreach (Camera pageCamera in page.GetComponentsInChildren<Camera>())
			{
				pageCamera.enabled = areEnabled;
			}
		}
	}

    public IEnumerator DoTransitionToPageCoroutine(Transform page, bool isHorizontal, bool isForward)
    {
        m_PreviousPage = m_CurrentPage;
        m_CurrentPage = page;

        // On the very first page there is nothing to slide from, so the page is simply shown.
        if (m_PreviousPage == null)
        {
            m_CurrentPage.gameObject.SetActive(true);
            yield break;
        }

		// Pausing the time scale stops gameplay, and the slide still moves because it uses
		// unscaled delta time. Turning off every GraphicRaycaster blocks UI clicks until the slide
		// ends.
		Time.timeScale = 0.0f;
		foreach (GraphicRaycaster graphicRaycaster in FindObjectsOfType<GraphicRaycaster>())
		{
			graphicRaycaster.enabled = false;
		}

        m_SpritesContainer.position = Vector3.zero;
        // Page cameras are turned off so the pages are drawn only through the explicit Render
        // calls in CreatePageSprite. The same call at the end turns them back on.
        SetPagesCamerasEnabled(false, m_PreviousPage, page);

		CreatePageSprite(m_PreviousPage, 0);

		m_PreviousPage.gameObject.SetActive(false);

		page.gameObject.SetActive(true);

		// Waits one frame after activating the new page before capturing it.
		yield return null;

		CreatePageSprite(page, 1);
		StartCoroutine(DoSpritesMoveAnim(isHorizontal, isForward));
    }

    IEnumerator DoSpritesMoveAnim(bool isHorizontal = true, bool isForward = true)
    {
        SpriteRenderer previousPageSprite = m_Sprites[0];
        SpriteRenderer nextPageSprite = m_Sprites[1];

        Vector3 spriteBoundsSize = previousPageSprite.sprite.bounds.size;

        // The offset is one full page. Horizontal forward gives -width, horizontal backward
        // +width, vertical forward +height and vertical backward -height. For example, a
        // 1920-pixel-wide screen gives 19.2 units, so a forward horizontal slide uses -19.2.
        float moveDelta = (isHorizontal ? spriteBoundsSize.x : spriteBoundsSize.y)*(isForward ? -1 : 1)*(isHorizontal ? 1 : -1);

        previousPageSprite.gameObject.SetActive(true);
        nextPageSprite.gameObject.SetActive(true);

		// The sprites pivot at their bottom-left corner, so moving back half the size centres the
		// previous page on the origin. The next page starts one offset away, where the container's
		// motion will bring it to the centre.
		Vector3 center = -spriteBoundsSize / 2.0f;
		previousPageSprite.transform.position = center;
        nextPageSprite.transform.position = center + (isHorizontal ? new Vector3(-moveDelta, 0.0f) : new Vector3(0.0f, -moveDelta));

		yield return null;
		m_BlurEffect.enabled = true;

		// SmoothDamp eases the container toward the offset until it is within 0.01 units.
		// m_SmoothDampVel is a field, so its value carries over between transitions.
		while (Mathf.Abs(moveDelta - (isHorizontal ? m_SpritesContainer.position.x : m_SpritesContainer.position.y)) > 0.01f)
        {
			Vector3 pos = m_SpritesContainer.position;
            float current = (isHorizontal ? m_SpritesContainer.position.x : m_SpritesContainer.position.y);
            float next = Mathf.SmoothDamp(current, moveDelta, ref m_SmoothDampVel, m_SmoothDampTime, Mathf.Infinity, Time.unscaledDeltaTime);

            if (isHorizontal)
            {
                pos.x = next;
            }
            else
            {
                pos.y = next;
            }

			m_SpritesContainer.position = pos;
            yield return null;
        }
		m_BlurEffect.enabled = false;

		gameObject.SetActive(false);

	    SetPagesCamerasEnabled(true, m_CurrentPage, m_PreviousPage);
  
	    foreach (GraphicRaycaster graphicRaycaster in FindObjectsOfType<GraphicRaycaster>())
	    {
		    graphicRaycaster.enabled = true;
	    }

        Time.timeScale = 1.0f;
		gameObject.SetActive(false);
    }

	/// <summary>
	/// Builds two hidden screen-sized sprites, each with its own texture, on the
	/// MenuPagesTransitions layer under the sprite container.
	/// </summary>
	private void InitSprites()
	{
		m_Sprites = new List<SpriteRenderer>();

		for (int i = 0; i < 2; i++)
		{
			Texture2D texture = new Texture2D(m_RenderTexture.width, m_RenderTexture.height, TextureFormat.ARGB32, false);
			SpriteRenderer spR = new GameObject(i.ToString()).AddComponent<SpriteRenderer>();
			spR.transform.SetParent(m_SpritesContainer, false);
			spR.gameObject.layer = LayerMask.NameToLayer("MenuPagesTransitions");
			spR.material = new Material(Shader.Find("Sprites/Default"));
			spR.sprite = Sprite.Create(texture, new Rect(0, 0, Screen.width, Screen.height), Vector2.zero, 100.0f);
			spR.gameObject.SetActive(false);
			m_Sprites.Add(spR);
		}
	}

	/// <summary>
	/// Every camera of the page renders into the shared render texture. After each camera, the
	/// whole render texture is read into this sprite's texture, because ReadPixels reads from
	/// RenderTexture.active.
	/// </summary>
	private void CreatePageSprite(Transform page, int spriteIndex)
	{
		Texture2D texture = m_Sprites[spriteIndex].sprite.texture;

		RenderTexture.active = m_RenderTexture;
		foreach (Camera camera in page.GetComponentsInChildren<Camera>())
		{
			camera.targetTexture = m_RenderTexture;
			camera.Render();
			texture.ReadPixels(new Rect(0, 0, m_RenderTexture.width, m_RenderTexture.height), 0, 0);
			texture.Apply();
			camera.targetTexture = null;
		}
	}
}
