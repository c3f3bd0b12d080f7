using System;
using UnityEngine;

/// <summary>
/// The level camera: it goes to the camera anchor of the area that the player or companion
/// entered, at once or smoothly. It carries the image effects (VignetteAndChromaticAberration)
/// that cinematic cameras copy.
/// </summary>
public class GameCamera : MonoSingleton<GameCamera>
{
	/********************* Variables / Objects *********************/

	// Runtime

	/// <summary>
	/// The anchor the camera goes to; null before any anchor grabbed the camera.
	/// </summary>
	protected SectionCameraAnchor m_CurrentAnchor;
	protected Vector3 m_Velocity;

	/// <summary>
	/// Raised each time the camera becomes enabled, so an anchor entered while the camera was
	/// inactive can centre it then.
	/// </summary>
	public event Action OnEnableEvent;

	/********************* Methods *********************/

	/// <summary>
	/// Teleporting puts the camera on the anchor now; otherwise it moves there over about the
	/// anchor's SmoothDampTime.
	/// </summary>
	public void CenterOnAnchor(SectionCameraAnchor anchor, bool isTeleporting)
	{
		m_CurrentAnchor = anchor;
		m_Velocity = Vector3.zero;
		if (isTeleporting && anchor.CameraAnchor != null)
		{
			transform.position = anchor.CameraAnchor.position;
			transform.rotation = anchor.CameraAnchor.rotation;
		}
	}

	/// <summary>
	/// Called on level restart: the camera stays where it is until an anchor grabs it again.
	/// </summary>
	public void ResetRuntime()
	{
		m_CurrentAnchor = null;
		m_Velocity = Vector3.zero;
	}

	private void OnEnable()
	{
		if (OnEnableEvent != null)
		{
			OnEnableEvent();
		}
	}

	private void LateUpdate()
	{
		if (m_CurrentAnchor == null || m_CurrentAnchor.CameraAnchor == null)
		{
			return;
		}

		Transform target = m_CurrentAnchor.CameraAnchor;
		float smoothTime = Mathf.Max(m_CurrentAnchor.SmoothDampTime, 0.0001f);
		transform.position = Vector3.SmoothDamp(transform.position, target.position, ref m_Velocity, smoothTime);
		transform.rotation = Quaternion.Lerp(transform.rotation, target.rotation, Mathf.Min(1.0f, Time.deltaTime / smoothTime));
	}
}
