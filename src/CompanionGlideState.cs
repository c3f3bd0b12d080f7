using UnityEngine;

/// <summary>
/// Drives the pick-up, glide and drop-off sequence that carries the player to a destination face.
/// </summary>
public class CompanionGlideState : StateMachineBehaviour {

	private RootMovementController m_RootMovementController;
	public RootMovementController RootMovementController 
	{
		set { m_RootMovementController = value; }
	}
	
	private CompanionEntity m_CompanionEntity;
	private PlayerController m_PlayerController;

	/// <summary>
	/// DestinationFace and Direction must be set before the Glide state is entered; both are read
	/// there and during update.
	/// </summary>
	private NavigationCube.Face m_DestinationFace = new NavigationCube.Face();
	public NavigationCube.Face DestinationFace 
	{
		set { m_DestinationFace = value; }
	}

	private Vector3 m_Direction = Vector3.zero;
	public Vector3 Direction 
	{
		set { m_Direction = value; }
	}

	/// <summary>
	/// Guards the drop-off so it is triggered once per glide, even though update keeps running
	/// while under 5 cm.
	/// </summary>
	private bool m_IsDestinationSet = false;
	
	public void OnEnable() 
	{
		m_CompanionEntity = CompanionEntity.OptionnalInstance;
		m_PlayerController = PlayerController.OptionnalInstance;
	}

	// OnStateEnter is called when entering a state, before any position/rotation is applied.
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateEnter(animator, stateInfo, layerIndex);

		if (stateInfo.shortNameHash == CompanionEntity.PICK_UP_MC_HASH)
		{
			// A new pick-up starts a new glide, so the one-shot drop-off guard is rearmed here.
			m_IsDestinationSet = false;
			animator.SetTrigger(CompanionEntity.GLIDE_HASH);
		}
		else if (stateInfo.shortNameHash == CompanionEntity.GLIDE_HASH)
		{
			// Compute the right start position at the beginning of the glide state because we don't
			// know anything before that.
			Vector3 startPos = m_DestinationFace.Cube.GetComponent<InTilePositioning>().GetStartStopPositionForHovering(false, m_Direction);
			m_RootMovementController.SetTargetDirectionAndPosition(m_Direction, startPos, true);
		}
		else
		{
			// States other than pick-up and glide follow the target position with the animation's
			// rotation.
			m_RootMovementController.SetMoveModes(RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.USE_ANIM_ROTATION);
		}
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateUpdate(animator, stateInfo, layerIndex);
		if (stateInfo.shortNameHash == CompanionEntity.GLIDE_HASH) 
		{
			// The drop-off target is swapped in only once the start position is reached, because
			// the arrival spot depends on the final direction.
			float distance = Vector3.Distance(animator.transform.position, m_RootMovementController.TargetPosition);
			// Start dropoff when 5 cm away from desired position
			if (distance < 0.05f && !m_IsDestinationSet)
			{
				// Compute the right destination position at this point because we are sure to know the direction.
				Vector3 successorPos = m_DestinationFace.Cube.GetComponent<InTilePositioning>().GetMoveArrivalPosition(m_CompanionEntity.gameObject);
				m_RootMovementController.SetTargetDirectionAndPosition(m_Direction, successorPos, true);
				animator.SetTrigger(CompanionEntity.DROP_OFF_MC_HASH);
				// Make player jump right before animator does (avoid any desync problem between the top cube and the free fall end position).
				if (m_PlayerController != null) 
				{
					// Called after the new target is set and in the same frame as the drop-off
					// trigger, so the player's landing and the companion stay in step.
					m_PlayerController.StartLanding(m_DestinationFace, m_Direction);
				}
				m_IsDestinationSet = true;
			}
		}
	}

	// OnStateExit is called when leaving a state, after any position/rotation is applied.
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateExit(animator, stateInfo, layerIndex);
		if (stateInfo.shortNameHash == CompanionEntity.DROP_OFF_MC_HASH) 
		{
			// Only the drop-off state closes the action; exits from pick-up or glide states do
			// not.
			m_CompanionEntity.FinishAction();
		}
	}
}
