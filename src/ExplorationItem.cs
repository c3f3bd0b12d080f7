/*
 * Shows a collectible in the level that, once tapped, is saved as found, glides in front of the
 * camera and shows its localized name and description until the next tap. Start looks up shared
 * HUD objects and creates a hidden 3D representation under the HUD anchor. OnTap saves the pick,
 * locks gameplay input and starts OnItemPicked. That coroutine moves the item onto the UI_3D layer
 * and eases it toward the camera, swapping in the representation if there is one. It then waits
 * for a tap before OnAfterPicked hides everything and releases the lock.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ExplorationItem : GodActionInputController, ITapInteractable
{
    /// <summary>
    /// When set, a tap only picks the item while this wrapper reports CanPickupCollectible; when
    /// empty, the item can be picked at any time.
    /// </summary>
    [SerializeField]
    [Tooltip("Reference to the hiding Container parenting a waterfall/lianas.")]
    private GodInteractableWrapper m_HidingContainer;

    [SerializeField]
    [Tooltip("The exploration data that should be associated with this item instance.")]
    private ExplorationItemData m_ExplorationItemData;

    [SerializeField]
    [Tooltip("Item vertical offset, from the center of the screen")]
    private float m_VerticalOffset;

    /// <summary>
    /// These HUD objects are looked up by name in Start, so every ExplorationItem writes into the
    /// same shared name, description and anchor objects.
    /// </summary>
    private GameObject m_ExplorationItemTextContainerGO;
    private GameObject m_NameGO;
    private GameObject m_DescriptionGO;
    private GameObject m_ItemAnchor;

    /// <summary>
    /// Stays null when the data has no representation prefab, in which case the item's own mesh
    /// stays visible during the display.
    /// </summary>
    private GameObject m_RepresentationGO;

    /// <summary>
    /// Set on the first accepted tap so later taps never restart the save and display sequence.
    /// </summary>
    private bool m_WasPicked;

    /// <summary>
    /// A negative value makes the save key use the index of the nearest parent Section instead.
    /// </summary>
    [SerializeField]
    [Tooltip("The original section in which this item was placed when we release the game for the first time.")]
    private int m_OriginalSection = -1;

    public int OriginalSection
    {
        get { return m_OriginalSection; }
    }

    /// <summary>
    /// Gets called once by Unity at the beginning of the game (and also when we add this component at runtime)
    /// TIP: always call the base method to make sure your object is correctly registered in the Update loop
    /// </summary>
    protected override void Awake()
    {
        // Items already recorded in PlayerPrefs start inactive, so they cannot be tapped again;
        // ExplorationItemData.GetSaveState decides what counts as a match.
        base.Awake();

        //  hide this object if state has been saved
        gameObject.SetActive(!m_ExplorationItemData.GetSaveState(this));
    }

    private void Start()
    {
        m_ExplorationItemTextContainerGO = HUD.Instance.GetHUDElement("explorationItemTextContainer");
        m_NameGO = HUD.Instance.GetHUDElement("explorationItemName");
        m_DescriptionGO = HUD.Instance.GetHUDElement("explorationItemDescription");
        m_ItemAnchor = HUD.Instance.GetHUDElement("explorationItemAnchor");

        // The representation is created once here, not on pick, and put on the same UI_3D layer
        // the item itself is moved to when picked.
        if (m_ExplorationItemData.ExplorationItemRepresentation != null)
        {
            //  spawn representation here, parented to the item anchor in the HUD
            m_RepresentationGO = Instantiate(m_ExplorationItemData.ExplorationItemRepresentation, m_ItemAnchor.transform);
            m_RepresentationGO.transform.localPosition = Vector3.zero;

            //  hide it for now
            m_RepresentationGO.SetActive(false);

            ChangeLayersRecursively(m_RepresentationGO.transform, LayerMask.NameToLayer("UI_3D"));
        }

        Text textComponent = m_NameGO.GetComponent<Text>();
        if (textComponent != null)
        {
            // The localized font replaces the original and the size is scaled then truncated, e.g.
            // size 25 with a scaler of 0.9 gives 22.5, stored as 22.
            var scaler = LocalizationManager.Instance.GetFontAndSizeScaler(textComponent.font);
            textComponent.font = scaler.Font;
            textComponent.fontSize = (int)(scaler.SizeScaler * textComponent.fontSize);
        }

        textComponent = m_DescriptionGO.GetComponent<Text>();
        if (textComponent != null)
        {
            var scaler = LocalizationManager.Instance.GetFontAndSizeScaler(textComponent.font);
            textComponent.font = scaler.Font;
            textComponent.fontSize = (int)(scaler.SizeScaler * textComponent.fontSize);
        }
    }

    /// <summary>
    /// Changes the layer of current transform and all child transforms recursively
    /// </summary>
    /// <param name="trans"></param>
    /// <param name="layerIndex"></param>
    private static void ChangeLayersRecursively(Transform trans, int layerIndex)
    {
        trans.gameObject.layer = layerIndex;
        foreach (Transform child in trans)
        {
            ChangeLayersRecursively(child, layerIndex);
        }
    }

    /// <summary>
    /// Called when the player taps on the screen
    /// </summary>
    public void OnTap()
    {
        if (m_WasPicked == false)
        {
            if (m_HidingContainer == null || m_HidingContainer.CanPickupCollectible)
            {
                m_WasPicked = true;

                // The pick is written to PlayerPrefs before any display step runs.
                m_ExplorationItemData.SaveState(this);

                //  block input while we show the item
                InputManager.Instance.SetGameplayInputLockByCaller(this, true);

                //  compose text and reveal it
                Text nameTextComponent = m_NameGO.GetComponent<Text>();
                Text descriptionTextComponent = m_DescriptionGO.GetComponent<Text>();
                Animator textAnimator = m_ExplorationItemTextContainerGO.GetComponent<Animator>();

                // A missing Text component leaves that field unchanged rather than failing.
                if (nameTextComponent != null)
                {
                    nameTextComponent.text = m_ExplorationItemData.ItemName;
                }

                if (descriptionTextComponent != null)
                {
                    descriptionTextComponent.text = m_ExplorationItemData.Description;
                }

                if (textAnimator != null)
                {
                    textAnimator.Play("ExplorationItemTextFadeIn");
                }

                // The rest runs over several frames and ends in OnAfterPicked, which releases the
                // input lock taken above.
                StartCoroutine(OnItemPicked());
            }
        }
    }

    /// <summary>
    /// Reverses what OnTap and OnItemPicked set up, and releases the lock with the same caller that
    /// took it.
    /// </summary>
    private void OnAfterPicked()
    {
        Animator textAnimator = m_ExplorationItemTextContainerGO.GetComponent<Animator>();
        if(textAnimator != null)
        {
            textAnimator.Play("ExplorationItemTextFadeOut");
        }

        if (m_RepresentationGO != null)
        {
            m_RepresentationGO.SetActive(false);
        }

        // Unity stops this object's coroutines on deactivation, which is why this runs as the last
        // step of OnItemPicked; the remaining lines still run because they are part of this same
        // call.
        gameObject.SetActive(false);

        //  release input after we done with the display
        InputManager.Instance.SetGameplayInputLockByCaller(this, false);

        SkinManager.Instance.UpdateNewSkinUnlockedHUDIcon();
    }

    private IEnumerator OnItemPicked()
    {
        Camera UI3DCamera = HUD.Instance.UI3DCamera;
        // This camera is enabled only for the length of this coroutine and disabled again just
        // before OnAfterPicked.
        UI3DCamera.gameObject.SetActive(true);

        // Moves the whole hierarchy, children included, onto the layer the representation already
        // uses.
        ChangeLayersRecursively(transform, LayerMask.NameToLayer("UI_3D"));

        Transform cameraTransform = Camera.main.transform;
        float distance = GlobalParameters.Instance.DistanceFromCamera;
        float smoothTime = GlobalParameters.Instance.SmoothTime;
        Vector3 currentVel = default(Vector3);
        Vector3 endPosition;
        // The glide ends when MathHelper.AreAlmostEqual finds the item within 0.1 of the target,
        // or as soon as the player taps, which cuts the glide short.
        do
        {
            // The UI camera copies the main camera's pose every frame so both views line up even
            // if the main camera moves during the glide.
            UI3DCamera.transform.position = cameraTransform.position;
            UI3DCamera.transform.rotation = cameraTransform.rotation;

            Vector3 offsetedCameraPosition = cameraTransform.position + new Vector3(0f, m_VerticalOffset, 0f);
            // The target is recomputed each frame: the camera position raised by m_VerticalOffset
            // along world Y, then DistanceFromCamera along the camera's forward; e.g. camera at
            // (0,2,0) facing +Z, offset 0.5 and distance 3 give (0,2.5,3).
            endPosition = offsetedCameraPosition + cameraTransform.forward * distance;

            m_ItemAnchor.transform.position = endPosition;

            // currentVel must be declared outside the loop because SmoothDamp carries velocity
            // between calls; the max speed is unlimited, so only smoothTime shapes the easing.
            transform.position = Vector3.SmoothDamp(transform.position, endPosition, ref currentVel, smoothTime, Mathf.Infinity, Time.deltaTime);
            yield return null;
        } while (MathHelper.AreAlmostEqual(transform.position, endPosition, 0.1f) == false && InputManager.Instance.IsTapped(0, false) == false);

        // One more frame passes before the wait below starts polling IsTapped.
        yield return null;

        // The item is snapped onto the target, the representation is shown there facing like the
        // camera, and the first MeshRenderer on the item or its children is disabled so only the
        // representation remains visible.
        if (m_RepresentationGO != null)
        {
            UI3DCamera.transform.position = cameraTransform.position;
            UI3DCamera.transform.rotation = cameraTransform.rotation;

            transform.position = endPosition;
            m_ItemAnchor.transform.position = endPosition;
            m_ItemAnchor.transform.rotation = cameraTransform.rotation;

            m_RepresentationGO.SetActive(true);
            gameObject.GetComponentInChildren<MeshRenderer>().enabled = false;
        }

        //  wait for tap
        while (InputManager.Instance.IsTapped(0, false) == false)
        {
            yield return null;
        }

        //  clean up
        UI3DCamera.gameObject.SetActive(false);
        OnAfterPicked();
    }
}
