/*
 * When the attack animation state ends, tells the EnemyAnimEventReceiver on the animator's object
 * that the attack animation has completed.
 */
using UnityEngine;

public class EnemyAttackState : StateMachineBehaviour {

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    { 
        base.OnStateExit(animator, stateInfo, layerIndex);
        EnemyAnimEventReceiver animEventReceiver = animator.GetComponent<EnemyAnimEventReceiver>();
        animEventReceiver.OnAttackAnimCompleteEvent();
    }
}
