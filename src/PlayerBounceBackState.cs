/*
 * When the animator enters this state, root movement follows the clip's translation while the body
 * keeps turning toward the current action direction.
 */
using UnityEngine;

public class PlayerBounceBackState : StateMachineBehaviour
{
	override public void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
	{
        RootMovementController rootMovement = animator.GetComponent<RootMovementController>();
        rootMovement.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);
	}
}
