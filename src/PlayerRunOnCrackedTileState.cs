/*
 * Drives the player's run over a cracked tile from the animator's own callbacks, picking its
 * behavior by the state's tag hash rather than its name. An idle-tagged state ends the run: it
 * lets the player leave through ANY_STATE transitions and, in the action phase, finishes the
 * player's action. Every other tagged state blocks those transitions and re-applies the
 * controller's current target. While a RunLoop-tagged state plays, the update stops any target
 * matching once the loop is past its first fifth.
 */
using UnityEngine;

public class PlayerRunOnCrackedTileState : StateMachineBehaviour
{
    private static readonly int SURPRISE_HASH = Animator.StringToHash("Surprise");
    private static readonly int RUN_LOOP_HASH = Animator.StringToHash("RunLoop");

    public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        RootMovementController rootController = animator.GetComponent<RootMovementController>();
        // The idle tag marks arrival, so only this branch moves on to the instable-idle transition
        // type and finishes the turn's action.
        if(animatorStateInfo.tagHash == PlayerController.IDLE_HASH)
        {
            animator.SetInteger(PlayerIdleState.TRANSITION_FROM_ANY_STATE_HASH, (int)PlayerIdleState.AnyStateTransitionType.ALLOW_TRANSITION_FROM_INSTABLE_IDLE);
            rootController.SetMoveModes( RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION );
            if(TurnManager.Instance.IsActionPhase)
            {
                animator.GetComponentInParent<PlayerController>().FinishAction(true);
            }
        }
        else
        {
            animator.SetInteger(PlayerIdleState.TRANSITION_FROM_ANY_STATE_HASH, (int)PlayerIdleState.AnyStateTransitionType.NO_TRANSITION_ALLOWED);
            // Re-applies the controller's existing action direction and target position, passing
            // this state's tag hash, so the new state starts from the same target the run was
            // heading to.
            rootController.SetTargetDirectionAndPosition(rootController.ActionDirection, rootController.TargetPosition, true, animatorStateInfo.tagHash, true);
            // Surprise keeps facing the action direction; every other non-idle state turns toward
            // the target position instead.
            if( animatorStateInfo.tagHash == SURPRISE_HASH )
            {
                rootController.SetMoveModes( RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);
            }
            else
            {
                rootController.SetMoveModes( RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_TARGET_POSITION);
            }
        }
    }

    public override void OnStateUpdate (Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        // Example: with normalizedTime 0.3 in a RunLoop-tagged state, and no transition in
        // progress (transition nameHash 0), matching is interrupted on that frame and on each
        // later frame while the condition holds.
        if( animatorStateInfo.tagHash == RUN_LOOP_HASH && animatorStateInfo.normalizedTime > 0.2f )
        {
            // Force animation to wait till next state to play
            if ( animator.GetAnimatorTransitionInfo ( layerIndex ).nameHash == 0 )
            {
                // Passing false stops matching without snapping the character to the match target.
                animator.InterruptMatchTarget ( false );
            }
        }
    }
}
