/*
 * Blocks ANY_STATE transitions while each vine-bridge state plays and steers it toward the target
 * position. When an idle-tagged state is entered during the action phase, the player's action is
 * reported finished.
 */
using UnityEngine;

public class PlayerRunOnVineBridgeState : StateMachineBehaviour
{
    public override void OnStateEnter (Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        animator.SetInteger ( PlayerIdleState.TRANSITION_FROM_ANY_STATE_HASH, (int)PlayerIdleState.AnyStateTransitionType.NO_TRANSITION_ALLOWED );

        RootMovementController rootController = animator.GetComponent<RootMovementController> ();
        rootController.SetMoveModes( RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_TARGET_POSITION );

        if ( animatorStateInfo.tagHash == PlayerController.IDLE_HASH && TurnManager.Instance.IsActionPhase )
        {
            animator.GetComponentInParent<PlayerController>().FinishAction(true);
        }
    }
}
