using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This class handle the differents movement of the 'block' tagged entity, like pushing or crushing.
/// </summary>
[RequireComponent(typeof(LaserPathMonitor))]
[RequireComponent(typeof(NavigationCubeConnector))]
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(FallingEntity))]
public class MoveableEntity : MonoBehaviour, LevelController.ILevelEntity
{
    /// <summary>
    /// The different state a 'block' entity can be in.
    /// </summary>
    public enum BlockState
    {
        STATE_IDLE,
        STATE_MOVE,
        STATE_DROP,
        STATE_COUNT
    }

    /// <summary>
    /// The next position on its navigation cubeFace the block will get after push/pull
    /// </summary>
    protected Vector3 m_TargetGridPos = Vector3.zero;

    /// <summary>
    /// The state the block is currently in
    /// </summary>
    protected BlockState m_State = BlockState.STATE_IDLE;

    /// <summary>
    /// The first landing cubeFace met when travelling down
    /// </summary>
    protected NavigationCube m_FirstLandingCubeMet = null;

    /// <summary>
    /// The navigation cube associated at the moveable entity
    /// </summary>
    protected NavigationCube m_OptionalNavCube = null;

    protected FightAndDeathSkill m_OptionalFADS = null;

    protected FallingEntity m_FallEntity = null;

    /// <summary>
    /// The monitor that check if the beam colliders have to be updated if this entity is moving or not in next update
    /// </summary>
    protected LaserPathMonitor m_LaserBeamMonitor = null;

    // Use this for initialization
    void Awake()
    {
        GetComponent<NavigationCubeConnector>().WillResetMyTransformDuringLoading = true;
    }

    // Use this for initialization
    void Start()
    {
        m_OptionalNavCube = GetComponent<NavigationCube>();
        m_OptionalFADS = GetComponent<FightAndDeathSkill>();
        if (m_OptionalFADS != null)
        {
            m_OptionalFADS.RegisterAttackingDelegate(CrushVictimCallback);
            m_OptionalFADS.IsHarmfull = (m_OptionalFADS.UnitTypeValue != FightAndDeathSkill.UnitType.PILLAR_DROP);
        }
        m_FallEntity = GetComponent<FallingEntity>();
        m_FallEntity.RegisterFallingDelegates(OnDroppingEnds);
        m_LaserBeamMonitor = GetComponent<LaserPathMonitor>();
    }
    
    public BlockState MoveableState
    {
        get { return m_State; }
    }

    /// <summary>
    /// This function will search a cube below the current gridpos, and will store the first and the last cube found during this search.
    /// </summary>
    protected NavigationCube SearchLowerCube(Vector3 gridPos, bool shouldMakeCollapsableCollapsing)
    {
        NavigationCube result = null;
        Vector3 searchedPos = gridPos;
        bool reachLand = false;
        m_FirstLandingCubeMet = null;

        // hack needed to prevent undesired compute of concave and convex edge using collapsable plateforme.
        Transform previousParent = gameObject.transform.parent;

        // Walks straight down at most 20 cells; stops at the first detectable cube or returns
        // whatever the 20th cell holds, null if nothing was found.
        for (int i = 0; !reachLand && i < 20; ++i)
        {
            searchedPos += NavigationCube.FACE_DIRECTIONS[NavigationCube.Direction.DOWN];
            result = NavigationCube.GetCubeByGridPosition(searchedPos);

            if (result != null)
            {
                if (shouldMakeCollapsableCollapsing)
                {
                    if (m_FirstLandingCubeMet == null)
                    {
                        m_FirstLandingCubeMet = result;
                    }

                    // Registering on each cube met on the way down reparents this object, so the
                    // parent is put back afterwards.
                    result.AddEntityToFace(gameObject, NavigationCube.Direction.UP, true, false, true);
                }
            }
        
            //If we met a detectable cube, we stop the search.
            reachLand = (result != null && result.CanBeDetected);
        }
        
        // Restores the parent changed by AddEntityToFace so the search leaves the hierarchy as it
        // was.
        gameObject.transform.parent = previousParent;
        return result;
    }

