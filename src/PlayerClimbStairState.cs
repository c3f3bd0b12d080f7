/*
 * Moves the player up and down stair steps. Start states send the player to the foot of the next
 * step, and step idle states record where the player stands. The resume state replays the last
 * step from that record, so the three fields written by the idle branch are read back there. Step
 * idles also show teleporter icons on entry and hide them on exit.
 */
using UnityEngine;

public class PlayerClimbStairState : StateMachineBehaviour
{
    private static readonly int START_WALK_DOWN_STAIRS_HASH = Animator.StringToHash("StartWalkDownStair");
    private static readonly int START_WALK_UP_STAIRS_HASH = Animator.StringToHash("StartWalkUpStair");
    private static readonly int RESUME_STAIR_IDLE_HASH = Animator.StringToHash("ResumeStairIdle");

    /// <summary>
    /// These are the defaults if resume is entered before any step idle: walk up, facing forward,
    /// from the origin.
    /// </summary>
    private int m_LastIdleStateHash = PlayerController.UP_STAIRS_IDLE_HASH;
    private Vector3 m_LastActionDirection = Vector3.forward;
    private Vector3 m_LastActionPosition = Vector3.zero;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        PlayerController playerController = animator.GetComponentInParent<PlayerController>();

        RootMovementController rootMovement = animator.GetComponent<RootMovementController>();
        int stateHash = animatorStateInfo.shortNameHash;

        // Resume current stair's step
        if (stateHash == RESUME_STAIR_IDLE_HASH)
        {
            // The stored direction and position are restored first. Then the walk trigger matching
            // the last idle fires: up-stairs idle gives walk-up, and anything else gives
            // walk-down.
            rootMovement.SetTargetDirectionAndPosition(m_LastActionDirection, m_LastActionPosition);

            if (m_LastIdleStateHash == PlayerController.UP_STAIRS_IDLE_HASH)
                animator.SetTrigger(PlayerController.WALK_UP_STAIRS_HASH);
            else
                animator.SetTrigger(PlayerController.WALK_DOWN_STAIRS_HASH);
        }
        // Walk down a step of the current stair
        else if (stateHash == START_WALK_DOWN_STAIRS_HASH || stateHash == START_WALK_UP_STAIRS_HASH)
        {
            animator.SetInteger(PlayerIdleState.TRANSITION_FROM_ANY_STATE_HASH, (int)PlayerIdleState.AnyStateTransitionType.NO_TRANSITION_ALLOWED);

            // The walk goes to the step's foot: one unit back from the arrival along the action
            // direction, and one unit below it going up or above it going down. The step's clip
            // then carries the player on to the arrival.
            Vector3 newPosition = rootMovement.TargetPosition - rootMovement.ActionDirection;
            // Example: an arrival at (2, 3, 5) with direction (0, 0, 1) gives (2, 3, 4). Going
            // down, this becomes (2, 4, 4); going up, it becomes (2, 2, 4).
            newPosition += stateHash == START_WALK_DOWN_STAIRS_HASH ? Vector3.up : Vector3.down;

            rootMovement.SetTargetDirectionAndPosition(rootMovement.ActionDirection, newPosition, true, stateHash);
            rootMovement.SetMoveModes(RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_TARGET_POSITION);
        }
        // Idle state on stair's step
        else if (stateHash == PlayerController.DOWN_STAIRS_IDLE_HASH || stateHash == PlayerController.UP_STAIRS_IDLE_HASH)
        {
            playerController.ShowHideTeleporterIcons(true);

            m_LastIdleStateHash = stateHash;
            m_LastActionDirection = rootMovement.ActionDirection;
            // Recording happens in the idle, after the step clip has placed the player, so a later
            // resume returns to this step.
            m_LastActionPosition = rootMovement.TargetPosition;

            // A step idle sets the any-state parameter to ALLOW_TRANSITION_FROM_IDLE_IN_STAIR (4),
            // whereas the start states set it to 0.
            animator.SetInteger(PlayerIdleState.TRANSITION_FROM_ANY_STATE_HASH, (int)PlayerIdleState.AnyStateTransitionType.ALLOW_TRANSITION_FROM_IDLE_IN_STAIR);
            rootMovement.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);

            if (MonoSingleton<TurnManager>.Instance.IsActionPhase)
                playerController.FinishAction(true);
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        int stateHash = animatorStateInfo.shortNameHash;

        // Idle state on stair's step
        if (stateHash == PlayerController.DOWN_STAIRS_IDLE_HASH || stateHash == PlayerController.UP_STAIRS_IDLE_HASH)
        {
            // This hides the icons shown on entering a step idle; entry and exit test the same two
            // hashes.
            PlayerController playerController = animator.GetComponentInParent<PlayerController>();
            playerController.ShowHideTeleporterIcons(false);
        }
    }
}
