using UnityEngine;

/// <summary>
/// Spins its transform while enabled (a memory shown in the gallery carousel).
/// </summary>
public class RotateObjectOverTime : MonoBehaviour
{
	/********************* Variables / Objects *********************/

	// Protected

	[SerializeField]
	[Tooltip("Rotation in degrees per second about each local axis.")]
	protected Vector3 m_DegreesPerSecond = new Vector3(0.0f, 45.0f, 0.0f);

	/********************* Methods *********************/

	private void Update()
	{
		transform.Rotate(m_DegreesPerSecond * Time.deltaTime);
	}
}
