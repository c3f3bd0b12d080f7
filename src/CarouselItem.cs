using UnityEngine;
using System;
using UnityEngine.UI;

/// <summary>
/// Container object for any carousel item.
/// The WorldRepresentation of ItemDataValue is placed under ItemRepresentationContainer,
/// and the selection highlight plays its "Show" or "Hide" animation when IsSelected changes.
/// The Carousel expect an instanciated object of type CarouselItem.ItemData in ItemDataValue.
/// </summary>
public class CarouselItem : MonoBehaviour
{
    public struct ItemData
    {
        public GameObject WorldRepresentation;
        public string Title;
        public string Description;
        public bool IsLocked;
    }
    [Tooltip("The container of the 3D representation of the item"), SerializeField]
    Transform m_ItemRepresentationContainer;
    [Tooltip("Hightlight to be activated when the item is selected"), SerializeField]
    GameObject m_SelectedHighlight;
    [Tooltip("Locked icon to be shown when this item is unavailable"), SerializeField]
    GameObject m_LockedIcon;
    bool m_IsSelected;
    float m_MouseDownTime;
    ItemData m_ItemData;
    [Tooltip("Click duration in seconds to trigger a click"),SerializeField]
    float m_ClickSensibility = 0.5f;

    /// <summary>
    /// The transform where the ItemDataValue's WolrdRepresentation will be placed in.
    /// </summary>
    public Transform ItemRepresentationContainer{
        get {
            return m_ItemRepresentationContainer;
        }
    }
    public GameObject LockedIcon{
        get {
            return m_LockedIcon;
        }
    }
    /// <summary>
    /// Manually switches the IsSelected highlight GameObject.
    /// </summary>
    public bool IsSelected{
        get{
            return m_IsSelected;
        }
        set{
            m_IsSelected = value;
            Animation animation = m_SelectedHighlight.GetComponent<Animation>();
            // The highlight needs an Animation component with clips named "Show" and "Hide".
            animation.Play(value ? "Show" : "Hide");
            // Sibling components such as MemoriesCarouselItem react through this message; having
            // no receiver is allowed.
            SendMessage("OnCarouselItemSelectionChanged", value, SendMessageOptions.DontRequireReceiver);
        }
    }
    /// <summary>
    /// The itemData to be linked to this carousel item.
    /// </summary>
    public ItemData ItemDataValue{
        get {
            return m_ItemData;
        }
        set {
            m_ItemData = value;
            // The representation object is reparented under this item, so destroying the item
            // destroys it too.
            value.WorldRepresentation.transform.SetParent(m_ItemRepresentationContainer, false);
            foreach(Transform t in m_ItemRepresentationContainer.GetComponentsInChildren<Transform>()){
                // Every child, including the container itself, moves to the "UI_3D" layer.
                t.gameObject.layer = LayerMask.NameToLayer("UI_3D");
            }
            if(m_LockedIcon != null)
            {
                m_LockedIcon.SetActive(value.IsLocked);
            }
            SendMessage("OnCarouselItemDataValueChanged", value, SendMessageOptions.DontRequireReceiver);
        }
    }
    /// <summary>
    /// An event triggered after a click.<br />
    /// To detect a click, the mouse will have to go up within the collider of an object while the Carousel is static.
    /// </summary>
    public event Action<CarouselItem> OnClick;

    public void OnMouseDown()
    {
        m_MouseDownTime = Time.time;
    }
    public void OnMouseUpAsButton(){
        ScrollRect scrollRect = GetComponentInParent<ScrollRect>();
        // A click counts only when the list is at rest and the press lasted less than
        // m_ClickSensibility, e.g. under 0.5 s by default.
        if(scrollRect.velocity.magnitude == 0 && ( Time.time - m_MouseDownTime ) < m_ClickSensibility){
            if(OnClick != null){
                OnClick(this);
            }
        }
    }
}
