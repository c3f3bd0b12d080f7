/*
 * Moves a game object along a PathRoot one node per turn. StartTurn stores a callback and a force
 * flag, then tries one step. IsAbleToMove checks that the link to the next node is a kind this
 * follower may take and is not blocked. While the turn runs, Update calls UpdateAction each frame
 * to slide and rotate toward the current node's face until within the stop distance, then it calls
 * the callback. When blocked, WAIT gives up the step and REVERSE flips the path direction and
 * retries. GetLinkToNextCube and GetDirectionOfNextNextCube let other components preview a step,
 * and LoadStateData resets the path and snaps onto its first node.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[RequireComponent(typeof(NavigationCubeConnector))]
public class PathFollower : MonoBehaviour, LevelController.ILevelEntity
{
    /// <summary>
    /// IsAbleToMove and GetReachableNodeAfter use this when the next link is NONE or BLOCKED. WAIT
    /// gives up the step; REVERSE tries the opposite path direction.
    /// </summary>
    public enum BehaviorWhenBlocked
    {
        WAIT,
        REVERSE
    }
    /// <summary>
    /// Called when a turn's movement ends. This includes turns where nothing moves: StartTurn calls
    /// it at once, and so does UpdateAction when there is no path.
    /// </summary>
    public delegate void PathNodeReachedDelegate();

    /// <summary>
    /// Values are bits, so several kinds can combine in m_LinkThatICanFollow. CanFollowLink tests
    /// them with a bitwise AND. For example, WALK|CLIMB = 5 accepts a CLIMB link (4), since 5 &amp;
    /// 4 = 4, but rejects JUMP (2).
    /// </summary>
    [System.Flags]
    public enum FollowableLinkType
    {
        WALK = 1,
        JUMP = 2,
        CLIMB = 4
    }

    [SerializeField, Tooltip("Actor movement speed in meters per second.")]
    float m_MoveSpeed = 2.0f;
    [Tooltip("Actor rotation speed in degrees per second."), SerializeField]
    float m_TurnSpeed = 20;
    [Tooltip("Actor stopping distance to target position."), SerializeField]
    float m_StopDistance = 0.01f;
    [SerializeField, Tooltip("Path that this game object will follow.")]
    PathRoot m_MovingPath = null;
    [SerializeField, Tooltip("What should I do, if I'm blocked along the path.")]
    BehaviorWhenBlocked m_BehaviorWhenBlocked = BehaviorWhenBlocked.WAIT;
    [BitField(typeof(FollowableLinkType)), Tooltip("The type of Navigation Cube links that this Path Follower will be authorized to follow."), SerializeField]
    FollowableLinkType m_LinkThatICanFollow = FollowableLinkType.WALK;
    [SerializeField, Tooltip("Sound that this path follower does when it starts to move.")]
    AudioSource m_OnMoveSound = null;

    /// <summary>
    /// Gates Update. StartTurn sets it; it is cleared when the node is reached, when no move
    /// starts, and on load.
    /// </summary>
    bool m_IsTurnStarted = false;

    protected PathNodeReachedDelegate m_NodeReachedDelegate = null;
    protected bool m_IsMoving = false;
    protected NavigationCube.PathLink.LinkType m_CurrentLinkType = NavigationCube.PathLink.LinkType.NONE;

    /// <summary>
    /// Entities ignored as blockers when a link is tested. The actual step ignores only this
    /// object, so the player and companion can block it. Direction look-ahead also ignores the
    /// player and companion.
    /// </summary>
    List<GameObject> m_BlockerExcludeListWithMyselfOnly = null;
    List<GameObject> m_BlockerExcludeListWithPlayerAndCompanion = null;
    FallingEntity m_OptionnalFallingEntity = null;
    /// <summary>
    /// Set on each StartTurn. While true, IsAbleToMove skips all link checks and
    /// GetReachableNodeAfter never picks the reverse direction.
    /// </summary>
    bool m_ForceMove = false;

    public PathRoot MovingPath { get { return m_MovingPath; } }

    //This is a ideal target position to stand.
    Vector3 TargetPosition
    {
        get
        {
            // Falls back to the current position when there is no current node or its face has no
            // cube. UpdateAction then sees a distance of zero and ends the turn. This reads
            // m_MovingPath without a null check, so callers check it first.
            if (m_MovingPath.CurrentNode != null)
            {
                NavigationCube.Face linkedFace = m_MovingPath.CurrentNode.LinkedFace;

                if (linkedFace.Cube != null)
                    return linkedFace.GetWorldPositionAwayFromFace();
            }

            return transform.position;
        }
    }

    //This is the cube containing this entity.
    NavigationCube TargetNavCube
    {
        get
        {
            if (m_MovingPath != null && m_MovingPath.CurrentNode != null)
                return m_MovingPath.CurrentNode.LinkedFace.Cube;
            return null;
        }
    }

    void Awake()
    {
        // Both lists start with this object. The player and companion are added only if their
        // instances already exist when Awake runs.
        m_BlockerExcludeListWithMyselfOnly = new List<GameObject>() { gameObject };
        m_BlockerExcludeListWithPlayerAndCompanion = new List<GameObject>() { gameObject };
        PlayerController optionnalPlayer = PlayerController.OptionnalInstance;
        if (optionnalPlayer != null)
            m_BlockerExcludeListWithPlayerAndCompanion.Add(optionnalPlayer.gameObject);
        CompanionEntity optionnalCompanion = CompanionEntity.OptionnalInstance;
        if (optionnalCompanion != null)
            m_BlockerExcludeListWithPlayerAndCompanion.Add(optionnalCompanion.gameObject);
        m_OptionnalFallingEntity = GetComponent<FallingEntity>();

        GetComponent<NavigationCubeConnector>().WillResetMyTransformDuringLoading = true;
    }

    void Update()
    {
        if (!m_IsTurnStarted)
            return;

        UpdateAction();
    }

    //This may be possible to merge with the similar behavior in MoveableByWind.
    public bool CanFollowLink(NavigationCube.PathLink link)
    {
        // Link types that ConvertToFollowableLinkType maps to 0 never pass this test, whatever
        // flags are set.
        return ((m_LinkThatICanFollow & ConvertToFollowableLinkType(link.LinkTypeValue)) != 0);
    }

    //It's tricky to call GetPathLinksToTargetCube() here because we need navigation cubes owning m_MovingPath's current and destination nodes,
    //so there are some code violating DRY principles...
    protected NavigationCube.PathLink.LinkType GetAvailableLinkType(PathNode current, PathNode dest, IEnumerable<GameObject> blockingEntitiesToIgnore)
    {
        // A null current node is reported as WALK, so a step from no node is allowed. A null
        // destination, or one whose face has no cube, gives NONE.
        if (current == null)
            return NavigationCube.PathLink.LinkType.WALK;

        if (dest == null)
            return NavigationCube.PathLink.LinkType.NONE;

        //Save destination cube here.
        NavigationCube destinationCube = dest.LinkedFace.Cube;

        if (destinationCube == null)
            return NavigationCube.PathLink.LinkType.NONE;

        // The search uses the FIRE mask and skips the given entities as blockers. A result whose
        // destination face has no cube is treated as no link.
        NavigationCube.PathLink link = current.LinkedFace.GetPathLinkToTargetCube(destinationCube, NavigationCube.PathLinksSearchMask.FIRE, blockingEntitiesToIgnore);

        if (link.DestinationFace.Cube == null)
            return NavigationCube.PathLink.LinkType.NONE;

        // A link of a kind this follower may not take is reported as NONE, so callers handle it
        // like a blocked link.
        if (!CanFollowLink(link))
            return NavigationCube.PathLink.LinkType.NONE;

        return link.LinkTypeValue;
    }

    FollowableLinkType ConvertToFollowableLinkType(NavigationCube.PathLink.LinkType navCubeLinkType)
    {
        switch (navCubeLinkType)
        {
            case NavigationCube.PathLink.LinkType.WALK:
                return FollowableLinkType.WALK;
            case NavigationCube.PathLink.LinkType.CLIMB:
            case NavigationCube.PathLink.LinkType.START_CLIMB_UP:
            case NavigationCube.PathLink.LinkType.START_CLIMB_DOWN:
            case NavigationCube.PathLink.LinkType.END_CLIMB_UP:
            case NavigationCube.PathLink.LinkType.END_CLIMB_DOWN:
                return FollowableLinkType.CLIMB;
            case NavigationCube.PathLink.LinkType.JUMP:
                return FollowableLinkType.JUMP;
        }
        // Types not listed, including NONE and BLOCKED, map to no flag.
        return (FollowableLinkType)0;
    }

    /// <summary>
    /// Recomputes m_CurrentLinkType as a side effect. With REVERSE, the path is flipped to test the
    /// other way, and flipped back if preservePathDirection is true. Example: blocked forward, open
    /// backward, preservePathDirection false: returns true and the path now runs backward. With
    /// preservePathDirection true, it returns true but the path keeps its old direction.
    /// </summary>
    bool IsAbleToMove(bool preservePathDirection, IEnumerable<GameObject> blockingEntitiesToIgnore = null)
    {
        if (m_MovingPath == null)
            return false;

        // A forced move returns before any link check and leaves m_CurrentLinkType unchanged.
        if (m_ForceMove)
            return true;

        m_CurrentLinkType = GetAvailableLinkType(m_MovingPath.CurrentNode, m_MovingPath.GetNextNode(), blockingEntitiesToIgnore);

        //Case that link between two cubes is blocked.
        if (m_CurrentLinkType == NavigationCube.PathLink.LinkType.NONE || m_CurrentLinkType == NavigationCube.PathLink.LinkType.BLOCKED)
        {
            //If this follower is something like NPCs, then it will turn around itself when it's blocked.
            if (m_BehaviorWhenBlocked == BehaviorWhenBlocked.REVERSE)
            {
                m_MovingPath.ReverseDirection();
                m_CurrentLinkType = GetAvailableLinkType(m_MovingPath.CurrentNode, m_MovingPath.GetNextNode(), blockingEntitiesToIgnore);
                if (preservePathDirection)
                    m_MovingPath.ReverseDirection();

                if (m_CurrentLinkType == NavigationCube.PathLink.LinkType.NONE || m_CurrentLinkType == NavigationCube.PathLink.LinkType.BLOCKED)
                    return false;
            }
            else if (m_BehaviorWhenBlocked == BehaviorWhenBlocked.WAIT)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the node after the given one without advancing the path. GetNodeAfter receives
    /// isLoopForward by ref. Under REVERSE, when the link is NONE or BLOCKED and the move is not
    /// forced, it returns the neighbour in the other direction. If preservePathDirection is false
    /// and that neighbour exists, it also reverses the path. Under WAIT, the next node is returned
    /// even when blocked.
    /// </summary>
    PathNode GetReachableNodeAfter(bool preservePathDirection, PathNode node, IEnumerable<GameObject> blockingEntitiesToIgnore)
    {
        if (node == null)
            return null;

        bool isLoopForward = m_MovingPath.IsForward;
        PathNode nextNode = m_MovingPath.GetNodeAfter(node, ref isLoopForward);

        if (nextNode != null)
        {
            NavigationCube.PathLink.LinkType linkType = GetAvailableLinkType(node, nextNode, blockingEntitiesToIgnore);

            //If this follower is something like NPCs, then it will turn around itself when it's blocked.
            if (m_BehaviorWhenBlocked == BehaviorWhenBlocked.REVERSE)
            {
                if (!m_ForceMove && (linkType == NavigationCube.PathLink.LinkType.NONE || linkType == NavigationCube.PathLink.LinkType.BLOCKED))
                {
                    isLoopForward = !m_MovingPath.IsForward;
                    nextNode = m_MovingPath.GetNodeAfter(node, ref isLoopForward);
                    if (!preservePathDirection && nextNode != null)
                        m_MovingPath.ReverseDirection();
                }
            }
        }

        return nextNode;
    }

    void MoveToNextNode(bool preservePathDirection)
    {        
        // The move check excludes only this object, so the player and companion block the actual
        // step.
        if (!IsAbleToMove(preservePathDirection, m_BlockerExcludeListWithMyselfOnly))
            return;

        m_MovingPath.MoveToNextNode();

        // m_IsMoving is set only when advancing leaves a current node, so reaching the end of the
        // path starts no movement.
        if (m_MovingPath.CurrentNode == null)
            return;

        m_IsMoving = true;
    }

    void UpdateAction()
    {
        // With no path, the turn ends at once through the callback.
        if (m_MovingPath == null)
        {
            m_NodeReachedDelegate();
            m_IsTurnStarted = false;
            return;
        }

        //Save position of target cube and distance to it.
        Vector3 targetCubePosition = TargetPosition;
        float distanceToCube = Vector3.Distance(transform.position, targetCubePosition);
        
        if (m_IsMoving)
        {            
            // MoveTowards advances at most m_MoveSpeed * deltaTime per frame and never overshoots
            // the target.
            transform.position = Vector3.MoveTowards(transform.position, targetCubePosition, m_MoveSpeed * Time.deltaTime);

            Vector3 lookDirection = transform.forward;
            // The distance at which a 90 degree turn at full turn speed takes as long as the
            // remaining move. With 2 m/s and 20 deg/s this is 2 * 90 / 20 = 9 m, matching 4.5 s to
            // turn and 4.5 s to walk.
            float distanceToGetMaxTurnSpeed = (m_MoveSpeed * 90) / m_TurnSpeed;
            float adaptiveTurnSpeed = m_TurnSpeed;

            //If this character is about to finishing moving (i.e. within distanceToGetMaxTurnSpeed[m]), 
            //ignore y position of the position of the destination node, and face to the next cube direction.
            if (distanceToCube <= distanceToGetMaxTurnSpeed)
            {
                lookDirection = GetNextNodeDirection();
                // Scales the turn rate so the remaining angle is covered in the time left to
                // arrive. For example, 45 degrees left, 0.5 m away at 2 m/s gives 2 * 45 / 0.5 =
                // 180 deg/s.
                adaptiveTurnSpeed = (m_MoveSpeed * Vector3.Angle(transform.forward, lookDirection)) / distanceToCube;
            }
            //Otherwise, face to the direction ignoring y position in the world space.
            else
            {
                // Flattens the target to the current height, so the character yaws only and never
                // tilts toward higher or lower nodes.
                Vector3 ignoreDeltaYPositionOfPath = targetCubePosition;
                ignoreDeltaYPositionOfPath.y = transform.position.y;
                lookDirection = ignoreDeltaYPositionOfPath - transform.position;
            }
            
            //Rotate this character.
            Vector3 targetDir = Vector3.RotateTowards(transform.forward
                , lookDirection
                , adaptiveTurnSpeed * Mathf.Deg2Rad * Time.deltaTime
                , 0);
            transform.rotation = Quaternion.LookRotation(targetDir);
        }

        //If the falling entity is possibly falling and waiting for the platform to fall, don't restrict rotation and update because it's not actually moving in this class.
        bool isFallingNow = m_OptionnalFallingEntity != null && m_OptionnalFallingEntity.IsFalling;
        if (isFallingNow || distanceToCube <= m_StopDistance)
        {
            // Snaps exactly onto the target, faces the next reachable node and then ends the turn.
            // The callback runs last, so it sees m_IsMoving false.
            transform.position = targetCubePosition;
            if (!isFallingNow)
                transform.rotation = Quaternion.LookRotation(GetNextNodeDirection());

            m_IsTurnStarted = false;
            m_IsMoving = false;
            m_NodeReachedDelegate();
        }
    }

    /// <summary>
    /// Gives the horizontal direction toward the cube of the node after the current one, ignoring
    /// the player and companion as blockers. preservePathDirection is false here, so under REVERSE
    /// this query can flip the path. Returns the current forward when there is no such node.
    /// </summary>
    Vector3 GetNextNodeDirection()
    {
        PathNode nextReachableNode = GetReachableNodeAfter(false, m_MovingPath.CurrentNode, m_BlockerExcludeListWithPlayerAndCompanion);

        if (nextReachableNode != null)
        {
            Vector3 pathNodepos = nextReachableNode.LinkedFace.Cube.transform.position;
            pathNodepos.y = transform.position.y;

            return (pathNodepos - transform.position);
        }
        return transform.forward;
    }

    /// <summary>
    /// Per-turn entry point. The delegate is called whether or not movement starts. If the step
    /// cannot start, the turn ends immediately. Otherwise the move sound plays and Update finishes
    /// the move over later frames.
    /// </summary>
    public void StartTurn(PathNodeReachedDelegate pathDelegate, bool forceMove = false)
    {
        m_IsTurnStarted = true;
        m_NodeReachedDelegate = pathDelegate;
        m_ForceMove = forceMove;
        MoveToNextNode(false);
        if (IsMoving)
        {
            if (m_OnMoveSound != null)
                m_OnMoveSound.Play();
        }
        else
        {
            m_IsTurnStarted = false;
            m_NodeReachedDelegate();
        }
    }

    public bool IsMoving { get { return m_IsMoving; } }
    /// <summary>
    /// Reports NONE while idle, hiding the link type computed by the last check.
    /// </summary>
    public NavigationCube.PathLink.LinkType CurrentLinkType { get { return (IsMoving) ? m_CurrentLinkType : NavigationCube.PathLink.LinkType.NONE; } }


    //Note that this will set the m_MovingPath's current node to appropriate one before doing actual things.
    NavigationCube GetNextCube(bool preservePathDirection, IEnumerable<GameObject> blockingEntitiesToIgnore)
    {
        // Returns null when the cube owning this object is not on the path, when IsAbleToMove
        // refuses, or when there is no next node. Depending on preservePathDirection, IsAbleToMove
        // may also leave the path reversed.
        m_MovingPath.InitCurrentNode();

        NavigationCube parentCube = NavigationCube.GetCubeFaceOwningEntity(gameObject).Cube;

        if (!m_MovingPath.IsOnPath(parentCube))
            return null;

        if (!IsAbleToMove(preservePathDirection, blockingEntitiesToIgnore))
            return null;

        PathNode nextNode = m_MovingPath.GetNextNode();
        if (nextNode != null)
            return nextNode.LinkedFace.Cube;

        return null;
    }

    public NavigationCube.PathLink GetLinkToNextCube(IEnumerable<GameObject> blockingEntitiesToIgnore = null)
    {
        // Passes preservePathDirection false. Under REVERSE, a blocked way ahead therefore leaves
        // the path reversed, and the returned link points back the other way. On failure, the
        // returned link carries only LinkTypeValue NONE; its other fields keep their defaults.
        NavigationCube target = GetNextCube(false, blockingEntitiesToIgnore);

        if (target == null)
            return new NavigationCube.PathLink() { LinkTypeValue = NavigationCube.PathLink.LinkType.NONE };

        return m_MovingPath.CurrentNode.LinkedFace.GetPathLinkToTargetCube(target, NavigationCube.PathLinksSearchMask.FIRE, blockingEntitiesToIgnore);
    }

    /// <summary>
    /// Returns the unit vector from the next cube to the one after it. Both lookups preserve the
    /// path direction, so this query never leaves the path reversed. Returns the current forward
    /// when either cube is missing.
    /// </summary>
    public Vector3 GetDirectionOfNextNextCube()
    {
        NavigationCube next = GetNextCube(true, m_BlockerExcludeListWithPlayerAndCompanion);

        if (next != null)
        {
            PathNode nextNextNode = GetReachableNodeAfter(true, m_MovingPath.GetNextNode(), m_BlockerExcludeListWithPlayerAndCompanion);
            if (nextNextNode != null)
            {
                NavigationCube nextNextCube = nextNextNode.LinkedFace.Cube;
                return (nextNextCube.transform.position - next.transform.position).normalized;
            }

        }
        return transform.forward;
    }

    /////////////////////////////////////////////////////////////////
    //implementation of LevelController.ILevelEntity
    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        // Only the transform is recorded; LoadStateData rebuilds path progress from the path's
        // reset state.
        LevelController.StateData data = new LevelController.StateData();
        data.RecordTransformData("transform", transform);
        return data;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        stateData.ApplyToNativeTransform("transform", transform);

        // Drops the stored callback and turn flag so nothing from before the load runs.
        m_IsTurnStarted = false;
        m_NodeReachedDelegate = null;
        m_CurrentLinkType = NavigationCube.PathLink.LinkType.NONE;

        if (m_MovingPath != null)
        {
            // After the reset, one step makes the first reachable node current. The position and
            // facing are then snapped onto it, overriding the transform just restored.
            m_MovingPath.ResetPath();
            
            MoveToNextNode(false);
            //If the path is valid, set character position and look direction appropriately.
            if (m_MovingPath.CurrentNode != null)
            {
                transform.position = TargetPosition;
                transform.rotation = Quaternion.LookRotation(GetNextNodeDirection());
            }
        }

        // MoveToNextNode may have set this; clearing it keeps the follower idle until the next
        // StartTurn.
        m_IsMoving = false;
    }
}
