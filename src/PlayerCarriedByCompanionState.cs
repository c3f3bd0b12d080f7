/*
 * Sets root-movement modes for the states of being carried by the companion, picked by the entered
 * state's short name hash, and blocks any-state transitions on entry. Leaving the
 * stop-being-carried state reports the player's current action as finished.
 */
using UnityEngine;

public class PlayerCarriedByCompanionState : StateMachineBehaviour
{
    override public void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        // Every carry state writes NO_TRANSITION_ALLOWED (0) to the any-state parameter before its
        // modes are chosen.
        animator.SetInteger(PlayerIdleState.TRANSITION_FROM_ANY_STATE_HASH, (int)PlayerIdleState.AnyStateTransitionType.NO_TRANSITION_ALLOWED);

        RootMovementController rootMovement = animator.GetComponent<RootMovementController>();
        int stateHash = animatorStateInfo.shortNameHash;

        // Targeting the companion
        if (stateHash == PlayerController.START_BEING_CARRIED_HASH)
        {
            rootMovement.SetMoveModes(RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_TARGET_POSITION);
        }
        // When leaving the companion back to scene at a given target position
        else if (stateHash == PlayerController.STOP_BEING_CARRIED_HASH)
        {
            rootMovement.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);
        }
        // When carried
        else
        {
            // Any hash other than the start and stop states, such as the carried loop itself,
            // lands here, so the clip drives both translation and rotation.
            rootMovement.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.USE_ANIM_ROTATION);
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);

        if(stateInfo.shortNameHash == PlayerController.STOP_BEING_CARRIED_HASH)
        {
            // This runs on exit rather than on entry, so the action completes only once the
            // put-down state has been left.
            animator.GetComponentInParent<PlayerController>().FinishAction(true);
        }
    }
}
