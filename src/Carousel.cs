using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

/// <summary>
/// This is the main component of the Carousel.<br />
/// It will populate the ScrollRect with the relevant number of CarouselItem set in the property ItemDataList.<br />
/// These CarouselItem will, upon scrolling, rotate and teleport to produce a smooth and endless scrolling effect.
/// </summary>
public class Carousel : MonoBehaviour
{
    [SerializeField,Tooltip("Prefab to be instantiated for each list-item")]
    CarouselItem m_ItemPrefab;
    [SerializeField,Tooltip("Content transform of the scrollable list")]
    ScrollRect m_ScrollRect;
    [SerializeField,Tooltip("Label displaying the currently selected memory item title")]
    Text m_SelectedItemTitleLabel;
    [SerializeField,Tooltip("Label displaying the currently selected memory item description")]
    Text m_SelectedItemDescriptionLabel;
    [SerializeField, Tooltip("The grid of items")]
    GridLayoutGroup m_Grid;

    float m_ItemLengthOffset;
    List<CarouselItem> m_ListItems = new List<CarouselItem>();
    Rect m_WrappingRect = new Rect(0,0,0,0);
    float m_Center;
    IList<CarouselItem.ItemData> m_ItemDataList;
    int m_InitFrame;
    CarouselItem m_SelectedItem;
    float m_PreviousPosition;
    float m_SnapTargetPos; // Target position in case of snapping
    bool m_IsSnaping;
    float m_SnapSmoothDampVel; // Velocity used by math SmoothDamp function when in snapping

    [SerializeField, Tooltip("Will trigger a snap if the carousel velocity reaches a value smaller than this")]
    float m_StartSnapIfVelocityLessThan = 10f;
    [SerializeField, Tooltip("When snapping, will complete the snap if the distance to target is less than this")]
    float m_SnapCompleteIfDistanceLessThan = 5f;
    [SerializeField, Tooltip("The Sound FX played when the item is snapped.")]
    AudioSource m_SnapSFX;

    void Start()
    {
        // One step along the grid: cell width plus spacing. Used to shift the grid by whole items
        // when wrapping.
        m_ItemLengthOffset = m_Grid.cellSize.x + m_Grid.spacing.x;
        m_WrappingRect = m_ScrollRect.viewport.rect;
        // Center is in world space, compared later against item world positions to pick the
        // selected item.
        m_Center = m_WrappingRect.center.x + m_ScrollRect.viewport.position.x;

        // Enlarge the Wrapping Rect by the size of the CarouselItem
        Rect itemPrefabRect = m_ItemPrefab.GetComponent<RectTransform>().rect;
        // Widening by the item's own extents means an item only counts as outside once it is fully
        // past the viewport edge, so wrapping never pops a visible item.
        m_WrappingRect.xMin -= itemPrefabRect.xMax;
        m_WrappingRect.xMax -= itemPrefabRect.xMin;
    }

