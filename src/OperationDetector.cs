using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Turns screen input into operations by raycasting from the main camera into tiles, actors and
/// usable objects. Only SwipeBasedDetector is created by the factory.
/// </summary>
public abstract class OperationDetector {
    public class Operation {
        public enum Type {
            NONE = 0,
            MOVE_USE,           // Move or use action, having direction and navigation cube
            PRE_PUSH_PULL,      // Interacting with push pull; waiting on the other side to move
            PUSH,               // Push action, having direction
            PULL,               // Pull action, having direction
            CANCEL_PRE_PUSH_PULL, // Interacting with push pull; likely moving away
            COUNT
        };

        /// <summary>
        /// Static, so every Operation uses the detector last assigned here to find the sign prefab
        /// and offset. It must be set before TogglePathColor(true) is called.
        /// </summary>
        public static OperationContinuousDetector s_ContinousOperationDetector = null;

        #region Members
        public Type m_Type;                         // Type of operation
        public NavigationCube.PathLink m_Link = new NavigationCube.PathLink();    // Link to destination
        public NavigationCube.Direction m_Direction;// Operation Direction (only for push/pull)
        public MoveableEntity m_InteractiveObject;  // Interactive object to manipulate (only for push/pull)
        private GameObject m_PathSign;             // Object Holding the prefab
        private static readonly List<GameObject> s_DroppedPathSigns = new List<GameObject>(); // Signs of collected operations
        #endregion // Members

        #region Construct
        /// <summary>
        /// The finalizer runs on the garbage collector's thread at an unknown time, where the
        /// engine can't be called, so it only hands the sign over to DestroyDroppedPathSigns; the
        /// sign can stay on screen long after the operation is dropped. Call
        /// TogglePathColor(false) to remove it at once.
        /// </summary>
        ~Operation() {
            if (m_PathSign != null) {
                lock (s_DroppedPathSigns) { s_DroppedPathSigns.Add(m_PathSign); }
            }
        }
        #endregion // Construct

        #region Public Functions

        // destroy, on the main thread, the signs that finalizers handed over
        public static void DestroyDroppedPathSigns() {
            lock (s_DroppedPathSigns) {
                foreach (var sign in s_DroppedPathSigns) {
                    Object.Destroy(sign);
                }
                s_DroppedPathSigns.Clear();
            }
        }

        // reset the operation to initial state
        public void Reset() {
            // Leaves the path sign alone; hide it first with TogglePathColor(false).
            m_Type = Type.NONE;
            m_Link = new NavigationCube.PathLink();
            m_Direction = NavigationCube.Direction.NONE;
            m_InteractiveObject = null;
        }

        // For path operation, change target tile's color
        public void TogglePathColor(bool isShown) {
            // Does nothing when the link has no origin cube, so the sign is neither created nor
            // destroyed. The sign marks the origin tile of the step, not its destination.
            if (m_Link.OriginFace.Cube != null) {
                if (isShown) {
                    // create object if it doesn't exist yet
                    if (m_PathSign == null) {
                        m_PathSign = Object.Instantiate(s_ContinousOperationDetector.PathSign);
                    }

                    // set the path sign
                    m_PathSign.transform.position = m_Link.OriginFace.Cube.transform.position + s_ContinousOperationDetector.PathSignOffset;
                } else {
                    // destroy the object if it has been created
                    if (m_PathSign != null) {
                        Object.Destroy(m_PathSign);
                        m_PathSign = null;
                    }
                }
            }
        }

        #endregion // Public Functions
    }

    #region Members
    // references
    protected PlayerController m_Player;
    protected CompanionEntity m_Companion;
    protected List<GameObject> m_BlockerExcludeList;
    protected bool m_IsCompanionAlone;

    // layer masks used for raycasting
    private static int TILE_LAYER_MASK;
    private static int ACTOR_LAYER_MASK;
    private static int INTERACT_LAYER_MASK;

    // buffers to reduce runtime allocations
    /// <summary>
    /// An arbitrary buffer size to use while there is no way to find out how much scene-ray hits can occur accurately.
    /// </summary>
    private static int HITS_BUFFER_SIZE = 20;
    /// <summary>
    /// RaycastNonAlloc keeps at most 20 hits, so farther objects past that are left out when the
    /// ray crosses many colliders.
    /// </summary>
    private RaycastHit[] m_RaycastHitBuffer = new RaycastHit[HITS_BUFFER_SIZE];

    private List<MoveableEntity> m_MoveableBuffer = new List<MoveableEntity>();
    private List<NavigationCube.PathLink> m_LinkListBuffer = new List<NavigationCube.PathLink>();
    #endregion // Members

    #region Constructor & Factory

