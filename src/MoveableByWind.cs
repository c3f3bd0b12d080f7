/*
 * Computes the cell-by-cell path along which active wind sources push this entity across the
 * navigation cube grid, and then plays that path back. OnTurnThink builds a path for a turn stage
 * through CalculateBlewPath, CalculateBlowPathFor and GetNextCubePassableStatus, and registers the
 * entity on each landing face while planning. OnTurnAction then arms a coroutine that waits until
 * the entity stands on the cached starting cell. After that, nodes are taken from the front of the
 * stage's list by ToNextNode, either each frame from Update or by outside animation code. When the
 * list runs dry the end delegates fire, and the death skill is told to run its after-move step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Even if "IsMovingByAnimation" is true, when been blow away by wind, we still calculate move path, and set its face in navigation.
/// So other entities can be aware this entity is on this face.
/// When wind move is being play by animator, call OnTurnAction to setup averything
/// When animation move is done, call ToNextNode to setup next path move
/// When the entire animation is done, call IsWindMoveFinished to check that the wind move is over
/// </summary>
[RequireComponent(typeof(FightAndDeathSkill), typeof(FallingEntity))]
public class MoveableByWind : MonoBehaviour, LevelController.ILevelEntity
{
    /// <summary>
    /// Tolerance used in three places: for arrival at a node's target, as slack in the wind range
    /// check, and when matching a cell against the wind body position.
    /// </summary>
    private const float STOP_DISTANCE = 0.01f;
    /// <summary>
    /// Registry shared by every instance; Awake adds to it and OnDestroy removes from it, and
    /// AllMoveableByWind hands out this same list.
    /// </summary>
    private static List<MoveableByWind> s_AllMoveableByWind = new List<MoveableByWind>();

    //===================================private

    private class PathNode
    {
        /// <summary>
        /// Decides how UpdateMovement and ToNextNode treat the node; moving, falling onto a face
        /// and falling to death each take a different branch.
        /// </summary>
        internal MoveType m_MoveType;
        /// <summary>
        /// Face the entity is registered on or falls onto; for BLOCKED nodes it is the UP face of
        /// the cube under the blocking cell.
        /// </summary>
        internal NavigationCube.Face m_NodeFace = default(NavigationCube.Face);
        /// <summary>
        /// World position that the movement step approaches; arrival counts once within
        /// STOP_DISTANCE of it.
        /// </summary>
        internal Vector3 m_TargetPos = Vector3.zero;

        /// <summary>
        /// Chosen in CalculateBlowPathFor from the status of each scanned cell.
        /// </summary>
        internal enum MoveType
        {
            /// <summary>
            /// Landing on a passable face; several of these can follow one another in a single
            /// wind's path.
            /// </summary>
            NORMAL,
            /// <summary>
            /// Moving into an empty cell; always followed by a FALL_TO_FACE node onto the cube
            /// found below.
            /// </summary>
            MOVE_TO_SPACE,
            /// <summary>
            /// No cube exists below the empty cell down to the death altitude, so reaching it
            /// starts a fall to the bottom.
            /// </summary>
            FALL_DEAD,
            /// <summary>
            /// Handed to FallingEntity instead of being moved with MoveTowards.
            /// </summary>
            FALL_TO_FACE,
            /// <summary>
            /// The next cell is shut by a cube, a wind-resistant entity or a wind-blocking entity,
            /// so the move stops against it.
            /// </summary>
            BLOCKED
        }
    }

    /// <summary>
    /// Result of testing one cell downwind of a wind body, as returned by
    /// GetNextCubePassableStatus.
    /// </summary>
    private enum PassableStatus
    {
        PASSABLE_LANDABLE,
        PASSABLE_NO_LANDING,
        PASSABLE_NO_LANDING_FALLABLE,
        ON_FACE,
        BLOCKED,
    }
    //===================================SerializedField

    [SerializeField]
    [Tooltip("The resistance to WindSource, only be blew away if it smaller than the wind Force")]
    private int m_WindResistance = 1;

    /// <summary>
    /// Used as the MoveTowards step per second: at 2 and 60 frames per second, the entity moves
    /// about 0.033 units a frame.
    /// </summary>
    [Tooltip("Speed when blew away in meter per second")]
    [SerializeField]
    private int m_BlewSpeed = 2;

    /// <summary>
    /// When true, Update moves nothing, and the animation code must call ToNextNode itself after
    /// each node.
    /// </summary>
    [SerializeField]
    [Tooltip("The wind move is controlled by animation")]
    private bool m_IsMoveByAnimation = false; //the wind move is controlled by animation

    //===================================PrivateField
    FightAndDeathSkill m_DeathSkill;//required
    /// <summary>
    /// StartFallToFace and StartFallToBottom are called on this for FALL_TO_FACE and FALL_DEAD
    /// nodes.
    /// </summary>
    FallingEntity m_FallingEntity;  //required
    /// <summary>
    /// May be null; when present, its IsGoingToMove flag is raised as a blow starts.
    /// </summary>
    MovingEntityMonitor m_OptionnalMovingMonitor;//optional
    /// <summary>
    /// Multicast; it fires once the entity has reached the starting cell and movement is enabled.
    /// </summary>
    System.Action m_BlewStartDelegate = null;
    /// <summary>
    /// Multicast; it fires when a path runs out, or for every listener except the excluded one when
    /// a path is cleared early.
    /// </summary>
    System.Action<MoveableByWind> m_BlewStopActionDelegate = null;

    /// <summary>
    /// Each stage keeps its own list, so planning the after-move blow does not discard a
    /// before-move path. Nodes are consumed from index 0.
    /// </summary>
    private List<PathNode> m_BeforeMoveBlowPath = new List<PathNode>();
    private List<PathNode> m_AfterMoveBlowPath = new List<PathNode>();

    /// <summary>
    /// Node currently being approached; it has already been removed from its list. It is null
    /// before the first node and after the path ends.
    /// </summary>
    private PathNode m_CurrentTargetNode = null;
    /// <summary>
    /// Last node of a path built by OnImmediateBlownByWind; when ToNextNode is called while this is
    /// the current node, the blow state is reset instead of advancing.
    /// </summary>
    private PathNode m_LastImmediateNode = null;

    /// <summary>
    /// Filled by CalculateBlewPath and compared against in IsAtFirstBlowPosition.
    /// </summary>
    Vector3 m_BeforeMoveStartingGridPosition = Vector3.zero;   // need cache, because after move to first node, it's not good anymore
    Vector3 m_AfterMoveStartingGridPosition = Vector3.zero;
    /// <summary>
    /// Gates movement in Update and UpdateMovement, and is exposed as IsBeingBlew.
    /// </summary>
    private bool m_IsReadyToUpdateMove = false;
    /// <summary>
    /// Normalized direction of the current step, or Vector3.down for falls; it is zero when no node
    /// is active.
    /// </summary>
    private Vector3 m_CurrentWindDirection = Vector3.zero;

    /// <summary>
    /// Set by OnTurnAction; ToNextNode and the query methods use it to pick which stage list to
    /// read.
    /// </summary>
    private MBWStage m_CurrentActionStage = MBWStage.BEFORE_MOVE;

    //===================================public

    public int WindResistance { get { return m_WindResistance; } }

    /// <summary>
    /// Looks only at the before-move list; a pending after-move path does not count.
    /// </summary>
    public bool IsActionPending { get { return m_BeforeMoveBlowPath != null && m_BeforeMoveBlowPath.Count > 0; } }

    public bool IsBeingBlew { get { return m_IsReadyToUpdateMove; } }

    public Vector3 CurrentWindDirection { get { return m_CurrentWindDirection; } }

    // Use this for initialization
    void Awake()
    {
        // The dying delegate lets a death in the middle of a blow clear the path through OnDying.
        m_DeathSkill = GetComponent<FightAndDeathSkill>();
        m_DeathSkill.RegisterDyingDelegate(OnDying);
        m_FallingEntity = GetComponent<FallingEntity>();
        m_OptionnalMovingMonitor = GetComponent<MovingEntityMonitor>();

        // The Contains check keeps the shared registry free of duplicates.
        if(!s_AllMoveableByWind.Contains(this))
        {
            s_AllMoveableByWind.Add(this);
        }
    }

    private void OnDestroy()
    {
        if(s_AllMoveableByWind.Contains(this))
        {
            s_AllMoveableByWind.Remove(this);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // With animation-driven movement, progress comes from ToNextNode calls instead of this
        // per-frame step.
        if (m_IsReadyToUpdateMove && m_IsMoveByAnimation == false)
        {
            // A false result means the path is exhausted or has ended in a fatal fall, so movement
            // stops and the death skill runs its after-move step once.
            if (UpdateMovement() == false)// if not done this frame
            {
                m_IsReadyToUpdateMove = false;
                m_DeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.AFTER_MOVE);
            }
        }
    }
    
    /// <summary>
    /// Adding to a null delegate field is valid in C#, and passing null adds nothing.
    /// </summary>
    public void RegisterBlewCallbacks(System.Action onStart, System.Action<MoveableByWind> onEnd)
    {
        m_BlewStartDelegate += onStart;
        m_BlewStopActionDelegate += onEnd;
    }

    /// <summary>
    /// Each delegate is removed only when non-null, so one side can be unregistered on its own.
    /// </summary>
    public void UnregisterBlewCallbacks(System.Action onStart, System.Action<MoveableByWind> onEnd)
    {
        if (onStart != null)
            m_BlewStartDelegate -= onStart;
        if (onEnd != null)
            m_BlewStopActionDelegate -= onEnd;
    }

    /// <summary>
    /// used to simulate wind move in animation for instance, to not play the wind move after arrive and not think
    /// </summary>
    /// <returns>true if can be moved by wind, false otherwise</returns>
    public bool OnImmediateBlownByWind()
    {
        // Does nothing and returns false while a before-move path is still pending. Otherwise it
        // plans and arms a before-move blow, and records its final node so that ToNextNode resets
        // the state on reaching it. It returns true only when a path was found.
        if (m_BeforeMoveBlowPath.Count == 0)
        {
            OnTurnThink(MBWStage.BEFORE_MOVE);
            OnTurnAction(MBWStage.BEFORE_MOVE);
            m_LastImmediateNode = m_BeforeMoveBlowPath.Count > 0 ? m_BeforeMoveBlowPath[m_BeforeMoveBlowPath.Count - 1] : null;
            return m_LastImmediateNode != null;// if no path found
        }

        return false;
    }

    /// <summary>
    /// Clears only the requested stage's list and disables movement before recomputing. The current
    /// target node is left untouched.
    /// </summary>
    public bool OnTurnThink(MBWStage stage)
    {
        if (stage == MBWStage.BEFORE_MOVE)
            m_BeforeMoveBlowPath.Clear();
        else
            m_AfterMoveBlowPath.Clear();

        m_IsReadyToUpdateMove = false;
        CalculateBlewPath(stage);

        List<PathNode> path = stage == MBWStage.BEFORE_MOVE ? m_BeforeMoveBlowPath : m_AfterMoveBlowPath;
        return path.Count > 0;
    }

    /// <summary>
    /// animation only : after reading do give this animated instance control over it and set the wind state start and what not
    /// </summary>
    public  MBWActionState OnTurnAction(MBWStage stage)
    {
        // The stage is stored first, so that ToNextNode and the query methods read the same list
        // that is armed here.
        m_CurrentActionStage = stage;

        List<PathNode> blewPath = stage == MBWStage.BEFORE_MOVE ? m_BeforeMoveBlowPath : m_AfterMoveBlowPath;
        if (blewPath.Count > 0)
        {
            if (m_OptionnalMovingMonitor != null)
                m_OptionnalMovingMonitor.IsGoingToMove = true;
            // Even when already at the start, the coroutine below is still started. Unity runs a
            // coroutine up to its first yield inside StartCoroutine, so the start delegate fires
            // right away in that case.
            m_IsReadyToUpdateMove = IsAtFirstBlowPosition(stage);
            // The waiter is started by name so StopCoroutine by string stops any earlier waiter
            // before a new one starts.
            StopCoroutine("WaitToArriveAtFirstBlowPositionToStartDelegate");
            StartCoroutine("WaitToArriveAtFirstBlowPositionToStartDelegate", stage);
            return m_IsReadyToUpdateMove ? MBWActionState.BLOWN_IMMEDIATELY : MBWActionState.WILL_BE_BLOWN_ONCE_BLOWN_START_POSITION_IS_REACHED;
        }

        // With an empty path, movement is left disabled and no coroutine is started.
        m_IsReadyToUpdateMove = false;
        return MBWActionState.NOT_BLOWN;
    }

    /// <summary>
    /// Converts the position, raised 0.1 on y, to grid coordinates and compares it with the
    /// starting cell cached for that stage, using a 0.0001 tolerance.
    /// </summary>
    bool IsAtFirstBlowPosition(MBWStage stage)
    {
        Vector3 gridPosition = NavigationCube.ConvertWorldPositionToGridCoord(transform.position + new Vector3(0f, 0.1f, 0f));
        Vector3 checkerrPos = stage == MBWStage.BEFORE_MOVE ? m_BeforeMoveStartingGridPosition : m_AfterMoveStartingGridPosition;
        return MathHelper.AreAlmostEqual(gridPosition, checkerrPos, 0.0001f);
    }
    /// <summary>
    /// Polls once per frame, with no timeout, until the entity stands on the stage's starting cell.
    /// It then enables movement and fires the start delegate. It stops early only through
    /// StopCoroutine.
    /// </summary>
    IEnumerator WaitToArriveAtFirstBlowPositionToStartDelegate(MBWStage stage)
    {
        while (IsAtFirstBlowPosition(stage) == false)
        {
            yield return new WaitForEndOfFrame();
        }

        if (m_OptionnalMovingMonitor != null)
            m_OptionnalMovingMonitor.IsGoingToMove = true;
        m_IsReadyToUpdateMove = true;
        if (m_BlewStartDelegate != null)
            m_BlewStartDelegate();
    }

    /// <summary>
    /// get the updated move to place in the main loop
    /// </summary>
    /// <returns></returns>
    bool UpdateMovement()
    {
        // Returns true while the blow is still under way, including while waiting for readiness,
        // and false once there is nothing left to move toward. A null current node pulls the first
        // node from the list.
        if (m_CurrentTargetNode == null && ToNextNode() == false)
        {
            return false;
        }

        if (m_IsReadyToUpdateMove == false)
        {
            return true;
        }

        Vector3 targetPos = m_CurrentTargetNode.m_TargetPos;

        Vector3 newPos = Vector3.zero;

        // Non-fall nodes, MOVE_TO_SPACE and BLOCKED included, are approached in a straight line at
        // m_BlewSpeed.
        if (m_CurrentTargetNode.m_MoveType != PathNode.MoveType.FALL_TO_FACE)
        {
            newPos = Vector3.MoveTowards(transform.position, targetPos, m_BlewSpeed * Time.deltaTime);
            transform.position = newPos;
        }
        else
        {
            // The fall is started only once. The child connector's offset keeps the entity's place
            // on the face, and arrival is detected once FallingEntity brings the transform within
            // STOP_DISTANCE of the target.
            if (m_FallingEntity.IsFalling == false)
            {
                Vector3 localOffset = Vector3.zero;
                NavigationCubeConnector connector = GetComponentInChildren<NavigationCubeConnector>();
                if (connector != null)
                    localOffset = connector.LocalPositionOnFace;
                m_FallingEntity.StartFallToFace(m_CurrentTargetNode.m_NodeFace, localOffset);
            }

            newPos = transform.position;
        }

        if (Vector3.Distance(newPos, targetPos) <= STOP_DISTANCE)
        {
            // A fatal fall ends the path. ToNextNode is still called so that end listeners fire
            // when the list is empty, then the current node is nulled so later frames do nothing.
            if (m_CurrentTargetNode.m_MoveType == PathNode.MoveType.FALL_DEAD)
            {
                if (m_FallingEntity.IsFalling == false)
                {
                    m_FallingEntity.StartFallToBottom();
                }
                ToNextNode();
                m_CurrentTargetNode = null;// do not try anything after
                return false;
            }
            else
            {
                // At the final node the position is snapped exactly to the target, removing the
                // leftover sub-STOP_DISTANCE gap.
                if (ToNextNode() == false)
                {
                    transform.position = targetPos;
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// True only when the active stage list is empty and no node is being approached.
    /// </summary>
    public bool IsWindMoveFinished()
    {
        List<PathNode> blewPath = m_CurrentActionStage == MBWStage.BEFORE_MOVE ? m_BeforeMoveBlowPath : m_AfterMoveBlowPath;
        return blewPath.Count == 0 && m_CurrentTargetNode == null;
    }

    /// <summary>
    /// clear current stuff and call in turn wind action end delegate
    /// </summary>
    /// <param name="blewEndDelegateToNotCall">will not call this delegate</param>
    public void ClearCurrentBlowPathAndDontCallBlewEndDelegate(System.Action<MoveableByWind> blewEndDelegateToNotCall)
    {
        // Only the active stage's list is cleared; the other stage keeps its path.
        if (m_CurrentActionStage == MBWStage.BEFORE_MOVE)
            m_BeforeMoveBlowPath.Clear();
        else
            m_AfterMoveBlowPath.Clear();
        m_LastImmediateNode = null;

        m_CurrentTargetNode = null;
        m_CurrentWindDirection = Vector3.zero;
        m_IsReadyToUpdateMove = false;

        if (m_BlewStopActionDelegate == null)
            return;

        // Each listener is invoked separately, so one can be skipped. Delegate inequality compares
        // target and method, and a null argument skips none.
        foreach (var del in m_BlewStopActionDelegate.GetInvocationList())
        {
            if (del != blewEndDelegateToNotCall)
                ((System.Action<MoveableByWind>)del)(this);
        }
    }

    /// <summary>
    /// Advances to the next node and returns whether one is now active. Example with list [A,B] and
    /// no current node: the first call sets A and takes the direction from the transform; the
    /// second sets B with direction A to B; the third finds the list empty, fires the end delegate,
    /// clears the node and returns false.
    /// </summary>
    public bool ToNextNode()
    {
        // With animation-driven movement, Update never starts falls, so the node just finished
        // triggers its fall here, only if not already falling.
        if (m_IsMoveByAnimation && m_CurrentTargetNode != null)
        {
            if (m_CurrentTargetNode.m_MoveType == PathNode.MoveType.FALL_TO_FACE)
            {
                if (m_FallingEntity.IsFalling == false)
                {
                    Vector3 localOffset = Vector3.zero;
                    NavigationCubeConnector connector = GetComponentInChildren<NavigationCubeConnector>();
                    if (connector != null)
                        localOffset = connector.LocalPositionOnFace;
                    m_FallingEntity.StartFallToFace(m_CurrentTargetNode.m_NodeFace, localOffset);
                }
            }
            else if (m_CurrentTargetNode.m_MoveType == PathNode.MoveType.FALL_DEAD)
            {
                if (m_FallingEntity.IsFalling == false)
                {
                    m_FallingEntity.StartFallToBottom();
                }
            }
        }

        List<PathNode> blewPath = m_CurrentActionStage == MBWStage.BEFORE_MOVE ? m_BeforeMoveBlowPath : m_AfterMoveBlowPath; 
        bool isImediate = false;
        // Reaching the final node of an immediate blow resets the blow state. The current node
        // stays null afterward and is not replaced from the list.
        if (m_LastImmediateNode == m_CurrentTargetNode && m_LastImmediateNode != null)
        {
            m_LastImmediateNode = null;
            m_CurrentTargetNode = null;
            m_CurrentWindDirection = Vector3.zero;
            m_IsReadyToUpdateMove = false;
            isImediate = true;
        }
            
        // An empty list ends the blow. In animation mode the death skill's after-move step is
        // triggered here, because Update does not run it.
        if (blewPath.Count <= 0)
        {
            if(m_IsMoveByAnimation)
                m_DeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.AFTER_MOVE);

            if (m_BlewStopActionDelegate != null)
                m_BlewStopActionDelegate(this);
            
            m_CurrentTargetNode = null;
            m_CurrentWindDirection = Vector3.zero;

            return false;
        }

        // After an immediate reset, reports whether nodes remain without taking one.
        if(isImediate)
            return blewPath.Count > 0;

        // The direction is computed before the current node is replaced, because it needs the
        // previous node as its origin.
        ComputeCurrentWindDirection(m_CurrentTargetNode, blewPath[0]);
        m_CurrentTargetNode = blewPath[0];
        blewPath.RemoveAt(0);
        return true;
    }

    /// <summary>
    /// Returns the direction toward the front node without changing any state. It starts from the
    /// current target, or from the transform when there is none, flattens y, and returns zero when
    /// the list is empty or the two cells match. Unlike ComputeCurrentWindDirection, it does not
    /// return down for fall nodes.
    /// </summary>
    public Vector3 PreCaculateNextWindDirection()
    {
        List<PathNode> blewPath = m_CurrentActionStage == MBWStage.BEFORE_MOVE ? m_BeforeMoveBlowPath : m_AfterMoveBlowPath;

        if (blewPath.Count > 0)
        {
            Vector3 goToGridPos = NavigationCube.ConvertWorldPositionToGridCoord(blewPath[0].m_TargetPos);
            Vector3 currentWorldPos = transform.position;
            if (m_CurrentTargetNode != null)
                currentWorldPos = m_CurrentTargetNode.m_TargetPos;
            Vector3 currentGridPosition = NavigationCube.ConvertWorldPositionToGridCoord(currentWorldPos);
            currentGridPosition.y = goToGridPos.y;

            Vector3 goToDir = goToGridPos - currentGridPosition;
            if (goToDir.sqrMagnitude > 0.0f)
                goToDir.Normalize();
            return goToDir;
        }
        else
            return Vector3.zero;
    }

    /// <summary>
    /// Also true when the only node left is BLOCKED, even if no node is currently active.
    /// </summary>
    public bool IsMovingTowardTheLastTileIgnoreBlocked()
    {
        List<PathNode> blewPath = m_CurrentActionStage == MoveableByWind.MBWStage.BEFORE_MOVE ? m_BeforeMoveBlowPath : m_AfterMoveBlowPath;
        if (blewPath.Count == 1 && blewPath[0].m_MoveType == PathNode.MoveType.BLOCKED)
            return true;

        return m_CurrentTargetNode != null && blewPath.Count == 0;
    }

    public bool IsMovingTowardTheLastTile()
    {
        List<PathNode> blewPath = m_CurrentActionStage == MoveableByWind.MBWStage.BEFORE_MOVE ? m_BeforeMoveBlowPath : m_AfterMoveBlowPath;
        return m_CurrentTargetNode != null && blewPath.Count == 0;
    }

    public bool IsMovingTowardAnEmptySpace()
    {
        return m_CurrentTargetNode != null && m_CurrentTargetNode.m_MoveType == PathNode.MoveType.MOVE_TO_SPACE;
    }

    public bool IsFallingOntoATile()
    {
        return m_CurrentTargetNode != null && m_CurrentTargetNode.m_MoveType == PathNode.MoveType.FALL_TO_FACE;
    }

    public bool IsFallingToDeath()
    {
        return m_CurrentTargetNode != null && m_CurrentTargetNode.m_MoveType == PathNode.MoveType.FALL_DEAD;
    }

    public bool IsFalling()
    {
        return m_CurrentTargetNode != null &&
            (m_CurrentTargetNode.m_MoveType == PathNode.MoveType.FALL_TO_FACE || m_CurrentTargetNode.m_MoveType == PathNode.MoveType.FALL_DEAD);
    }

    public bool IsBlockedInTheWind()
    {
        return m_CurrentTargetNode != null && m_CurrentTargetNode.m_MoveType == PathNode.MoveType.BLOCKED;
    }

    /// <summary>
    /// Falls back to the entity's own position when no node is queued.
    /// </summary>
    public Vector3 GetNextTargetPosition()
    {
        List<PathNode> blewPath = m_CurrentActionStage == MBWStage.BEFORE_MOVE ? m_BeforeMoveBlowPath : m_AfterMoveBlowPath;
        if (blewPath.Count > 0)
            return blewPath[0].m_TargetPos;

        return transform.position;
    }

    public Vector3 GetTargetPosition()
    {
        if (m_CurrentTargetNode == null)
            return transform.position;

        return m_CurrentTargetNode.m_TargetPos;
    }

    /// <summary>
    /// to write on the navigation cube
    /// </summary>
    /// <returns></returns>
    public NavigationCube.Face GetTargetFace()
    {
        // A default face is returned when no node is active.
        if(m_CurrentTargetNode == null)
            return default(NavigationCube.Face);

        return m_CurrentTargetNode.m_NodeFace;
    }

    /// <summary>
    /// Stores the normalized direction of the coming step. Falls point down; other steps go from
    /// the previous node's target. A first step goes from the entity's cell with y flattened: from
    /// grid (2,1,3) toward (3,0,3), the start becomes (2,0,3), giving (1,0,0).
    /// </summary>
    private void ComputeCurrentWindDirection(PathNode currentNode, PathNode nextNode)
    {
        if (nextNode.m_MoveType == PathNode.MoveType.FALL_TO_FACE || nextNode.m_MoveType == PathNode.MoveType.FALL_DEAD)
        {
            m_CurrentWindDirection = Vector3.down;// fall always down
        }
        else if (currentNode != null)
        {
            m_CurrentWindDirection = nextNode.m_TargetPos - currentNode.m_TargetPos;
            m_CurrentWindDirection.Normalize();
        }
        else
        {
            Vector3 goToGridPos = NavigationCube.ConvertWorldPositionToGridCoord(nextNode.m_TargetPos);
            Vector3 currentGridPosition = NavigationCube.ConvertWorldPositionToGridCoord(transform.position);
            currentGridPosition.y = goToGridPos.y;

            m_CurrentWindDirection = goToGridPos - currentGridPosition;
            if (m_CurrentWindDirection.sqrMagnitude > 0)
                m_CurrentWindDirection.Normalize();
        }
    }

    /// <summary>
    /// Check if a grid position (can be floating (link node) like none cube, or cube, not in a direction (from wind toward target), is influenced from the wind
    /// </summary>
    /// <returns></returns>
    private bool IsGridInfluencedByWind(WindSource wind, Vector3 targetGridPos, NavigationCube.Direction faceID, Vector3 testDirection)
    {
        // All four tests must pass: the cell is on an axis line through the wind body; if it is
        // the wind's own cell, the face must match the wind's face; it lies within range, plus
        // STOP_DISTANCE slack; and the test direction matches the wind's forward. With range 3, a
        // distance of 3 passes and 4 fails.
        Vector3 windGridPos = wind.WindBodyGridPosition;
        if (MathHelper.IsInSameAxisLine(targetGridPos, windGridPos) == false)
            return false;

        NavigationCube.Face windFaceOwningEntity = NavigationCube.GetCubeFaceOwningEntity(wind.gameObject);
        if (targetGridPos == windGridPos && faceID != windFaceOwningEntity.FaceID)// if wind is on this cube, check the face
            return false;

        Vector3 distanceVert = targetGridPos - windGridPos;
        float distance = distanceVert.magnitude;
        if (distance - STOP_DISTANCE > wind.Range)
            return false;
        if (MathHelper.IsInSameDirection(wind.transform.forward, testDirection) == false)
            return false;

        return true;
    }

    /// <summary>
    /// Walks from the target face toward the wind, cell by cell. It returns true on a blocker or on
    /// a cube over the gap, and false on reaching the wind's own tile or the wind body. Despite its
    /// name, directionToTarget points from the target toward the wind.
    /// </summary>
    private bool IsWindBeingBlocked(WindSource wind, NavigationCube.Face targetFace)
    {
        Vector3 directionToTarget = wind.WindBodyGridPosition - targetFace.GetGridPositionAwayFromFace();
        NavigationCube.Direction dirFromWind = NavigationCube.GetDirectionFromVector(directionToTarget.normalized);
        NavigationCube currentCube = NavigationCube.GetCubeByCubeAndDir(targetFace.Cube, dirFromWind);
        NavigationCube cubeAbove = NavigationCube.GetCubeByGridPosition(targetFace.Cube.GridPosition + NavigationCube.FACE_DIRECTIONS[dirFromWind] + Vector3.up);
        // A cube sitting above the first cell toward the wind counts as a blocker.
        if (cubeAbove != null)
            return true;

        bool isBlockingWind = false;
        while (true)
        {
            if (currentCube != null)
            {
                // Only the entities on the face with the same orientation as the target face are
                // checked.
                NavigationCube.Face faceToTest = new NavigationCube.Face(currentCube, targetFace.FaceID);
                IEnumerable<GameObject> entitiesOnFace = faceToTest.GetEntities();
                foreach (GameObject entity in entitiesOnFace)
                {
                    WindSource entityWind = entity.GetComponentInChildren<WindSource>();
                    if (entityWind != null && entityWind == wind)// the wind is on this tile
                        return false;

                    BlockingEntity blockingMono = entity.GetComponent<BlockingEntity>();
                    // Blocking is tested against the direction the wind travels, the opposite of
                    // directionToTarget.
                    if(blockingMono != null)
                        isBlockingWind = blockingMono.IsBlockingWind(-directionToTarget.normalized);

                    if (isBlockingWind)
                        return true;
                }
            }

            // When no cube stands next to the target, the walk starts from that empty neighbouring
            // cell.
            Vector3 currentCubeConsidered = currentCube != null ? currentCube.GridPosition : targetFace.Cube.GridPosition + NavigationCube.FACE_DIRECTIONS[dirFromWind];
            while (true)
            {
                currentCube = NavigationCube.GetCubeByGridPosAndDir(currentCubeConsidered, dirFromWind);
                if (currentCube != null)
                    break;

                // Across a gap it steps one cell further. A cube over the gap blocks, and reaching
                // a cell whose face-side neighbour is the wind body means the wind gets through.
                currentCubeConsidered += NavigationCube.FACE_DIRECTIONS[dirFromWind];
                NavigationCube nextUp = NavigationCube.GetCubeByGridPosAndDir(currentCubeConsidered, NavigationCube.Direction.UP);
                if (nextUp != null)
                    return true;

                Vector3 supposedWindBody = currentCubeConsidered + NavigationCube.FACE_DIRECTIONS[targetFace.FaceID];
                if (Vector3.Distance(supposedWindBody, wind.WindBodyGridPosition) < STOP_DISTANCE)
                    return false;
            }
        }
    }

    /// <summary>
    /// Call in CalculateLinkWeight in the Dijkstra heuristic, as it runs to find all close links, see if one link goes against the wind
    /// </summary>
    /// <param name="linkToFollow"></param>
    /// <returns></returns>
    public bool IsLinkDirectionAgainstWind(NavigationCube.PathLink linkToFollow)
    {
        /* a link is reversed if
        * the firts cube is in front of the wind
        * the destination direction is on the same axis that the wind
        * the destination direction is same or opposite to the wind direction
        * 
        * /!\ does not have FallType logic in
        */

        foreach (WindSource wind in WindSource.AllWinds)
        {
            // Links with an invalid face at either end are never counted as against the wind.
            if (linkToFollow.OriginFace.IsValid == false || linkToFollow.DestinationFace.IsValid == false)
                continue;
            // As in CalculateBlowPathFor, a wind must strictly exceed this entity's resistance to
            // matter.
            if (wind == null || wind.IsBlowing == false || wind.Force <= WindResistance)
                continue;

            Vector3 destinationPosition = linkToFollow.DestinationFace.GetGridPositionAwayFromFace();
            Vector3 directionFromDestToOrigin = (linkToFollow.OriginFace.Cube.GridPosition - linkToFollow.DestinationFace.Cube.GridPosition).normalized;

            Vector3 directionFromWindToDest = (destinationPosition - wind.WindBodyGridPosition).normalized;
            // The destination must lie downwind of the wind body.
            if (MathHelper.IsInSameDirection(wind.transform.forward, directionFromWindToDest) == false)
                continue;
            // The destination-to-origin direction must match the wind. Example: with the wind
            // blowing +x, a link from x=2 to x=1 qualifies, since travelling it goes upwind.
            if (IsGridInfluencedByWind(wind, destinationPosition, linkToFollow.DestinationFace.FaceID, directionFromDestToOrigin) == false)
                continue;

            if(IsWindBeingBlocked(wind, linkToFollow.DestinationFace))
                continue;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Chains pushes from several winds, using each wind at most once. After each landing the
    /// search restarts from the new face with the winds left. The chain ends on death, when no node
    /// is taken, or after a fatal fall or a block.
    /// </summary>
    private void CalculateBlewPath(MBWStage stage)
    {
        // A dead entity gets no path, and its cached starting cell is not updated.
        if (m_DeathSkill.IsAlive == false)
            return;

        NavigationCube.Face currentOwnFace = NavigationCube.GetCubeFaceOwningEntity(gameObject);
        if (stage == MBWStage.BEFORE_MOVE)
            m_BeforeMoveStartingGridPosition = currentOwnFace.GetGridPositionAwayFromFace();
        else
            m_AfterMoveStartingGridPosition = currentOwnFace.GetGridPositionAwayFromFace();

        List<PathNode> blewPath = stage == MBWStage.BEFORE_MOVE ? m_BeforeMoveBlowPath : m_AfterMoveBlowPath;

        // Copied so that a wind can be removed once used without touching WindSource.AllWinds.
        List<WindSource> windSourceToConsider = new List<WindSource>(WindSource.AllWinds);
        List<PathNode> chosenBlowPath = null;

        bool toNextWind = true;
        while (toNextWind)
        {
            toNextWind = false;

            //find a wind
            for (int i = 0; i < windSourceToConsider.Count; i++)
            {
                WindSource wind = windSourceToConsider[i];

                if (wind == null || wind.IsBlowing == false)
                    continue;

                List<PathNode> blowPath = CalculateBlowPathFor(wind);

                if (blowPath == null || blowPath.Count <= 0)
                    continue;

                // Once another wind has already pushed the entity, a path made of a single block
                // node is ignored.
                if (blowPath.Count == 1 && blowPath[0].m_MoveType == PathNode.MoveType.BLOCKED && chosenBlowPath != null)
                    continue;

                windSourceToConsider.RemoveAt(i);
                chosenBlowPath = blowPath;
                break;
            }

            // start following the wind
            PathNode lastNode = null;
            // Moves nodes into the stage path until a landing node. The entity is registered on
            // that face right away, so the next wind search and other entities see it there, and
            // the death skill runs its after-move think.
            while (chosenBlowPath != null && chosenBlowPath.Count > 0)
            {
                PathNode node = chosenBlowPath[0];
                chosenBlowPath.RemoveAt(0);
                blewPath.Add(node);
                lastNode = node;
                if (node.m_MoveType == PathNode.MoveType.FALL_TO_FACE || node.m_MoveType == PathNode.MoveType.NORMAL)
                {
                    node.m_NodeFace.AddEntity(gameObject, true, false, true);
                    m_DeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.AFTER_MOVE, transform.forward, false);
                    break;
                }

                if (m_DeathSkill.IsAlive == false)// move was not valid
                    break;
            }

            // Another wind is considered only after a landing. A fatal fall, a block or an empty
            // step ends the chain.
            toNextWind = m_DeathSkill.IsAlive && lastNode != null && lastNode.m_MoveType != PathNode.MoveType.FALL_DEAD && lastNode.m_MoveType != PathNode.MoveType.BLOCKED;
        }
    }

    /// <summary>
    /// Returns null when the wind is off, too weak, or does not reach the entity; otherwise it
    /// returns the nodes found, possibly none. It scans cells 1 to Range+1 from the wind body:
    /// range 2 checks cells 1, 2 and 3.
    /// </summary>
    private List<PathNode> CalculateBlowPathFor(WindSource wind)
    {
        if (wind.IsBlowing == false || wind.Force <= WindResistance)
            return null;

        NavigationCube.Face currentFace = NavigationCube.GetCubeFaceOwningEntity(gameObject);

        Vector3 nodGridPosition = currentFace.GetGridPositionAwayFromFace();
        Vector3 windGridPosition = wind.WindBodyGridPosition;
        if (IsGridInfluencedByWind(wind, nodGridPosition, currentFace.FaceID, (nodGridPosition - windGridPosition).normalized) == false)
            return null;

        NavigationCube.Face windFaceOwningEntity = NavigationCube.GetCubeFaceOwningEntity(wind.gameObject);

        NavigationCube.Direction windDir = NavigationCube.GetDirectionFromVector(wind.transform.forward);
        List<PathNode> tmpBlewPath = new List<PathNode>();

        // Number of cells the entity stands downwind of the wind body. For a wind at (0,1,0)
        // blowing +x and an entity at (2,1,0), this is 2.
        int gridDistanceToCheck = Mathf.RoundToInt(Vector3.Dot(nodGridPosition - windGridPosition, wind.transform.forward));
        int maxDistanceToConsider = wind.Range + 1;

        // Landing is allowed from the start only when the entity shares the wind's cell; otherwise
        // it is enabled once the scan reaches the entity's own face.
        bool mayLand = nodGridPosition == windGridPosition;// if wind directly on the node, can land
        // Empty-cell targets are offset using the wind's face when the wind stands on one, else
        // the entity's face.
        NavigationCube.Direction useFaceDirection = currentFace.FaceID;
        if (windFaceOwningEntity.IsValid)
            useFaceDirection = windFaceOwningEntity.FaceID;

        for (int gridDistance = 1; gridDistance <= maxDistanceToConsider; gridDistance++)
        {
            NavigationCube.Face nextFaceFound = new NavigationCube.Face();
            PassableStatus passStatus = GetNextCubePassableStatus(wind, currentFace, windDir, gridDistance, out nextFaceFound);

            if (passStatus == PassableStatus.BLOCKED)
            {
                // A block between the wind and the entity shields it and yields an empty path.
                // Beyond the entity, a block while landing is not yet enabled is skipped and the
                // scan goes on.
                if (gridDistance < gridDistanceToCheck)
                    break;// we want to check it is valid for entity position, but not for upper check
                if (mayLand)
                {
                    PathNode node = new PathNode() { m_NodeFace = nextFaceFound, m_TargetPos = nextFaceFound.GetWorldPositionAwayFromFace(true), m_MoveType = PathNode.MoveType.BLOCKED };
                    tmpBlewPath.Add(node);
                    break;
                }
            }
            else if (passStatus == PassableStatus.ON_FACE)
            {
                mayLand = gridDistance >= gridDistanceToCheck;
            }
            else if (passStatus == PassableStatus.PASSABLE_LANDABLE)
            {
                // Landable cells do not stop the scan, so the entity may be pushed several cells
                // in one path.
                if (mayLand && gridDistance >= gridDistanceToCheck)
                {
                    PathNode node = new PathNode() { m_NodeFace = nextFaceFound, m_TargetPos = nextFaceFound.GetWorldPositionAwayFromFace(true), m_MoveType = PathNode.MoveType.NORMAL };
                    tmpBlewPath.Add(node);
                }
            }
            else if (passStatus == PassableStatus.PASSABLE_NO_LANDING)
            {
                if (mayLand && gridDistance >= gridDistanceToCheck)
                {
                    // Targets the empty cell itself, offset toward the face, and the scan ends
                    // here.
                    Vector3 destinationFaceGridPos = windGridPosition + NavigationCube.FACE_DIRECTIONS[windDir] * gridDistance - NavigationCube.FACE_DIRECTIONS[useFaceDirection];
                    PathNode node = new PathNode() { m_NodeFace = nextFaceFound, m_TargetPos = NavigationCube.ConvertGridPositionToWorld(destinationFaceGridPos) + NavigationCube.GetFaceOffsetInWorldPosition(useFaceDirection), m_MoveType = PathNode.MoveType.FALL_DEAD };
                    tmpBlewPath.Add(node);
                    break;
                }
            }
            else if (passStatus == PassableStatus.PASSABLE_NO_LANDING_FALLABLE)
            {
                if (mayLand && gridDistance >= gridDistanceToCheck)
                {
                    Vector3 destinationFaceGridPos = windGridPosition + NavigationCube.FACE_DIRECTIONS[windDir] * gridDistance - NavigationCube.FACE_DIRECTIONS[useFaceDirection];
                    // Two nodes are added: first into the empty cell, then the fall onto the cube
                    // found below it.
                    PathNode goThroughNode = new PathNode() { m_NodeFace = nextFaceFound, m_TargetPos = NavigationCube.ConvertGridPositionToWorld(destinationFaceGridPos) + NavigationCube.GetFaceOffsetInWorldPosition(useFaceDirection), m_MoveType = PathNode.MoveType.MOVE_TO_SPACE };
                    tmpBlewPath.Add(goThroughNode);
                    PathNode fallNode = new PathNode() { m_NodeFace = nextFaceFound, m_TargetPos = nextFaceFound.GetWorldPositionAwayFromFace(true), m_MoveType = PathNode.MoveType.FALL_TO_FACE };
                    tmpBlewPath.Add(fallNode);
                    break;
                }
            }
        }

        return tmpBlewPath;
    }

    /// <summary>
    /// Classifies one cell at the given distance downwind of the wind body. A cube in that cell
    /// blocks. With no supporting cube under it, the method searches downward for a fall target.
    /// The entity's own cube is ON_FACE. Otherwise resistant or wind-blocking entities on the face
    /// block, and anything else is landable.
    /// </summary>
    private PassableStatus GetNextCubePassableStatus(WindSource wind, NavigationCube.Face onFace, NavigationCube.Direction blowDir, int gridDistance, out NavigationCube.Face outFace)
    {
        Vector3 windGridPosition = wind.WindBodyGridPosition;
        Vector3 gridShouldBeAfterWind = windGridPosition + NavigationCube.FACE_DIRECTIONS[blowDir] * gridDistance;
        NavigationCube cube = NavigationCube.GetCubeByGridPosition(gridShouldBeAfterWind);

        // The cube that would carry the face the entity lands on, one step against the face
        // direction from the wind row.
        Vector3 nodeGridPosition = gridShouldBeAfterWind - NavigationCube.FACE_DIRECTIONS[onFace.FaceID];
        NavigationCube cubeAfterWind = NavigationCube.GetCubeByGridPosition(nodeGridPosition);
        if (cube != null)
        {
            // A cube in the wind row blocks; the out face is the UP face of the cube beneath it,
            // which may not exist.
            outFace = new NavigationCube.Face(cubeAfterWind, NavigationCube.Direction.UP);
            return PassableStatus.BLOCKED;
        }

        outFace = default(NavigationCube.Face);
        if (cubeAfterWind == null)
        {
            NavigationCube cubeBelow = null;
            int gridAllDown = 1;
            while (cubeBelow == null)
            {
                // Searches one cell lower each pass and stops below the death altitude. For a node
                // at y=2 with an altitude of -1, it checks y=1, 0 and -1.
                Vector3 gridPosBelow = nodeGridPosition + NavigationCube.FACE_DIRECTIONS[NavigationCube.Direction.DOWN] * gridAllDown++;
                if (gridPosBelow.y < GlobalParameters.Instance.DieIfLowerThanThisAltitude)
                    break;

                cubeBelow = NavigationCube.GetCubeByGridPosition(gridPosBelow);
            }

            if (cubeBelow == null)
            {
                return PassableStatus.PASSABLE_NO_LANDING;
            }
            else
            {
                outFace = new NavigationCube.Face(cubeBelow, NavigationCube.Direction.UP);
                return PassableStatus.PASSABLE_NO_LANDING_FALLABLE;
            }
        }
        else if (cubeAfterWind == onFace.Cube)
            return PassableStatus.ON_FACE;
        else
        {
            IEnumerable<GameObject> entitiesOnFace = cubeAfterWind.GetEntitiesByFace(onFace.FaceID);
            foreach (GameObject go in entitiesOnFace)
            {
                MoveableByWind entityWind = go.GetComponent<MoveableByWind>();
                // Equal resistance already blocks, matching the rule that only a strictly stronger
                // wind moves an entity.
                if (entityWind != null && entityWind.WindResistance >= wind.Force)
                {
                    outFace = new NavigationCube.Face(cubeAfterWind, NavigationCube.Direction.UP);
                    return PassableStatus.BLOCKED;
                }

                BlockingEntity blockingMono = go.GetComponent<BlockingEntity>();
                if (blockingMono != null && blockingMono.IsBlockingWind(NavigationCube.FACE_DIRECTIONS[blowDir]))
                {
                    outFace = new NavigationCube.Face(cubeAfterWind, NavigationCube.Direction.UP);
                    return PassableStatus.BLOCKED;
                }
            }
        }

        outFace = new NavigationCube.Face(cubeAfterWind, onFace.FaceID);
        return PassableStatus.PASSABLE_LANDABLE;
    }

    protected void OnDying(FightAndDeathSkill.DeathType dieType, GameObject killer)
    {
        // Only an active blow is cleared, and every end listener is notified.
        if (IsBeingBlew)
        {
            ClearCurrentBlowPathAndDontCallBlewEndDelegate(null);  
        }
    }

    /// <summary>
    /// Returns the live shared list, not a copy.
    /// </summary>
    public static List<MoveableByWind> AllMoveableByWind
    {
        get {return s_AllMoveableByWind;}
    }

    private void OnUseAttempt(UsableEntity.UseAttemptParam useAttemptParam)
    {
        // Acts only on a successful use whose key requirement includes the wind element key. The
        // wind source is looked for under the user's parent.
        if (useAttemptParam.useable != null && useAttemptParam.hasSucceeded && useAttemptParam.useable.DoesKeyRequirementContains(GlobalParameters.Instance.WindElementKey, false))
        {
            // if the elements is also a wind source and is not already blowning, switch it on
            WindSource windSource = useAttemptParam.user.transform.parent.GetComponentInChildren<WindSource>();
            if (windSource != null && windSource.IsBlowing == false)
            {
                windSource.OnSwitchOnOff();
            }            
        }
    }

    /// <summary>
    /// Returns null, so no wind-move state is saved.
    /// </summary>
    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        return null;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        // Loading drops any waiter and every path, and resets the stage to before-move, so no
        // stale blow carries over.
        StopCoroutine("WaitToArriveAtFirstBlowPositionToStartDelegate");
        m_BeforeMoveBlowPath = new List<PathNode>();
        m_AfterMoveBlowPath = new List<PathNode>();
        m_CurrentTargetNode = null;
        m_CurrentActionStage = MBWStage.BEFORE_MOVE;
        m_LastImmediateNode = null;
        m_IsReadyToUpdateMove = false;
    }

    /// <summary>
    /// The two phases of a turn, each with its own path list and starting cell.
    /// </summary>
    public enum MBWStage
    {
        BEFORE_MOVE,
        AFTER_MOVE
    }

    /// <summary>
    /// Returned by OnTurnAction: no path, movement enabled at once, or waiting until the starting
    /// cell is reached.
    /// </summary>
    public enum MBWActionState
    {
        NOT_BLOWN,
        BLOWN_IMMEDIATELY,
        WILL_BE_BLOWN_ONCE_BLOWN_START_POSITION_IS_REACHED
    }
}