    void UpdateMyOptionnalNavCubePosition(Vector3 position)
    {
        if (m_OptionalNavCube == null)
            return;

        Vector3 prevPos = m_OptionalNavCube.PositionUsedByLinkDetection;
        Vector3 delta = position - prevPos;
        m_OptionalNavCube.PositionUsedByLinkDetection = position;
        NavigationCube[] cubes = m_OptionalNavCube.GetComponentsInChildren<NavigationCube>();
        foreach (NavigationCube cube in cubes)
        {
            if (cube.gameObject != gameObject)
            {
                cube.PositionUsedByLinkDetection += delta;
            }
        }
    }

    /// <summary>
    /// Make the moveable entity move. This will parent the entity to the face of the nav cube it stay on.
    /// </summary>
    protected void Move(Vector3 moveOffset)
    {
        m_State = BlockState.STATE_MOVE;

        NavigationCube.Face cubeFace = NavigationCube.GetCubeFaceOwningEntity(gameObject);
        // Target is the cell above the owning cube shifted by the move, e.g. a cube at (2,0,3)
        // pushed along +x gives (3,1,3).
        m_TargetGridPos = cubeFace.Cube.GridPosition + Vector3.up + moveOffset;
        Vector3 searchCubePosition = NavigationCube.ConvertGridPositionToWorld(m_TargetGridPos);

        // Beam monitor is told before any face or position changes so it can compare the old and
        // new state.
        m_LaserBeamMonitor.UpdateBeforeChange(true);

        NavigationCube lowerNavCube = SearchLowerCube(m_TargetGridPos, true);

        if (lowerNavCube != null)
        {
            // Two world units above the landing cube is its top face, used as the new
            // link-detection position.
            searchCubePosition = lowerNavCube.PositionUsedByLinkDetection + Vector3.up * 2.0f;

            if (m_OptionalFADS != null)
            {
                // Made harmful during the move so the AFTER_MOVE think can crush units even for
                // PILLAR_DROP blocks; harm is reset when dropping ends.
                m_OptionalFADS.IsHarmfull = true;
                m_OptionalFADS.OnTurnThink(FightAndDeathSkill.AttackStep.AFTER_MOVE, Vector3.zero, true);
            }
        }
        else
        {
            // Nothing below us: we detach the entity from the cube it stands on.
            NavigationCube.Face cubeFaceOwningEntity = NavigationCube.GetCubeFaceOwningEntity(gameObject);
            if (cubeFaceOwningEntity.Cube != null)
            {
                cubeFaceOwningEntity.Cube.RemoveEntity(gameObject, true, true);
            }
        }

        if (m_OptionalNavCube != null)
        {
            NavigationCube landingCube = NavigationCube.GetCubeByGridPosition(NavigationCube.ConvertWorldPositionToGridCoord(searchCubePosition));

            if (landingCube != null)
            {
                LavaEntity lava = landingCube.GetComponentInChildren<LavaEntity>();
                //remove the nav cube positionned under us
                if (lava != null)
                {
                    // A lava cube under the landing spot is disabled together with its collider so
                    // it no longer acts as a navigation cube there.
                    landingCube.enabled = false;
                    landingCube.GetComponent<BoxCollider>().enabled = false;
                }
            }

            //Update position
            UpdateMyOptionnalNavCubePosition(searchCubePosition);
        }

        m_LaserBeamMonitor.UpdateAfterChange(true, true, true);
    }

    public void Move(NavigationCube.Direction direction)
    {
        // Monitors are flagged as moving before the logical move so effects start even before the
        // transform changes.
        WarnAllMovingMonitorsAttachedToMe(true);
        Move(NavigationCube.FACE_DIRECTIONS[direction]);
    }

    private void WarnAllMovingMonitorsAttachedToMe(bool isMovingLogicaly)
    {
        MovingEntityMonitor[] monitors = GetComponentsInChildren<MovingEntityMonitor>();
        foreach (MovingEntityMonitor monitor in monitors)
        {
            monitor.LogicalMovingState = isMovingLogicaly;
        }
    }

