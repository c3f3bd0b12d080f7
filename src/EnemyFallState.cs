/*
 * Animator state behaviour for the fall sequence, where each state is identified by its short-name
 * hash. Entering FallDown stops any target matching, switches to animation-driven movement and
 * advances the wind path one node. Leaving FallDownLand while the wind move is unfinished switches
 * to moving toward the wind's next target position and fires the wind move-start trigger, so the
 * push carries on.
 */
using UnityEngine;

public class EnemyFallState : StateMachineBehaviour
{
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        MoveableByWind myMoveableByWind = animator.GetComponentInParent<MoveableByWind>();
        RootMovementController rootMovementController = animator.GetComponent<RootMovementController>();
        // The behaviour may sit on several states; only FallDown runs this branch.
        if (stateInfo.shortNameHash == FALL_DOWN_STATE_HASH)
        {
            animator.InterruptMatchTarget(false);
            rootMovementController.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.USE_ANIM_ROTATION);
            myMoveableByWind.ToNextNode();
        }
    }

    const string WIND_MOVESTART_TRIGGER_NAME = "MoveStart (Wind)";
    
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
        MoveableByWind myMoveableByWind = animator.GetComponentInParent<MoveableByWind>();
        RootMovementController rootMovementController = animator.GetComponent<RootMovementController>();
        if (stateInfo.shortNameHash == FALL_DOWN_LAND_STATE_HASH)
        {
            if (!myMoveableByWind.IsWindMoveFinished())
            {
                rootMovementController.SetMoveModes(RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.USE_ANIM_ROTATION);
                animator.InterruptMatchTarget(false);
                Vector3 nextPos = myMoveableByWind.GetTargetPosition();
                // Keeps the current action direction and aims at the wind's next node position.
                rootMovementController.SetTargetDirectionAndPosition(rootMovementController.ActionDirection, nextPos, true, 0, true);
                animator.SetTrigger(WIND_MOVESTART_TRIGGER_NAME);
            }
        }
    }

    /// <summary>
    /// Hashes are computed once and must match the state names in the animator controller.
    /// </summary>
    public static readonly int FALL_DOWN_STATE_HASH = Animator.StringToHash("FallDown");
    public static readonly int FALL_DOWN_LAND_STATE_HASH = Animator.StringToHash("FallDownLand");
}
