/*
 * Models one cell of a navigation grid as a Unity component: a cube with five usable faces (top
 * and four sides) plus a stairs anchor slot, each side with its own reachability and material.
 * Each cube tracks which GameObjects stand on each face; a static entity-to-cube index lets any
 * entity's face be found, and moves between cubes send add and remove messages. Path links between
 * faces are found by packing the origin face, destination face and grid offset into a key and
 * looking it up in a static move table. Each match is then refined by blockers, reachability,
 * entities and neighbouring cubes. Awake seeds the position from the transform, and the
 * level-state load handlers re-seed it unless something assigned it during loading.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;


/// <summary>
/// ExecuteInEditMode makes Awake run in the editor too, so grid positions exist while editing. The
/// required BoxCollider is what CanBeDetected reads and writes.
/// </summary>
[ExecuteInEditMode]
[RequireComponent( typeof( BoxCollider ) )]
[RequireComponent( typeof( SnapToGrid ) )]
public class NavigationCube : MonoBehaviour
{
    /// <summary>
    /// Set by the PositionUsedByLinkDetection setter and cleared by OnBeforeLoadLevelEntitiesState.
    /// OnLevelEntitiesStateDataLoaded reads it to decide whether to re-read the transform.
    /// </summary>
    private bool m_WasPositionUsedByLinkDetectionModified;

    /// <summary>
    /// Per-face surface material. GetMaterialByFaceID answers NONE for face ids that have no
    /// material field.
    /// </summary>
    public enum MaterialType
    {
        NONE,
        STONE,
        VINE
    }

    #region external static accessors

    /// <summary>
    /// Shared by every cube: maps an entity to the cube that last took it. AddEntityToFace writes
    /// it, RemoveEntity deletes from it and Reinit empties it. GetCubeFaceOwningEntity uses it to
    /// find the cube and then scans that cube's lists for the exact face.
    /// </summary>
    static private Dictionary<GameObject, NavigationCube> s_AllEntitiesAddedToFace = new Dictionary<GameObject, NavigationCube>();
    #endregion //! external static accessors

    #region static direction accessors

    /// <summary>
    /// Unit grid steps per direction: NORTH is +x, SOUTH -x, WEST +z, EAST -z, UP +y. NONE and
    /// STAIRS_ANCHOR map to zero, so "the cell in front of" a stairs anchor is the cube's own cell.
    /// </summary>
    public static readonly Dictionary<Direction, Vector3> FACE_DIRECTIONS = new Dictionary<Direction, Vector3>() {
        { Direction.NONE      , new Vector3(  0,  0,  0 )},
        { Direction.UP        , new Vector3(  0,  1,  0 )},
        { Direction.DOWN      , new Vector3(  0, -1,  0 )},
        { Direction.NORTH     , new Vector3(  1,  0,  0 )},
        { Direction.SOUTH     , new Vector3( -1,  0,  0 )},
        { Direction.EAST      , new Vector3(  0,  0, -1 )},
        { Direction.WEST      , new Vector3(  0,  0,  1 )},
        { Direction.STAIRS_ANCHOR, new Vector3(0,0,0)}
    };

    /// <summary>
    /// Relies on opposite directions being stored as the same number with opposite sign. For
    /// example, NORTH (+2) negated gives -2, which is SOUTH, and NONE (0) maps to itself.
    /// STAIRS_ANCHOR is returned unchanged because -100 is not a member.
    /// </summary>
    public static Direction GetOppositeDirection( Direction direction )
    {
        if ( direction == Direction.STAIRS_ANCHOR )
        {
            return direction;
        }

        return ( Direction )( -( int )direction );
    }
    #endregion //! static direction accessors

    #region types declaration
    /// <summary>
    /// Opposite pairs share a magnitude and differ in sign; GetOppositeDirection depends on that
    /// pairing, so a new member needs a matching negative partner.
    /// </summary>
    public enum Direction
    {
        NONE  = 0,
        UP    = +1,
        DOWN  = -1,
        NORTH = +2,
        SOUTH = -2,
        EAST  = +3,
        WEST  = -3,
        STAIRS_ANCHOR = +100,
    }

    /// <summary>
    /// One bit per direction, seven bits in all, so each value fits in the eight-bit origin and
    /// destination fields of a search key.
    /// </summary>
    public enum DirectionMask
    {
        UP    = 1 << 0,
        DOWN  = 1 << 1,
        NORTH = 1 << 2,
        SOURTH= 1 << 3,
        EAST  = 1 << 4,
        WEST  = 1 << 5,
        STAIRS_ANCHOR = 1 << 6
    }

    /// <summary>
    /// GetValidFaceList skips NOT_REACHABLE and STAIRS_GROUND_ENTRY faces. A STAIRS_GROUND_ENTRY
    /// face instead adds STAIRS_ANCHOR to the list and is what StairsGroundEntry reports.
    /// LION_CLIMB and FIRE destinations are only kept when the search mask asks for them.
    /// </summary>
    public enum ReachabilityType
    {
        NOT_REACHABLE     = 0,
        WALK_OR_CLIMB     = 1,
        JUMP              = 2,
        LION_CLIMB        = 3,
        FIRE              = 4,
        STAIRS_GROUND_ENTRY  = 5
    }

    /// <summary>
    /// Cell size in world units: Horizontal applies to x and z, Vertical to y.
    /// </summary>
    private struct CubeSize
    {
        public float Horizontal;
        public float Vertical;

        /// <summary>
        /// Gives (Horizontal, Vertical, Horizontal), so Vector3.Scale of a grid vector by it yields
        /// world units.
        /// </summary>
        public static explicit operator Vector3( CubeSize cubeSize )
        {
            return new Vector3( cubeSize.Horizontal, cubeSize.Vertical, cubeSize.Horizontal );
        }
    }

    /// <summary>
    /// Filters for GetPathLink. NOT_REACHABLE keeps NOT_REACHABLE destinations and NONE-type links.
    /// BIG_JUMP widens the search to two cells and keeps two-cell offsets. COMPANION_CLIMB admits
    /// LION_CLIMB destinations and FIRE admits FIRE destinations. The default 0 excludes all of
    /// these.
    /// </summary>
    [Flags]
    public enum PathLinksSearchMask
    {
        NONE          = 0,
        NOT_REACHABLE = 1 << 0,
        BIG_JUMP      = 1 << 1,
        COMPANION_CLIMB = 1 << 2,
        FIRE = 1 << 3,

    }

    /// <summary>
    /// One move from a face to a face with its kind. Callers test results against Empty with
    /// Equals, which for a struct compares field by field.
    /// </summary>
    public struct PathLink
    {
        /// <summary>
        /// Never assigned, so it holds null cubes and LinkType NONE; any link with a real origin
        /// cube differs from it.
        /// </summary>
        public static PathLink Empty;

        public enum LinkType
        {
            NONE,
            WALK,
            CLIMB,
            START_CLIMB_UP,
            START_CLIMB_DOWN,
            END_CLIMB_UP,
            END_CLIMB_DOWN,
            JUMP,
            BIG_JUMP,
            BLOCKED,
            WALK_UP_STAIRS,
            WALK_DOWN_STAIRS,
        };


        public Face       OriginFace;
        public Face       DestinationFace;
        public LinkType   LinkTypeValue;

        /// <summary>
        /// Answers NONE when either face lacks a cube; otherwise the direction comes from the
        /// shared table lookup.
        /// </summary>
        public Direction GetDirection()
        {
            if ( !OriginFace.IsValid || !DestinationFace.IsValid )
            {
                return Direction.NONE;
            }

            return GetDirectionFromOriginToDestinationFaceID( OriginFace, DestinationFace );
        }

        public override string ToString()
        {
            return string.Format( "[PathLink] OriginFace : {0} / DestinationFace : {1} / LinkTypeValue : {2}", OriginFace, DestinationFace, LinkTypeValue );
        }
    }


    /// <summary>
    /// A cube plus a face id, used as the address of a standing spot. Empty has a null cube. The
    /// methods that check Cube fall back to a default result. AddEntity, the entity getters and the
    /// path-link methods call through Cube directly, so they need IsValid.
    /// </summary>
    [Serializable]
    public struct Face
    {
        static public readonly Face Empty;

        public NavigationCube Cube;
        public Direction FaceID;

        public Face( NavigationCube cube, Direction faceID )
        {
            Cube = cube;
            FaceID = faceID;
        }

        /// <summary>
        /// Uses Unity's overloaded null test, so a destroyed cube also counts as invalid.
        /// </summary>
        public bool IsValid { get { return Cube != null; } }

        /// <summary>
        /// Equal only when both the cube reference and the face id match; two Empty faces are equal
        /// to each other.
        /// </summary>
        public bool Equals( Face face )
        {
            return face.Cube == Cube && face.FaceID == FaceID;
        }

        /// <summary>
        /// Mirrors GetReachabilityByFaceID, falling back to NOT_REACHABLE when there is no cube.
        /// </summary>
        public ReachabilityType GetReachability()
        {
            if ( Cube != null )
            {
                return Cube.GetReachabilityByFaceID( FaceID );
            }

            return ReachabilityType.NOT_REACHABLE;
        }

        /// <summary>
        /// Forwards to the cube with this face's id; see AddEntityToFace for how the entity moves
        /// off its previous face.
        /// </summary>
        public void AddEntity( GameObject entity, bool sendAddRemoveEntityToFaceMessages = true, bool resentAddEntityToFaceMessage = false, bool attachToCube = true )
        {
            Cube.AddEntityToFace( entity, FaceID, sendAddRemoveEntityToFaceMessages, resentAddEntityToFaceMessage, attachToCube );
        }

        public IEnumerable<GameObject> GetEntities()
        {
            return Cube.GetEntitiesByFace( FaceID );
        }

        /// <summary>
        /// Works on a copy of the face's entity list and keeps the T component of each entity that
        /// has one; entities without it are skipped, and the result is a new list.
        /// </summary>
        public IEnumerable<T> GetEntities<T>()
            where T : MonoBehaviour
        {
            var entities = Cube.GetEntitiesByFace( FaceID );
            var entitiesRequested = new List<T>();

            foreach ( var entity in entities )
            {
                var entityRequestedComponent = entity.GetComponent<T>();

                if ( entityRequestedComponent != null )
                {
                    entitiesRequested.Add( entityRequestedComponent );
                }
            }

            return entitiesRequested;
        }

        /// <summary>
        /// Scans entities in the order they were added to the face and returns the first T found,
        /// or null when none has it.
        /// </summary>
        public T GetFirstEntityComponentOnFace<T>()
            where T : MonoBehaviour
        {
            var entitiesOnFace = GetEntities();

            foreach ( var entity in entitiesOnFace )
            {
                var tEntity = entity.GetComponent<T>();

                if ( tEntity != null )
                {
                    return tEntity;
                }
            }

            return null;
        }

        public IEnumerable<PathLink> GetPathLinks( PathLinksSearchMask searchMask = 0, IEnumerable<GameObject> blockingEntitiesToIgnore = null )
        {
            return Cube.GetPathLinks( searchMask, FaceID, blockingEntitiesToIgnore );
        }

        public PathLink GetPathLinkToTargetCube( NavigationCube targetCube, PathLinksSearchMask searchMask = 0, IEnumerable<GameObject> blockingEntitiesToIgnore = null )
        {
            return Cube.GetPathLinkToTargetCube( targetCube, FaceID, searchMask, blockingEntitiesToIgnore );
        }

        /// <summary>
        /// The same face is answered by GetPathLinkToYourself, because the move table holds no
        /// entry whose origin and destination face match at zero offset, so the cube lookup would
        /// come back Empty.
        /// </summary>
        public PathLink GetPathLinkToTargetCubeFace(Face targetFace, PathLinksSearchMask searchMask = 0, IEnumerable<GameObject> blockingEntitiesToIgnore = null )
        {
            if(Equals(targetFace))
            {
                return GetPathLinkToYourself();
            }

            return Cube.GetPathLinkToTargetCubeFace( targetFace, FaceID, searchMask, blockingEntitiesToIgnore );
        }

        public PathLink GetPathLinkByDirection( Direction direction, PathLinksSearchMask searchMask = 0, IEnumerable<GameObject> blockingEntitiesToIgnore = null )
        {
            return Cube.GetPathLinkByDirection( FaceID, direction, searchMask, blockingEntitiesToIgnore );
        }

        public PathLink GetPathLinkByDirection( Vector3 direction, PathLinksSearchMask searchMask = 0, IEnumerable<GameObject> blockingEntitiesToIgnore = null )
        {
            return Cube.GetPathLinkByDirection( FaceID, direction, searchMask, blockingEntitiesToIgnore );
        }

        /// <summary>
        /// Builds a link from this face to itself with a type taken from the face's reachability.
        /// WALK_OR_CLIMB gives WALK on the top face and CLIMB on a side face, JUMP gives JUMP, and
        /// NOT_REACHABLE or FIRE give NONE. LION_CLIMB and STAIRS_GROUND_ENTRY match no case and
        /// keep the default, which is also NONE.
        /// </summary>
        public PathLink GetPathLinkToYourself()
        {
            var pathLink = new PathLink();
            pathLink.OriginFace        = this;
            pathLink.DestinationFace   = this;

            switch ( Cube.GetReachabilityByFaceID( FaceID ) )
            {
                case ReachabilityType.WALK_OR_CLIMB:
                    if ( FaceID == Direction.UP )
                    {
                        pathLink.LinkTypeValue = PathLink.LinkType.WALK;
                    }
                    else
                    {
                        pathLink.LinkTypeValue = PathLink.LinkType.CLIMB;
                    }
                    break;
                case ReachabilityType.JUMP:
                    pathLink.LinkTypeValue     = PathLink.LinkType.JUMP;
                    break;
                case ReachabilityType.NOT_REACHABLE:
                case ReachabilityType.FIRE:
                    pathLink.LinkTypeValue     = PathLink.LinkType.NONE;
                    break;
            }

            return pathLink;
        }

        /// <summary>
        /// Point just outside the face. With isAlignedOnGrid, the base is the snapped grid cell
        /// converted to world; otherwise it is the raw detection position. The offset is the unit
        /// face direction times scale, not times the cube size: the UP face with scale 0.5 adds 0.5
        /// to y. Zero vector when there is no cube.
        /// </summary>
        public Vector3 GetWorldPositionAwayFromFace( bool isAlignedOnGrid = true, float scale = 1 )
        {
            if ( Cube != null )
            {
                if ( isAlignedOnGrid )
                {
                    return ConvertGridPositionToWorld( Cube.GridPosition ) + GetFaceOffsetInWorldPosition( FaceID, scale );
                }

                return Cube.PositionUsedByLinkDetection + GetFaceOffsetInWorldPosition( FaceID, scale );
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Grid cell directly in front of the face. For example, a cube at (3,0,5) and face EAST
        /// give (3,0,4). GetPathLink checks that cell to see whether another cube covers the
        /// destination face.
        /// </summary>
        public Vector3 GetGridPositionAwayFromFace()
        {
            if ( Cube != null )
            {
                return Cube.GridPosition + FACE_DIRECTIONS[FaceID];
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Same fallback pattern as GetReachability: NONE when there is no cube.
        /// </summary>
        public MaterialType GetMaterial()
        {
            if ( Cube != null )
            {
                return Cube.GetMaterialByFaceID( FaceID );
            }

            return MaterialType.NONE;
        }

        public override string ToString()
        {
            return string.Format( "[Face] Cube : {0} , FaceID : {1}", Cube, FaceID );
        }
    }

    /// <summary>
    /// One row of the move table. Direction is the way of travel, checked against path-link
    /// blockers and returned by GetDirectionFromOriginToDestinationFaceID. Axis says whether the
    /// move rises (UP), drops (DOWN) or runs level. GetPathLink uses it to work out which
    /// ground-entry face a stairs anchor must have.
    /// </summary>
    private struct LinkSearchEntry
    {
        public Direction OriginFaceID;
        public Direction Direction;
        public Direction Axis;
        public Vector3 AdjacentCubePosition;
        public Direction AdjacentFaceID;
        public PathLink.LinkType LinkType;

        public LinkSearchEntry( Direction originFaceID, Direction direction, Direction axis, Vector3 adjacentCubePosition, Direction adjacentFaceID, PathLink.LinkType linkType)
        {
            OriginFaceID       = originFaceID;
            this.Direction = direction;
            Axis               = axis;
            AdjacentCubePosition = adjacentCubePosition;
            AdjacentFaceID       = adjacentFaceID;
            LinkType             = linkType;
        }
    }

    /// <summary>
    /// Payload of the OnEntityAddedToFace and OnEntityRemovedFromFace messages.
    /// </summary>
    public struct AddRemoveFaceEntityMessageArgs
    {
        public Face Face;
        public GameObject Entity;
    }

    /// <summary>
    /// Serialized per-face list of travel directions that GetPathLink refuses from that face.
    /// Blockers may hold repeats, one per AddPathLinkBlocker call.
    /// </summary>
    [Serializable]
    public struct PathLinkBlockers
    {
        public Direction FaceID;
        public List<Direction> Blockers;
    }

    #endregion //! //types declaration

    #region members declaration

    /// <summary>
    /// One list per standing face. There is no DOWN or NONE key, so indexing with those ids throws
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<Direction, List<GameObject>> m_FaceEntities = new Dictionary<Direction, List<GameObject>>()
    {
        { Direction.UP, new List<GameObject>()},
        { Direction.NORTH, new List<GameObject>()},
        { Direction.SOUTH, new List<GameObject>()},
        { Direction.EAST, new List<GameObject>()},
        { Direction.WEST, new List<GameObject>()},
        { Direction.STAIRS_ANCHOR, new List<GameObject>()}
    };
    /// <summary>
    /// Raw world position used for all link offsets; the setter does not snap it. GridPosition is
    /// derived from it.
    /// </summary>
    protected Vector3 m_PositionUsedByLinkDetection = Vector3.zero;
    /// <summary>
    /// Snapped grid coordinates; written only through the PositionUsedByLinkDetection setter.
    /// </summary>
    protected Vector3 m_GridPosition = Vector3.zero;

    /// <summary>
    /// The five reachability fields are the only storage for face reachability. STAIRS_ANCHOR, DOWN
    /// and NONE have none and always read as NOT_REACHABLE.
    /// </summary>
    [Tooltip("Tell if the top face of this cube is reachable and how.")]
    [SerializeField]
    private ReachabilityType m_Up    = ReachabilityType.WALK_OR_CLIMB;
    [Tooltip("Tell if the north face of this cube is reachable and how.")]
    [SerializeField]
    private ReachabilityType m_North = ReachabilityType.WALK_OR_CLIMB;
    [Tooltip("Tell if the south face of this cube is reachable and how.")]
    [SerializeField]
    private ReachabilityType m_South = ReachabilityType.WALK_OR_CLIMB;
    [Tooltip("Tell if the east face of this cube is reachable and how.")]
    [SerializeField]
    private ReachabilityType m_East  = ReachabilityType.WALK_OR_CLIMB;
    [Tooltip("Tell if the west face of this cube is reachable and how.")]
    [SerializeField]
    private ReachabilityType m_West  = ReachabilityType.WALK_OR_CLIMB;

    /// <summary>
    /// Only the top face defaults to STONE; the side materials start at the enum default, NONE.
    /// </summary>
    [Tooltip( "Specify the material type of the top face." )][SerializeField]
    private MaterialType m_UpMaterial    = MaterialType.STONE;
    [Tooltip( "Specify the material type of the north face." )][SerializeField]
    private MaterialType m_NorthMaterial;
    [Tooltip( "Specify the material type of the south face." )][SerializeField]
    private MaterialType m_SouthMaterial;
    [Tooltip( "Specify the material type of the east face." )][SerializeField]
    private MaterialType m_EastMaterial;
    [Tooltip( "Specify the material type of the west face." )][SerializeField]
    private MaterialType m_WestMaterial;

    /// <summary>
    /// Stored as struct values. FirstOrDefault hands back a copy, but the Blockers list inside is
    /// shared, so edits made through the copy reach the stored entry. The add and remove methods
    /// act on the first entry for a face.
    /// </summary>
    [Tooltip("Path Link Blockers")]
    [SerializeField]
    private List<PathLinkBlockers> m_PathLinkBlockers = new List< PathLinkBlockers>();

    #endregion //! members declaration

    #region definitions

    #region const vectors 
    /// <summary>
    /// Grid-unit offsets from an origin cube to a destination cube. The first axis is north/south,
    /// y is up/down, and the last is west (+) / east (-). They are the offsets the search keys are
    /// built from.
    /// </summary>
    private static Vector3 OffsetUpEast    = new Vector3(  0,  1, -1 );
    private static Vector3 OffsetUpWest    = new Vector3(  0,  1,  1 );
    private static Vector3 OffsetUpNorth   = new Vector3(  1,  1,  0 );
    private static Vector3 OffsetUpSouth   = new Vector3( -1,  1,  0 );
    private static Vector3 OffsetDownEast  = new Vector3(  0, -1, -1 );
    private static Vector3 OffsetDownWest  = new Vector3(  0, -1,  1 );
    private static Vector3 OffsetDownNorth = new Vector3(  1, -1,  0 );
    private static Vector3 OffsetDownSouth = new Vector3( -1, -1,  0 );
    private static Vector3 OffsetWest      = new Vector3(  0,  0,  1 );
    private static Vector3 OffsetEast      = new Vector3(  0,  0, -1 );
    private static Vector3 OffsetUp        = new Vector3(  0,  1,  0 );
    private static Vector3 OffsetDown      = new Vector3(  0, -1,  0 );
    private static Vector3 OffsetNorth     = new Vector3(  1,  0,  0 );
    private static Vector3 OffsetSouth     = new Vector3( -1,  0,  0 );
    //! BIG JUMP
    private static Vector3 OffsetBigJumpEast  = new Vector3(  0,  0, -2 );
    private static Vector3 OffsetBigJumpWest  = new Vector3(  0,  0,  2 );
    private static Vector3 OffsetBigJumpNorth = new Vector3(  2,  0,  0 );
    private static Vector3 OffsetBigJumpSouth = new Vector3( -2,  0,  0 );

    private static Vector3 OffsetZero         = new Vector3(  0,  0,  0 );
    #endregion //! const vectors

    #region mask accessor
    /// <summary>
    /// Packs directions into search keys. NONE has no entry, so CreateSearchKey throws for it.
    /// </summary>
    public static Dictionary<Direction, DirectionMask> DirectionToMaskDict = new Dictionary<Direction, DirectionMask>()
    {
        { Direction.UP, DirectionMask.UP},
        { Direction.DOWN, DirectionMask.DOWN },
        { Direction.NORTH, DirectionMask.NORTH },
        { Direction.SOUTH,DirectionMask.SOURTH },
        { Direction.EAST, DirectionMask.EAST },
        { Direction.WEST, DirectionMask.WEST },
        { Direction.STAIRS_ANCHOR, DirectionMask.STAIRS_ANCHOR },
    };
    #endregion //! mask accessor

    #region data search

    /// <summary>
    /// Rebuilt from GlobalParameters on every read, so a change there shows up on the next call.
    /// </summary>
    private static CubeSize CubeSizeValue
    {
        get { return new CubeSize() { Horizontal = GlobalParameters.CubeSize, Vertical = GlobalParameters.CubeHeight }; }
    }

    /// <summary>
    /// Move table keyed by (origin face, destination face, offset). From the top face it covers:
    /// walking to a neighbour's top, a two-cell big jump, starting a climb up onto the facing side
    /// of a cube one up and one across, and starting a climb down onto its own side. From a side
    /// face it covers climbing along that face to neighbours, ending a climb on its own top, or
    /// ending it on the top of the cube one down and one out. The rest covers stairs. Static
    /// initializers run in text order, so the offsets and DirectionToMaskDict must stay above this
    /// table. A duplicate key would make the initializer throw.
    /// </summary>
    private static readonly Dictionary<uint, LinkSearchEntry> m_LinkSearchDict = new Dictionary<uint, LinkSearchEntry>()
    {
        {
            CreateSearchKey(Direction.UP, OffsetNorth, Direction.UP),
            new LinkSearchEntry(Direction.UP, Direction.NORTH, Direction.NORTH, OffsetNorth, Direction.UP, PathLink.LinkType.WALK)
        },
        {
            CreateSearchKey(Direction.UP, OffsetBigJumpNorth, Direction.UP),
            new LinkSearchEntry(Direction.UP, Direction.NORTH, Direction.NORTH, OffsetBigJumpNorth, Direction.UP, PathLink.LinkType.BIG_JUMP)
        },
        {
            CreateSearchKey(Direction.UP, OffsetUpNorth, Direction.SOUTH),
            new LinkSearchEntry(Direction.UP, Direction.NORTH, Direction.UP, OffsetUpNorth, Direction.SOUTH, PathLink.LinkType.START_CLIMB_UP)
        },
        {
            CreateSearchKey(Direction.UP, OffsetZero, Direction.NORTH),
            new LinkSearchEntry(Direction.UP, Direction.NORTH, Direction.DOWN, OffsetZero, Direction.NORTH, PathLink.LinkType.START_CLIMB_DOWN)
        },

        {
            CreateSearchKey(Direction.UP, OffsetEast, Direction.UP),
            new LinkSearchEntry(Direction.UP, Direction.EAST, Direction.EAST, OffsetEast, Direction.UP, PathLink.LinkType.WALK)
        },
        {
            CreateSearchKey(Direction.UP, OffsetBigJumpEast, Direction.UP),
            new LinkSearchEntry(Direction.UP, Direction.EAST, Direction.EAST, OffsetBigJumpEast, Direction.UP, PathLink.LinkType.BIG_JUMP)
        },
        {
            CreateSearchKey(Direction.UP, OffsetUpEast, Direction.WEST),
            new LinkSearchEntry(Direction.UP, Direction.EAST, Direction.UP, OffsetUpEast, Direction.WEST, PathLink.LinkType.START_CLIMB_UP)
        },
        {
            CreateSearchKey(Direction.UP, OffsetZero, Direction.EAST),
            new LinkSearchEntry(Direction.UP, Direction.EAST, Direction.DOWN, OffsetZero, Direction.EAST, PathLink.LinkType.START_CLIMB_DOWN)
        },

        {
            CreateSearchKey(Direction.UP, OffsetSouth, Direction.UP),
            new LinkSearchEntry(Direction.UP, Direction.SOUTH, Direction.SOUTH, OffsetSouth, Direction.UP, PathLink.LinkType.WALK)
        },
        {
            CreateSearchKey(Direction.UP, OffsetBigJumpSouth, Direction.UP),
            new LinkSearchEntry(Direction.UP, Direction.SOUTH, Direction.SOUTH, OffsetBigJumpSouth, Direction.UP, PathLink.LinkType.BIG_JUMP)
        },
        {
            CreateSearchKey(Direction.UP, OffsetUpSouth, Direction.NORTH),
            new LinkSearchEntry(Direction.UP, Direction.SOUTH, Direction.UP, OffsetUpSouth, Direction.NORTH, PathLink.LinkType.START_CLIMB_UP)
        },
        {
            CreateSearchKey(Direction.UP, OffsetZero, Direction.SOUTH),
            new LinkSearchEntry(Direction.UP, Direction.SOUTH, Direction.DOWN, OffsetZero, Direction.SOUTH, PathLink.LinkType.START_CLIMB_DOWN)
        },

        {
            CreateSearchKey(Direction.UP, OffsetWest, Direction.UP),
            new LinkSearchEntry(Direction.UP, Direction.WEST, Direction.WEST, OffsetWest, Direction.UP, PathLink.LinkType.WALK)
        },
        {
            CreateSearchKey(Direction.UP, OffsetBigJumpWest, Direction.UP),
            new LinkSearchEntry(Direction.UP, Direction.WEST, Direction.WEST, OffsetBigJumpWest, Direction.UP, PathLink.LinkType.BIG_JUMP)
        },
        {
            CreateSearchKey(Direction.UP, OffsetUpWest, Direction.EAST),
            new LinkSearchEntry(Direction.UP, Direction.WEST, Direction.UP, OffsetUpWest, Direction.EAST, PathLink.LinkType.START_CLIMB_UP)
        },
        {
            CreateSearchKey(Direction.UP, OffsetZero, Direction.WEST),
            new LinkSearchEntry(Direction.UP, Direction.WEST, Direction.DOWN, OffsetZero, Direction.WEST, PathLink.LinkType.START_CLIMB_DOWN)
        },

        {
            CreateSearchKey( Direction.SOUTH, OffsetUp, Direction.SOUTH),
            new LinkSearchEntry(Direction.SOUTH, Direction.UP, Direction.UP, OffsetUp, Direction.SOUTH, PathLink.LinkType.CLIMB)
        },
        {
           CreateSearchKey( Direction.SOUTH, OffsetDown, Direction.SOUTH),
            new LinkSearchEntry(Direction.SOUTH, Direction.DOWN, Direction.DOWN, OffsetDown, Direction.SOUTH, PathLink.LinkType.CLIMB)
        },
        {
            CreateSearchKey(Direction.SOUTH, OffsetWest, Direction.SOUTH),
            new LinkSearchEntry(Direction.SOUTH, Direction.WEST, Direction.WEST, OffsetWest, Direction.SOUTH, PathLink.LinkType.CLIMB)
        },
        {
            CreateSearchKey(Direction.SOUTH, OffsetEast, Direction.SOUTH),
            new LinkSearchEntry(Direction.SOUTH, Direction.EAST, Direction.EAST, OffsetEast, Direction.SOUTH, PathLink.LinkType.CLIMB)
        },
        {
            CreateSearchKey(Direction.SOUTH, OffsetZero, Direction.UP),
            new LinkSearchEntry(Direction.SOUTH, Direction.UP, Direction.NORTH, OffsetZero, Direction.UP, PathLink.LinkType.END_CLIMB_UP)
        },
        {
            CreateSearchKey(Direction.SOUTH, OffsetDownSouth, Direction.UP),
            new LinkSearchEntry(Direction.SOUTH, Direction.DOWN, Direction.SOUTH, OffsetDownSouth, Direction.UP, PathLink.LinkType.END_CLIMB_DOWN)
        },

        {
            CreateSearchKey(Direction.NORTH, OffsetUp, Direction.NORTH),
            new LinkSearchEntry(Direction.NORTH, Direction.UP, Direction.UP, OffsetUp, Direction.NORTH, PathLink.LinkType.CLIMB)
        },
        {
            CreateSearchKey(Direction.NORTH, OffsetDown, Direction.NORTH),
            new LinkSearchEntry(Direction.NORTH, Direction.DOWN, Direction.DOWN, OffsetDown, Direction.NORTH, PathLink.LinkType.CLIMB)
        },
        {
            CreateSearchKey(Direction.NORTH, OffsetWest, Direction.NORTH),
            new LinkSearchEntry(Direction.NORTH, Direction.WEST, Direction.WEST, OffsetWest, Direction.NORTH, PathLink.LinkType.CLIMB)
        },
        {
            CreateSearchKey(Direction.NORTH, OffsetEast, Direction.NORTH),
            new LinkSearchEntry(Direction.NORTH, Direction.EAST, Direction.EAST, OffsetEast, Direction.NORTH, PathLink.LinkType.CLIMB)
        },
        {
            CreateSearchKey(Direction.NORTH, OffsetZero, Direction.UP),
            new LinkSearchEntry(Direction.NORTH, Direction.UP, Direction.SOUTH, OffsetZero, Direction.UP, PathLink.LinkType.END_CLIMB_UP)
        },
        {
            CreateSearchKey(Direction.NORTH, OffsetDownNorth, Direction.UP),
            new LinkSearchEntry(Direction.NORTH, Direction.DOWN, Direction.NORTH, OffsetDownNorth, Direction.UP, PathLink.LinkType.END_CLIMB_DOWN)
        },

        {
            CreateSearchKey(Direction.EAST, OffsetUp, Direction.EAST),
            new LinkSearchEntry(Direction.EAST, Direction.UP, Direction.UP, OffsetUp, Direction.EAST, PathLink.LinkType.CLIMB)
        },
        {
            CreateSearchKey(Direction.EAST, OffsetDown, Direction.EAST),
            new LinkSearchEntry(Direction.EAST, Direction.DOWN, Direction.DOWN, OffsetDown, Direction.EAST, PathLink.LinkType.CLIMB)
        },
        {
            CreateSearchKey(Direction.EAST, OffsetSouth, Direction.EAST),
            new LinkSearchEntry(Direction.EAST, Direction.SOUTH, Direction.SOUTH, OffsetSouth, Direction.EAST, PathLink.LinkType.CLIMB)
        },
        {
            CreateSearchKey(Direction.EAST, OffsetNorth, Direction.EAST),
            new LinkSearchEntry(Direction.EAST, Direction.NORTH, Direction.NORTH, OffsetNorth, Direction.EAST, PathLink.LinkType.CLIMB)
        },
        {
            CreateSearchKey(Direction.EAST, OffsetZero, Direction.UP),
            new LinkSearchEntry(Direction.EAST, Direction.UP, Direction.WEST, OffsetZero, Direction.UP, PathLink.LinkType.END_CLIMB_UP)
        },
        {
            CreateSearchKey(Direction.EAST, OffsetDownEast, Direction.UP),
            new LinkSearchEntry(Direction.EAST, Direction.DOWN, Direction.EAST, OffsetDownEast, Direction.UP, PathLink.LinkType.END_CLIMB_DOWN)
        },

        {
            CreateSearchKey(Direction.WEST, OffsetUp, Direction.WEST),
            new LinkSearchEntry(Direction.WEST, Direction.UP, Direction.UP, OffsetUp, Direction.WEST, PathLink.LinkType.CLIMB)
        },
        {
            CreateSearchKey(Direction.WEST, OffsetDown, Direction.WEST),
            new LinkSearchEntry(Direction.WEST, Direction.DOWN, Direction.DOWN, OffsetDown, Direction.WEST, PathLink.LinkType.CLIMB)
        },
        {
            CreateSearchKey(Direction.WEST, OffsetSouth, Direction.WEST),
            new LinkSearchEntry(Direction.WEST, Direction.SOUTH, Direction.SOUTH, OffsetSouth, Direction.WEST, PathLink.LinkType.CLIMB)
        },
        {
            CreateSearchKey(Direction.WEST, OffsetNorth, Direction.WEST),
            new LinkSearchEntry(Direction.WEST, Direction.NORTH, Direction.NORTH, OffsetNorth, Direction.WEST, PathLink.LinkType.CLIMB)
        },
        {
            CreateSearchKey(Direction.WEST, OffsetZero, Direction.UP),
            new LinkSearchEntry(Direction.WEST, Direction.UP, Direction.EAST, OffsetZero, Direction.UP, PathLink.LinkType.END_CLIMB_UP)
        },
        {
            CreateSearchKey(Direction.WEST, OffsetDownWest, Direction.UP),
            new LinkSearchEntry(Direction.WEST, Direction.DOWN, Direction.WEST, OffsetDownWest, Direction.UP, PathLink.LinkType.END_CLIMB_DOWN)
        },
        {
            CreateSearchKey( Direction.UP, OffsetUpNorth, Direction.STAIRS_ANCHOR),
            new LinkSearchEntry(Direction.UP, Direction.NORTH, Direction.UP, OffsetUpNorth, Direction.STAIRS_ANCHOR, PathLink.LinkType.WALK_UP_STAIRS)
        },
        {
            CreateSearchKey( Direction.UP, OffsetNorth, Direction.STAIRS_ANCHOR),
            new LinkSearchEntry(Direction.UP, Direction.NORTH, Direction.DOWN, OffsetNorth, Direction.STAIRS_ANCHOR, PathLink.LinkType.WALK_DOWN_STAIRS)
        },
        {
            CreateSearchKey( Direction.UP, OffsetUpEast, Direction.STAIRS_ANCHOR),
            new LinkSearchEntry(Direction.UP, Direction.EAST, Direction.UP, OffsetUpEast, Direction.STAIRS_ANCHOR, PathLink.LinkType.WALK_UP_STAIRS)
        },
        {
            CreateSearchKey( Direction.UP, OffsetEast, Direction.STAIRS_ANCHOR),
            new LinkSearchEntry(Direction.UP, Direction.EAST, Direction.DOWN, OffsetEast, Direction.STAIRS_ANCHOR, PathLink.LinkType.WALK_DOWN_STAIRS)
        },
        {
           CreateSearchKey( Direction.UP, OffsetUpSouth, Direction.STAIRS_ANCHOR),
            new LinkSearchEntry(Direction.UP, Direction.SOUTH, Direction.UP, OffsetUpSouth, Direction.STAIRS_ANCHOR, PathLink.LinkType.WALK_UP_STAIRS)
        },
        {
            CreateSearchKey( Direction.UP, OffsetSouth, Direction.STAIRS_ANCHOR),
            new LinkSearchEntry(Direction.UP, Direction.SOUTH, Direction.DOWN, OffsetSouth, Direction.STAIRS_ANCHOR, PathLink.LinkType.WALK_DOWN_STAIRS)
        },
        {
            CreateSearchKey( Direction.UP, OffsetUpWest, Direction.STAIRS_ANCHOR),
            new LinkSearchEntry(Direction.UP, Direction.WEST, Direction.UP, OffsetUpWest, Direction.STAIRS_ANCHOR, PathLink.LinkType.WALK_UP_STAIRS)
        },
        {
            CreateSearchKey( Direction.UP, OffsetWest, Direction.STAIRS_ANCHOR),
            new LinkSearchEntry(Direction.UP, Direction.WEST, Direction.DOWN, OffsetWest, Direction.STAIRS_ANCHOR, PathLink.LinkType.WALK_DOWN_STAIRS)
        },
        {
            CreateSearchKey( Direction.STAIRS_ANCHOR, OffsetUpNorth, Direction.STAIRS_ANCHOR),
            new LinkSearchEntry(Direction.STAIRS_ANCHOR, Direction.NORTH, Direction.UP, OffsetUpNorth, Direction.STAIRS_ANCHOR, PathLink.LinkType.WALK_UP_STAIRS)
        },
        {
            CreateSearchKey( Direction.STAIRS_ANCHOR, OffsetDownNorth, Direction.STAIRS_ANCHOR),
            new LinkSearchEntry(Direction.STAIRS_ANCHOR, Direction.NORTH, Direction.DOWN, OffsetDownNorth,Direction.STAIRS_ANCHOR, PathLink.LinkType.WALK_DOWN_STAIRS)
        },
        {
            CreateSearchKey( Direction.STAIRS_ANCHOR, OffsetUpSouth,Direction.STAIRS_ANCHOR),
            new LinkSearchEntry(Direction.STAIRS_ANCHOR, Direction.SOUTH, Direction.UP, OffsetUpSouth, Direction.STAIRS_ANCHOR, PathLink.LinkType.WALK_UP_STAIRS)
        },
        {
            CreateSearchKey( Direction.STAIRS_ANCHOR, OffsetDownSouth, Direction.STAIRS_ANCHOR),
            new LinkSearchEntry(Direction.STAIRS_ANCHOR, Direction.SOUTH, Direction.DOWN, OffsetDownSouth, Direction.STAIRS_ANCHOR, PathLink.LinkType.WALK_DOWN_STAIRS)
        },
        {   CreateSearchKey( Direction.STAIRS_ANCHOR, OffsetUpEast, Direction.STAIRS_ANCHOR),
            new LinkSearchEntry(Direction.STAIRS_ANCHOR, Direction.EAST, Direction.UP, OffsetUpEast, Direction.STAIRS_ANCHOR, PathLink.LinkType.WALK_UP_STAIRS)
        },
        {   CreateSearchKey( Direction.STAIRS_ANCHOR, OffsetDownEast, Direction.STAIRS_ANCHOR),
            new LinkSearchEntry(Direction.STAIRS_ANCHOR, Direction.EAST, Direction.DOWN, OffsetDownEast, Direction.STAIRS_ANCHOR, PathLink.LinkType.WALK_DOWN_STAIRS)
        },
        {   CreateSearchKey( Direction.STAIRS_ANCHOR, OffsetUpWest, Direction.STAIRS_ANCHOR),
            new LinkSearchEntry(Direction.STAIRS_ANCHOR, Direction.WEST, Direction.UP, OffsetUpWest, Direction.STAIRS_ANCHOR, PathLink.LinkType.WALK_UP_STAIRS)
        },
        {   CreateSearchKey( Direction.STAIRS_ANCHOR, OffsetDownWest, Direction.STAIRS_ANCHOR),
            new LinkSearchEntry(Direction.STAIRS_ANCHOR, Direction.WEST, Direction.DOWN, OffsetDownWest, Direction.STAIRS_ANCHOR, PathLink.LinkType.WALK_DOWN_STAIRS)
        },
        {
            CreateSearchKey( Direction.STAIRS_ANCHOR, OffsetNorth, Direction.UP),
            new LinkSearchEntry(Direction.STAIRS_ANCHOR, Direction.NORTH, Direction.UP, OffsetNorth, Direction.UP, PathLink.LinkType.WALK_UP_STAIRS)
        },
        {
            CreateSearchKey( Direction.STAIRS_ANCHOR, OffsetDownNorth, Direction.UP),
            new LinkSearchEntry(Direction.STAIRS_ANCHOR, Direction.NORTH, Direction.DOWN, OffsetDownNorth,Direction.UP, PathLink.LinkType.WALK_DOWN_STAIRS)
        },
        {
            CreateSearchKey( Direction.STAIRS_ANCHOR, OffsetSouth,Direction.UP),
            new LinkSearchEntry(Direction.STAIRS_ANCHOR, Direction.SOUTH, Direction.UP, OffsetSouth, Direction.UP, PathLink.LinkType.WALK_UP_STAIRS)
        },
        {
            CreateSearchKey( Direction.STAIRS_ANCHOR, OffsetDownSouth, Direction.UP),
            new LinkSearchEntry(Direction.STAIRS_ANCHOR, Direction.SOUTH, Direction.DOWN, OffsetDownSouth,Direction.UP, PathLink.LinkType.WALK_DOWN_STAIRS)
        },
        {   CreateSearchKey( Direction.STAIRS_ANCHOR, OffsetEast, Direction.UP),
            new LinkSearchEntry(Direction.STAIRS_ANCHOR, Direction.EAST, Direction.UP, OffsetEast, Direction.UP, PathLink.LinkType.WALK_UP_STAIRS)
        },
        {   CreateSearchKey( Direction.STAIRS_ANCHOR, OffsetDownEast, Direction.UP),
            new LinkSearchEntry(Direction.STAIRS_ANCHOR, Direction.EAST, Direction.DOWN, OffsetDownEast, Direction.UP, PathLink.LinkType.WALK_DOWN_STAIRS)
        },
        {   CreateSearchKey( Direction.STAIRS_ANCHOR, OffsetWest,Direction.UP),
            new LinkSearchEntry(Direction.STAIRS_ANCHOR, Direction.WEST, Direction.UP, OffsetWest, Direction.UP, PathLink.LinkType.WALK_UP_STAIRS)
        },
        {   CreateSearchKey( Direction.STAIRS_ANCHOR, OffsetDownWest, Direction.UP),
            new LinkSearchEntry(Direction.STAIRS_ANCHOR, Direction.WEST, Direction.DOWN, OffsetDownWest, Direction.UP, PathLink.LinkType.WALK_DOWN_STAIRS)
        }
    };
    #endregion //! data search

    #endregion //! //definitions      

    #region Direction building

    /// <summary>
    /// Returns the direction with the largest dot product with the input; ties go to whichever is
    /// enumerated first. For example, (0.3, 0, 0.8) gives WEST (0.8) over NORTH (0.3). A zero
    /// vector scores 0 everywhere and still yields a real direction, not NONE.
    /// </summary>
    public static Direction GetDirectionFromVector( Vector3 inputDir )
    {
        float westFactor  = Vector3.Dot( FACE_DIRECTIONS[Direction.WEST],  inputDir );
        float eastFactor  = Vector3.Dot( FACE_DIRECTIONS[Direction.EAST],  inputDir );
        float southFactor = Vector3.Dot( FACE_DIRECTIONS[Direction.SOUTH], inputDir );
        float northFactor = Vector3.Dot( FACE_DIRECTIONS[Direction.NORTH], inputDir );
        float upFactor    = Vector3.Dot( FACE_DIRECTIONS[Direction.UP],    inputDir );
        float downFactor  = Vector3.Dot( FACE_DIRECTIONS[Direction.DOWN],  inputDir );

        Dictionary<Direction, float> dict = new System.Collections.Generic.Dictionary<Direction, float>();

        dict.Add( Direction.WEST, westFactor );
        dict.Add( Direction.EAST, eastFactor );
        dict.Add( Direction.SOUTH, southFactor );
        dict.Add( Direction.NORTH, northFactor );
        dict.Add( Direction.UP, upFactor );
        dict.Add( Direction.DOWN, downFactor );

        Direction resultDirection = Direction.NONE;
        float maxFactor = float.MinValue;

        foreach ( var pair in dict )
        {
            if ( pair.Value > maxFactor )
            {
                maxFactor = pair.Value;
                resultDirection = pair.Key;
            }
        }

        return resultDirection;
    }

    #endregion //! Direction building
    
    #region data key builder
    
    /// <summary>
    /// Key layout: origin mask in bits 24-31, destination mask in bits 16-23, offset mask in the
    /// low 16 bits. For example, UP to UP at offset (1,0,0) gives 1&lt;&lt;24 | 1&lt;&lt;16 | 1 =
    /// 0x01010001.
    /// </summary>
    private static uint CreateSearchKey( Direction originFace, Vector3 offset, Direction destFace )
    {
        uint key = 0;
        key |= ( ( uint )DirectionToMaskDict[originFace] ) << 24;
        key |= ( ( uint )DirectionToMaskDict[destFace] ) << 16;
        key |= CreateOffsetMask( offset );

        return key;
    }

    /// <summary>
    /// Same layout, with the offset measured from the two cubes' world detection positions and
    /// scaled by GlobalParameters.InversedCubeDimensions into grid units. Both faces need a cube,
    /// and neither id may be NONE.
    /// </summary>
    private static uint CreateSearchKey( Face origin, Face dest)
    {
        var offset = Vector3.Scale( dest.Cube.PositionUsedByLinkDetection - origin.Cube.PositionUsedByLinkDetection, GlobalParameters.InversedCubeDimensions );

        uint key = 0;
        key |= ( ( uint )DirectionToMaskDict[origin.FaceID] ) << 24;
        key |= ( ( uint )DirectionToMaskDict[dest.FaceID] ) << 16;
        key |= CreateOffsetMask( offset );

        return key;
    }

    /// <summary>
    /// Fixed 0.0001 tolerance, so offsets must already be very close to whole grid steps.
    /// </summary>
    private static bool FloatNearlyEqual( float a, float b )
    {
        return Mathf.Abs( a - b ) < 0.0001;
    }

    /// <summary>
    /// Each axis may only be -2, -1, 0, 1 or 2; any other component makes the whole mask 0, the
    /// same mask a zero offset gives. Per axis, a sign bit marks ±1 or ±2 and a separate bit marks
    /// magnitude 2. For example, (-2,0,0) gives 2|4 = 6 and (0,-1,-1) gives 16|128 = 144. At most
    /// nine bits are used.
    /// </summary>
    private static ushort CreateOffsetMask( Vector3 offset )
    {
        if ( !FloatNearlyEqual( offset.x, +2.0f ) &&
             !FloatNearlyEqual( offset.x, -2.0f ) &&
             !FloatNearlyEqual( offset.x, +1.0f ) &&
             !FloatNearlyEqual( offset.x, -1.0f ) &&
             !FloatNearlyEqual( offset.x, +0.0f ) )
        {
            return 0;
        }

        if ( !FloatNearlyEqual( offset.y, +2.0f ) &&
             !FloatNearlyEqual( offset.y, -2.0f ) &&
             !FloatNearlyEqual( offset.y, +1.0f ) &&
             !FloatNearlyEqual( offset.y, -1.0f ) &&
             !FloatNearlyEqual( offset.y, +0.0f ) )
        {
            return 0;
        }

        if ( !FloatNearlyEqual( offset.z, +2.0f ) &&
             !FloatNearlyEqual( offset.z, -2.0f ) &&
             !FloatNearlyEqual( offset.z, +1.0f ) &&
             !FloatNearlyEqual( offset.z, -1.0f ) &&
             !FloatNearlyEqual( offset.z, +0.0f ) )
        {
            return 0;
        }

        const int OFFSET_X_POS_1 = 1 << 0x0;
        const int OFFSET_X_NEG_1 = 1 << 0x1;
        const int OFFSET_X_2     = 1 << 0x2;

        const int OFFSET_Y_POS_1 = 1 << 0x3;
        const int OFFSET_Y_NEG_1 = 1 << 0x4;
        const int OFFSET_Y_2     = 1 << 0x5;

        const int OFFSET_Z_POS_1 = 1 << 0x6;
        const int OFFSET_Z_NEG_1 = 1 << 0x7;
        const int OFFSET_Z_2     = 1 << 0x8;

        ushort mask = 0;
        mask |= ( ushort )( ( FloatNearlyEqual( offset.x, +1.0f ) || FloatNearlyEqual( offset.x, +2.0f ) ) ? OFFSET_X_POS_1 : ( FloatNearlyEqual( offset.x, -1.0f ) || FloatNearlyEqual( offset.x, -2.0f ) ) ? OFFSET_X_NEG_1 : 0 );
        mask |= ( ushort )( ( FloatNearlyEqual( offset.x, +2.0f ) || FloatNearlyEqual( offset.x, -2.0f ) ) ? OFFSET_X_2 : 0 );
        mask |= ( ushort )( ( FloatNearlyEqual( offset.y, +1.0f ) || FloatNearlyEqual( offset.y, +2.0f ) ) ? OFFSET_Y_POS_1 : ( FloatNearlyEqual( offset.y, -1.0f ) || FloatNearlyEqual( offset.y, -2.0f ) ) ? OFFSET_Y_NEG_1 : 0 );
        mask |= ( ushort )( ( FloatNearlyEqual( offset.y, +2.0f ) || FloatNearlyEqual( offset.y, -2.0f ) ) ? OFFSET_Y_2 : 0 );
        mask |= ( ushort )( ( FloatNearlyEqual( offset.z, +1.0f ) || FloatNearlyEqual( offset.z, +2.0f ) ) ? OFFSET_Z_POS_1 : ( FloatNearlyEqual( offset.z, -1.0f ) || FloatNearlyEqual( offset.z, -2.0f ) ) ? OFFSET_Z_NEG_1 : 0 );
        mask |= ( ushort )( ( FloatNearlyEqual( offset.z, +2.0f ) || FloatNearlyEqual( offset.z, -2.0f ) ) ? OFFSET_Z_2 : 0 );

        return mask;
    }
    #endregion

    #region Path links blockers
    /// <summary>
    /// Remove every occurrence of a blocker from a given face
    /// </summary>
    /// <param name="faceID">Face where the blocker is to be cleared</param> 
    /// <param name="blocker">Specify which direction you want to clear</param>
    public void ClearPathLinkBlockers( Direction faceID, Direction blocker )
    {
        // Removes every copy of blocker from the face's list. If the face has no entry, the
        // default struct has null Blockers and nothing happens. An emptied entry stays in the
        // list.
        var pathBlocker = m_PathLinkBlockers.FirstOrDefault( arg => arg.FaceID == faceID  );

        if ( pathBlocker.Blockers != null )
        {
            pathBlocker.Blockers.RemoveAll( delegate ( Direction match ) { return match == blocker; } );
        }

    }

    /// <summary>
    /// Add a blocker to a link
    /// </summary>
    /// <param name="faceID">Specify in which face the blocker have to be added</param>
    /// <param name="blocker">Specify which direction you want to invalidate</param>
    public void AddPathLinkBlocker( Direction faceID, Direction blocker )
    {

        // With no entry for the face, the default struct comes back with null Blockers, so a new
        // entry is filled in and appended. IndexOf then finds the stored entry by field equality.
        // A repeated blocker is added again rather than merged.
        var pathBlocker = m_PathLinkBlockers.FirstOrDefault( arg => arg.FaceID  == faceID );

        if ( pathBlocker.Blockers == null )
        {
            pathBlocker.FaceID   = faceID;
            pathBlocker.Blockers = new List<Direction>();
            m_PathLinkBlockers.Add( pathBlocker );
        }

        var pathBlockerIndex = m_PathLinkBlockers.IndexOf(pathBlocker);
        m_PathLinkBlockers[pathBlockerIndex].Blockers.Add( blocker );
    }


    /// <summary>
    /// Remove a blocker to a link
    /// </summary>
    /// <param name="faceID">Specify in which face the blocker have to be removed</param>
    /// <param name="blocker">Specify which direction you want to clear</param>
    public void RemovePathLinkBlocker( Direction faceID, Direction blocker )
    {

        // Removes one occurrence of blocker and drops the face's entry once its list is empty.
        PathLinkBlockers pathBlocker = m_PathLinkBlockers.FirstOrDefault( arg => arg.FaceID == faceID );

        if ( pathBlocker.Blockers != null && pathBlocker.Blockers.Contains(blocker) )
        {
            var index = m_PathLinkBlockers.IndexOf( pathBlocker );
            m_PathLinkBlockers[index].Blockers.Remove( blocker );

            if ( m_PathLinkBlockers[index].Blockers.Count == 0 )
            {
                m_PathLinkBlockers.RemoveAt( index );
            }
        }
    }

    #endregion


    #region PathLinks Accessor

    /// <summary>
    /// Scans every Direction value on each call and returns the first face whose reachability is
    /// STAIRS_GROUND_ENTRY. With none, FirstOrDefault gives NONE. GetPathLink compares a stairs
    /// cube's result with the move's ground orientation.
    /// </summary>
    public Direction StairsGroundEntry
    {
        get
        {
            return Enum.GetValues( typeof( Direction ) ).Cast<Direction>().FirstOrDefault( arg => GetReachabilityByFaceID( arg ) == ReachabilityType.STAIRS_GROUND_ENTRY );
        }
    }

    /// <summary>
    /// Seeds the detection and grid positions so lookups by grid position work before any other
    /// code sets them.
    /// </summary>
    protected virtual void Awake()
    {
        SeedPositionFromTransform();
    }

    /// <summary>
    /// Empties only the shared entity index. Per-cube face lists keep their entries, but
    /// GetCubeFaceOwningEntity reports Empty for those entities afterwards, so AddEntityToFace no
    /// longer takes them off their old cube.
    /// </summary>
    public static void Reinit()
    {
        s_AllEntitiesAddedToFace.Clear();
    }

    protected virtual void OnDestroy()
    {
    }

    /// <summary>
    /// If the entity already sits on this face, it can only re-send the add message, with no
    /// reparenting. Otherwise the entity is taken off the face recorded by the shared index, added
    /// here, indexed to this cube and optionally parented under this cube. The remove message then
    /// goes out from the old cube and the add message from this one. Lists are updated before
    /// messages, so handlers see the new state. faceID DOWN throws.
    /// </summary>
    public void AddEntityToFace( GameObject entity, Direction faceID = Direction.UP, bool sendAddRemoveEntityToFaceMessages = true, bool resentAddEntityToFaceMessage = false, bool attachToCube = true )
    {
        if ( m_FaceEntities[faceID].Contains( entity ) )
        {
            if( resentAddEntityToFaceMessage )
            {
                SendAddRemoveFaceEntityMessage( "OnEntityAddedToFace", faceID, entity );
            }
            return;
        }

        var face           = NavigationCube.GetCubeFaceOwningEntity( entity );
        var oldFaceID      = face.FaceID;
        var oldFaceCube    = face.Cube;

        if ( oldFaceCube != null )
        {
            oldFaceCube.m_FaceEntities[oldFaceID].Remove( entity );
        }

        m_FaceEntities[faceID].Add( entity );

        if(s_AllEntitiesAddedToFace.ContainsKey(entity))
        {
            s_AllEntitiesAddedToFace[entity] = this;
        }
        else
        {
            s_AllEntitiesAddedToFace.Add( entity, this );
        }
        
        if ( attachToCube )
        {
            entity.transform.parent = this.transform;
        }

        if ( sendAddRemoveEntityToFaceMessages )
        {
            if ( oldFaceCube != null )
            {
                oldFaceCube.SendAddRemoveFaceEntityMessage( "OnEntityRemovedFromFace", oldFaceID, entity );
            }
            SendAddRemoveFaceEntityMessage( "OnEntityAddedToFace", faceID, entity );
        }
    }
        
    /// <summary>
    /// Looks only in this cube's own face lists; an entity on another cube is left alone. On
    /// detach, an attached NavigationCubeConnector may restore the original parent. If it reports
    /// false, or there is none, the entity goes under the current section of LevelController. The
    /// entity is detached before the list, index and message steps.
    /// </summary>
    public void RemoveEntity( GameObject entity, bool sendAddRemoveEntityToFaceMessages = true, bool detachFromCube = true )
    {
        var faceOwningEntity = m_FaceEntities.FirstOrDefault(arg => arg.Value.Contains( entity ));
       
        // FirstOrDefault over the dictionary yields a default pair with a null list when no face
        // holds the entity.
        if(faceOwningEntity.Value == null)
        {
            return;
        }

        if ( detachFromCube )
        {
            var needsSectionParent = true;
            var cubeConnector      = entity.GetComponent< NavigationCubeConnector >();

            if(cubeConnector != null)
            {
                needsSectionParent = !cubeConnector.ReattachToOriginalParentTransform();
            }

            if ( needsSectionParent)
            {
                entity.transform.parent = MonoSingleton<LevelController>.Instance.CurrentSection.transform;
            }
        }

        m_FaceEntities[faceOwningEntity.Key].Remove( entity );
        s_AllEntitiesAddedToFace.Remove( entity );

        if ( sendAddRemoveEntityToFaceMessages )
        {
            SendAddRemoveFaceEntityMessage( "OnEntityRemovedFromFace", faceOwningEntity.Key, entity );
        }
    }

    /// <summary>
    /// Finds the owning cube through the shared index and delegates to its RemoveEntity; does
    /// nothing for an entity on no face.
    /// </summary>
    public static void RemoveEntityFromItsCurrentFace( GameObject entity, bool sendAddRemoveEntityToFaceMessages = true, bool detachFromCube = true )
    {
        var faceOwningEntity = GetCubeFaceOwningEntity( entity );

        if ( faceOwningEntity.Cube != null )
        {
            faceOwningEntity.Cube.RemoveEntity(entity, sendAddRemoveEntityToFaceMessages, detachFromCube);
        }
    }

    /// <summary>
    /// SendMessageUpwards reaches this cube and its ancestors, and broadcasting on each child
    /// reaches everything currently under the cube. An entity already reparented elsewhere is not
    /// among those receivers. Missing receivers are allowed.
    /// </summary>
    private void SendAddRemoveFaceEntityMessage( string message, Direction faceID, GameObject entity )
    {
        var eventData             = new AddRemoveFaceEntityMessageArgs();
        eventData.Entity          = entity;
        eventData.Face = new Face( this, faceID );

        this.SendMessageUpwards(message, eventData, SendMessageOptions.DontRequireReceiver);

        for(int i = 0; i < transform.childCount; ++i)
        {
            transform.GetChild( i ).BroadcastMessage( message, eventData , SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Returns a copy, so callers may add or remove entities while iterating. DOWN and NONE throw
    /// because they have no list.
    /// </summary>
    public IEnumerable<GameObject> GetEntitiesByFace( Direction faceID )
    {
        return new List<GameObject>( m_FaceEntities[faceID] );
    }

    /// <summary>
    /// Uses the shared index to find the cube, then scans its faces for the entity. Returns Empty
    /// when the entity was never added, was removed, or Reinit ran.
    /// </summary>
    public static Face GetCubeFaceOwningEntity( GameObject entity )
    {
        NavigationCube cube = null;

        if(s_AllEntitiesAddedToFace.TryGetValue(entity, out cube))
        {
            foreach ( var pair in cube.m_FaceEntities )
            {
                if ( pair.Value.Contains( entity ) )
                {
                    return new Face( cube, pair.Key );
                }
            }
        }
        return Face.Empty;
    }

    /// <summary>
    /// Converts the grid cell to world space and returns the GameObject of every collider
    /// overlapping the sphere on the given layers; the result is a lazy query.
    /// </summary>
    public static IEnumerable<GameObject> GetEntitiesInsideCubeSpaceBySphereDetection( Vector3 gridPosition, float searchRadius, int layerMask )
    {
        var worldPositionInAllSpace = ConvertGridPositionToWorld( gridPosition );

        var entities            = Physics.OverlapSphere(worldPositionInAllSpace, searchRadius, layerMask );

        return entities.Select( arg => arg.gameObject );
    }

    /// <summary>
    /// Treats gridPosition as an empty cell and gathers entities on the neighbour faces pointing
    /// into it: the top of the cube below and the facing sides of the four horizontal neighbours.
    /// For example, the cube one step EAST contributes its WEST face. Nothing is taken from a cube
    /// above, since no face list exists for DOWN.
    /// </summary>
    public static List< GameObject > GetEntitiesInsideCubeSpace( Vector3 gridPosition )
    {
        var entities = new List<GameObject>();
        var cube = GetCubeByGridPosAndDir( gridPosition, Direction.DOWN );

        if ( cube != null )
        {
            entities.AddRange( cube.GetEntitiesByFace( Direction.UP ) );
        }

        cube = GetCubeByGridPosAndDir( gridPosition, Direction.EAST );

        if ( cube != null )
        {
            entities.AddRange( cube.GetEntitiesByFace( Direction.WEST ) );
        }

        cube = GetCubeByGridPosAndDir( gridPosition, Direction.WEST );

        if ( cube != null )
        {
            entities.AddRange( cube.GetEntitiesByFace( Direction.EAST ) );
        }

        cube = GetCubeByGridPosAndDir( gridPosition, Direction.NORTH );

        if ( cube != null )
        {
            entities.AddRange( cube.GetEntitiesByFace( Direction.SOUTH ) );
        }

        cube = GetCubeByGridPosAndDir( gridPosition, Direction.SOUTH );

        if ( cube != null )
        {
            entities.AddRange( cube.GetEntitiesByFace( Direction.NORTH ) );
        }

        return entities;
    }

    public static  bool AreTheyOnSameFace( GameObject entityA, GameObject entityB )
    {
        var faceEntity1 = NavigationCube.GetCubeFaceOwningEntity( entityA );
        var faceEntity2 = NavigationCube.GetCubeFaceOwningEntity( entityB );

        // Two entities on no face both yield Empty and compare equal, so the cube check keeps that
        // case false.
        return faceEntity1.Equals( faceEntity2 ) && faceEntity1.Cube != null;
    }

    /// <summary>
    /// Uses the closest Section above obj and returns every NavigationCube under it that
    /// GetComponentsInChildren finds by default, including obj's own cube. Returns an empty
    /// sequence when there is no Section.
    /// </summary>
    public static IEnumerable<NavigationCube> GetCubesInSameSection(GameObject obj)
    {
        var section = obj.GetComponentInParent< Section >();
        if ( section == null )
        {
            return Enumerable.Empty< NavigationCube >() ;
        }

        return section.GetComponentsInChildren< NavigationCube >();
    }

    /// <summary>
    /// The setter stores the raw value, marks it as modified for the load handlers and recomputes
    /// the grid coordinates. For example, with a horizontal size of 2 and a vertical size of 1,
    /// (3.1, 0.4, -1.2) snaps to (4, 0, -2) and gives grid (2, 0, -1).
    /// </summary>
    public Vector3 PositionUsedByLinkDetection
    {
        get { return m_PositionUsedByLinkDetection; }
        set
        {
            m_PositionUsedByLinkDetection = value;
            m_WasPositionUsedByLinkDetectionModified = true;
            m_GridPosition                = ConvertWorldPositionToGridCoord( value );
        }
    }
 
    /// <summary>
    /// The setter takes grid units: it scales them to world size, snaps, and stores the result
    /// through PositionUsedByLinkDetection. A fractional grid value is therefore rounded to a cell.
    /// The transform is not moved.
    /// </summary>
    public Vector3 GridPosition
    {
        get
        {
            return m_GridPosition;
        }
        set
        {
            value = Vector3.Scale(value, (Vector3)CubeSizeValue);
            PositionUsedByLinkDetection = SnapPositionToGrid( value );
        }
    }

    /// <summary>
    /// Mirrors the BoxCollider's enabled flag. Cubes that cannot be detected are skipped by grid
    /// lookups, by SearchLink and by link filtering, and do not cover a face in GetPathLink.
    /// </summary>
    public bool CanBeDetected
    {
        get
        {
            return GetComponent< BoxCollider >().enabled;
        }
        set
        {
            GetComponent< BoxCollider >().enabled = value;
        }
    }

    /// <summary>
    /// Copies the transform position into the detection position, which also sets the modified
    /// flag.
    /// </summary>
    public void SeedPositionFromTransform()
    {
        PositionUsedByLinkDetection = transform.position;
    }

#region Getters / Setters

    /// <summary>
    /// Only the five standing faces have stored values; any other id reads NOT_REACHABLE.
    /// </summary>
    public ReachabilityType GetReachabilityByFaceID( Direction faceID )
    {
        switch ( faceID )
        {
        case Direction.UP   : return m_Up;
        case Direction.NORTH: return m_North;
        case Direction.SOUTH: return m_South;
        case Direction.EAST : return m_East;
        case Direction.WEST : return m_West;
        default             : return ReachabilityType.NOT_REACHABLE;
        }
    }

    /// <summary>
    /// Order is UP, NORTH, SOUTH, EAST, WEST, then STAIRS_ANCHOR. The first-match searches in
    /// GetPathLinkToTargetCube follow this order. A face marked STAIRS_GROUND_ENTRY is left out and
    /// replaced by a single STAIRS_ANCHOR entry.
    /// </summary>
    public IEnumerable< Direction > GetValidFaceList()
    {
        var dirs = new List< Direction >();

        if ( m_Up    != ReachabilityType.NOT_REACHABLE && m_Up    != ReachabilityType.STAIRS_GROUND_ENTRY )
            dirs.Add( Direction.UP );
        if ( m_North != ReachabilityType.NOT_REACHABLE && m_North != ReachabilityType.STAIRS_GROUND_ENTRY )
            dirs.Add( Direction.NORTH );
        if ( m_South != ReachabilityType.NOT_REACHABLE && m_South != ReachabilityType.STAIRS_GROUND_ENTRY )
            dirs.Add( Direction.SOUTH );
        if ( m_East  != ReachabilityType.NOT_REACHABLE && m_East  != ReachabilityType.STAIRS_GROUND_ENTRY )
            dirs.Add( Direction.EAST );
        if ( m_West  != ReachabilityType.NOT_REACHABLE && m_West  != ReachabilityType.STAIRS_GROUND_ENTRY )
            dirs.Add( Direction.WEST );
        if(m_West == ReachabilityType.STAIRS_GROUND_ENTRY ||
           m_Up == ReachabilityType.STAIRS_GROUND_ENTRY ||
           m_South == ReachabilityType.STAIRS_GROUND_ENTRY ||
           m_East == ReachabilityType.STAIRS_GROUND_ENTRY ||
           m_North == ReachabilityType.STAIRS_GROUND_ENTRY)
        {
            dirs.Add( Direction.STAIRS_ANCHOR);
        }

        return dirs;
    }
   
    /// <summary>
    /// Ids without a reachability field are ignored.
    /// </summary>
    public void SetReachabilityByFaceID( Direction faceID, ReachabilityType reachability )
    {
        switch ( faceID )
        {
            case Direction.UP: m_Up = reachability;
                break;
            case Direction.NORTH: m_North = reachability;
                break;
            case Direction.SOUTH: m_South = reachability;
                break;
            case Direction.EAST: m_East = reachability;
                break;
            case Direction.WEST: m_West = reachability;
                break;
        }
    }

    /// <summary>
    /// Same mapping as GetReachabilityByFaceID; unknown ids give NONE.
    /// </summary>
    public MaterialType GetMaterialByFaceID( Direction faceID )
    {
        switch ( faceID )
        {
            case Direction.UP: return m_UpMaterial;
            case Direction.NORTH: return m_NorthMaterial;
            case Direction.SOUTH: return m_SouthMaterial;
            case Direction.EAST: return m_EastMaterial;
            case Direction.WEST: return m_WestMaterial;
            default: return MaterialType.NONE;
        }
    }
#endregion

    /// <summary>
    /// Tries every valid origin face against every valid face of every nearby cube. The nearby set
    /// includes this cube itself, which is how zero-offset moves such as starting a climb down are
    /// found. The result can hold several links to the same cube.
    /// </summary>
    public IEnumerable<PathLink> GetPathLinks( PathLinksSearchMask searchMask = 0, IEnumerable<GameObject> blockingEntitiesToIgnore = null )
    {
        var links = new List<PathLink>();
        var searchBigJump = ( ( searchMask & PathLinksSearchMask.BIG_JUMP ) == PathLinksSearchMask.BIG_JUMP );
        // A lazy query; it is re-evaluated each time the inner loop walks it.
        var surroundingCubes = GetSurroundingCubes( searchBigJump );

        foreach ( var originDir in GetValidFaceList() )
        {
            foreach ( var outerCube in surroundingCubes )
            {
                foreach ( var outerDir in outerCube.GetValidFaceList() )
                {
                    var pathLink = GetPathLink( originDir, outerCube, outerDir, searchMask, blockingEntitiesToIgnore );
                    if ( !pathLink.Equals( PathLink.Empty ) )
                    {
                        links.Add( pathLink );
                    }
                }
            }
        }
        return links;
    }

    /// <summary>
    /// Same search as the overload above, restricted to one origin face, which is used even if
    /// GetValidFaceList would skip it.
    /// </summary>
    public IEnumerable<PathLink> GetPathLinks(PathLinksSearchMask searchMask, Direction originFaceID, IEnumerable<GameObject> blockingEntitiesToIgnore = null )
    {
        var links = new List<PathLink>();
        bool searchBigJump = ( ( searchMask & PathLinksSearchMask.BIG_JUMP ) == PathLinksSearchMask.BIG_JUMP );
        var surroundingCubes = GetSurroundingCubes( searchBigJump );
        foreach ( var outerCube in surroundingCubes )
        {
            foreach ( var outerDir in outerCube.GetValidFaceList() )
            {
                var pathLink = GetPathLink(originFaceID, outerCube, outerDir, searchMask, blockingEntitiesToIgnore );
                if ( !pathLink.Equals( PathLink.Empty ) )
                {
                    links.Add( pathLink );
                }
            }
        }

        return links;
    }

    /// <summary>
    /// Core link test: each step below can reject with Empty, downgrade the type, or mark the link
    /// BLOCKED.
    /// </summary>
    public PathLink GetPathLink( Direction originFaceID, NavigationCube destCube, Direction destFaceID, PathLinksSearchMask searchMask = 0, IEnumerable<GameObject> blockingEntitiesToIgnore = null )
    {
        // A face marked STAIRS_GROUND_ENTRY is searched as the stairs anchor, since the table keys
        // stairs moves by STAIRS_ANCHOR.
        if ( GetReachabilityByFaceID( originFaceID ) == ReachabilityType.STAIRS_GROUND_ENTRY )
        {
            originFaceID = Direction.STAIRS_ANCHOR;
        }

        if ( destCube == null )
        {
            return PathLink.Empty;
        }

        bool notReachable = ( ( searchMask & PathLinksSearchMask.NOT_REACHABLE ) == PathLinksSearchMask.NOT_REACHABLE );
        var destFaceReachability =  destCube.GetReachabilityByFaceID( destFaceID );

        // A stairs anchor always reads NOT_REACHABLE, so it is exempt from this check.
        if ( !notReachable && destFaceID != Direction.STAIRS_ANCHOR && destFaceReachability == ReachabilityType.NOT_REACHABLE )
        {
            return PathLink.Empty;
        }

        var searchBigJump = ( ( searchMask & PathLinksSearchMask.BIG_JUMP ) == PathLinksSearchMask.BIG_JUMP );
        // Grid-unit offset between the cubes. For example, with a horizontal size of 2, a world
        // difference of (2,0,0) becomes (1,0,0) when the inverse dimensions are one over the cell
        // size.
        Vector3 offset    = Vector3.Scale( destCube.PositionUsedByLinkDetection - this.PositionUsedByLinkDetection, GlobalParameters.InversedCubeDimensions );
        // Squared length above 2, the length of a one-step diagonal like (0,-1,-1), marks a
        // two-cell move; (2,0,0) gives 4, while (1,1,0) gives exactly 2 and does not count.
        var isBigJump     = ( offset.sqrMagnitude > OffsetDownWest.sqrMagnitude );

        if ( !searchBigJump && isBigJump )
        {
            return PathLink.Empty;
        }

        uint key = CreateSearchKey( originFaceID, offset, destFaceID);

        if ( !m_LinkSearchDict.ContainsKey( key ) )
        {
            return PathLink.Empty;
        }
        // Rejects the move when the origin face lists the entry's travel direction as a blocker.
        if ( m_PathLinkBlockers.Any( arg => arg.FaceID == originFaceID && arg.Blockers.Contains( m_LinkSearchDict[key].Direction ) ) )
        {
            return PathLink.Empty;
        }

        // Ground orientation is the travel direction, reversed for rising moves. For example, a
        // NORTH entry with Axis UP gives SOUTH and one with Axis DOWN gives NORTH. A stairs cube
        // must report this face as its StairsGroundEntry.
        var originFaceForGroundOrientation = (m_LinkSearchDict[key].Axis == Direction.UP)? GetOppositeDirection(m_LinkSearchDict[key].Direction) : m_LinkSearchDict[key].Direction;

        // Starting from a stairs anchor is only allowed in the orientation the stairs were set up
        // for.
        if(originFaceID == Direction.STAIRS_ANCHOR && StairsGroundEntry != originFaceForGroundOrientation)
        {
            return PathLink.Empty;
        }

        var pathLink                 = new PathLink();
        pathLink.OriginFace          = new Face( this,            originFaceID );
        pathLink.DestinationFace     = new Face( destCube,        destFaceID   );

        // When either face is unreachable and neither end is a stairs anchor, the link comes back
        // with both faces set and type NONE. That link skips the blocker, cover and mask checks
        // below.
        if ( originFaceID != Direction.STAIRS_ANCHOR && pathLink.DestinationFace.FaceID != Direction.STAIRS_ANCHOR && !IsLinkReachable( pathLink ) )
        {
            return pathLink;
        }

        pathLink.LinkTypeValue       = m_LinkSearchDict[key].LinkType;
        // Entering a stairs anchor needs the destination stairs to face the same ground
        // orientation.
        if ( pathLink.DestinationFace.FaceID == Direction.STAIRS_ANCHOR && pathLink.DestinationFace.Cube.StairsGroundEntry != originFaceForGroundOrientation )
        {
            return PathLink.Empty;
        }
        // A level table WALK becomes JUMP unless both ends are WALK_OR_CLIMB or FIRE; for example,
        // a LION_CLIMB or JUMP end turns the walk into a jump.
        if ( m_LinkSearchDict[key].LinkType == PathLink.LinkType.WALK )
        {
            // check end destination face
            var endFace = pathLink.DestinationFace;
            var startReachability = this.GetReachabilityByFaceID( originFaceID );
            var endReachability = endFace.Cube.GetReachabilityByFaceID( endFace.FaceID );

            bool walkable = ( startReachability == ReachabilityType.WALK_OR_CLIMB || startReachability == ReachabilityType.FIRE ) && ( endReachability == ReachabilityType.WALK_OR_CLIMB || endReachability == ReachabilityType.FIRE );
            pathLink.LinkTypeValue = walkable ? PathLink.LinkType.WALK : PathLink.LinkType.JUMP;
        }

        // Entities listed in blockingEntitiesToIgnore are excluded; any remaining BlockingEntity
        // that blocks its tile marks the link BLOCKED.
        var blockingEntities = pathLink.DestinationFace.GetEntities<BlockingEntity>().Where( arg => blockingEntitiesToIgnore == null || !blockingEntitiesToIgnore.Contains( arg.gameObject ) );
        foreach(var blockingEntity in blockingEntities)
        {
            if(blockingEntity.IsBlockingTile(Vector3.zero))
            {
                pathLink.LinkTypeValue = PathLink.LinkType.BLOCKED;
                break;
            }
        }

        // Links that are still open, and not stairs moves, are blocked when a detectable cube sits
        // in the cell in front of the destination face. For example, walking onto the top of a
        // cube at (1,0,0) checks (1,1,0).
        if ( pathLink.LinkTypeValue != PathLink.LinkType.BLOCKED
            && pathLink.LinkTypeValue != PathLink.LinkType.WALK_DOWN_STAIRS
            && pathLink.LinkTypeValue != PathLink.LinkType.WALK_UP_STAIRS
            && pathLink.LinkTypeValue != PathLink.LinkType.NONE)
        {
            var positionAwayFromFace = pathLink.DestinationFace.GetGridPositionAwayFromFace();
            var cubeAwayFromFace = GetCubeByGridPosition( positionAwayFromFace );

            if ( cubeAwayFromFace != null && cubeAwayFromFace.CanBeDetected )
            {
                pathLink.LinkTypeValue = PathLink.LinkType.BLOCKED;
            }
            else if ( searchBigJump && isBigJump )
            {
                // A big jump also needs its midpoint free. For example, tops at (0,0,0) and
                // (2,0,0) give cells (0,1,0) and (2,1,0), whose rounded average (1,1,0) must hold
                // no detectable cube; otherwise the link is dropped, not marked BLOCKED.
                var originFaceAwayFromFaceGridPos = pathLink.OriginFace.GetGridPositionAwayFromFace();
                var averagePositionGridPosition   = ( originFaceAwayFromFaceGridPos + positionAwayFromFace ) * 0.5f;
                averagePositionGridPosition       = new Vector3( Mathf.Round( averagePositionGridPosition.x ), Mathf.Round( averagePositionGridPosition.y ), Mathf.Round( averagePositionGridPosition.z ) );
                var averageGridPositionCube = NavigationCube.GetCubeByGridPosition( averagePositionGridPosition );

                if ( averageGridPositionCube != null && averageGridPositionCube.CanBeDetected )
                {
                    return PathLink.Empty;
                }
            }
        }

        if ( !IsLinkCompatibleSearchMask( pathLink, searchMask ) )
        {
            return PathLink.Empty;
        }

        // In a big-jump search, any blocking entity on the destination cube's top face drops the
        // link, whichever face it targets. Outside that search, BIG_JUMP links are refused.
        if ( searchBigJump )
        {
            if(pathLink.DestinationFace.Cube.GetEntitiesByFace( NavigationCube.Direction.UP ).Any( arg =>
            {
                var blocker = arg.GetComponent<BlockingEntity>();
                return blocker != null && blocker.IsBlockingTile( Vector3.zero );
            }))
            {
                return PathLink.Empty;
            }
        }
        else if( pathLink.LinkTypeValue == PathLink.LinkType.BIG_JUMP )
        {
            return PathLink.Empty;
        }

        return pathLink;
    }

    /// <summary>
    /// Keeps a link only if its destination cube exists and can be detected. NONE links need the
    /// NOT_REACHABLE flag, LION_CLIMB destinations need COMPANION_CLIMB, and FIRE destinations need
    /// FIRE.
    /// </summary>
    private static bool IsLinkCompatibleSearchMask(PathLink link, PathLinksSearchMask searchMask)
    {
        var excludesNotReachable = ( searchMask & PathLinksSearchMask.NOT_REACHABLE ) == 0;
        var companionClimb = ( searchMask & PathLinksSearchMask.COMPANION_CLIMB ) == PathLinksSearchMask.COMPANION_CLIMB;
        var fire = ( searchMask & PathLinksSearchMask.FIRE ) == PathLinksSearchMask.FIRE;

        return link.DestinationFace.Cube &&
            link.DestinationFace.Cube.CanBeDetected &&
            !( excludesNotReachable && (link.LinkTypeValue == PathLink.LinkType.NONE) ) &&
            !( !companionClimb && link.DestinationFace.Cube.GetReachabilityByFaceID( link.DestinationFace.FaceID ) == ReachabilityType.LION_CLIMB ) &&
            !( !fire && link.DestinationFace.Cube.GetReachabilityByFaceID( link.DestinationFace.FaceID ) == ReachabilityType.FIRE );
    }
    
    /// <summary>
    /// Returns the first non-empty link, trying origin faces in GetValidFaceList order and target
    /// faces in the same order; Empty if none. targetCube must not be null here.
    /// </summary>
    public PathLink GetPathLinkToTargetCube( NavigationCube targetCube, PathLinksSearchMask searchMask = 0, IEnumerable<GameObject> blockingEntitiesToIgnore = null )
    {
        var result = PathLink.Empty;

        foreach ( var origin in GetValidFaceList() )
        foreach ( var outer in targetCube.GetValidFaceList() )
        {
            result = GetPathLink( origin, targetCube, outer, searchMask, blockingEntitiesToIgnore );
            if ( !result.Equals( PathLink.Empty ) )
            {
                return result;
            }
        }

        return result;
    }

    /// <summary>
    /// Fixed origin face; a null target gives Empty. Target faces are tried in GetValidFaceList
    /// order and the first non-empty link wins.
    /// </summary>
    public PathLink GetPathLinkToTargetCube( NavigationCube targetCube, Direction originFaceID, PathLinksSearchMask searchMask = 0, IEnumerable<GameObject> blockingEntitiesToIgnore = null )
    {
        if ( targetCube == null )
        {
            return PathLink.Empty;
        }

        var result = PathLink.Empty;

        foreach ( var faceID in targetCube.GetValidFaceList() )
        {
            result = GetPathLink( originFaceID, targetCube, faceID, searchMask, blockingEntitiesToIgnore );
            if ( !result.Equals( PathLink.Empty ) )
            {
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Direct lookup with no same-face shortcut; Face.GetPathLinkToTargetCubeFace adds that.
    /// </summary>
    public PathLink GetPathLinkToTargetCubeFace( Face targetFace, Direction originFaceID, PathLinksSearchMask searchMask = 0, IEnumerable<GameObject> blockingEntitiesToIgnore = null )
    {
        return GetPathLink( originFaceID, targetFace.Cube, targetFace.FaceID, searchMask, blockingEntitiesToIgnore );
    }

    /// <summary>
    /// Looks one grid step away in the current section. Two-cell targets are never reached this
    /// way, whatever the mask. A missing cube gives Empty through the null check of the overload.
    /// </summary>
    public PathLink GetPathLinkByDirection( Direction originFaceID, Direction direction, PathLinksSearchMask searchMask = 0, IEnumerable<GameObject> blockingEntitiesToIgnore = null )
    {
        var vect   = FACE_DIRECTIONS[direction];
        var cube = GetCubeByGridPosition( GridPosition + vect);

        return GetPathLinkToTargetCube(cube, originFaceID, searchMask, blockingEntitiesToIgnore);
    }

    /// <summary>
    /// Snaps the vector to its dominant direction first; see GetDirectionFromVector for ties and
    /// zero vectors.
    /// </summary>
    public PathLink GetPathLinkByDirection( Direction originFaceID, Vector3 direction, PathLinksSearchMask searchMask = 0, IEnumerable<GameObject> blockingEntitiesToIgnore = null )
    {
        var direct = GetDirectionFromVector( direction );

        return GetPathLinkByDirection( originFaceID, direct, searchMask, blockingEntitiesToIgnore );
    }

    /// <summary>
    /// With matching face ids, the direction comes from the world vector between the cubes; for
    /// example, top to top one step north gives NORTH. Otherwise the table row supplies its travel
    /// direction, or NONE when no row matches.
    /// </summary>
    public static Direction GetDirectionFromOriginToDestinationFaceID( Face origin, Face destination )
    {
        if ( origin.FaceID == destination.FaceID )
        {
            var vector = destination.Cube.PositionUsedByLinkDetection - origin.Cube.PositionUsedByLinkDetection;
            return NavigationCube.GetDirectionFromVector( vector );
        }

        var key = NavigationCube.CreateSearchKey( origin, destination );

        if ( m_LinkSearchDict.ContainsKey( key ) )
        {
            return m_LinkSearchDict[key].Direction;
        }

        return Direction.NONE;
    }

    /// <summary>
    /// A face counts as reachable unless it is NOT_REACHABLE or STAIRS_GROUND_ENTRY; both ends must
    /// pass.
    /// </summary>
    private bool IsLinkReachable( PathLink link )
    {
        var reachable = new Func<NavigationCube, Direction, bool>( (cube, faceID) =>
        {
            var reach = cube.GetReachabilityByFaceID( faceID );
            return reach != ReachabilityType.NOT_REACHABLE && reach != ReachabilityType.STAIRS_GROUND_ENTRY;
        } );


        if ( !reachable( link.OriginFace.Cube, link.OriginFace.FaceID ) )
        {
            return false;
        }
        var end = link.DestinationFace;
        var endFaceID = end.FaceID;
        var endCube = end.Cube;

        if ( !reachable( endCube, endFaceID ) )
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// adjacentCubePosition arrives as a grid offset and leaves as the world position it was turned
    /// into, since it is passed by ref. The returned link has no type set. Its faces are filled in
    /// only when a detectable surrounding cube snaps to that position; otherwise the link equals
    /// Empty.
    /// </summary>
    private PathLink SearchLink(ref Vector3 adjacentCubePosition, Direction adjacentFaceID, Direction originFaceID, IEnumerable<NavigationCube> surroundingCubes )
    {
        adjacentCubePosition            = Vector3.Scale( adjacentCubePosition, (Vector3)CubeSizeValue ) + this.PositionUsedByLinkDetection;
        // Ref parameters cannot be captured by a lambda, so the position is copied to a local
        // first.
        var adjacentCubePositionLambda  = adjacentCubePosition;
        var adjacentCube                = surroundingCubes.FirstOrDefault( arg => arg.CanBeDetected && NavigationCube.AreCoordinatesAlmostEqual( adjacentCubePositionLambda, arg.PositionUsedByLinkDetection ) );

        var currentPathLink            = new PathLink();

        if ( adjacentCube != null )
        {
            currentPathLink.OriginFace        = new Face( this, originFaceID );
            currentPathLink.DestinationFace   = new Face( adjacentCube, adjacentFaceID );
        }

        return currentPathLink;
    }

    /// <summary>
    /// Tests the world position one cube size in front of the face against every given cube by
    /// snapped equality, whether or not those cubes can be detected.
    /// </summary>
    private static bool IsFaceCoveredByAnotherCube( Face face, IEnumerable<NavigationCube> surroundingCubes )
        {
            var positionOverCube = face.Cube.PositionUsedByLinkDetection + Vector3.Scale( FACE_DIRECTIONS[face.FaceID], (Vector3)CubeSizeValue );

            return surroundingCubes.Any( arg => NavigationCube.AreCoordinatesAlmostEqual( arg.PositionUsedByLinkDetection, positionOverCube ) );
        }

        /// <summary>
        /// Returns cubes of the same section within 1.44 or 2.88 horizontal cube sizes, compared
        /// squared. With size 1, the 1.44 radius (2.07 squared) keeps straight and flat or vertical
        /// diagonal neighbours (squares 1 and 2) but not corner diagonals (3). The 2.88 radius
        /// (8.29 squared) reaches (2,2,0) at 8. This cube is included.
        /// </summary>
        private IEnumerable<NavigationCube> GetSurroundingCubes( bool searchBigJump )
        {
            var squaredSearchDistance = (searchBigJump ? (CubeSizeValue.Horizontal  * 2.88f) : (CubeSizeValue.Horizontal * 1.44f));
            squaredSearchDistance *= squaredSearchDistance;
            
            // Lazy: the section search and distance filter re-run each time the result is
            // enumerated.
            var results = NavigationCube.GetCubesInSameSection(gameObject).Where( arg => ( arg.PositionUsedByLinkDetection - PositionUsedByLinkDetection ).sqrMagnitude <= squaredSearchDistance );

            return results;
        }

        /// <summary>
        /// Searches the current section of LevelController, not the caller's own section. It
        /// returns the first detectable, active cube whose grid position matches, or null when
        /// there is no section, no cube list or no match.
        /// </summary>
        public static NavigationCube GetCubeByGridPosition( Vector3 gridPosition )
        {
            var section = MonoSingleton<LevelController>.Instance.CurrentSection;
            if(section != null)
            {
                var cubes = section.AllNavigationCubes;
                if ( cubes != null )
                {
                    var foundCube = cubes.FirstOrDefault( 
                        arg => 
                            arg.CanBeDetected && 
                            arg.gameObject.activeInHierarchy && 
                            arg.GridPosition == gridPosition );

                    return foundCube;
                }
            }
            return null;

        }

    /// <summary>
    /// Cube one grid step from gridPosition in dir; NONE and STAIRS_ANCHOR look up gridPosition
    /// itself.
    /// </summary>
    public static NavigationCube GetCubeByGridPosAndDir(Vector3 gridPosition, Direction dir)
    {
        return GetCubeByGridPosition( gridPosition + FACE_DIRECTIONS[dir] );
    }

    /// <summary>
    /// As GetCubeByGridPosAndDir, starting from cube's grid position; cube must not be null.
    /// </summary>
    public static NavigationCube GetCubeByCubeAndDir(NavigationCube cube, Direction dir)
    {
        return GetCubeByGridPosition( cube.GridPosition + FACE_DIRECTIONS[dir]);
    }

    /// <summary>
    /// Floors the cell index and adds the rounded fraction. For example, 3.1 with size 2 gives
    /// 1.55, then 1 + round(0.55) = 2, then 4. Mathf.Round sends an exact 0.5 fraction to 0, so a
    /// point exactly halfway snaps to the lower cell.
    /// </summary>
    private static float SnapValueToGrid(float value, float gridSize)
    {
        var relativeGrid = value / gridSize;
        var flooredGrid  = Mathf.Floor( relativeGrid );

        return ( flooredGrid + Mathf.Round( relativeGrid - flooredGrid ) ) * gridSize;
    }

    /// <summary>
    /// x and z snap to the horizontal size and y to the vertical size; the result stays in world
    /// units.
    /// </summary>
    public static Vector3 SnapPositionToGrid( Vector3 position )
    {
        position.x = SnapValueToGrid( position.x, CubeSizeValue.Horizontal);
        position.y = SnapValueToGrid( position.y, CubeSizeValue.Vertical  );
        position.z = SnapValueToGrid( position.z, CubeSizeValue.Horizontal);

        return position;
    }

    /// <summary>
    /// Snaps first, then divides by cell size, so the result is whole grid coordinates, such as
    /// world (4,0,-2) with sizes 2 and 1 giving (2,0,-1).
    /// </summary>
    public static Vector3 ConvertWorldPositionToGridCoord(Vector3 position)
    {
        var snapValue = SnapPositionToGrid( position );
        return new Vector3( snapValue.x / CubeSizeValue.Horizontal, snapValue.y / CubeSizeValue.Vertical, snapValue.z / CubeSizeValue.Horizontal );
    }

    /// <summary>
    /// Plain scaling with no snapping, so fractional grid input stays fractional.
    /// </summary>
    public static Vector3 ConvertGridPositionToWorld(Vector3 gridPosition)
    {
        return Vector3.Scale( gridPosition, (Vector3)CubeSizeValue );
    }

    /// <summary>
    /// Unit face direction times scale; it does not take the cube size into account.
    /// </summary>
    public static Vector3 GetFaceOffsetInWorldPosition(Direction direction, float scale = 1)
    {
        return FACE_DIRECTIONS[direction] * scale;
    }

    /// <summary>
    /// True when both points snap to the same grid point; with a horizontal size of 2, x values 3.1
    /// and 4.9 both snap to 4.
    /// </summary>
    public static bool AreCoordinatesAlmostEqual(Vector3 a, Vector3 b)
    {
        return ( NavigationCube.SnapPositionToGrid( a ) == NavigationCube.SnapPositionToGrid( b ) );
    }

    /// <summary>
    /// Clears the flag so the next handler can tell whether loading assigned the position in
    /// between.
    /// </summary>
    private void OnBeforeLoadLevelEntitiesState( bool isCurrentSection )
    {
        m_WasPositionUsedByLinkDetectionModified = false;
    }

    /// <summary>
    /// If nothing set PositionUsedByLinkDetection since the flag was cleared, the position is read
    /// again from the transform.
    /// </summary>
    private void OnLevelEntitiesStateDataLoaded( bool isCurrentSection )
    {
        if(!m_WasPositionUsedByLinkDetectionModified)
        {
            SeedPositionFromTransform();
        }
    }
#endregion
}