    /// <summary>
    /// Terminate the movement, and start to drop the moveable entity.
    /// </summary>
    public void EndMoving()
    {
        // Only a block that is in STATE_MOVE can end its move; repeated calls are ignored.
        if (m_State != BlockState.STATE_MOVE)
            return;

        NavigationCube.Face cubeFace = NavigationCube.GetCubeFaceOwningEntity(gameObject);
        m_State = BlockState.STATE_DROP;

        WarnAllMovingMonitorsAttachedToMe(false);

        if (cubeFace.IsValid)
        {
            //@HACK need top pos because we want the cube to be parented to the topmost face 
            //note that even if the new cube is a floating one. we just want relative position. the rest will be computed in fallingEntity.StartFallToFace
            Vector3 targetMoveFacePosition = cubeFace.Cube.transform.position + NavigationCube.GetFaceOffsetInWorldPosition(NavigationCube.Direction.UP, 2.0f);

            // Parented to the owning cube first so the fall or snap works in that cube's space.
            gameObject.transform.parent = cubeFace.Cube.transform;

            // Rounded Y values are compared so float drift does not start a fall; a lower face
            // than the target cell means the block must drop.
            bool entitisShouldFall = Mathf.RoundToInt(targetMoveFacePosition.y) < Mathf.RoundToInt(NavigationCube.ConvertGridPositionToWorld(m_TargetGridPos).y);

            if (entitisShouldFall)
            {
                if (m_FirstLandingCubeMet != null)
                {
                    CollapsableTile tile = m_FirstLandingCubeMet.GetComponent<CollapsableTile>();
                    if (tile != null && tile.IsAboutToCollapse)
                    {
                        // A collapsing tile that is not directly under the target becomes the
                        // landing face; if it is directly under, the block keeps its face and
                        // stays in STATE_DROP.
                        if (m_FirstLandingCubeMet.GridPosition != m_TargetGridPos + Vector3.down)
                        {
                            cubeFace = new NavigationCube.Face(m_FirstLandingCubeMet, NavigationCube.Direction.UP);
                        }
                        else
                        {
                            // If its about to collapse and its the last cube met, we do nothing, no need to change.
                            return;
                        }
                    }
                }
                
                NavigationCubeConnector connector = GetComponentInChildren<NavigationCubeConnector>();
                Vector3 RelativePosition = Vector3.zero;
                if (connector != null)
                {
                    // Keeps the position relative to the face so the fall lands at the same spot
                    // on the new face.
                    RelativePosition = connector.LocalPositionOnFace;
                }

                m_FallEntity.StartFallToFace(cubeFace, RelativePosition);
            }
            else
            {
                //We preventively set the block in the good position when we don't fall.
                transform.position = targetMoveFacePosition;
                // No fall, so dropping is ended at once to go back to idle.
                OnDroppingEnds(false);
            }
        }
        else
        {
            Vector3 newPos = NavigationCube.ConvertGridPositionToWorld(m_TargetGridPos);
            // Off the grid: keeps the current height and only snaps X/Z before falling out of the
            // level.
            newPos.y = transform.position.y;
            transform.position = newPos;
            m_FallEntity.StartFallToBottom();
        } 
    }

    /// <summary>
    /// Callback function for when the block stop moving/falling.
    /// </summary>
    protected void OnDroppingEnds(bool hasFalledToBottom)
    {
        if (!hasFalledToBottom)
        {
            // Cleared so that a stale target is not reused.
            m_TargetGridPos = Vector3.zero;
            m_State = BlockState.STATE_IDLE;

            NavigationCube.Face cubeFace = NavigationCube.GetCubeFaceOwningEntity(gameObject);
            if (cubeFace.IsValid)
            {
                //Update position
                UpdateMyOptionnalNavCubePosition(cubeFace.Cube.PositionUsedByLinkDetection + Vector3.up * 2.0f);
            }

            if (m_OptionalFADS != null)
            {
                m_OptionalFADS.OnTurnAction(FightAndDeathSkill.AttackStep.AFTER_MOVE);
                // Harm goes back to its default, off only for PILLAR_DROP, after the crush check
                // has run.
                m_OptionalFADS.IsHarmfull = (m_OptionalFADS.UnitTypeValue != FightAndDeathSkill.UnitType.PILLAR_DROP);
            }
        }
        else
        {
            // A block that fell out of the level is deactivated, not destroyed.
            gameObject.SetActive(false);
        }

        WarnAllMovingMonitorsAttachedToMe(false);
    }

