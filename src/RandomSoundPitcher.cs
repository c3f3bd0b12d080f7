using UnityEngine;

/// <summary>
/// Plays its AudioSource at a random pitch each time, so repeated sounds (steps) do not sound
/// the same.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class RandomSoundPitcher : MonoBehaviour
{
	/********************* Variables / Objects *********************/

	// Protected

	[SerializeField]
	[Tooltip("Lowest pitch played.")]
	protected float m_MinPitch = 0.9f;

	[SerializeField]
	[Tooltip("Highest pitch played.")]
	protected float m_MaxPitch = 1.1f;

	/********************* Methods *********************/

	public void Play()
	{
		AudioSource audioSource = GetComponent<AudioSource>();
		audioSource.pitch = Random.Range(m_MinPitch, m_MaxPitch);
		audioSource.Play();
	}
}
