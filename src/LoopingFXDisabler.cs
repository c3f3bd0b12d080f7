using System.Collections;
using UnityEngine;

/// <summary>
/// A looping effect (fire, idle glow) on its own object: Play activates it and starts its
/// particle systems; Stop disables it at once, or stops emitting and disables it once the last
/// particles have faded.
/// </summary>
public class LoopingFXDisabler : MonoBehaviour
{
	/********************* Methods *********************/

	public void Play()
	{
		StopAllCoroutines();
		gameObject.SetActive(true);
		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
		{
			particles.Play();
		}
	}

	/// <summary>
	/// withFade: let the particles already emitted fade out before disabling the object.
	/// </summary>
	public void Stop(bool withFade = true)
	{
		if (!withFade || !gameObject.activeInHierarchy)
		{
			gameObject.SetActive(false);
			return;
		}

		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
		{
			particles.Stop();
		}
		StopAllCoroutines();
		StartCoroutine(DisableWhenFaded());
	}

	private IEnumerator DisableWhenFaded()
	{
		ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();
		while (System.Array.Exists(particleSystems, particles => particles.IsAlive()))
		{
			yield return null;
		}
		gameObject.SetActive(false);
	}
}