    protected void CrushVictimCallback(FightAndDeathSkill.AttackStep currentStep)
    {
        m_OptionalFADS.OnKillVictimEvent();
    }

    /// <summary>
    /// Check if the direction in parameter is free for a push.
    /// </summary>
	public bool IsPushable(NavigationCube.Face moverFace, NavigationCube.Direction direction, IEnumerable<GameObject> blockerExcludeList = null)
    {
        NavigationCube.Face myCurrentFace = NavigationCube.GetCubeFaceOwningEntity(gameObject);
        // Like Move, the searched cell is the one above the current cube shifted by the push
        // direction.
        Vector3 searchedGridPos = myCurrentFace.Cube.GridPosition + Vector3.up;
        searchedGridPos += NavigationCube.FACE_DIRECTIONS[direction];

        //We check if there is a lower cube on the cube in the direction of the push.
        NavigationCube lowerNavCube = SearchLowerCube(searchedGridPos, false);
        bool lowerNavCubeAvailable = lowerNavCube != null;

        //We check if there is a cube on the moveable...
        bool afterMoveCubeNotAvailable = NavigationCube.GetCubeByGridPosition(searchedGridPos) == null;

        //But we also check if there is no enemy on that place...
        NavigationCube enemyCube = NavigationCube.GetCubeByGridPosition(searchedGridPos + NavigationCube.FACE_DIRECTIONS[NavigationCube.Direction.DOWN]);
        
        bool iAmNotFloating = myCurrentFace.Cube.GetComponent<FloatingBlock>() == null;
        //We don't consider floating enemy as enemy
        if (iAmNotFloating && enemyCube != null && (enemyCube.GetComponent<FloatingBlock>() == null || enemyCube.PositionUsedByLinkDetection.y > myCurrentFace.Cube.PositionUsedByLinkDetection.y) && enemyCube == lowerNavCube)
        {
            // We also check if the enemy can be killed by the mover
            NavigationCube.PathLink linkTotargetFace = myCurrentFace.GetPathLinkToTargetCubeFace(new NavigationCube.Face(enemyCube, NavigationCube.Direction.UP), NavigationCube.PathLinksSearchMask.FIRE, blockerExcludeList);
            NavigationCube.PathLink requestMoveLinkToTargetCubeFace = moverFace.GetPathLinkToTargetCubeFace(myCurrentFace, 0, blockerExcludeList);
            
            if ((linkTotargetFace.LinkTypeValue != NavigationCube.PathLink.LinkType.WALK && linkTotargetFace.LinkTypeValue != NavigationCube.PathLink.LinkType.JUMP) || requestMoveLinkToTargetCubeFace.LinkTypeValue == NavigationCube.PathLink.LinkType.NONE)
            {
                return false;
            }
        }

        // Push needs an empty destination cell and some cube below it to land on.
        return (afterMoveCubeNotAvailable && lowerNavCubeAvailable);
    }

    /// <summary>
    /// Check if the direction in parameter is free for a pull.
    /// </summary>
    public bool IsPullable(GameObject moverEntity, NavigationCube.Face moverFace, NavigationCube.Direction direction, IEnumerable<GameObject> blockerExcludeList = null)
    {
        NavigationCube.PathLink moverLinkAfterPull = GetLinkToFaceAfterAPull(moverFace, direction, blockerExcludeList);
        NavigationCube.PathLink blockLinkToTargetCubeFace = GetLinkToFaceAfterAPull(NavigationCube.GetCubeFaceOwningEntity(gameObject), direction, blockerExcludeList);


        // Pull needs a walk or jump link for the mover, any link for the block, and no link
        // against the wind; MoveableByWind must exist on the mover.
        if ((moverLinkAfterPull.LinkTypeValue == NavigationCube.PathLink.LinkType.WALK || moverLinkAfterPull.LinkTypeValue == NavigationCube.PathLink.LinkType.JUMP)
        && blockLinkToTargetCubeFace.LinkTypeValue != NavigationCube.PathLink.LinkType.NONE
        && !moverEntity.GetComponent<MoveableByWind>().IsLinkDirectionAgainstWind(moverLinkAfterPull))
        {
            return moverLinkAfterPull.DestinationFace.IsValid;
        }
        return false;
    }

