/*
 * When the jump sub-state machine is entered, a negative animation index is replaced by 0 or 1 at
 * random. Each jump state moves and turns toward the target position.
 */
using UnityEngine;

public class PlayerJumpState : StateMachineBehaviour
{
    override public void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        int curIndex = animator.GetInteger(PlayerController.ANIM_INDEX_HASH);
        if (curIndex < 0)
            animator.SetInteger(PlayerController.ANIM_INDEX_HASH, Random.Range(0, 2));
    }

    override public void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        RootMovementController rootMovement = animator.GetComponent<RootMovementController>();
        rootMovement.SetMoveModes(RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_TARGET_POSITION);
    }
}
