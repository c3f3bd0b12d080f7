/*
 * Keeps a GameObject attached to a NavigationCube face. The face is either a configured override
 * or the face found by looking one grid cell in the search direction from the entity's centre,
 * with the entity's own cell as a fallback. Before level state loads, it attaches silently to its
 * cube and can reset its parent. SendAddRemoveEvents marks data as loaded and attaches with face
 * messages, or removes an inactive object. After that, OnEnable and OnDisable add and remove the
 * entity. On the first save after a section change, the remembered original parent moves to the
 * current section when it belonged to another one.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Helper for setting Navigation Cube
/// </summary>
public class NavigationCubeConnector : MonoBehaviour, LevelController.ILevelEntity
{
    [SerializeField]
    [Tooltip("The Local Position Offset to the landing face when falling")]
    private Vector3 m_LocalPositionOnFace = Vector3.zero;

    [Tooltip("You can specify the cube to which this GameObject will be attached, on start (and everytime it is enabled). If you leave it empty, the cube just below this game object will be chosen.")]
    [SerializeField]
    private NavigationCube m_OverrideCube = null;

    [Tooltip("If you specify an m_OverrideCube, faceID will be overriden with this value")]
    [SerializeField]
    private NavigationCube.Direction m_OverrideCubeFaceID = NavigationCube.Direction.UP;

    [Tooltip("Direction of the search for nearest tile. NONE : auto-detect")]
    [SerializeField]
    private NavigationCube.Direction m_SearchDirection = NavigationCube.Direction.DOWN;

    /// <summary>
    /// Captured in Awake and used to restore the parent on load and in
    /// ReattachToOriginalParentTransform. SaveStateData may replace it with the current section's
    /// transform.
    /// </summary>
    private Transform m_OriginalParentTransform = null;

    /// <summary>
    /// False until SendAddRemoveEvents runs, so enabling and disabling during loading neither add
    /// nor remove face entries.
    /// </summary>
    private bool m_AreDataLoaded = false;

    /// <summary>
    /// if true, the transform will be reset to the parent in this->OnBeforeLoadLevelEntitiesState
    /// </summary>
    private bool m_WillResetMyTransformDuringLoading = false;

    /// <summary>
    /// Should be set before sections' level entities are loaded (in Awake)
    /// </summary>
    public bool WillResetMyTransformDuringLoading
    {
        set { m_WillResetMyTransformDuringLoading = value; }
    }

    public Vector3 LocalPositionOnFace
    {
        get { return m_LocalPositionOnFace; }
    }

    /// <summary>
    /// Shared by all instances and written by each Awake with the same value. Until any Awake runs
    /// it is 0, so FindNearestNavigationCubeAroundGameObject finds nothing and returns null.
    /// </summary>
    static private int m_TileLayerMask = 0;

    protected virtual void Awake()
    {
        m_TileLayerMask = 1 << LayerMask.NameToLayer("Tile");

        m_OriginalParentTransform = transform.parent;
    }

    private void OnEnable()
    {
        if (m_AreDataLoaded)
        {
            // The flag is true here, so face add/remove messages are sent.
            AttachToNearestCubeFace(m_AreDataLoaded);
        }
    }

    private void OnDisable()
    {
        if(m_AreDataLoaded)
        {
            NavigationCube.RemoveEntityFromItsCurrentFace(gameObject,m_AreDataLoaded);
        }
    }

    public bool ReattachToOriginalParentTransform()
    {
        if(m_OriginalParentTransform != null)
        {
            transform.parent = m_OriginalParentTransform;
            return true;
        }
        return false;
    }

    private void AttachToNearestCubeFace(bool sendAddRemoveToFaceMessage, bool resentAddEntityToFaceMessage = false, bool attachToCube = false)
    {
        // An override cube takes priority, using m_OverrideCubeFaceID as the face; otherwise the
        // nearest face is searched.
        NavigationCube.Face newFace = (m_OverrideCube == null) ?
            FindNearestCubeFace(transform,m_SearchDirection) :
            new NavigationCube.Face(m_OverrideCube,m_OverrideCubeFaceID);
                
        // If no face is found, the entity stays unattached.
        if (newFace.IsValid)
        {
            newFace.AddEntity(gameObject, sendAddRemoveToFaceMessage, resentAddEntityToFaceMessage, attachToCube);
        }
    }

    public static NavigationCube FindNearestNavigationCubeAroundGameObject(
        GameObject gameObject
        , float searchRadius)
    {
        Vector3 position = gameObject.transform.position;
        float minDistanceSqrd = float.MaxValue;
        NavigationCube targetNavigationCube = null;

        // Only Tile-layer colliders within the radius are considered. Squared distances avoid a
        // square root but order candidates the same way.
        Collider[] colliders = Physics.OverlapSphere(position, searchRadius, m_TileLayerMask);
        foreach (var collider in colliders)
        {
            float distanceSqrd = (position - collider.transform.position).sqrMagnitude;
            if (distanceSqrd < minDistanceSqrd)
            {
                NavigationCube navigationCube = collider.GetComponent<NavigationCube>();
                // Colliders without a NavigationCube are skipped and do not lower the best
                // distance. If none qualifies, the result is null.
                if (navigationCube != null)
                {
                    targetNavigationCube = navigationCube;
                    minDistanceSqrd = distanceSqrd;
                }
            }
        }
        return targetNavigationCube;
    }

    public static NavigationCube.Face FindNearestCubeFace(Transform entity, NavigationCube.Direction searchDirection)
    {
        var face = new NavigationCube.Face();
        if (searchDirection == NavigationCube.Direction.NONE)
        {
            // NONE is resolved to a downward search.
            searchDirection = NavigationCube.Direction.DOWN;
        }

        // The level's current section comes first; otherwise the Section found among the entity's
        // parents is used.
        var curSection = MonoSingleton<LevelController>.Instance.CurrentSection;
        if (curSection == null)
        {
            curSection = entity.GetComponentInParent<Section>();
        }

        if (curSection != null && curSection.AllNavigationCubes != null)
        {
            var collider = entity.GetComponent<Collider>();
            //NOTE: some items have been converted to not have colliders, but still interact with navigation cubes
            // e.g. bombs or switches that are being held, collisions must be manually determined.
            Vector3 entityCenter = collider ? collider.bounds.center : entity.transform.position;
            Vector3 entityGridPosition = NavigationCube.ConvertWorldPositionToGridCoord(entityCenter);
            // The search cell is one direction offset away from the entity's own grid cell.
            Vector3 searchGridPosition = entityGridPosition + NavigationCube.FACE_DIRECTIONS[searchDirection];

            // Only cubes active in the hierarchy can match, and the first match wins.
            var candidateNavCube = curSection.AllNavigationCubes.FirstOrDefault(arg =>
                arg.gameObject.activeInHierarchy && arg.GridPosition == searchGridPosition);

            //if no match is found on the search position, search at our own grid position
            if (candidateNavCube == null)
            {
                candidateNavCube = curSection.AllNavigationCubes.FirstOrDefault(arg =>
                    arg.gameObject.activeInHierarchy && arg.GridPosition == entityGridPosition);
            }

            if (candidateNavCube != null)
            {
                // The entity attaches to the face opposite the search direction, the side facing
                // back toward it; the own-cell fallback uses the same face.
                face = new NavigationCube.Face(candidateNavCube, NavigationCube.GetOppositeDirection(searchDirection));
            }
        }

        // When no cube matches, a default Face is returned, and callers check IsValid.
        return face;
    }

    private void OnBeforeLoadLevelEntitiesState(bool isCurrentSection)
    {
        // Cleared first so that enabling or disabling during loading sends no face messages.
        m_AreDataLoaded = false;
        AttachToNearestCubeFace(false,false,true);
        if(m_WillResetMyTransformDuringLoading)
        {
            // The parent is reset after attaching, which may undo the reparent to the cube.
            transform.parent = m_OriginalParentTransform;
        }
    }

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        if(isFirstSaveSinceSectionChange)
        {
            // The original section is the Section above the remembered parent, or null when there
            // is no parent.
            Section originalSection = (m_OriginalParentTransform != null)? m_OriginalParentTransform.GetComponentInParent<Section>() : null;
        
            // With a null original parent this comparison differs from any non-null current
            // section, so the current section's transform is adopted.
            if (originalSection != MonoSingleton<LevelController>.Instance.CurrentSection)
            {
                m_OriginalParentTransform = MonoSingleton<LevelController>.Instance.CurrentSection.transform;
            }
        }

        // Nothing is saved; null is returned.
        return null;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
    }

    /// <summary>
    /// Attaches to the nearest face and reparents to its cube when the face changed, as
    /// OnBeforeLoadLevelEntitiesState and SendAddRemoveEvents do. An entity whose transform was
    /// reset to its original parent is reparented to its cube even on the same face.
    /// </summary>
    public void FinalizeCubeFaceConnection()
    {
        AttachToNearestCubeFace(false, false, true);
        // The extra reparent happens only for entities flagged to reset their transform during
        // loading.
        if (m_WillResetMyTransformDuringLoading)
        {
            NavigationCube.Face cubeFace = NavigationCube.GetCubeFaceOwningEntity(gameObject);
            if (cubeFace.IsValid)
            {
                if(transform.parent != cubeFace.Cube.transform)
                {
                    transform.parent = cubeFace.Cube.transform;
                }
            }
        }
    }

    public void SendAddRemoveEvents()
    {
        // Set before attaching, so later enable and disable calls send face messages.
        m_AreDataLoaded = true;
        if (gameObject.activeSelf)
        {
            AttachToNearestCubeFace(true, true, true);
        }
        else
        {
            // An inactive object is removed from any face it holds instead of being attached.
            NavigationCube.RemoveEntityFromItsCurrentFace(gameObject, false, true);
        }
    }
}
