/*
 * Ends the companion's action when the animator enters the climb idle state during the action
 * phase. The companion is read once, when the behaviour is enabled, rather than on each state
 * entry.
 */
using UnityEngine;

public class CompanionClimbState : StateMachineBehaviour 
{
	private readonly int IDLE_HASH = Animator.StringToHash("Climb Idle");
	
	private CompanionEntity m_CompanionEntity;

	private void OnEnable()
	{
		m_CompanionEntity = CompanionEntity.OptionnalInstance;
	}

	// OnStateEnter is called when entering a state, before any position/rotation is applied.
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{		
        base.OnStateEnter(animator, stateInfo, layerIndex);

		// Other climb states pass through this check without any effect.
		if (stateInfo.shortNameHash == IDLE_HASH && TurnManager.Instance.IsActionPhase) 
		{
			m_CompanionEntity.FinishAction();
		}
    }
}
