/*
 * On entering any climb state, blocks any-state transitions and picks how root movement drives the
 * player. On the climb idle during the action phase, it also reports the current action finished.
 */
using UnityEngine;

public class PlayerClimbState : StateMachineBehaviour
{
    public static readonly int START_CLIMB_UP_HASH = Animator.StringToHash("StartClimbUp");
    public static readonly int START_CLIMB_DOWN_HASH = Animator.StringToHash("StartClimbDown");

    override public void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        animator.SetInteger(PlayerIdleState.TRANSITION_FROM_ANY_STATE_HASH, (int)PlayerIdleState.AnyStateTransitionType.NO_TRANSITION_ALLOWED);

        PlayerController playerController = animator.GetComponentInParent<PlayerController>();
        RootMovementController rootMovement = animator.GetComponent<RootMovementController>();
        int stateHash = animatorStateInfo.shortNameHash;

        // Only the two start states walk the player to the target position. Every other climb
        // state follows the clip's own translation, and rotation always faces the action
        // direction.
        RootMovementController.TranslationMode translMode = (stateHash == START_CLIMB_UP_HASH || stateHash == START_CLIMB_DOWN_HASH)
            ? RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION : RootMovementController.TranslationMode.USE_ANIM_TRANSLATION;

        rootMovement.SetMoveModes(translMode, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);

        if (stateHash == PlayerController.CLIMB_IDLE_HASH && MonoSingleton<TurnManager>.Instance.IsActionPhase)
            playerController.FinishAction(true);
    }
}
