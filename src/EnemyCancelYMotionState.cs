using UnityEngine;

/// <summary>
/// Prevent the enemy fo being sunk in the ground
/// </summary>
public class EnemyCancelYMotionState : StateMachineBehaviour
{
    override public void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Root motion's vertical delta is subtracted after the fact, so the animation only moves
        // the entity horizontally.
        Vector3 pos = animator.transform.position;
        pos.y -= animator.deltaPosition.y;
        animator.transform.position = pos;
    }
}
