/*
 * Runs one round of the companion hacking a control panel. On entry, it sends the companion to a
 * spot 1.3 units in front of the panel along an axis-aligned direction and schedules a moment
 * within the clip. On update at that moment, it uses the usable once and finishes the action. On
 * exit, if the hack is complete and the animator has not re-entered the hack state, it moves the
 * companion back to its arrival position on its current face. The panel must be set through
 * SetControlPanelAndUseable before entry, because entry reads its transform.
 */
using UnityEngine;

public class CompanionHackState : StateMachineBehaviour 
{
	public static readonly int HACK_HASH = Animator.StringToHash("Hack");

	private ControlPanel m_ControlPanel;
	private UsableEntity m_Useable;
	private float m_FinishActionTime;
	
	public void SetControlPanelAndUseable(ControlPanel ctrlPanel, UsableEntity useable)
	{
		m_ControlPanel = ctrlPanel;
		m_Useable = useable;
	}

	// OnStateEnter is called when entering a state, before any position/rotation is applied.
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		RootMovementController rootMovementController = animator.GetComponent<RootMovementController>();
		CompanionEntity comp = animator.GetComponentInParent<CompanionEntity>();

		Vector3 dirToPanel = (m_ControlPanel.transform.position - comp.transform.position).normalized;
		// Snaps the raw direction to the face direction that GetDirectionFromVector returns, so
		// both the approach and the facing are axis-aligned.
		Vector3 correctDirectionToPanel = NavigationCube.FACE_DIRECTIONS[NavigationCube.GetDirectionFromVector(dirToPanel)];
		Vector3 pos = m_ControlPanel.transform.position - correctDirectionToPanel * 1.3f;

		rootMovementController.SetTargetDirectionAndPosition(correctDirectionToPanel, pos, true, HACK_HASH);
		rootMovementController.SetMoveModes(RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);

		// The last round acts at 90% of the clip length and earlier rounds at 50%. With a 2 s
		// clip, that is 1.8 s or 1.0 s after entry.
		if (IsLastHackRound()) 
		{
			m_FinishActionTime = Time.time + 0.9f * stateInfo.length;
		}
		else
		{
			m_FinishActionTime = Time.time + 0.5f * stateInfo.length;
		}


	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
	{
		if (Time.time > m_FinishActionTime)
		{
			// Pushing the time to float.MaxValue makes this branch run only once per state entry.
			m_FinishActionTime = float.MaxValue;
			CompanionEntity comp = animator.GetComponentInParent<CompanionEntity>();
			HackNow(comp);
			comp.FinishAction();
		}
	}

	// OnStateExit is called when leaving a state, after any position/rotation is applied.
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo,  int layerIndex)
	{
		if (IsHackingFinished())
		{
			// If the animator has gone straight back into Hack for another round, the companion
			// stays where it is.
			if (animator.GetCurrentAnimatorStateInfo(layerIndex).shortNameHash != HACK_HASH)
			{
				// With the panel cleared, IsHackingFinished and IsLastHackRound both report true
				// from here on.
				m_ControlPanel = null;

				RootMovementController rootMovementController = animator.GetComponent<RootMovementController>();
				CompanionEntity comp = animator.GetComponentInParent<CompanionEntity>();
				GameObject compEntity = comp.gameObject;

				// Rotate
				Vector3 newDir = rootMovementController.ActionDirection;
				
				// Move toward
				NavigationCube.Face f = NavigationCube.GetCubeFaceOwningEntity(compEntity);
				Vector3 successorPos = f.Cube.GetComponent<InTilePositioning>().GetMoveArrivalPosition(compEntity, newDir, f);
				
				rootMovementController.SetTargetDirectionAndPosition(newDir, successorPos, true);
				rootMovementController.SetMoveModes(RootMovementController.TranslationMode.MOVE_TO_TARGET_POSITION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);
			}
		}
	}

	private void HackNow(CompanionEntity companion)
	{
		// The usable is used only while the panel is not yet complete. The second check catches
		// the use that completed the panel and ends the hacking there.
		if (m_Useable != null && !IsHackingFinished ()) 
		{
			m_Useable.Use(companion.gameObject, true);

			if (IsHackingFinished())
			{
				companion.FinishHacking();
			}
		}
	}

	private bool IsLastHackRound()
	{
		// A missing panel is treated as the last round, which gives the longer 90% delay.
		if (m_ControlPanel == null || m_ControlPanel.IsLastHackingTurn)
		{
				return true;
		}
		return false;
	}

	private bool IsHackingFinished()
	{
		if (m_ControlPanel == null || m_ControlPanel.State == ControlPanel.ControlPanelState.HACK_COMPLETE) 
		{
			return true;
		}
		return false;
	}
}
