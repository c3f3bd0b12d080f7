/*
 * On entering idle, puts any RootMovementController back to animation-driven translation and
 * rotation, replacing modes such as the move-to-target one set after a wind fall landing.
 */
using UnityEngine;

public class EnemyIdleState : StateMachineBehaviour {

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // restore parameters
        RootMovementController rootMovementController = animator.GetComponent<RootMovementController>();
        if (rootMovementController != null)
        {
            rootMovementController.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.USE_ANIM_ROTATION);
        }
    }
}
