using UnityEngine;

/// <summary>
/// Turns a tap on this object's collider into ITapInteractable.OnTap() on the same object (a
/// "god action": the player acts on the world directly, not through the character). The tap is
/// flagged for the frame, so the same tap moves nobody.
/// </summary>
public class GodActionInputController : MonoBehaviour
{
	/********************* Variables / Objects *********************/

	// Runtime

	/// <summary>
	/// Frame of the last tap handled by any god action; -1 for none.
	/// </summary>
	private static int s_ClickedFrame = -1;

	protected ITapInteractable m_TapInteractable;

	/********************* Getters & Setters *********************/

	/// <summary>
	/// True during the frame in which a god action took a tap; false again from the next frame.
	/// </summary>
	public static bool WasClickedThisFrame
	{
		get { return s_ClickedFrame == Time.frameCount; }
	}

	/********************* Methods *********************/

	/// <summary>
	/// Subclasses that override Awake must call base.Awake().
	/// </summary>
	protected virtual void Awake()
	{
		m_TapInteractable = GetComponent<ITapInteractable>();
	}

	/// <summary>
	/// Sent by the engine when a press and release both land on this object's collider.
	/// </summary>
	private void OnMouseUpAsButton()
	{
		if (m_TapInteractable != null)
		{
			s_ClickedFrame = Time.frameCount;
			m_TapInteractable.OnTap();
		}
	}
}