    /// <summary>
    /// Passing instances of in scene classes allows us to find the geometry and deduct what kind of operation is being performed
    /// Since those instances will likely change after a level load, a new operation detector should be created in LevelLoader
    /// </summary>
    /// <param name="player"></param>
    /// <param name="companion"></param>
    public OperationDetector(PlayerController player, CompanionEntity companion) {
        m_Player = player;
        m_Companion = companion;
        m_BlockerExcludeList = new List<GameObject>();
        if (m_Player != null) {
            m_BlockerExcludeList.Add(m_Player.gameObject);
        }
        if (m_Companion != null) {
            m_BlockerExcludeList.Add(m_Companion.gameObject);
        }
        // True when only the companion is present; paths are then found from the companion's face
        // instead of the player's.
        m_IsCompanionAlone = m_Companion != null && m_Player == null;

        // The masks are static but set in every constructor, so the latest detector overwrites
        // them.
        TILE_LAYER_MASK = 1 << LayerMask.NameToLayer("Tile");
        ACTOR_LAYER_MASK = 1 << LayerMask.NameToLayer("Actor");
        INTERACT_LAYER_MASK = 1 << LayerMask.NameToLayer("Usable");
    }

    public static OperationDetector CreateOperationDetector(PlayerController player, CompanionEntity companion, OperationContinuousDetector ocd) {
        // Since only one is implemented right now, just create an instance of SwipeBasedDetector
        return new SwipeBasedDetector(player, companion, ocd);
    }

    #endregion // Constructor & Factory

    #region Virtual Methods
    /// <summary>
    /// Returns the operation corresponding to the player's input
    /// </summary>
    /// <returns>Operation to perform, null if there is not operation available</returns>
    public abstract Operation GetOperation();

    /// <summary>
    /// Returns the hint path to follow to reach the destination, 
    /// if the player is trying to reach a destination that is not accessible.
    /// </summary>
    /// <returns></returns>
    public abstract List<Operation> GetPath();

    #endregion // Virtual Methods

    #region Protected Methods
    /// <summary>
    /// Returns the list of movable entities found on the tapped spot.
    /// If the spot is empty, the list will be empty.
    /// </summary>
    /// <param name="tapPosition"></param>
    /// <returns></returns>
    protected List<MoveableEntity> GetMoveableList(Vector3 tapPosition) {
        m_MoveableBuffer.Clear();
        var cameraToUse = Camera.main;
        if (cameraToUse != null) {
            var ray = cameraToUse.ScreenPointToRay(tapPosition);
            int hitCount = Physics.RaycastNonAlloc(ray, m_RaycastHitBuffer, float.MaxValue, TILE_LAYER_MASK | ACTOR_LAYER_MASK | INTERACT_LAYER_MASK);
            // RaycastNonAlloc does not sort its hits, so they are ordered here by distance.
            var hits = m_RaycastHitBuffer.Take(hitCount).OrderBy(arg => arg.distance);

            foreach (var hit in hits) {
                MoveableEntity entity = hit.collider.GetComponent<MoveableEntity>();
                if (entity) {
                    m_MoveableBuffer.Add(entity);
                }
            }
        }
        return m_MoveableBuffer;
    }

