/*
 * Sets up how the player turns while running toward the root controller's target. Entering the run
 * sub-state machine allows ANY_STATE transitions from run and classifies where the target lies
 * relative to the player; that class is written to the animator's index parameter so the animator
 * can pick a matching run start. A target in front is turned to by the controller, while any other
 * direction lets the animation drive rotation. Entering any of the four run-loop states hands
 * rotation back to the controller, so a loop that follows an animation-driven start still aims at
 * the target.
 */
using UnityEngine;

public class PlayerRunState : StateMachineBehaviour
{
    /// <summary>
    /// Short-name hashes of the four run-loop states; OnStateEnter compares the entered state
    /// against each of them.
    /// </summary>
    public static readonly int RUN_LOOP_RIGHT_FOOT_1 = Animator.StringToHash ( "RunLoopRightFoot_1" );
    public static readonly int RUN_LOOP_RIGHT_FOOT_2 = Animator.StringToHash ( "RunLoopRightFoot_2" );
    public static readonly int RUN_LOOP_LEFT_FOOT_1 = Animator.StringToHash ( "RunLoopLeftFoot_1" );
    public static readonly int RUN_LOOP_LEFT_FOOT_2 = Animator.StringToHash ( "RunLoopLeftFoot_2" );

    public override void OnStateMachineEnter (Animator animator, int stateMachinePathHash)
    {
        animator.SetInteger ( PlayerIdleState.TRANSITION_FROM_ANY_STATE_HASH, (int)PlayerIdleState.AnyStateTransitionType.ALLOW_TRANSITION_FROM_RUN );

        RootMovementController rootController = animator.GetComponent<RootMovementController> ();

        // The relative direction is computed from the animator's transform toward the current
        // target, so the target must already be set before the sub-state machine is entered.
        MathHelper.TargetRelativeDirection relDir = MathHelper.ComputeRelativeDirectionToPosition ( animator.transform, rootController.TargetPosition );
        // The enum value is cast straight to the index parameter, so the animator's conditions
        // must use the same integer values as the enum.
        animator.SetInteger( PlayerController.ANIM_INDEX_HASH, (int) relDir );

        switch ( relDir )
        {
            // Small correction
            case MathHelper.TargetRelativeDirection.FRONT:
                rootController.SetMoveModes ( RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_TARGET_POSITION );
                break;

            // Long route ( > 45° ) so use the anim root
            default:
                // Any direction other than FRONT falls here, so the start animation's own rotation
                // turns the player while translation still heads for the target.
                rootController.SetMoveModes ( RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.USE_ANIM_ROTATION );
                break;
        }
    }

    public override void OnStateEnter ( Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex )
    {
        // Update spline in loop animation for more accurate position/rotation without any transition.
        RootMovementController rootController = animator.GetComponent<RootMovementController> ();
        int stateNameHash = animatorStateInfo.shortNameHash;
        // States outside these four keep whatever rotation mode OnStateMachineEnter chose.
        if ( stateNameHash == RUN_LOOP_RIGHT_FOOT_1 || stateNameHash == RUN_LOOP_RIGHT_FOOT_2 || stateNameHash == RUN_LOOP_LEFT_FOOT_1 || stateNameHash == RUN_LOOP_LEFT_FOOT_2)
        {
            rootController.SetMoveModes ( RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_TARGET_POSITION );
        }
    }
}
