/*
 * While an idle state runs, fires the long idle trigger at random intervals between the serialized
 * minimum and maximum wait times. On entry, it clears any pending respawn trigger, puts the
 * companion into waiting mode for the stay state, and ends its action during the action phase.
 */
using UnityEngine;

public class CompanionIdleState : StateMachineBehaviour 
{
	[SerializeField]
	protected float m_MinWaitTime = 12.0f;

	[SerializeField]
	protected float m_MaxWaitTime = 24.0f;
	
	protected float m_WaitAnimStartTime;

	// OnStateEnter is called when entering a state, before any position/rotation is applied.
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{		
		base.OnStateEnter(animator, stateInfo, layerIndex);
		
		ChooseNextWaitAnimStartTime ();
		
		animator.ResetTrigger(CompanionEntity.RESPAWN_HASH);
		
		CompanionEntity comp = animator.GetComponentInParent<CompanionEntity>();
		// Without a parent companion, only the timer and the respawn trigger reset take effect.
		if( comp == null )
		{
			return;
		}
		if (stateInfo.shortNameHash == CompanionEntity.STAY_HASH)
		{
			comp.SetMode(CompanionEntity.ModeType.WAIT);
		}

		if (TurnManager.Instance.IsActionPhase) 
		{
			comp.FinishAction();
		}
	}
	
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
	{
		if (Time.time > m_WaitAnimStartTime)		
		{
			ChooseNextWaitAnimStartTime();
			animator.SetTrigger(CompanionEntity.IDLE_LONG_HASH);
		}
	}

	private void ChooseNextWaitAnimStartTime()
	{
		// With the defaults, the next long idle plays between 12 and 24 seconds from now. A new
		// delay is drawn each time one fires.
		m_WaitAnimStartTime = Time.time + Random.Range(m_MinWaitTime, m_MaxWaitTime);
	}
}
