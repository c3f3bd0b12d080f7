/*
 * Prepares and cleans up each use animation of the player. On entry it sets whether ANY_STATE
 * transitions may leave the state, asks the companion to step aside when it blocks the way for a
 * button or give animation, and picks move modes. For animations whose root motion shifts the
 * player, it remembers a home position and, past the middle of the animation, sends the root
 * controller back to it. On exit it stops asking the companion and, if requested through
 * WarnPlayerWhenUseStateIsFinished, notifies the player once.
 */
using UnityEngine;

/// <summary>
/// Check if we have to ask the companion to give us way before doing the use anim.
/// </summary>
public class PlayerUseItemState : StateMachineBehaviour
{

    #region Internal
    /// <summary>
    /// Set by WarnPlayerWhenUseStateIsFinished and cleared in OnStateExit right before the player
    /// is notified, so each request produces one notification.
    /// </summary>
    private bool m_WarnPlayerWhenUseStateIsFinished = false;
    /// <summary>
    /// Recomputed on every state enter; when true, OnStateExit stops the request to the companion.
    /// </summary>
    private bool m_HasAskedCompanionToGiveWay = false;

    // Story: some use animations move the root motion, so the player is not where we thought it is. This bool reset its position to its original.
    private bool m_DoesNeedToSetTargetAfterGive = false;
    /// <summary>
    /// Stored as the player's local position, in the space of the player's parent, and compared
    /// after TransformPoint so moving parents do not make it stale.
    /// </summary>
    private Vector3 m_OriginalPlayerPosition = Vector3.zero;
    #endregion

    public void WarnPlayerWhenUseStateIsFinished ()
    {
        m_WarnPlayerWhenUseStateIsFinished = true;
    }

    #region MonoBehaviour Overrides
    public override void OnStateEnter ( Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex )
    {
        //Force player out of state machine: set condition for ANY_STATE transitions leading out of the Usable state
        int useAnimHash = animatorStateInfo.shortNameHash;
        // Waiting while the companion hacks ends the player's action at once and lets the player
        // leave from idle.
        if ( useAnimHash == PlayerController.WAIT_WHILE_COMPANION_HACK_HASH )
        {
            animator.SetInteger ( PlayerIdleState.TRANSITION_FROM_ANY_STATE_HASH, (int)PlayerIdleState.AnyStateTransitionType.ALLOW_TRANSITION_FROM_IDLE );
            PlayerController player = animator.GetComponentInParent<PlayerController>();
            player.FinishAction ( true );
        }
        else
        {
            animator.SetInteger ( PlayerIdleState.TRANSITION_FROM_ANY_STATE_HASH, (int)PlayerIdleState.AnyStateTransitionType.NO_TRANSITION_ALLOWED );
        }

        RootMovementController root = animator.GetComponent<RootMovementController>();
        // Only these three animations can be blocked by the companion standing on the player's
        // tile in the action direction.
        m_HasAskedCompanionToGiveWay = useAnimHash == PlayerController.USE_BUTTON_HASH || useAnimHash == PlayerController.GIVE_FUELROD_HASH || useAnimHash == PlayerController.GIVE_GATE_KEY_HASH;
        if ( m_HasAskedCompanionToGiveWay )
        {
            GameObject playerGO = root.transform.parent.gameObject;
            NavigationCube.Face targetFace = NavigationCube.GetCubeFaceOwningEntity(playerGO);
            InTilePositioning tp = targetFace.Cube.GetComponent<InTilePositioning>();
            // The player asks the companion to move only when another entity blocks the action
            // direction on the player's current tile.
            if(tp.IsOtherEntityBlockingTheWay(playerGO, root.ActionDirection))
            {
                playerGO.GetComponent<PlayerController>().StartToAskCompanionToGiveWay();
            }
        }

      // Some use animations move the root motion, so the player is not where we though it is
        if( useAnimHash == PlayerController.GIVE_FUELROD_HASH
            || useAnimHash == PlayerController.GIVE_GATE_KEY_HASH
            || useAnimHash == PlayerController.GIVE_BROKEN_LEVER_HASH
            || useAnimHash == PlayerController.USE_SWITCH_HASH
            || useAnimHash == PlayerController.USE_BUTTON_HASH)
        {
            Transform player = root.transform.parent;
            // The stored position is replaced only when the player is not within 0.4 of it;
            // otherwise the earlier home is reused, so small drifts left by a previous use
            // animation do not accumulate.
            if ( !MathHelper.AreAlmostEqual ( player.transform.position, player.transform.parent.TransformPoint(m_OriginalPlayerPosition), 0.4f) )
            {
                m_OriginalPlayerPosition = player.localPosition;
            }

            // OnStateUpdate consumes this flag once to restore the target position.
            m_DoesNeedToSetTargetAfterGive = true;
            root.SetMoveModes ( RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_TARGET_POSITION );
        }
        else if ( useAnimHash == PlayerController.WAIT_WHILE_COMPANION_HACK_HASH )
        {
            m_DoesNeedToSetTargetAfterGive = false;
            // The wait state keeps its position target but faces the action direction instead of
            // the target.
            root.SetMoveModes ( RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION );
        }
        else
        {
            m_DoesNeedToSetTargetAfterGive = false;
            // Every other use animation lets its own root translation move the player.
            root.SetMoveModes ( RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION );
        }
    }

    public override void OnStateUpdate ( Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex )
    {
        if ( m_DoesNeedToSetTargetAfterGive )
        {
            int useAnimHash = animatorStateInfo.shortNameHash;
            // Example: at normalizedTime 0.6 the flag is cleared and the target reset to the
            // stored position, so the reset happens once per state enter, in the second half of
            // the animation.
            if( animatorStateInfo.normalizedTime > 0.5f )
            {
                m_DoesNeedToSetTargetAfterGive = false;
                RootMovementController root = animator.GetComponent<RootMovementController>();
                root.SetTargetDirectionAndPosition( root.ActionDirection, m_OriginalPlayerPosition, true, useAnimHash, false );
            }
        }
    }

    public override void OnStateExit ( Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex )
    {
        // Pairs with the request made in OnStateEnter; the flag is set for button and give
        // animations even when no request was made.
        if ( m_HasAskedCompanionToGiveWay )
        {
            animator.transform.parent.gameObject.GetComponent<PlayerController>().StopToAskCompanionToGiveWay();
        }

        if ( m_WarnPlayerWhenUseStateIsFinished )
        {
            m_WarnPlayerWhenUseStateIsFinished = false;
            PlayerController p = animator.GetComponentInParent<PlayerController>();
            p.OnFinishUseUsable ();
        }
    }
    #endregion
}
