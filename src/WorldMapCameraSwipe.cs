/*
 * Horizontal camera swipe across a world map. Reset finds the object tagged WorldMapSwipeAnchors
 * and snaps the camera to an anchor chosen among its children. Update drags the camera while the
 * mouse button is held; on release it picks a neighbouring anchor if the drag was long enough and
 * eases the camera to it. It runs in edit mode but does nothing outside play mode or when the
 * anchor object has no children.
 */
using UnityEngine;
using System.Linq;

[ExecuteInEditMode]
public class WorldMapCameraSwipe : MonoBehaviour
{
    private Transform m_Anchors;
    private Transform m_CurrentAnchor;

    [Tooltip("Center on anchor SmoothDamp 'smoothTime' values")]
    [SerializeField] private float m_CenterOnAnchorSmoothTime = 0.5f;

    [Tooltip("Swipe Lerp magnitude")]
    [SerializeField] private float m_SwipeLerpMagnitude = 100.0f;

    [Tooltip("How much screen width needs to be swiped to center on next anchor")]
    [SerializeField] private float m_CenterOnNextAnchorSwipeSensitivity = 0.25f;

    float                               m_CenterOnAnchorVel;

    float                               m_MouseButtonDownScreenPos;
    float                               m_MouseButtonDownCameraPos;

    private bool HasMultipleAnchors
    {
        get
        {
            return m_Anchors != null && m_Anchors.childCount > 0;
        }
    }

    public void Reset(Transform objectToCenterOn = null)
    {
        var anchorsObject = GameObject.FindGameObjectWithTag("WorldMapSwipeAnchors");
        m_Anchors = anchorsObject != null ? anchorsObject.transform : null;
        if (m_Anchors == null)
        {
            Debug.LogError("No Swipe Anchor in current world-map");
            return;
        }

        if (!HasMultipleAnchors)
            m_CurrentAnchor = m_Anchors;
        else if (objectToCenterOn == null)
            m_CurrentAnchor = m_Anchors.GetChild(0);
        else
            m_CurrentAnchor = m_Anchors.Cast<Transform>().OrderBy(arg => Vector3.Distance(arg.position, objectToCenterOn.position)).First();

        transform.position = m_CurrentAnchor.position;
    }

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update ()
    {
        if (!Application.isPlaying || !HasMultipleAnchors)
            return;

        float swipeFactorScreenPos = Input.mousePosition.x, swipeFactory;

        // Drag distance since the press as a fraction of screen width, negative when dragging
        // left.
        swipeFactory = ((swipeFactorScreenPos - m_MouseButtonDownScreenPos) / UnityEngine.Screen.width);

        Vector3 p = transform.position;

        if (Input.GetMouseButton(0))
        {
            if (UnityEngine.Input.GetMouseButtonDown(0))
            {
                m_MouseButtonDownScreenPos = swipeFactorScreenPos;
                m_MouseButtonDownCameraPos = p.x;
            }
            else
            {
                // Moves the camera in proportion to the drag, from its press position toward
                // anchor x plus m_SwipeLerpMagnitude; a leftward drag of half the screen gives t =
                // 0.5, so from anchor x 0 the camera reaches 50. Unclamped, so a rightward drag
                // moves it the other way.
                p.x = Mathf.LerpUnclamped(m_MouseButtonDownCameraPos, m_CurrentAnchor.position.x + m_SwipeLerpMagnitude, -swipeFactory); ;

                transform.position = p;
            }
        }
        else
        {
            if (Input.GetMouseButtonUp(0))
            {
                if (Mathf.Abs(swipeFactory) > m_CenterOnNextAnchorSwipeSensitivity)
                {
                    var idx = m_CurrentAnchor.GetSiblingIndex();
                        
                    // A rightward drag past the threshold moves to the previous sibling anchor and
                    // a leftward one to the next, clamped to the first and last child.
                    idx += swipeFactory > 0 ? -1 : 1;
                        
                    idx = Mathf.Clamp(idx, 0, m_Anchors.childCount - 1);

                    m_CurrentAnchor = m_Anchors.GetChild(idx);
                }

                m_CenterOnAnchorVel = 0.0f;
            }

            p.x = Mathf.SmoothDamp(p.x, m_CurrentAnchor.position.x, ref m_CenterOnAnchorVel, m_CenterOnAnchorSmoothTime);

            transform.position = p;
        }
    }
}
