/*
 * Animator state behaviour for the death state. On entry it switches any RootMovementController to
 * animation-driven translation and rotation; on exit, if the entity is no longer alive, it freezes
 * the animator and reports that the death animation finished.
 */
using UnityEngine;

public class EnemyDieState : StateMachineBehaviour {

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {

        RootMovementController rootMovementController = animator.GetComponent<RootMovementController>();
        if (rootMovementController != null)
        {
            
            rootMovementController.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.USE_ANIM_ROTATION);
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
        FightAndDeathSkill healthAndDeath = animator.GetComponentInParent<FightAndDeathSkill>();
        // The exit hook also runs when the state is left while still alive; only a dead entity is
        // frozen at speed zero.
        if (!healthAndDeath.IsAlive)
        {
            animator.speed = 0.0f;
            healthAndDeath.OnDeathAnimFinished();
        }
    }
}
