using UnityEngine;

public class MoveableAnimEventReceiver : MonoBehaviour
{
	void OnDieAnimFinished()
	{
		// Looks upward because the animator sits on a child of the object that owns the death
		// skill.
		FightAndDeathSkill skill = GetComponentInParent<FightAndDeathSkill>();
		if (skill != null)
		{
			// Invoke the fads to complete the death procedure,
			// Such as broadcast the dying end event.
			skill.OnDeathAnimFinished();
		}
	}
}
