/*
 * Shows the player's teleporter icons on entering an idle-tagged state and hides them on leaving a
 * state, unless the state the layer reports as current is itself idle-tagged. Both calls are
 * skipped when no PlayerController is found above the animator.
 */
using UnityEngine;

public class PlayerShowHideTeleportIconState : StateMachineBehaviour
{
    public override void OnStateEnter ( Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex )
    {
        if ( animatorStateInfo.tagHash == PlayerController.IDLE_HASH )
        {
            PlayerController p = animator.GetComponentInParent<PlayerController>();
            if ( p != null )
            {
                p.ShowHideTeleporterIcons(true);
            }
        }
    }
    
    public override void OnStateExit ( Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex )
    {
        // Checking the layer's current state keeps the icons visible when one idle-tagged state
        // hands over to another.
        if ( animator.GetCurrentAnimatorStateInfo(layerIndex).tagHash != PlayerController.IDLE_HASH )
        {
            PlayerController p = animator.GetComponentInParent<PlayerController>();
            if ( p != null )
            {
                p.ShowHideTeleporterIcons(false);
            }
        }
    }
}