    public NavigationCube.PathLink GetLinkToFaceAfterAPull (NavigationCube.Face fromFace,  NavigationCube.Direction direction, IEnumerable<GameObject> blockerExcludeList = null)
    {
        Vector3 searchedGridPos = fromFace.Cube.GridPosition + NavigationCube.FACE_DIRECTIONS[direction];
        
        foreach (NavigationCube.PathLink link in fromFace.GetPathLinks( 0, blockerExcludeList))
        {
            // BLOCKED links are accepted so the block's own path, stopped by the mover, still
            // counts.
            if (link.LinkTypeValue != NavigationCube.PathLink.LinkType.WALK && link.LinkTypeValue != NavigationCube.PathLink.LinkType.JUMP && link.LinkTypeValue != NavigationCube.PathLink.LinkType.BLOCKED)
                continue;
             if (link.DestinationFace.FaceID != NavigationCube.Direction.UP)
                continue;

            if (searchedGridPos == link.DestinationFace.Cube.GridPosition)
            {
                return link;
            }
        }
        return NavigationCube.PathLink.Empty;
    }
    
    /// <summary>
    /// Check if the direction in parameter is free for a push or a pull.
    /// </summary>
	public bool IsMoveable(GameObject moverEntity, NavigationCube.Face moverFace, NavigationCube.Direction pushDirection, IEnumerable<GameObject> blockerExcludeList = null)
    {
        bool isPushable = IsPushable(moverFace, pushDirection, blockerExcludeList);
        // Pulling moves the mover away from the block, so the opposite direction is checked.
        bool isPullable = IsPullable(moverEntity, moverFace, NavigationCube.GetOppositeDirection(pushDirection), blockerExcludeList);
        return isPushable || isPullable;
    }

    /// <summary>
    /// Temporary hack to be able to check, from a cube, if one if moveable entity is pushable or pullable
    /// Should be replaced by Interaction system.
    /// </summary>
    public static void SearchMoveableEntity(Vector3 position, NavigationCube.Direction direction, out MoveableEntity objToPush, out MoveableEntity objToPull)
    {
        // A block on the push side is returned as push target and a block on the opposite side as
        // pull target; either may be null.
        objToPush = SearchNearbyMoveableByPosDir(position, direction);
        objToPull = SearchNearbyMoveableByPosDir(position, NavigationCube.GetOppositeDirection(direction));
    }

    protected static MoveableEntity SearchNearbyMoveableByPosDir(Vector3 position, NavigationCube.Direction direction)
    {
        Vector3 cubeGridRefPos = NavigationCube.ConvertWorldPositionToGridCoord(position);
        // F1
        Vector3 gridPos = cubeGridRefPos + NavigationCube.FACE_DIRECTIONS[direction];

        // A cube one level up in the neighbouring cell is tried first, then entities standing on
        // the neighbouring cube's top face.
        NavigationCube cubeAtF1 = NavigationCube.GetCubeByGridPosition(gridPos+ NavigationCube.FACE_DIRECTIONS[NavigationCube.Direction.UP]);
        if (cubeAtF1)
        {
            return cubeAtF1.GetComponent<MoveableEntity>();
        }
        
        NavigationCube cubeAtF0 = NavigationCube.GetCubeByGridPosition(gridPos);
        if (cubeAtF0)
        {
            IEnumerable<GameObject> entitiesOnFace = cubeAtF0.GetEntitiesByFace(NavigationCube.Direction.UP);
            foreach(GameObject entity in entitiesOnFace)
            {
                MoveableEntity goingToBlockMoveEntity = entity.GetComponent<MoveableEntity>();
                if (goingToBlockMoveEntity)
                {
                    return goingToBlockMoveEntity;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Save the block data to the level state data.
    /// </summary>
    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        LevelController.StateData data = new LevelController.StateData();
        data.RecordTransformData("transform", transform);
        return data;
    }

    /// <summary>
    /// Load the block data from the level state data.
    /// </summary>
    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        stateData.ApplyToNativeTransform("transform", transform);
        // State and target are reset because a load can happen in the middle of a move or drop.
        m_State = BlockState.STATE_IDLE;
        m_TargetGridPos = Vector3.zero;
    }
}
