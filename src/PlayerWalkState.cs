/*
 * On entering each walk state, the root movement controller translates toward its target position
 * and rotates to face it.
 */
using UnityEngine;

public class PlayerWalkState : StateMachineBehaviour
{
    public override void OnStateEnter ( Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex )
    {
        RootMovementController rootController = animator.GetComponent<RootMovementController>();
        rootController.SetMoveModes( RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_TARGET_POSITION);
    }
}