    /// <summary>
    /// Get a link to the destination.
    /// </summary>
    /// <param name="tapPosition">Screen space tapped position</param>
    /// <param name="includeInvalidLink">Boolean flag specify whether or not to include invalid links like ones with blockers on the way.</param>
    /// <returns>
    /// A link to the destination.
    /// If there is no cube found or only an invalid link is found and the flag is not set,
    /// a free-end link is returned.
    /// </returns>
    protected NavigationCube.PathLink GetLinkToTappedCubeFace(Vector3 tapPosition, bool includeInvalidLink) {
        var cameraToUse = Camera.main;
        if (cameraToUse == null) {
            return NavigationCube.PathLink.Empty;
        }
        var ray = cameraToUse.ScreenPointToRay(tapPosition);
        int hitCount = Physics.RaycastNonAlloc(ray, m_RaycastHitBuffer, float.MaxValue, TILE_LAYER_MASK | ACTOR_LAYER_MASK | INTERACT_LAYER_MASK);
        var hits = m_RaycastHitBuffer.Take(hitCount).OrderBy(arg => arg.distance);

        // Throws when the needed character (player, or the companion when alone) is null.
        var playerCubeFace = NavigationCube.GetCubeFaceOwningEntity((m_IsCompanionAlone) ? m_Companion.gameObject : m_Player.gameObject);
        m_LinkListBuffer.Clear();
        foreach (var hit in hits) {
            // get the navigation cube at the hit position
            Collider col = hit.collider;
            NavigationCube cube = col.GetComponent<NavigationCube>();

            // 0. check if the colliding object is a navigation cube
            NavigationCube.Face cubeFace;
            cubeFace = new NavigationCube.Face();
            if (cube == null) {
                // if it's not, check if the colliding object is walkable
                cubeFace = NavigationCube.GetCubeFaceOwningEntity(col.gameObject);
            } else {
                // On a cube, we want to determine the closest face
                NavigationCube.Direction cubeFaceDir = NavigationCube.Direction.NONE;
                if (cube.StairsGroundEntry == NavigationCube.Direction.NONE) {
                    // check dot product between hit normal and cube up, right, front, back direction to determine which face we are hitting.
                    // The largest one wins
                    cubeFaceDir = System.Enum.GetValues(typeof(NavigationCube.Direction)).Cast<NavigationCube.Direction>().OrderByDescending(arg => Vector3.Dot(hit.normal, NavigationCube.FACE_DIRECTIONS[arg])).FirstOrDefault();
                } else {
                    // Stairs cubes always map to their anchor face, whatever side was hit.
                    cubeFaceDir = NavigationCube.Direction.STAIRS_ANCHOR;
                }

                cubeFace = new NavigationCube.Face(cube, cubeFaceDir);
            }

            if (cubeFace.IsValid) {
                // If the player has the cube face selected, returns the path to him/herself.
                if (cubeFace.Equals(playerCubeFace)) {
                    // Tapping the character's own face gives a link to itself, and the search
                    // stops there.
                    return playerCubeFace.GetPathLinkToYourself();
                }

                // If the tapped face is different form the player's, checks if a path is available.
                NavigationCube.PathLinksSearchMask searchFlag = includeInvalidLink ? NavigationCube.PathLinksSearchMask.NOT_REACHABLE : 0;
                NavigationCube.PathLink link = playerCubeFace.GetPathLinkToTargetCubeFace(cubeFace, searchFlag, m_BlockerExcludeList);
                if (link.DestinationFace.IsValid && link.LinkTypeValue != NavigationCube.PathLink.LinkType.NONE) {
                    return link;
                }

                // The origin and destination are rewritten here because the search may return a
                // link with invalid faces.
                link.OriginFace = playerCubeFace;
                link.DestinationFace = cubeFace;
                m_LinkListBuffer.Add(link); // we add the link to a list, just in case a valid path is available to a nearer tile
            }
        }
        {
            foreach (var link in m_LinkListBuffer) {
                if (!link.OriginFace.IsValid || !link.DestinationFace.IsValid) {
                    continue;
                }

                // If the player can reach the cube face, check if the cube in the way is valid by using A*.
                // This prevents usage of fake cube faces on crates and walls.
                NavigationCube.Face cubeFace = AStar.GetNextTileToDestination(link.OriginFace, link.DestinationFace, false, m_BlockerExcludeList);
                if (cubeFace.IsValid) {
                    // If the cube face is valid, then get the next cube on the path.
                    NavigationCube.PathLink validPathLink = link.OriginFace.GetPathLinkToTargetCubeFace(cubeFace, 0, m_BlockerExcludeList);
                    if (validPathLink.LinkTypeValue != NavigationCube.PathLink.LinkType.NONE) {
                        return validPathLink;
                    }
                }
            }
        }

        return NavigationCube.PathLink.Empty;
    }

    /// <summary>
    /// Get the tapped cube
    /// </summary>
    /// <param name="tapPosition"></param>
    /// <returns></returns>
    public NavigationCube GetTappedCube(Vector3 tapPosition) {
        var cameraToUse = Camera.main;
        if (cameraToUse == null) {
            return null;
        }
        var ray = cameraToUse.ScreenPointToRay(tapPosition);
        int hitCount = Physics.RaycastNonAlloc(ray, m_RaycastHitBuffer, float.MaxValue, TILE_LAYER_MASK);
        if (hitCount > 0) {
            return m_RaycastHitBuffer.Take(hitCount).OrderBy(arg => arg.distance).First().collider.GetComponent<NavigationCube>();
        }
        return null;
    }

    #endregion // Protected Methods

    #region Public Methods
    /// <summary>
    /// An operation is valid only if the character still stands on the link's origin face and that
    /// face still has a walk or jump link to the destination. Blockers are not excluded here,
    /// unlike during detection.
    /// </summary>
    public bool IsOperationValid(Operation operation) {
        NavigationCube.Face currentCubeFace = NavigationCube.GetCubeFaceOwningEntity((m_IsCompanionAlone) ? m_Companion.gameObject : m_Player.gameObject);
        bool isValid = currentCubeFace.Cube == operation.m_Link.OriginFace.Cube && currentCubeFace.FaceID == operation.m_Link.OriginFace.FaceID;
        NavigationCube.PathLink pathLink = operation.m_Link.OriginFace.GetPathLinkToTargetCubeFace(operation.m_Link.DestinationFace, 0, null);
        isValid &= (pathLink.LinkTypeValue == NavigationCube.PathLink.LinkType.WALK || pathLink.LinkTypeValue == NavigationCube.PathLink.LinkType.JUMP);

        return isValid;
    }
    #endregion
}
