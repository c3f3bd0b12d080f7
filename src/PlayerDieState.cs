/*
 * When a state exits whose tag is not Dead, the player entity is told that the death animation has
 * completed.
 */
using UnityEngine;

public class PlayerDieState : StateMachineBehaviour
{
	override public void OnStateExit(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        if (animatorStateInfo.tagHash != PlayerEntity.DEAD_HASH)
        {
            PlayerEntity playerEntity = animator.GetComponentInParent<PlayerEntity>();
            playerEntity.OnDieAnimCompleted();
        }
	}
}
