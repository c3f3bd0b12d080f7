using UnityEngine;

public class PlayerPushedByWindState : StateMachineBehaviour
{
    #region Internal
    private static readonly int PUSHED_BY_WIND_START_HASH = Animator.StringToHash("PushedByWindStart");
    private static readonly int PUSHED_BY_WIND_LOOP_HASH = Animator.StringToHash("PushedByWindLoop");
    private static readonly int PUSHED_BY_WIND_STOP_HASH = Animator.StringToHash("PushedByWindStop");
    private static readonly int PUSHED_BY_WIND_HASH = Animator.StringToHash("PushedByWind");
    private static readonly int STOP_BEING_PUSHED_BY_WIND_HASH = Animator.StringToHash("StopBeingPushedByWind");
    private static readonly int PUSHED_BY_WIND_FALL_AND_LAND_HASH = Animator.StringToHash("PushedByWindFallAndLand");
    public static readonly int PUSHED_BY_WIND_AND_BLOCKED_HASH = Animator.StringToHash("PushedByWindAndBlocked");
    public static readonly int PUSHED_BY_WIND_AND_BLOCKED_START_HASH = Animator.StringToHash("PushedByWindAndBlockedStart");
    private Vector3 m_LastInTilePositionShift = Vector3.zero;
    #endregion

    #region MonoBehaviour overrides
    public override void OnStateEnter (Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        // Force player out of state machine: set condition for ANY_STATE transitions leading out of the Usable state
        int newAnimatorStateNameHash = animatorStateInfo.shortNameHash;
        // Only the blocked state allows the ANY_STATE exit; every other wind state closes it with
        // 0.
        if ( newAnimatorStateNameHash == PUSHED_BY_WIND_AND_BLOCKED_HASH )
        {
            animator.SetInteger ( PlayerIdleState.TRANSITION_FROM_ANY_STATE_HASH, (int)PlayerIdleState.AnyStateTransitionType.ALLOW_TRANSITION_FROM_IDLE );
        }
        else
        {
            animator.SetInteger ( PlayerIdleState.TRANSITION_FROM_ANY_STATE_HASH, (int)PlayerIdleState.AnyStateTransitionType.NO_TRANSITION_ALLOWED );
        }

        if ( newAnimatorStateNameHash == PUSHED_BY_WIND_START_HASH )
        {
            // Clears the shift from a previous wind sequence before the first target is computed.
            m_LastInTilePositionShift = Vector3.zero;
            SetRootTarget ( animator, animatorStateInfo, false);
        }
    }

    public override void OnStateExit ( Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex )
    {
        MoveableByWind moveable = animator.GetComponentInParent<MoveableByWind>();
        // Once the wind move is done, no further wind trigger is set and idle is forced unless
        // already current.
        if ( moveable.IsWindMoveFinished () )
        {
            // Force idle state to exit (transitions are disabled for this layer during wind)
            if ( animator.GetCurrentAnimatorStateInfo ( layerIndex ).shortNameHash != PlayerController.IDLE_HASH )
            {
                animator.SetTrigger ( PlayerController.IDLE_HASH );
            }
        }
        else
        {
            int stateNameHash = animatorStateInfo.shortNameHash;
            // Picks the next wind state in priority order: falling into empty space, then blocked,
            // then the last tile, then a landing that resumes wind.
            if ( stateNameHash == PUSHED_BY_WIND_START_HASH || stateNameHash == PUSHED_BY_WIND_LOOP_HASH || stateNameHash == PUSHED_BY_WIND_FALL_AND_LAND_HASH)
            {
                int trigger = PUSHED_BY_WIND_HASH;

                if ( moveable.IsMovingTowardAnEmptySpace () )
                {
                    trigger = PUSHED_BY_WIND_FALL_AND_LAND_HASH;
                }
                else if ( moveable.IsBlockedInTheWind () )
                {
                    trigger = PUSHED_BY_WIND_AND_BLOCKED_HASH;
                }
                else if ( moveable.IsMovingTowardTheLastTile () )
                {
                    // After a landing or a deadly fall on the last tile the node is advanced here
                    // and idle is triggered, skipping the stop animation.
                    if ( stateNameHash == PUSHED_BY_WIND_FALL_AND_LAND_HASH || moveable.IsFallingToDeath () )
                    {
                        moveable.ToNextNode ();
                        trigger = PlayerController.IDLE_HASH;
                    }
                    else
                    {
                        trigger = STOP_BEING_PUSHED_BY_WIND_HASH;
                    }
                }
                else if ( stateNameHash == PUSHED_BY_WIND_FALL_AND_LAND_HASH )
                {
                    trigger = PlayerController.START_BEING_PUSHED_BY_WIND_HASH;
                }

                // Cancels any pending match target before the next target is set.
                animator.InterruptMatchTarget ( false );
                animator.SetTrigger ( trigger );
                SetRootTarget ( animator, animatorStateInfo, true );
            }
            else if ( stateNameHash == PUSHED_BY_WIND_STOP_HASH || stateNameHash == PUSHED_BY_WIND_AND_BLOCKED_START_HASH )
            {
                // These states do not call SetRootTarget on exit, so the node is advanced here.
                moveable.ToNextNode ();
            }
        }
    }
    #endregion

