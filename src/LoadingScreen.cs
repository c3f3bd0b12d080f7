/*
 * Shows a persistent loading screen while one or more scenes load asynchronously, and reports when
 * all of them are done. The static LoadScene creates or reuses the single instance, starts the
 * load and queues the operation. Update then shares out the unassigned progress weights, drives
 * the progress bar from the weighted sum, and hides itself and calls TimelineManager once every
 * load is done. Loads queued while the screen is still visible join the same progress total.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class LoadingScreen : MonoBehaviour
{
    /// <summary>
    /// TotalLoadingRatio is this load's share of the whole bar; -1 means it has not been assigned
    /// yet, and Update will split the leftover share for it.
    /// </summary>
    struct LoadingOperation
    {
        public string SceneName;
        public AsyncOperation AsyncOperation;
        public float TotalLoadingRatio;
    }

    private static LoadingScreen m_Instance = null;
    public static LoadingScreen Instance
    {
        get
        {
            return m_Instance;
        }
    }

	[SerializeField]
	[Tooltip("Ref to the background image displayed during the loading.")]
	private Image m_BackgroundImage = null;
		
	[Tooltip("Ref to the Text widget that display the loading title during the loading.")]
	[SerializeField]
	private Text m_LoadingLabel = null;

	[Tooltip("Ref to the UISlider widget that display the loading total progress.")]
	[SerializeField]
	private Slider m_ProgressBar = null;

    private List<LoadingOperation> m_AsyncOperations = new List<LoadingOperation>();

    private bool m_DoesNeedToRecomputeLoadingRatiosThisFrame = false;

	protected void Awake()
	{
        m_Instance = this;
        DontDestroyOnLoad(gameObject);
        m_LoadingLabel.text = LocalizationManager.GetString(m_LoadingLabel.text);
        LocalizationManager.FontAndSizeScaler fontAndSizeScaler = MonoSingleton<LocalizationManager>.Instance.GetFontAndSizeScaler(m_LoadingLabel.font);
        m_LoadingLabel.font = fontAndSizeScaler.Font;
        m_LoadingLabel.fontSize = (int)(fontAndSizeScaler.SizeScaler * m_LoadingLabel.fontSize);
        // Starts with no background so that the first LoadScene call picks the one for its world.
        m_BackgroundImage.sprite = null;
	}

    private void OnDisable()
    {
        // when we disable the loading screen, unload the background image to free some memory
        m_BackgroundImage.sprite = null;
    }

    private void OnDestroy()
    {
        m_Instance = null;
    }

    /// <summary>
    /// Each load's ratio should leave the sum of all ratios at 1, because completion waits for the
    /// weighted progress to reach 1 within 0.001.
    /// </summary>
    public static void LoadScene(string sceneName, LoadSceneMode loadSceneMode = LoadSceneMode.Single, float totalLoadingRatio = -1.0f)
    {
        LoadingScreen loadingScreen = Instance;
        if (loadingScreen == null)
        {
            loadingScreen = Instantiate(Resources.Load<LoadingScreen>("LoadingScreen"));
        }

        // An inactive screen means the previous session has ended, so its finished operations are
        // dropped. An active screen keeps them, and the new load adds to the same bar.
        if (!loadingScreen.gameObject.activeSelf)
        {
            loadingScreen.m_AsyncOperations.Clear();
        }

        //if we are loading a level, load the correct background for the level
        if (loadingScreen.m_BackgroundImage.sprite == null)
        { 
            // The sprite path is built from the world index that TimelineManager returns for this
            // scene name. It is loaded only when no sprite is set, and OnDisable clears the sprite
            // again.
            loadingScreen.m_BackgroundImage.sprite = Resources.Load<Sprite>("LoadingScreenBackgrounds/World"+TimelineManager.GetWorldIndexFromLevelName(sceneName, 0));
            loadingScreen.m_BackgroundImage.type = Image.Type.Simple;
        }
        loadingScreen.gameObject.SetActive(true);

        
        
        //load the scene data
        AsyncOperation asyncOperation = SceneManager.LoadSceneAsync(sceneName,loadSceneMode);
        // If no operation comes back, nothing is queued, but the screen stays active.
        if (asyncOperation == null)
            return;
        LoadingOperation loadOp = new LoadingOperation()
        {
            SceneName = sceneName,
            AsyncOperation = asyncOperation,
            TotalLoadingRatio = totalLoadingRatio
        };
        loadingScreen.m_AsyncOperations.Add(loadOp);
        // Ratios are assigned in the next Update and not here, so several LoadScene calls in one
        // frame share the split.
        loadingScreen.m_DoesNeedToRecomputeLoadingRatiosThisFrame = true;
    }

    private float TotalLoadingProgress
    {
        get
        {
            // Each load adds its ratio times its progress, and loads with no positive ratio add
            // nothing. For example, 0.4 at half progress plus 0.6 when finished gives 0.2 + 0.6 =
            // 0.8.
            return m_AsyncOperations.Sum(arg => arg.TotalLoadingRatio > 0.0f ? arg.TotalLoadingRatio * arg.AsyncOperation.progress : 0.0f);
        }
    }

    public bool IsTotalLoadingComplete
    {
        get
        {
            return Mathf.Abs(TotalLoadingProgress - 1.0f) < 0.001f && m_AsyncOperations.All(arg => arg.AsyncOperation.isDone);
        }
    }

    private void Update()
    {
        if (m_DoesNeedToRecomputeLoadingRatiosThisFrame)
        {
            m_DoesNeedToRecomputeLoadingRatiosThisFrame = false;

            //compute non specified loading ratios
            int unspecifiedCount = m_AsyncOperations.Where(arg => arg.TotalLoadingRatio == -1.0f).Count();
            // Whatever specified loads leave is split evenly; for example with one 0.4 load at
            // zero progress and two unspecified loads, each gets 0.3. This uses the sum of the
            // already assigned ratios, not current progress.
            float unspecifiedRatio = (1.0f - m_AsyncOperations.Where(arg => arg.TotalLoadingRatio != -1.0f).Sum(arg => arg.TotalLoadingRatio)) / unspecifiedCount;
            // If no load is unassigned, the quotient is never used, because no entry matches -1.
            for (int i = 0; i < m_AsyncOperations.Count; ++i)
            {
                LoadingOperation op = m_AsyncOperations[i];
                if (op.TotalLoadingRatio != -1.0f)
                    continue;
                op.TotalLoadingRatio = unspecifiedRatio;
                m_AsyncOperations[i] = op;
            }

        }


        m_ProgressBar.normalizedValue = TotalLoadingProgress;
        if (IsTotalLoadingComplete)
        {
            this.gameObject.SetActive(false);
            TimelineManager.Instance.OnLoadSceneComplete();
        }
    }
}