    /// <summary>
    /// The list of items to be populated in the Carousel
    /// </summary>
    public IList<CarouselItem.ItemData> ItemDataList{
        get {
            // Returns a copy so callers cannot alter the carousel's list without going through the
            // setter.
            return new List<CarouselItem.ItemData>(m_ItemDataList);
        }
        set {
            // Setting the list rebuilds every item: old items are destroyed and one is
            // instantiated per data entry. An empty list leaves no items, and LateUpdate would
            // then fail indexing item 0.
            m_ItemDataList = new List<CarouselItem.ItemData>(value);
            foreach(CarouselItem carouselItem in m_ListItems){
                Destroy(carouselItem.gameObject);
            }
            m_ListItems.Clear();
            for (int i = 0; i < m_ItemDataList.Count; i++) {
                CarouselItem listItem = Instantiate(m_ItemPrefab);
                listItem.name = i.ToString();
                listItem.transform.SetParent(m_Grid.transform, false);
                listItem.ItemDataValue = m_ItemDataList[i];
                listItem.OnClick += (CarouselItem arg) =>
                {
                    SnapToItem(arg.transform);
                };
                m_ListItems.Add(listItem);
            }
            // LateUpdate waits until a later frame so the grid layout has positioned the new items
            // before selection and snapping read their positions.
            m_InitFrame = Time.frameCount; // The ordering and sizing of the UI Horizontal layout group didn't kick in at first frame, compensate at following frame
        }
    }
    public IList<CarouselItem> ItemList{
        get {
            return new List<CarouselItem>(m_ListItems);
        }
    }
    /// <summary>
    /// The currently selected Carousel item.
    /// </summary>
    public CarouselItem SelectedItem{
        get {
            return m_SelectedItem;
        }
    }
    void LateUpdate()
    {
        if(m_ItemDataList == null || Time.frameCount <= m_InitFrame){
            return;
        }
        if(m_SelectedItem == null){
            // First frame after population: jump straight to item 0 with no animation or sound.
            SnapToItem(ItemList[0].transform, true);
        }
        float scrollContentX = m_ScrollRect.content.localPosition.x;
        // Velocity is measured per frame in content local units, not per second, so the snap
        // thresholds depend on frame rate.
        float velocity = scrollContentX - m_PreviousPosition;
        m_PreviousPosition = scrollContentX;
        // Nothing moved and no snap in progress, so selection and wrapping cannot have changed.
        if(velocity == 0 && !m_IsSnaping){
            return;
        }
        if(Input.GetMouseButton(0)){
            // If user provide input, cancel snaping
            m_IsSnaping = false;
        }else{
            // Trigger snaping
            if(Mathf.Abs(velocity) < m_StartSnapIfVelocityLessThan){
                // Only snap once inertia is fading but not yet finished; a list already at rest is
                // left where it is.
                if(m_ScrollRect.velocity.x != 0){ // To prevent snaping if the list is not inertially scrolling
                    SnapToItem(m_SelectedItem.transform);
                }
            }
        }
        if(m_IsSnaping){
            Vector3 nextPosition = m_ScrollRect.content.localPosition;
            // Smoothing time is derived from the start threshold, e.g. 10 × 0.016 s gives about
            // 0.16 s.
            nextPosition.x = Mathf.SmoothDamp(scrollContentX, m_SnapTargetPos, ref m_SnapSmoothDampVel, m_StartSnapIfVelocityLessThan * Time.deltaTime);
            // Within the completion distance the content is set exactly on target and snapping
            // ends, so SmoothDamp never creeps forever.
            if(Mathf.Abs(nextPosition.x - m_SnapTargetPos) < m_SnapCompleteIfDistanceLessThan){
                nextPosition.x = m_SnapTargetPos;
                m_IsSnaping = false;
            }
            m_ScrollRect.content.localPosition = nextPosition;
        }
        // Find the currently selected item
        CarouselItem currentItem = m_ListItems
            .OrderBy(arg => Mathf.Abs(arg.transform.position.x - m_Center))
            .First();
        m_SelectedItemTitleLabel.text = currentItem.ItemDataValue.Title;
        if(m_SelectedItemDescriptionLabel != null)
        {
            m_SelectedItemDescriptionLabel.text = currentItem.ItemDataValue.Description;
        }
        // Toggle highlights only on change so the Show and Hide animations are not restarted each
        // frame.
        if(currentItem != m_SelectedItem){
            if(m_SelectedItem != null){
                m_SelectedItem.IsSelected = false;
            }
            currentItem.IsSelected = true;
        }
        m_SelectedItem = currentItem;

        // If it's not moving, don't need to do more
        if(velocity == 0){
            return;
        }
        bool isPositiveVelocity = velocity > 0;
        Rect wrappingRect = new Rect(m_WrappingRect);
        // Move the wrapping rect into the grid's local space so it can be compared to item local
        // positions.
        wrappingRect.center -= (Vector2)(m_ScrollRect.content.localPosition + m_Grid.transform.localPosition);
        // The items to move are ordered by their distance from the edge of the viewport
        var items = m_ListItems
            .Where(arg =>
                isPositiveVelocity ? arg.transform.localPosition.x > wrappingRect.xMax : arg.transform.localPosition.x < wrappingRect.xMin
            )
            .OrderBy(arg => arg.transform.position.x * (isPositiveVelocity ? -1 : 1));
        // Items that left on one side are reparented to the other end of the grid: index 0 when
        // moving right, the last index when moving left.
        int itemIndex = isPositiveVelocity ? 0 : m_ListItems.Count;
        foreach(CarouselItem item in items){
            item.transform.SetSiblingIndex(itemIndex);
        }
        // The grid is shifted back by one step per moved item so the layout change is invisible
        // and scrolling appears endless.
        m_Grid.transform.localPosition += new Vector3(
            m_ItemLengthOffset * (isPositiveVelocity ? -1 : 1) * items.Count(),
            0
        );
    }
    // Apply a target position for the carousel to smoothly snap on.
    void SnapToItem(Transform item, bool isInstant = false){
        // Target content x that puts the item's position under the viewport center, computed in
        // content local space.
        m_SnapTargetPos = m_ScrollRect.content.transform.localPosition.x
                + m_ScrollRect.content.InverseTransformPoint(new Vector3(m_Center, 0)).x
                - m_ScrollRect.content.InverseTransformPoint(item.position).x;
        if(isInstant){
            Vector3 carouselListContentPos = m_ScrollRect.content.localPosition;
            carouselListContentPos.x = m_SnapTargetPos;
            m_ScrollRect.content.localPosition = carouselListContentPos;
        }else{
            m_IsSnaping = true;
            if(m_SnapSFX != null)
            {
                m_SnapSFX.Play();
            }
        }
        m_SnapSmoothDampVel = 0f;
        // Stopping ScrollRect inertia keeps it from fighting the SmoothDamp motion.
        m_ScrollRect.StopMovement(); // Cancel the inertia that is about to disturb the snaping
    }
}