    #region INTERNALS

    private void SetRootTarget ( Animator animator, AnimatorStateInfo animatorStateInfo, bool shouldMoveToTargetPos )
    {
        int stateHash = animatorStateInfo.shortNameHash;

        // Get corresponding component
        MoveableByWind moveable = animator.GetComponentInParent<MoveableByWind> ();
        Vector3 nextWindDir = moveable.PreCaculateNextWindDirection ();

        // In the fall-and-land state the target is the node already reached, so ToNextNode is
        // skipped below.
        bool doesTargetNodeIsInFall = stateHash == PUSHED_BY_WIND_FALL_AND_LAND_HASH;

        // In some cases (fall or last tile) we do not want to go with the next node but stay on this one
        bool isMovingTowardLastTile = moveable.IsMovingTowardTheLastTile ();
        // On the last tile the node stays unless the fall is deadly.
        if ( !isMovingTowardLastTile || moveable.IsFallingToDeath () )
        {
            if ( !doesTargetNodeIsInFall )
            {
                // Move to next node and update target position/face
                moveable.ToNextNode ();
            }
        }


        // Update root target position & direction
        RootMovementController rootController = animator.GetComponent<RootMovementController> ();

        // 1. Direction
        bool isMovingTowardsEmptySpace = moveable.IsMovingTowardAnEmptySpace ();

        // Okay, here is a bit tricky but: we want to rotate the opposite way to the wind, (if the block is going towards the player,
        //      then the player has to turn its back to the block).
        // But as we tune the wind direction to go to the next node (move to target pos state), we want to take the current direction
        // of the move to rotate towards the player even if the target position is going towards an empty space
        Vector3 rootDir = doesTargetNodeIsInFall ? -moveable.PreCaculateNextWindDirection () : -moveable.CurrentWindDirection;

        // Check falling
        if ( rootDir.y != 0 )
        {
            // A vertical direction would tilt the player, so the next wind direction is used when
            // the root direction has any y.
            rootDir = -nextWindDir;
        }

        // 2.Position
        Vector3 rootPos = moveable.GetTargetPosition ();
        NavigationCube.Face targetFace = moveable.GetTargetFace ();
        if ( targetFace.IsValid && !isMovingTowardsEmptySpace )
        {
            if ( isMovingTowardLastTile )
            {
                // Stop exactly in the middle
                GameObject entity = moveable.gameObject;
                rootPos = NavigationCube.GetCubeFaceOwningEntity ( entity ).Cube.GetComponent<InTilePositioning> ().GetMoveArrivalPosition ( entity );
            }
            else
            {
                GameObject entity = moveable.gameObject;
                rootPos = targetFace.Cube.GetComponent<InTilePositioning> ().GetMoveArrivalPositionInWind
                (
                    entity,
                    rootDir,
                    moveable.IsFallingOntoATile() && !doesTargetNodeIsInFall
                );

                // Stores the in-tile offset from the face centre so later moves into empty space
                // keep the same lateral offset.
                m_LastInTilePositionShift = rootPos - targetFace.GetWorldPositionAwayFromFace (true, 1f );
            }
        }
        else if ( shouldMoveToTargetPos == false )
        {
            GameObject thisGameObject = moveable.gameObject;
            NavigationCube.Face nearestFloorFace = NavigationCubeConnector.FindNearestCubeFace ( thisGameObject.transform, NavigationCube.Direction.DOWN );

            rootPos = nearestFloorFace.Cube.GetComponent<InTilePositioning> ().GetMoveArrivalPositionInWind (
                thisGameObject,
                rootDir,
                false);

                m_LastInTilePositionShift = rootPos - nearestFloorFace.GetWorldPositionAwayFromFace (true, 1f);

            // Example: with rootDir (0,0,1) the target moves 2 units to (0,0,-2) relative to the
            // arrival point, the way the wind blows.
            rootPos -= ( rootDir * 2f );
        }
        else
        {
            // With no valid target face the stored offset from the last tile is reused.
            rootPos += m_LastInTilePositionShift;
        }

        // USE_ANIM_TRANSLATION is used only for the first call from OnStateEnter; calls from
        // OnStateExit move to the target position.
        rootController.SetTargetDirectionAndPosition ( rootDir, rootPos, true, PUSHED_BY_WIND_HASH, true );
        rootController.SetMoveModes (
            shouldMoveToTargetPos ? RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION : RootMovementController.TranslationMode.USE_ANIM_TRANSLATION,
            RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION );
    }
    #endregion
}
